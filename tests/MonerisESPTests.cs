using MSRMoneris;
using Xunit;

namespace MonerisESP
{
    public class MonerisESPTests
    {
        static MonerisESPTests()
        {
            Gateway.Start("8091");
        }

        protected static string Send(string request, bool expected)
        {
            IMonerisESP t = new MonerisESelectCredit();
            t.strRequest = request;
            Assert.Equal(expected, t.DoTrans());
            return t.strResponse;
        }

        //The fields of the gateway stand-in's approval
        protected static string[] Approve(string request)
        {
            string[] fields = Send("localhost:8091|" + request, true).Split('|');
            Assert.Equal("027", fields[0]);
            return fields;
        }

        [Theory]
        [InlineData("01|s|t|o|2.50|;4242=2512?|||00||", "01", "V")]
        [InlineData("02|s|t|o|2.50||5454|1225|00||", "00", "M")]
        [InlineData("04|s|t|o|2.50|;5454=2512?|||00||", "04", "M")]
        public void PreAuthPurchaseAndRefundAreApproved(string request, string transType, string cardType)
        {
            string[] fields = Approve(request);
            Assert.Equal(transType, fields[5]);
            Assert.Equal("2.50", fields[8]);
            Assert.Equal(cardType, fields[9]);
        }

        [Fact]
        public void CompletionAndVoidGetTheAmountOfTheTransactionTheyName()
        {
            // Approves a pre-authorization of 9.00 and passes its field 10, the transaction
            // number, to a completion of 8.00, which reports 8.00 because it sends its own amount;
            // the correction (code 03) sends no amount, so the gateway reports the 3.00 it stored
            // under the purchase's number.
            string[] completion = Approve("05|s|t|o|8.00|||||" + Approve("01|s|t|o|9.00||4242|1225|00||")[10] + "|");
            Assert.Equal("02", completion[5]);
            Assert.Equal("8.00", completion[8]);
            string[] correction = Approve("03|s|t|o||||||" + Approve("02|s|t|o|3.00||4242|1225|00||")[10] + "|");
            Assert.Equal("11", correction[5]);
            Assert.Equal("3.00", correction[8]);
        }

        [Fact]
        public void BatchCloseIsApproved()
        {
            Approve("06|s|t|||||||||1");
        }

        [Theory]
        [InlineData("localhost:8091|07|s|t|o|1.00||4242|1225|00||")]
        [InlineData("localhost:1|02|s|t|o|1.00||4242|1225|00||")]
        [InlineData("localhost:8091|02|s||o|1.00||4242|1225|00||")]
        public void UnknownCodeFailedPostOrEmptyTokenIsFalse(string request)
        {
            // Covers an unknown code 07, a port where nothing listens, and an empty token field;
            // each must make DoTrans false and leave strResponse null.
            Assert.Null(Send(request, false));
        }
    }
}
