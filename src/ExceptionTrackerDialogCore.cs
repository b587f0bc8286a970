using System;
using System.Windows.Forms;

namespace ExceptionTrackerDialog
{
    /// <summary>
    /// The host program sets the core up once with its settings; the last core set up is the
    /// InternalCore that the dialog, the report and the sending read.
    /// </summary>
    public class ExceptionTrackerDialogCore
    {
        public static ExceptionTrackerDialogCore InternalCore { get; private set; }

        public string ApiKey { get; private set; }
        public string ApplicationName { get; private set; }
        public string ApplicationVersion { get; private set; }
        public string Developer { get; private set; }
        public string ServerAddress { get; private set; }

        public Exception Exception { get; private set; }
        public DialogCore.ExceptionTrackerTrack Track { get; private set; }

        public event DialogInitialisedEventHandler DialogInitialised;
        public event DataSendingEventHandler DataSending;
        public event DataSentEventHandler DataSent;
        public event DataCollectingEventHandler DataCollecting;
        public event DataCollectedEventHandler DataCollected;

        public ExceptionTrackerDialogCore(string apiKey, string applicationName, string applicationVersion, string developer, string serverAddress)
        {
            Validation.ApiKey(apiKey);
            Validation.ApplicationName(applicationName);
            Validation.ApplicationVersion(applicationVersion);
            Validation.Developer(developer);
            Validation.ServerAddress(serverAddress);

            ApiKey = apiKey;
            ApplicationName = applicationName;
            ApplicationVersion = applicationVersion;
            Developer = developer;
            ServerAddress = serverAddress;
            InternalCore = this;
        }

        /// <summary>
        /// Opens the dialog modally for the exception that the host program caught.
        /// </summary>
        public DialogResult ShowDialog(Exception exception)
        {
            Exception = exception;
            Track = new DialogCore.ExceptionTrackerTrack();
            using (ExceptionDialog dialog = new ExceptionDialog())
            {
                return dialog.ShowDialog();
            }
        }

        /// <summary>
        /// The address the report is posted to: the page "report" below ServerAddress.
        /// </summary>
        public static string AssembleServerAdress()
        {
            return InternalCore.ServerAddress.TrimEnd('/') + "/report";
        }

        protected internal void OnDialogInitialised(object sender, DialogInitialisedEventArgs e) { DialogInitialised?.Invoke(sender, e); }
        protected internal void OnDataSending(object sender, DataSendingEventArgs e) { DataSending?.Invoke(sender, e); }
        protected internal void OnDataSent(object sender, DataSentEventArgs e) { DataSent?.Invoke(sender, e); }
        protected internal void OnDataCollecting(object sender, DataCollectingEventArgs e) { DataCollecting?.Invoke(sender, e); }
        protected internal void OnDataCollected(object sender, DataCollectedEventArgs e) { DataCollected?.Invoke(sender, e); }
    }
}
