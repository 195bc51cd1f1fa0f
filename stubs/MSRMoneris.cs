// Stand-in for Moneris's eSELECTplus API, which no registry serves: only what MonerisESelectCredit
// calls. It posts the request as XML over plain HTTP.
using System;
using System.Net.Http;
using System.Reflection;
using System.Xml.Linq;

namespace MSRMoneris
{
    public class Transaction
    {
        protected string[] _objValues;

        public Transaction(params string[] values)
        {
            _objValues = values;
        }

        //Its fields are named as its constructor's parameters
        public XElement ToXml()
        {
            XElement objTrans = new XElement(GetType().Name);
            ParameterInfo[] fields = GetType().GetConstructors()[0].GetParameters();
            for (int i = 0; i < fields.Length; i++)
            {
                objTrans.Add(new XElement(fields[i].Name, _objValues[i]));
            }
            return objTrans;
        }
    }

    public class Track2PreAuth : Transaction
    {
        public Track2PreAuth(string order_id, string amount, string track2, string pan, string expdate, string pos_code)
            : base(order_id, amount, track2, pan, expdate, pos_code) { }
    }

    public class Track2Purchase : Transaction
    {
        public Track2Purchase(string order_id, string amount, string track2, string pan, string expdate, string pos_code)
            : base(order_id, amount, track2, pan, expdate, pos_code) { }
    }

    public class Track2IndependentRefund : Transaction
    {
        public Track2IndependentRefund(string order_id, string amount, string track2, string pan, string expdate, string pos_code)
            : base(order_id, amount, track2, pan, expdate, pos_code) { }
    }

    public class Track2PurchaseCorrection : Transaction
    {
        public Track2PurchaseCorrection(string order_id, string txn_number) : base(order_id, txn_number) { }
    }

    public class Track2Completion : Transaction
    {
        public Track2Completion(string order_id, string amount, string txn_number) : base(order_id, amount, txn_number) { }
    }

    public class BatchClose : Transaction
    {
        public BatchClose(string ecr_number) : base(ecr_number) { }
    }

    public class HttpsPostRequest
    {
        protected static HttpClient _objClient = new HttpClient();
        protected Receipt _objReceipt;

        public HttpsPostRequest(string host, string store_id, string api_token, Transaction objTrans)
        {
            XElement objRequest = new XElement("request", new XElement("store_id", store_id),
                new XElement("api_token", api_token), objTrans.ToXml());
            try
            {
                string reply = _objClient.PostAsync("http://" + host + "/", new StringContent(objRequest.ToString()))
                    .Result.Content.ReadAsStringAsync().Result;
                _objReceipt = new Receipt(XElement.Parse(reply).Element("receipt"));
            }
            catch (Exception)
            {
                _objReceipt = new Receipt(null);
            }
        }

        public Receipt GetReceipt() { return _objReceipt; }
    }

    public class Receipt
    {
        protected XElement _objReceipt;

        //No receipt, as when the post fails: the Global Error Receipt
        public Receipt(XElement objReceipt)
        {
            _objReceipt = objReceipt ?? new XElement("receipt", new XElement("ReceiptId", "Global Error Receipt"));
        }

        //A field the reply lacks reads "null"
        protected string Get(string name)
        {
            XElement objField = _objReceipt.Element(name);
            return objField == null ? "null" : objField.Value;
        }

        public string GetReceiptId() { return Get("ReceiptId"); }
        public string GetResponseCode() { return Get("ResponseCode"); }
        public string GetReferenceNum() { return Get("ReferenceNum"); }
        public string GetAuthCode() { return Get("AuthCode"); }
        public string GetTransTime() { return Get("TransTime"); }
        public string GetTransDate() { return Get("TransDate"); }
        public string GetTransType() { return Get("TransType"); }
        public string GetComplete() { return Get("Complete"); }
        public string GetMessage() { return Get("Message"); }
        public string GetTransAmount() { return Get("TransAmount"); }
        public string GetCardType() { return Get("CardType"); }
        public string GetTxnNumber() { return Get("TxnNumber"); }
        public string GetTimedOut() { return Get("TimedOut"); }
        public string GetTicket() { return Get("Ticket"); }
        public string GetISO() { return Get("ISO"); }
        public string GetAvsResultCode() { return Get("AvsResultCode"); }
        public string GetCvdResultCode() { return Get("CvdResultCode"); }
    }
}
