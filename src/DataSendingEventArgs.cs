/*
 * Uploads the error report to the server and turns the server's coded reply into a SendState.
 * Constructing DataSendingEventArgs with a BackgroundWorker does the whole send inside the
 * constructor. send builds an XML report from the static tree view tv, posts it and parses the
 * reply, and the constructor then passes the resulting state out through the worker's progress
 * channel. DataSentEventArgs carries a finished result and chains to the parameterless base
 * constructor, which sends nothing.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Collections.Specialized;
using System.Xml;
using System.Windows.Forms;

namespace ExceptionTrackerDialog
{
    public class DataSendingEventArgs : EventArgs
    {
        /// <summary>
        /// Shared by every instance, and it must be assigned before the sending constructor runs,
        /// because send passes it to ReportGenerator.generateReport.
        /// </summary>
        protected internal static TreeView tv;

        /// <summary>
        /// Stays at its default, AuthorizationFailed (the first enum member), when the reply has no
        /// response element or only codes that are not mapped below.
        /// </summary>
        protected internal SendState Sendstate { get; set; }
        
        private BackgroundWorker bgwSend;

        public DataSendingEventArgs(BackgroundWorker bgw)
        {
            bgwSend = bgw;

            send();
            // Runs only after send has returned, so the progress handler sees the final state. The
            // worker must have progress reporting enabled, or ReportProgress throws.
            bgwSend.ReportProgress(0, Sendstate);
        }

        /// <summary>
        /// Sends nothing; DataSentEventArgs chains to this constructor.
        /// </summary>
        public DataSendingEventArgs()
        { }

        private void send()
        {
            byte[] bytesRead;
            using (WebClient client = new WebClient())
            {
                NameValueCollection parameters = new NameValueCollection();
                client.Headers.Add("User-Agent", "ETDialog-CLIENT_KEY_PLACEHOLDER");
                parameters.Add("apikey", ExceptionTrackerDialogCore.InternalCore.ApiKey);
                parameters.Add("report", ReportGenerator.generateReport(tv,ReportGenerator.ReportFormat.xml));
                bytesRead = client.UploadValues(ExceptionTrackerDialogCore.AssembleServerAdress(), "POST", parameters);
            }
            string response = System.Text.Encoding.Default.GetString(bytesRead);
            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced in the reply are not fetched.
            xDoc.XmlResolver = null;
            xDoc.LoadXml(response);
            // The path is relative to the document node, so it matches only a root element named
            // response.
            XmlNodeList responseNodeList = xDoc.SelectNodes("response");
            if (responseNodeList != null)
            {
                foreach (XmlNode node in responseNodeList)
                {
                    // A response element without a code child makes SelectSingleNode return null,
                    // and a non-numeric code makes Convert.ToInt32 throw. For example, 12 maps to
                    // ReportSaved and -11 to InvalidReport.
                    int responseCode = Convert.ToInt32(node.SelectSingleNode("code").InnerText);
                    switch (responseCode)
                    {
                        case -1:
                            Sendstate = SendState.AuthorizationFailed;
                            break;
                        case -2:
                            Sendstate = SendState.AppNotFound;
                            break;
                        case -3:
                            Sendstate = SendState.MethodFailed;
                            break;
                        case -11:
                            Sendstate = SendState.InvalidReport;
                            break;
                        case -12:
                            Sendstate = SendState.CouldNotSaveReport;
                            break;
                        case 12:
                            Sendstate = SendState.ReportSaved;
                            break;
                        default:
                            break;
                    }
                } 
            }
            
        }

        public enum SendState
        {
            AuthorizationFailed,
            AppNotFound,
            MethodFailed,
            InvalidReport,
            CouldNotSaveReport,
            ReportSaved
        }
    }

    public class DataSentEventArgs : DataSendingEventArgs
    {
        private DataSendingEventArgs.SendState _state;
        public DataSentEventArgs(DataSendingEventArgs.SendState state)
        {
            SendResult = state;
        }
        public DataSendingEventArgs.SendState SendResult
        {
            get { return _state; }
            private set { _state = value; }
        }
    }
}
