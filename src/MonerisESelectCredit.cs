/*
 * Runs one card transaction per call from a pipe-delimited request and returns the receipt as
 * another pipe-delimited string. Callers set strRequest, call DoTrans, then read strResponse.
 * DoTrans parses the fields, builds the transaction for the numeric code, posts it over HTTPS and
 * judges the receipt. All state lives in instance fields that each call overwrites. Test sends a
 * sample sale and prints the result.
 */
using System;
using System.Runtime.InteropServices;

namespace MonerisESP
{
    [ClassInterface(ClassInterfaceType.AutoDispatch)]
    [Guid("930C9327-D3FB-4c04-BC53-CD8C516F39A0")]
    public class MonerisESelectCredit : IMonerisESP {

        /// <summary>
        /// Compared against the second request field after int.Parse, so "02" selects a sale and
        /// "6" a batch close.
        /// </summary>
        protected const int TRANSCODE_AUTH = 1;
        protected const int TRANSCODE_SALE = 2;
        protected const int TRANSCODE_VOID = 3;
        protected const int TRANSCODE_REFUND = 4;
        protected const int TRANSCODE_FINALIZE = 5;
        protected const int TRANSCODE_BATCH = 6;

        protected MSRMoneris.HttpsPostRequest _objHttpPostReq;
        protected string _objResponse;
        protected string _objRequest;
        protected MSRMoneris.Receipt _objReceipt;
        protected MSRMoneris.Transaction _objTrans;

        /// <summary>
        /// Raw request fields, filled in order by initRequest and passed to the transaction
        /// constructors as strings.
        /// </summary>
        protected string transCode;
        protected string host;
        protected string storeID;
        protected string apiToken;
        protected string order_id;
        protected string amount;
        protected string track2;
        protected string pan;
        protected string expdate;
        protected string pos_code;
        protected string txn_number;
        protected string ecr_number;

        public string strRequest
        {
            set
            {
                _objRequest = value;
            }
        }

        public string strResponse
        {
            get
            {
                return _objResponse;
            }
        }

        /// <summary>
        /// Expects at least twelve '|'-separated fields in fixed order; fewer throws
        /// IndexOutOfRangeException, and extras are ignored.
        /// </summary>
        public void initRequest(string objRequest) {
            String[] tmp = objRequest.Split('|');
            host      = tmp[0];
            transCode = tmp[1];
            storeID   = tmp[2];
            apiToken  = tmp[3];
            order_id  = tmp[4];
            amount    = tmp[5];
            track2    = tmp[6];
            pan       = tmp[7];
            expdate   = tmp[8];
            // Adds one leading zero to a short expiry, so "912" becomes "0912", but "12" becomes
            // only "012".
            if (expdate.Length < 4) expdate = '0' + expdate;
            pos_code  = tmp[9];
            txn_number= tmp[10];
            ecr_number= tmp[11];
        }

        /// <summary>
        /// Writes the sixteen receipt values in fixed order, each followed by '|', so a reader can
        /// split on '|' and index 0 to 15. A null receipt leaves the previous response untouched.
        /// </summary>
        public void formatResponse(MSRMoneris.Receipt objReceipt)
        {
            if (objReceipt != null)
            {
                _objResponse = string.Format("{0}|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}|{9}|{10}|{11}|{12}|{13}|{14}|{15}|",
                    objReceipt.GetResponseCode(),
                    objReceipt.GetReferenceNum(),
                    objReceipt.GetAuthCode(),
                    objReceipt.GetTransTime(),
                    objReceipt.GetTransDate(),
                    objReceipt.GetTransType(),
                    objReceipt.GetComplete(),
                    objReceipt.GetMessage(),
                    objReceipt.GetTransAmount(),
                    objReceipt.GetCardType(),
                    objReceipt.GetTxnNumber(),
                    objReceipt.GetTimedOut(),
                    objReceipt.GetTicket(),
                    objReceipt.GetISO(),
                    objReceipt.GetAvsResultCode(),
                    objReceipt.GetCvdResultCode());
            }
        }

        public bool DoTrans()
        {
            bool bRet = false;
            // Parsing happens here rather than in the setter, so too few fields or a non-numeric
            // code throws from DoTrans.
            initRequest(_objRequest);

            //Create the appropriate MSR financial object
            int iTransCode = int.Parse(transCode);
            switch (iTransCode)
            {
                case TRANSCODE_AUTH:
                    _objTrans = new MSRMoneris.Track2PreAuth(order_id, amount, track2, pan,expdate, pos_code);
                    break;
                case TRANSCODE_SALE:
                    _objTrans = new MSRMoneris.Track2Purchase(order_id, amount, track2,pan, expdate, pos_code);
                    break;
                case TRANSCODE_VOID:
                    // A void needs only the order id and transaction number, not card data.
                    _objTrans = new MSRMoneris.Track2PurchaseCorrection(order_id, txn_number);
                    break;
                case TRANSCODE_REFUND:
                    _objTrans = new MSRMoneris.Track2IndependentRefund(order_id, amount, track2, pan, expdate, pos_code);
                    break;
                case TRANSCODE_FINALIZE:
                    _objTrans = new MSRMoneris.Track2Completion(order_id, amount, txn_number);
                    break;
                case TRANSCODE_BATCH:
                    // Batch close uses only the ecr number.
                    _objTrans = new MSRMoneris.BatchClose(ecr_number);
                    break;
                default:
                    _objTrans = null;
                    break;
            }
            //Connect to server and send data
            if (_objTrans != null)
            {
                _objHttpPostReq = new MSRMoneris.HttpsPostRequest(host, storeID, apiToken, _objTrans);
            }
            else
            {
                // An unknown code fails without any network call.
                return bRet;
            }

            // A failed post still yields a receipt. Success needs a non-empty response code that
            // is not the text "null", and a receipt id other than the global error marker.
            _objReceipt = _objHttpPostReq.GetReceipt();
            //NOTE: If post request fails, _objReceipt contains error (init in HttpsPostRequest)
            if (!string.IsNullOrEmpty(_objReceipt.GetResponseCode())
                && !_objReceipt.GetResponseCode().Equals("null")
                && !_objReceipt.GetReceiptId().Equals("Global Error Receipt"))
            {
                bRet = true;
            }

            //If post request fails, _objReceipt contains error
            if (iTransCode == TRANSCODE_BATCH
                && !_objReceipt.GetReceiptId().Equals("Global Error Receipt"))
            {
                // A batch close succeeds whenever the receipt is not the global error receipt,
                // even with no response code.
                bRet = true;
            }
            // The response is rewritten only on success, so after a failure strResponse still
            // holds the earlier value.
            if(bRet){
                formatResponse(_objReceipt);
            }
            return bRet;
        }
    }

    class Test
    {
        static void Main(string[] args)
        {
            DateTime d = DateTime.Now;
            // Builds a sale (code 02) of 1.00 with an order id taken from the current day and
            // time, so repeated runs usually get new order ids.
            string testReq = string.Format("{0}{1}{2}",
                "esqa.moneris.com|02|YOUR_STORE_ID|YOUR_API_TOKEN|",
                d.ToString("ddHHmmss"),
                "|1.00|;4242424242424242=09121218184697111130?|||00|||");
            if (args.Length > 0) testReq = args[0];

            IMonerisESP t = new MonerisESelectCredit();
            t.strRequest = testReq;
            Console.WriteLine(t.DoTrans());
            Console.WriteLine(t.strResponse);
        }
    }
}
