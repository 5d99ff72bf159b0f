/*
 * Checks two SIP2 helpers: the date text of a request and the field lookup in an answer.
 */
using System;
using Inventory.Db;
using Xunit;

namespace MileVan.Tests
{
    /// <summary>
    /// The pieces of the SIP2 requests and answers that do not need the running program.
    /// </summary>
    public class SipTests
    {
        [Fact]
        public void DateIsWrittenWithA24HourClock()
        {
            // The text is yyyyMMdd, four spaces, then HHmmss, so 15:30:05 must come out as 153005
            // and not 033005.
            Assert.Equal("20240115    153005", DateConverter.DateToSipFormat(new DateTime(2024, 1, 15, 15, 30, 5)));
        }

        [Fact]
        public void GetFieldFindsFieldsOfAnAnswer()
        {
            const string answer = "1803020120240115    153005AB12345|AJВойна и мир|AQЗал 1|AY1AZEA12";

            // A field runs from its two-letter code to the next '|'; a code not present gives "",
            // and a length argument keeps only that many characters.
            Assert.Equal("Война и мир", StringParser.GetField(answer, "AJ"));
            Assert.Equal("Зал 1", StringParser.GetField(answer, "AQ"));
            Assert.Equal("", StringParser.GetField(answer, "CH"));
            Assert.Equal("18030201", StringParser.GetField("AO18030201|AB1|", "AO"));
            Assert.Equal("2024", StringParser.GetField("AH20240115|", "AH", 4));
        }
    }
}
