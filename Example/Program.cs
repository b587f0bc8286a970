/*
 * Main checks for five arguments, sets up the core from them and subscribes to its DataSent event
 * to print the send result. It then reads a settings file, turns an IOException into a wrapped
 * exception and hands whatever reaches Main to the core's dialog.
 */
using System;
using System.Windows.Forms;
using ExceptionTrackerDialog;

namespace Example
{
    /// <summary>
    /// Sets the core up from the command line, throws and catches an exception with an inner one,
    /// and opens the dialog for it.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Windows Forms dialogs need a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.WriteLine("Aufruf: Example.exe SERVERADRESSE APIKEY ANWENDUNGSNAME ANWENDUNGSVERSION ENTWICKLER");
                return;
            }
            Application.EnableVisualStyles();
            // args[0], the server address, goes in as the last constructor argument, and the
            // constructor makes this core the InternalCore.
            ExceptionTrackerDialogCore core = new ExceptionTrackerDialogCore(args[1], args[2], args[3], args[4], args[0]);
            core.DataSent += (sender, e) => Console.WriteLine("SendResult: " + e.SendResult);
            try
            {
                LoadSettings("einstellungen.ini");
            }
            catch (Exception ex)
            {
                core.ShowDialog(ex);
            }
        }

        private static void LoadSettings(string file)
        {
            try
            {
                System.IO.File.ReadAllText(file);
            }
            catch (System.IO.IOException ex)
            {
                // The IOException becomes InnerException, so the dialog receives two exception
                // levels.
                throw new InvalidOperationException("Die Einstellungen konnten nicht geladen werden.", ex);
            }
        }
    }
}
