/*
 * Builds the request for one item id and fills its public fields from the matching answer.
 * SIP.GetDocInfo and SIP.GetDocState pass it to Client.SendCommand, which calls CreateRequest and
 * then ParseResponse on whatever came back.
 */
using System;

namespace Inventory.Db
{
    class BookInfo : ICommand
    {
        const string RequestId = "17";
        const string AnswerId = "18";

        readonly string bookId;

        public string BookName = "";
        public string InvNumber = "";
        public string Shifr = "";
        public string BookPlace = "";
        public int State = -1;
        public string BookType = "";
        /// <summary>
        /// This placeholder stays when the answer has no usable date; it is parsed with the current
        /// culture.
        /// </summary>
        public DateTime DueDate = Convert.ToDateTime("01.01.1990");
        public string Owner = "";

        public BookInfo(string bookId)
        {
            this.bookId = bookId;
        }


        public string CreateRequest()
        {
            // The message is the id, the current time, and pipe-separated fields: the item id
            // after AB and a sequence digit after AY. CheckSumAdd then appends the checksum.
            return CheckSum.CheckSumAdd(RequestId + DateConverter.DateToSipFormat(DateTime.Now) + 
                "AO|AB" + bookId + "|AC|AY" + SequenceNumber.SeqNumber);
        }

        public bool ParseResponse(string response)
        {
            // A short answer, a different id or a bad checksum returns false before any field is
            // assigned, so every field keeps its default.
            if (response.Length < 11 || response.Substring(0, 2) != AnswerId || !CheckSum.IsCheckSumCorrect(response))
                return false;

            BookName = StringParser.GetField(response, "AJ");
            Owner = StringParser.GetField(response, "BG");

            // CH holds up to three parts split on ":: ". For example "A1:: 123:: book" gives Shifr
            // "A1", InvNumber "123" and BookType "book"; missing parts keep "".
            var inv = StringParser.GetField(response, "CH").Split(new[] { ":: " }, StringSplitOptions.None);
            if (inv.Length >= 1) Shifr = inv[0];
            if (inv.Length >= 2) InvNumber = inv[1];
            if (inv.Length >= 3) BookType = inv[2];

            BookPlace = StringParser.GetField(response, "AQ");

            // The two characters after the answer id become State, e.g. "03" in "1803...";
            // anything non-numeric gives -1.
            if (!Int32.TryParse(response.Substring(2, 2), out State))
                State = -1;


            var date = StringParser.GetField(response, "AH");

            // A date the current culture cannot parse is tried once more as eight digits, e.g.
            // "20240115"; one that parses neither way keeps the placeholder.
            if (date != string.Empty && DateTime.TryParse(date, out var dueDate))
                DueDate = dueDate;
            else if (date.Length == 8)
            {
                try
                {
                    DueDate = DateTime.ParseExact(date, "yyyyMMdd", null);
                }
                catch { }
            }




            return true;
        }
    }
}
