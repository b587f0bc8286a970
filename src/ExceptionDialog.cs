/*
 * Builds the error window for the exception held by the static core. On construction it fills
 * core.Track with date, region, process, assembly, OS and hardware data, then mirrors the OS and
 * hardware part into a checkable tree. The report button turns the tree into text through
 * ReportGenerator, and every change to the description box is written straight into core.Track.et.
 * Sending publishes the tree through the static DataSendingEventArgs.tv, raises the core's sending
 * event and runs a BackgroundWorker whose states go to the core's DataSent event and to lblState.
 * The core's events come in the order DataCollecting, DataCollected, DialogInitialised,
 * DataSending, DataSent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Microsoft.VisualBasic.Devices;
using ExceptionTrackerDialog.DialogCore;

namespace ExceptionTrackerDialog
{
    /// <summary>
    /// The dialog that the core opens for a caught exception: it collects the data into the core's
    /// Track, shows the system data as a checkable tree, takes the user's description, shows the
    /// report as text and sends it.
    /// </summary>
    public class ExceptionDialog : Form
    {
        /// <summary>
        /// The core is read once, when the field is initialised, so InternalCore must be set before
        /// the dialog is created.
        /// </summary>
        private readonly ExceptionTrackerDialogCore core = ExceptionTrackerDialogCore.InternalCore;
        private readonly TreeView tvSystem = new TreeView { Name = "tvSystem", CheckBoxes = true, Dock = DockStyle.Left, Width = 320 };
        private readonly TextBox txtReport = new TextBox { Name = "txtReport", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill };
        private readonly TextBox txtDescription = new TextBox { Name = "txtDescription", Multiline = true, Dock = DockStyle.Bottom, Height = 80 };
        private readonly Label lblState = new Label { Name = "lblState", AutoSize = true };
        private readonly Button btnSend = new Button { Name = "btnSend", Text = "Senden", AutoSize = true };
        /// <summary>
        /// ReportProgress throws unless WorkerReportsProgress is true, and the send states reach
        /// the UI thread only through ProgressChanged.
        /// </summary>
        private readonly BackgroundWorker bgwSend = new BackgroundWorker { WorkerReportsProgress = true };

        public ExceptionDialog()
        {
            if (core == null || core.Exception == null)
                throw new DialogInitializationFailedException("Der Dialog kann nicht initialisiert werden: Es wurde kein Core eingerichtet oder keine Exception übergeben.");

            Text = core.ApplicationName + " - Ein Fehler ist aufgetreten";
            Width = 900;
            Height = 600;
            Button btnReport = new Button { Name = "btnReport", Text = "Bericht anzeigen", AutoSize = true };
            Button btnClose = new Button { Text = "Schließen", AutoSize = true, DialogResult = DialogResult.Cancel };
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.AddRange(new Control[] { btnReport, btnSend, btnClose, lblState });
            // Docking is laid out from the last control in the collection to the first. So buttons
            // take the bottom edge first, then txtDescription, then its caption label above it;
            // the top label and the left tree follow, and txtReport (Fill), added first, gets
            // whatever space is left.
            Controls.AddRange(new Control[] { txtReport, tvSystem,
                new Label { Text = "Fehler: " + core.Exception.Message, Dock = DockStyle.Top, AutoSize = true, Padding = new Padding(4) },
                new Label { Text = "Bitte beschreiben Sie, was Sie getan haben, als der Fehler auftrat:", Dock = DockStyle.Bottom, AutoSize = true, Padding = new Padding(4) },
                txtDescription, buttons });
            // Esc triggers btnClose, and its DialogResult.Cancel closes the modal dialog without
            // any click handler.
            CancelButton = btnClose;

            btnReport.Click += (sender, e) => txtReport.Text = ReportGenerator.generateReport(tvSystem, ReportGenerator.ReportFormat.text);
            // The whole text is copied on each change, so the Track always holds the current
            // description when a send starts; et exists by then because CollectData runs in this
            // constructor.
            txtDescription.TextChanged += (sender, e) => core.Track.et.ExceptionDescriptionByUser = txtDescription.Text;
            btnSend.Click += btnSend_Click;
            // The work is only the DataSendingEventArgs constructor, given the worker; it runs on
            // a pool thread, and anything it throws arrives as e.Error in RunWorkerCompleted.
            bgwSend.DoWork += (sender, e) => new DataSendingEventArgs((BackgroundWorker)sender);
            bgwSend.ProgressChanged += bgwSend_ProgressChanged;
            bgwSend.RunWorkerCompleted += bgwSend_RunWorkerCompleted;

            // FillTree reads the OperatingSystem and hardware objects that CollectData assigns, so
            // the two calls must stay in this order.
            CollectData();
            FillTree();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Raised only after the window is visible, not in the constructor, so handlers can
            // work with a live form; the tests drive and close the dialog from here.
            core.OnDialogInitialised(this, new DialogInitialisedEventArgs());
        }

        /// <summary>
        /// Fills the core's Track with the values read from the running machine.
        /// </summary>
        private void CollectData()
        {
            core.OnDataCollecting(this, new DataCollectingEventArgs());
            ExceptionTrackerTrack track = core.Track;
            ComputerInfo info = new ComputerInfo();
            // One reading of the clock feeds both date and time, so the two fields never disagree
            // across a second or midnight boundary.
            DateTime now = DateTime.Now;

            track.et = new ExceptionTrackerTrack.ExceptionTracker
            {
                date = now.ToShortDateString(),
                time = now.ToLongTimeString(),
                region = RegionInfo.CurrentRegion.DisplayName,
                etversion = typeof(ExceptionDialog).Assembly.GetName().Version.ToString()
            };
            // A process that ends while the list is read has no name any more and is left out.
            track.Prozesse = new List<string>();
            foreach (Process process in Process.GetProcesses())
            {
                try { track.Prozesse.Add(process.ProcessName); }
                catch (InvalidOperationException) { }
            }
            // Only the full names are kept, taken from the assemblies loaded at this moment.
            track.Assemblies = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.FullName).ToList();
            // TickCount is a signed millisecond count that turns negative after about 24.9 days.
            // The uint cast reads it as unsigned, so -1 becomes 4294967295 ms, about 49.7 days.
            // Integer division drops the milliseconds: 90061500 ms gives 90061 s, shown as
            // "1.01:01:01".
            track.OperatingSystem = new ExceptionTrackerTrack.Betriebssystem
            {
                Name = info.OSFullName,
                Version = Environment.OSVersion.Version.ToString(),
                ServicePack = Environment.OSVersion.ServicePack,
                Plattform = info.OSPlatform,
                Uptime = TimeSpan.FromSeconds((uint)Environment.TickCount / 1000).ToString(),
                Bootmodus = SystemInformation.BootMode.ToString(),
                CurrentUser = Environment.UserName,
                ComputerName = Environment.MachineName
            };
            // Core count is Environment.ProcessorCount and the bitness is the operating system's,
            // not the process's. Memory is integer-divided by 1048576 bytes, so 8589934592 bytes
            // gives "8192 MB" and any remainder is cut off.
            track.hardware = new ExceptionTrackerTrack.Hardware
            {
                Prozessor = Environment.ProcessorCount + " Kerne, " + (Environment.Is64BitOperatingSystem ? "64 Bit" : "32 Bit"),
                TotalPhysicalMemory = info.TotalPhysicalMemory / 1048576 + " MB",
                FreePhysicalMemory = info.AvailablePhysicalMemory / 1048576 + " MB"
            };
            core.OnDataCollected(this, new DataCollectedEventArgs());
        }

        /// <summary>
        /// The layout that ReportGenerator walks: System, then Betriebssystem and Machine, each
        /// with one node that holds the "Name = Value" entries.
        /// </summary>
        private void FillTree()
        {
            ExceptionTrackerTrack.Betriebssystem os = core.Track.OperatingSystem;
            ExceptionTrackerTrack.Hardware hw = core.Track.hardware;
            // The shape is fixed: Nodes[0] is System, its Nodes[0] is Betriebssystem, then the
            // os.Name node, whose child at index 5 is the Uptime entry; the tests index into
            // exactly this path. A null value still yields an entry such as "ServicePack = ",
            // because concatenation treats null as empty.
            tvSystem.Nodes.Add(Node("System",
                Node("Betriebssystem", Node(os.Name,
                    Node("Name = " + os.Name), Node("Version = " + os.Version), Node("ServicePack = " + os.ServicePack),
                    Node("Plattform = " + os.Plattform), Node("Uptime = " + os.Uptime), Node("Bootmodus = " + os.Bootmodus),
                    Node("CurrentUser = " + os.CurrentUser), Node("ComputerName = " + os.ComputerName))),
                Node("Machine", Node(os.ComputerName,
                    Node("Prozessor = " + hw.Prozessor), Node("TotalPhysicalMemory = " + hw.TotalPhysicalMemory),
                    Node("FreePhysicalMemory = " + hw.FreePhysicalMemory)))));
            tvSystem.ExpandAll();
        }

        private static TreeNode Node(string text, params TreeNode[] children)
        {
            // Every node starts checked, so an untouched tree puts all entries into the report.
            return new TreeNode(text, children) { Checked = true };
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            // The field is static, so the tree of the dialog that sent last is the one the sending
            // code sees; it is set before the event so handlers see it too.
            DataSendingEventArgs.tv = tvSystem;
            core.OnDataSending(this, new DataSendingEventArgs());
            // The button stays off until RunWorkerCompleted, because a second RunWorkerAsync on a
            // busy worker throws InvalidOperationException.
            btnSend.Enabled = false;
            lblState.Text = "Der Bericht wird gesendet ...";
            bgwSend.RunWorkerAsync();
        }

        private void bgwSend_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // UserState must be a boxed SendState, or this cast throws. The handler runs on the UI
            // thread, so the label can be set directly.
            DataSendingEventArgs.SendState state = (DataSendingEventArgs.SendState)e.UserState;
            core.OnDataSent(this, new DataSentEventArgs(state));
            lblState.Text = "Sendestatus: " + state;
        }

        private void bgwSend_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // On success the label keeps the last state from ProgressChanged. Either way the
            // button is enabled again, so the user can retry.
            if (e.Error != null)
                lblState.Text = "Senden fehlgeschlagen: " + e.Error.Message;
            btnSend.Enabled = true;
        }
    }
}
