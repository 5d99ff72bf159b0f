/*
 * Asks the server for its status and records whether it reports itself online; SIP.IsDbOk sends it
 * during Connect.
 */
namespace Inventory.Db
{
    class SCStatus : ICommand
    {
        #region Constants


        const string RequestId = "99";
        const string AnswerId = "98";
        #endregion


        #region Fields


        public bool IsOnline;
        #endregion


        #region Functions


        public string CreateRequest()
        {
            return CheckSum.CheckSumAdd(RequestId + "010" + "02.00" + "AY" + SequenceNumber.SeqNumber);
        }

        public bool ParseResponse(string response)
        {
            if (response.Length < 11
                || response.Substring(0, 2) != AnswerId
                || !CheckSum.IsCheckSumCorrect(response))
                return false;

            // A third character 'Y', as in "98Y...", means online.
            IsOnline = (response[2] == 'Y');

            return true;
        }
        #endregion
    }
}
