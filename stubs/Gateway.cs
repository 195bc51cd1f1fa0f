// Stand-in for Moneris's gateway: on http://localhost:PORT/ (its first argument), answers each request
// that HttpsPostRequest posts with a receipt computed from it. Plain HTTP, memory only.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace MSRMoneris
{
    public class Gateway
    {
        protected static Dictionary<string, string> _objAmounts = new Dictionary<string, string>();
        protected static int _objTxnNumber;

        public static void Main(string[] args)
        {
            Start(args[0]).Join();
        }

        public static Thread Start(string port)
        {
            HttpListener objListener = new HttpListener();
            objListener.Prefixes.Add("http://localhost:" + port + "/");
            objListener.Start();
            Thread objThread = new Thread(delegate()
            {
                while (true)
                {
                    HttpListenerContext objContext = objListener.GetContext();
                    byte[] reply = Encoding.UTF8.GetBytes(Answer(XElement.Load(objContext.Request.InputStream)).ToString());
                    objContext.Response.OutputStream.Write(reply, 0, reply.Length);
                    objContext.Response.Close();
                }
            });
            objThread.IsBackground = true;
            objThread.Start();
            return objThread;
        }

        //An empty api_token is refused: the receipt has no ResponseCode
        protected static XElement Answer(XElement objRequest)
        {
            // Only an empty api_token is refused here, and store_id is never checked, whereas the
            // real gateway rejects credentials that match no store; any other request is approved.
            if (objRequest.Element("api_token").Value == "")
            {
                return new XElement("response", new XElement("receipt"));
            }
            XElement objTrans = (XElement)objRequest.LastNode;
            string amount = (string)objTrans.Element("amount");
            string txn_number = (string)objTrans.Element("txn_number");
            if (amount == null && txn_number != null)
            {
                _objAmounts.TryGetValue(txn_number, out amount);
            }
            string card = ((string)objTrans.Element("pan") + (string)objTrans.Element("track2")).TrimStart(';');
            string type = "null";
            switch (objTrans.Name.LocalName)
            {
                case "Track2Purchase": type = "00"; break;
                case "Track2PreAuth": type = "01"; break;
                case "Track2Completion": type = "02"; break;
                case "Track2IndependentRefund": type = "04"; break;
                case "Track2PurchaseCorrection": type = "11"; break;
            }
            int number = ++_objTxnNumber;
            _objAmounts[number.ToString()] = amount;
            DateTime now = DateTime.Now;
            return new XElement("response", new XElement("receipt", new XElement("ResponseCode", "027"),
                new XElement("ReferenceNum", number), new XElement("AuthCode", number),
                new XElement("TransTime", now.ToString("HH:mm:ss")), new XElement("TransDate", now.ToString("yyyy-MM-dd")),
                new XElement("TransType", type), new XElement("Complete", "true"), new XElement("Message", "APPROVED"),
                new XElement("TransAmount", amount ?? "null"), new XElement("TxnNumber", number),
                new XElement("CardType", card.StartsWith("4") ? "V" : card.StartsWith("5") ? "M" : "null"),
                new XElement("TimedOut", "false")));
        }
    }
}
