/*
 * Drives the real dialog end to end. WithDialog builds a fresh core, hooks DialogInitialised to
 * run a test action on the shown form and close it, and opens the dialog modally for a nested
 * exception. Controls are found by their Name, so renaming them in ExceptionDialog breaks these
 * tests. The send test runs the loopback ReportServer on a free port and gathers every DataSent
 * state into the shared sent list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace ExceptionTrackerDialog.Tests
{
    public class DialogTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so the list starts empty per test but
        /// collects across all WithDialog calls within one.
        /// </summary>
        private readonly List<DataSendingEventArgs.SendState> sent = new List<DataSendingEventArgs.SendState>();

        [Fact]
        public void TextReportShowsTheExceptionChainAndOnlyCheckedEntries()
        {
            string report = null, uncheckedEntry = null;
            WithDialog("key", "http://127.0.0.1:1", form =>
            {
                // System, Betriebssystem, the OS-name node, then index 5, which is the Uptime
                // entry; its text includes a changing value, so it cannot occur elsewhere in the
                // report.
                TreeNode entry = Get<TreeView>(form, "tvSystem").Nodes[0].Nodes[0].Nodes[0].Nodes[5];
                uncheckedEntry = entry.Text;
                entry.Checked = false;
                Get<Button>(form, "btnReport").PerformClick();
                report = Get<TextBox>(form, "txtReport").Text;
            });

            Assert.Contains("Typ: System.InvalidOperationException", report);
            Assert.Contains("Message: Äußerer Fehler", report);
            Assert.Contains("EXCEPTION INNER EXCEPTION 1:", report);
            Assert.Contains("Typ: System.FormatException", report);
            Assert.Contains("Plattform = ", report);
            Assert.Contains("Prozessor = ", report);
            Assert.Contains("TotalPhysicalMemory = ", report);
            // The full "Name = Value" text is checked, so this proves the unchecked entry was left
            // out, not just that its name is absent.
            Assert.DoesNotContain(uncheckedEntry, report);

            // An exception that was never thrown has no TargetSite.
            WithDialog("key", "http://127.0.0.1:1", form =>
            {
                Get<Button>(form, "btnReport").PerformClick();
                report = Get<TextBox>(form, "txtReport").Text;
            }, new InvalidOperationException("Nie geworfen"));
            Assert.Contains("Message: Nie geworfen", report);
        }

        [Fact]
        public void SendGivesTheServersStateAndShowsAFailedSend()
        {
            // A fresh random folder ensures that Single() below finds only this run's file.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // Port 0 lets the system choose a free port, which is read and released for the
            // HttpListener to take.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            string address = "http://127.0.0.1:" + port;
            free.Stop();
            HttpListener server = ReportServer.ReportServer.Start("127.0.0.1", port, "richtig", "Testanwendung", folder);
            string failed = null;

            // The ampersand and angle brackets must survive form encoding on the way out and XML
            // escaping in the report; the saved file is parsed and compared below.
            WithDialog("richtig", address, form => Send(form, "Gespeichert & <Datei> geöffnet"));
            // The server answers -1 for a wrong key, and the test expects this as
            // AuthorizationFailed.
            WithDialog("falsch", address, form => Send(form, "Falscher Schlüssel"));
            server.Close();
            // With the listener closed nothing answers, so no DataSent state is added and the
            // label shows the error from RunWorkerCompleted.
            WithDialog("richtig", address, form => failed = Send(form, "Kein Server"));

            // Exactly two entries means each answered send reported one state, and the failed send
            // reported none.
            Assert.Equal(new List<DataSendingEventArgs.SendState> { DataSendingEventArgs.SendState.ReportSaved, DataSendingEventArgs.SendState.AuthorizationFailed }, sent);
            XmlDocument saved = new XmlDocument();
            saved.Load(Directory.GetFiles(folder).Single());
            Assert.Equal("Gespeichert & <Datei> geöffnet", saved.SelectSingleNode("//ExceptionDescriptionByUser").InnerText);
            Assert.StartsWith("Senden fehlgeschlagen", failed);
        }

        /// <summary>
        /// Sets the core up, opens the dialog for a caught exception with an inner one, runs the
        /// action once the dialog is shown and closes it. The exception is thrown inside a lambda,
        /// whose method name holds '&lt;' and '&gt;'; an unthrown exception is opened instead where given.
        /// </summary>
        private void WithDialog(string apiKey, string serverAddress, Action<Form> whileShown, Exception unthrown = null)
        {
            ExceptionTrackerDialogCore core = new ExceptionTrackerDialogCore(apiKey, "Testanwendung", "1.0", "Tester", serverAddress);
            Exception error = null;
            core.DataSent += (sender, e) => sent.Add(e.SendResult);
            core.DialogInitialised += (sender, e) =>
            {
                // The handler runs inside the modal loop, so a failure is stored and rethrown
                // after ShowDialog returns. Close runs in finally so ShowDialog always returns
                // instead of blocking the test.
                try { whileShown((Form)sender); }
                catch (Exception ex) { error = ex; }
                finally { ((Form)sender).Close(); }
            };
            try
            {
                Action load = () =>
                {
                    try { int.Parse("keine Zahl"); }
                    catch (FormatException inner) { throw new InvalidOperationException("Äußerer Fehler", inner); }
                };
                load();
            }
            catch (Exception ex)
            {
                // This blocks until the DialogInitialised handler closes the form.
                core.ShowDialog(unthrown ?? ex);
            }
            if (error != null)
                throw new Exception("Fehler im geöffneten Dialog", error);
        }

        private static string Send(Form form, string description)
        {
            Get<TextBox>(form, "txtDescription").Text = description;
            Button send = Get<Button>(form, "btnSend");
            send.PerformClick();
            // This thread is the dialog's UI thread, and the worker's ProgressChanged and
            // RunWorkerCompleted only run when messages are pumped. Without DoEvents the button
            // would never be re-enabled, and the loop would stop only at the 30-second cap.
            DateTime until = DateTime.Now.AddSeconds(30);
            while (!send.Enabled && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            // The label then holds either the last send state or the failure text.
            return Get<Label>(form, "lblState").Text;
        }

        private static T Get<T>(Form form, string name) where T : Control
        {
            // Children are searched too, because the buttons and lblState sit inside the
            // FlowLayoutPanel. An unknown name makes the [0] index throw.
            return (T)form.Controls.Find(name, true)[0];
        }
    }
}
