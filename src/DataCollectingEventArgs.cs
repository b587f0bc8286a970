namespace ExceptionTrackerDialog
{
    /// <summary>
    /// Handler signatures for the dialog events, one per stage: initialised, sending, sent,
    /// collecting and collected.
    /// </summary>
    public delegate void DialogInitialisedEventHandler(object sender, DialogInitialisedEventArgs e);
    public delegate void DataSendingEventHandler(object sender, DataSendingEventArgs e);
    public delegate void DataSentEventHandler(object sender, DataSentEventArgs e);
    public delegate void DataCollectingEventHandler(object sender, DataCollectingEventArgs e);
    public delegate void DataCollectedEventHandler(object sender, DataCollectedEventArgs e);

    /// <summary>
    /// Like DialogInitialisedEventArgs, these carry no data; they only mark the start and the end
    /// of data collection.
    /// </summary>
    public class DataCollectingEventArgs : System.EventArgs
    {
    }

    public class DataCollectedEventArgs : System.EventArgs
    {
    }
}
