/*
 * Event data for the dialog-initialised event; it carries no values.
 */
using System;

namespace ExceptionTrackerDialog
{
    public class DialogInitialisedEventArgs : EventArgs
    {
        protected virtual void OnDialogInitialised(EventArgs e)
        {
        }
    }
}
