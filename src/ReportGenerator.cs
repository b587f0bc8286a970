/*
 * Builds the error report, as plain text or as XML, from several sources: the exception held by
 * ExceptionTrackerDialogCore.InternalCore, the collected assembly and process lists, and the
 * entries a user has checked in a tree view. generateReport first writes a header that contains
 * placeholders such as {application} and {hardware}. It then builds each section as a string and
 * substitutes it into the header with StringBuilder.Replace. All working state lives in static
 * fields that each call resets or overwrites, so one report is built at a time, and the section
 * methods rely on treeview and format being set first. EscapeXmlString turns markup characters and
 * German umlauts into entities for the XML form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace ExceptionTrackerDialog
{
    public class ReportGenerator
    {
        /// <summary>
        /// Shared buffer for the report; it is emptied at the start of every generateReport call.
        /// </summary>
        private static StringBuilder output = new StringBuilder();
        private static TreeView treeview = new TreeView();
        private static ReportFormat format;
        /// <summary>
        /// Stays 0: GetException receives it by value and counts inner exceptions in its own
        /// parameter.
        /// </summary>
        private static int i = 0;
        /// <summary>
        /// The exception section is collected here because GetException recurses and appends to it;
        /// the result is substituted into the output afterwards.
        /// </summary>
        private static string exceptionString = string.Empty;

        private static DialogCore.ExceptionTrackerTrack Track { get; set; }

        /// <summary>
        /// Chooses between the two layouts; every section method branches on the static format
        /// field set from it.
        /// </summary>
        public enum ReportFormat
        {
            text,
            xml
        }

        /// <summary>
        /// Stores the track in the static Track property, so the last construction holds for every
        /// instance; generateReport itself is static and reads InternalCore.Track.
        /// </summary>
        public ReportGenerator(DialogCore.ExceptionTrackerTrack track)
        {
            Track = track;
        }

        public static string generateReport(TreeView treeview, ReportFormat format)
        {
            // Setting Length to 0 empties the shared builder, so text from an earlier report does
            // not remain.
            output.Length = 0;
            exceptionString = string.Empty;
            ReportGenerator.treeview = treeview;
            ReportGenerator.format = format;

            if (format == ReportFormat.text)
            {
                generateTxtHeaderSection();
            }
            else { generateXmlHeaderSection(); }
            // The exception section must be built before the {exception} replacement below,
            // because that replacement inserts exceptionString.
            generateExceptionSection();
            // Each placeholder appears once in either header, so each Replace inserts one section.
            // In text format, for example, {application} becomes a "Programm:" line with the
            // application name and a "Version:" line.
            output.Replace("{application}", generateApplicationSection());
            output.Replace("{exception}", exceptionString);
            output.Replace("{assemblies}", generateAssembliesSection());
            output.Replace("{prozesse}", generateProzesseSection());
            output.Replace("{machine}", generateMachineSection());
            output.Replace("{betriebssystem}", generateBetriebssystemSection());
            output.Replace("{hardware}", generateHardwareSection());

            if (format == ReportFormat.xml)
            {
                EscapeXmlString(ExceptionTrackerDialogCore.InternalCore.Track.et.ExceptionDescriptionByUser);
            }

            return output.ToString();
        }

        /// <summary>
        /// Writes the XML declaration and the etreport root with its et block of date, time,
        /// region, version and the user's description. The section placeholders follow, each on its
        /// own line, before the closing root tag.
        /// </summary>
        private static void generateXmlHeaderSection()
        {
            output.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            output.Append("<etreport xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">");
            output.Append("<et>");
            // Date, time, region and version are inserted as they are; only the user's description
            // passes through EscapeXmlString.
            output.Append(string.Format("<date>{0}</date>",ExceptionTrackerDialogCore.InternalCore.Track.et.date) + Environment.NewLine );
            output.Append(string.Format("<time>{0}</time>", ExceptionTrackerDialogCore.InternalCore.Track.et.time) + Environment.NewLine);
            output.Append(string.Format("<region>{0}</region>", ExceptionTrackerDialogCore.InternalCore.Track.et.region) + Environment.NewLine);
            output.Append(string.Format("<etversion>{0}</etversion>", ExceptionTrackerDialogCore.InternalCore.Track.et.etversion) + Environment.NewLine);
            output.Append(string.Format("<ExceptionDescriptionByUser>{0}</ExceptionDescriptionByUser>", EscapeXmlString(ExceptionTrackerDialogCore.InternalCore.Track.et.ExceptionDescriptionByUser)) + Environment.NewLine);
            output.Append("</et>");
            // The placeholders sit inside etreport, so the later Replace calls put every section
            // within the root element.
            output.AppendLine("{application}"); 
            output.AppendLine("{exception}");
            output.AppendLine("{assemblies}"); 
            output.AppendLine("{prozesse}");
            output.AppendLine("{machine}"); 
            output.AppendLine("{betriebssystem}"); 
            output.AppendLine("{hardware}");
            output.Append("</etreport>");
        }

        /// <summary>
        /// Text counterpart of the XML header: the same five header values with German labels, then
        /// one banner per section, each followed by its placeholder.
        /// </summary>
        private static void generateTxtHeaderSection()
        {
            // AppendLine adds one more line break after the two appended here, which leaves blank
            // lines below the title.
            output.AppendLine("ExceptionTracker.NET Report" + Environment.NewLine + Environment.NewLine); 
            output.Append(string.Format("Datum: {0}", ExceptionTrackerDialogCore.InternalCore.Track.et.date) + Environment.NewLine);
            output.Append(string.Format("Zeit: {0}", ExceptionTrackerDialogCore.InternalCore.Track.et.time) + Environment.NewLine);
            output.Append(string.Format("Region: {0}", ExceptionTrackerDialogCore.InternalCore.Track.et.region) + Environment.NewLine);
            output.Append(string.Format("ExceptionTrackerDialog Version: {0}", ExceptionTrackerDialogCore.InternalCore.Track.et.etversion) + Environment.NewLine);
            // The text form writes the user's description unescaped.
            output.Append(string.Format("Fehlerbeschreibung des Users: {0}", ExceptionTrackerDialogCore.InternalCore.Track.et.ExceptionDescriptionByUser) + Environment.NewLine);
            output.Append(Environment.NewLine);
            output.AppendLine("======");
            output.AppendLine("APPLICATION");
            output.AppendLine("======");
            output.AppendLine("{application}"); 
            output.Append(Environment.NewLine);
            output.AppendLine("======");
            output.AppendLine("EXCEPTION");
            output.AppendLine("======");
            output.AppendLine("{exception}"); 
            output.Append(Environment.NewLine);
            output.AppendLine("======");
            output.AppendLine("ASSEMBLIES");
            output.AppendLine("======");
            output.AppendLine("{assemblies}"); 
            output.Append(Environment.NewLine);
            output.AppendLine("======");
            output.AppendLine("PROZESSE");
            output.AppendLine("======");
            output.AppendLine("{prozesse}");
            output.Append(Environment.NewLine);
            output.AppendLine("======");
            output.AppendLine("MACHINE");
            output.AppendLine("======");
            output.AppendLine("{machine}");
            output.Append(Environment.NewLine);
            output.AppendLine("======");
            output.AppendLine("BETRIEBSSYSTEM");
            output.AppendLine("======");
            output.AppendLine("{betriebssystem}"); 
            output.Append(Environment.NewLine);
            output.AppendLine("======");
            output.AppendLine("HARDWARE");
            output.AppendLine("======");
            output.AppendLine("{hardware}"); 
            output.Append(Environment.NewLine);
        }

        /// <summary>
        /// In XML format the &lt;exceptions&gt; wrapper is written around the exception blocks.
        /// </summary>
        private static void generateExceptionSection()
        {
            if (format == ReportFormat.xml)
            {
                exceptionString += "<exceptions>";
            }
            // Starts the recursion at the top-level exception; the static i, always 0, is the
            // starting count for inner exceptions.
            GetException(ExceptionTrackerDialogCore.InternalCore.Exception, true,i);
            if (format == ReportFormat.xml)
            {
                exceptionString += "</exceptions>";
            }
        }

        /// <summary>
        /// Appends one block per exception to exceptionString, then recurses into InnerException,
        /// so the chain is written outermost first. The top level gets no number, while every inner
        /// level increments its own copy of i and passes it on. A chain of three therefore yields
        /// top level, inner exception 1 and inner exception 2. In XML each block is a separate ex
        /// element inside exceptions.
        /// </summary>
        private static void GetException(Exception ex, bool isTopLevel, int i)
        {
            if (format == ReportFormat.xml)
            {
                exceptionString += "<ex>";
            }

            if (isTopLevel)
            {
                if (format == ReportFormat.xml)
                {
                    exceptionString += "<level>exception top level</level>" + Environment.NewLine;
                }
                else
                {
                    exceptionString += "EXCEPTION TOP LEVEL:" + Environment.NewLine;
                }
            }
            else
            {
                i++;
                if (format == ReportFormat.xml)
                {
                    exceptionString += "<level>inner exception " + i + "</level>" + Environment.NewLine;
                }
                else
                {
                    exceptionString += "EXCEPTION INNER EXCEPTION " + i + ":" + Environment.NewLine;   
                }
            }

            if (format == ReportFormat.xml)
            {
                // ToString on the Type gives the full type name, including its namespace.
                exceptionString += "<type>" + ex.GetType().ToString() + "</type>" + Environment.NewLine;
            }
            else
            {
                exceptionString += "Typ: " + ex.GetType().ToString() + Environment.NewLine;   
            }
            

            // Only the top-level exception reports its TargetSite; inner ones print "-".
            // TargetSite is null on an exception that was never thrown, and then the name is empty.
            if (isTopLevel)
            {
                if (format == ReportFormat.xml)
                {
                    exceptionString += "<targetsite>" + EscapeXmlString(ex.TargetSite?.Name) + "</targetsite>" + Environment.NewLine;   
                }
                else
                {
                    exceptionString += "Target Site/Method: " + EscapeXmlString(ex.TargetSite?.Name) + Environment.NewLine;   
                }
            }
            else if (format == ReportFormat.xml)
            {
                exceptionString += "<targetsite>-</targetsite>" + Environment.NewLine;
            }
            else
            {
                exceptionString += "Target Site/Method: -" + Environment.NewLine;   
            }
                
            if (format == ReportFormat.xml)
            {
                // In XML the message and the stack trace are escaped; the text form writes them
                // unchanged.
                exceptionString += "<message>" + EscapeXmlString(ex.Message) + "</message>" + Environment.NewLine;
            }
            else
            {
                exceptionString += "Message: " + ex.Message + Environment.NewLine;   
            }
            

            if (format == ReportFormat.xml)
            {
                exceptionString += "<stacktrace>" + EscapeXmlString(ex.StackTrace) + "</stacktrace>" + Environment.NewLine;
            }
            else
            {
                exceptionString += "Stack Trace: " + ex.StackTrace + Environment.NewLine;   
            }
            

            if (format == ReportFormat.xml)
            {
                exceptionString += "</ex>";
            }
            
            // The recursion ends at the innermost exception, whose InnerException is null.
            if (ex.InnerException != null)
            {
                GetException(ex.InnerException, false,i);
            }
        }
        

        /// <summary>
        /// Lists each collected assembly name, one per line, wrapped in assemblies and assembly
        /// elements for XML. An empty list yields only the wrapper tags in XML and an empty string
        /// in text.
        /// </summary>
        private static string generateAssembliesSection()
        {
            string assemblies = string.Empty;
            if (format == ReportFormat.xml)
            {
                assemblies += "<assemblies>";
            }
            
            foreach (string item in ExceptionTrackerDialogCore.InternalCore.Track.Assemblies)
            {
                if (format == ReportFormat.xml)
                {
                    assemblies += "<assembly>" + EscapeXmlString(item) + "</assembly>" + Environment.NewLine;
                }
                else
                {
                    assemblies += item + Environment.NewLine;   
                }
                
            }
            
            if (format == ReportFormat.xml)
            {
                assemblies += "</assemblies>";
            }
            return assemblies;
        }

        /// <summary>
        /// Same pattern as the assembly list, for the collected process entries under prozesse and
        /// process elements.
        /// </summary>
        private static string generateProzesseSection()
        {
            string prozesse = string.Empty;
            if (format == ReportFormat.xml)
            {
                prozesse += "<prozesse>";
            }
            
            foreach (string item in ExceptionTrackerDialogCore.InternalCore.Track.Prozesse)
            {
                if (format == ReportFormat.xml)
                {
                    prozesse += "<process>" + EscapeXmlString(item) + "</process>" + Environment.NewLine;
                }
                else
                {
                    prozesse += item + Environment.NewLine;   
                }
                
            }
            
            if (format == ReportFormat.xml)
            {
                prozesse += "</prozesse>";
            }
            return prozesse;
        }

        #region System
        /// <summary>
        /// Reads the operating-system entries from the tree, and only checked ones are written. The
        /// tree needs a top node with the text "System" whose first child is "Betriebssystem"; the
        /// entries are the children of that child's first child. With no such top node the result
        /// is empty, even in XML.
        /// </summary>
        private static string generateBetriebssystemSection()
        {
            string opsystem = string.Empty;

            // Every top node named "System" is processed, so two such nodes would add their
            // entries twice.
            foreach (TreeNode item in treeview.Nodes)
            {
                if (item.Text == "System")
                {
                    // Nodes[0] throws if System has no child; the text check then decides whether
                    // anything is written.
                    if (item.Nodes[0].Text == "Betriebssystem")
                    {
                        if (format == ReportFormat.xml)
                        {
                            opsystem += "<os>";
                            opsystem += "<col>";
                        }
                        foreach (TreeNode subitem in item.Nodes[0].Nodes[0].Nodes)
                        {
                            if (subitem.Checked)
                            {
                                if (format == ReportFormat.xml)
                                {
                                    // Each entry is split at '='. The trimmed part before the
                                    // first '=' becomes item, and the part up to any second '='
                                    // becomes value, so "Name = Windows" gives item Name and value
                                    // Windows. An entry without '=' has no second part, and the
                                    // index throws.
                                    opsystem += string.Format("<item>{0}</item><value>{1}</value>", EscapeXmlString(subitem.Text.Split('=')[0].Trim()), EscapeXmlString(subitem.Text.Split('=')[1].Trim())) + Environment.NewLine;
                                }
                                else
                                {
                                    // The text form keeps the entry text as it is, including the
                                    // '='.
                                    opsystem += string.Format("{0}", subitem.Text) + Environment.NewLine;
                                }
                            }
                        }
                        if (format == ReportFormat.xml)
                        {
                            opsystem += "</col>";
                            opsystem += "</os>"; 
                        }
                    }
                }
            }

            return opsystem;
        }

        /// <summary>
        /// Picks the processor and memory entries from the tree's Machine node, which is System's
        /// second child, using the same layout as the operating-system section.
        /// </summary>
        private static string generateHardwareSection()
        {
            string hardware = string.Empty;

            foreach (TreeNode item in treeview.Nodes)
            {
                if (item.Text == "System")
                {
                    // Nodes[1] requires System to have at least two children; a tree with only the
                    // Betriebssystem branch makes this index throw.
                    if (item.Nodes[1].Text == "Machine")
                    {
                        if (format == ReportFormat.xml)
                        {
                            hardware += "<hardware>";
                            hardware += "<col>";
                        }
                        foreach (TreeNode hard in item.Nodes[1].Nodes[0].Nodes)
                        {
                            // Matching is a case-insensitive substring search, so any checked
                            // entry whose text contains "prozessor" or "memory" in any case is
                            // taken.
                            if (hard.Text.ToLower().Contains("prozessor") || hard.Text.ToLower().Contains("memory"))
                            {
                                if (hard.Checked)
                                {
                                    if (format == ReportFormat.xml)
                                    {
                                        hardware += string.Format("<item>{0}</item><value>{1}</value>", EscapeXmlString(hard.Text.Split('=')[0].Trim()), EscapeXmlString(hard.Text.Split('=')[1].Trim())) + Environment.NewLine;
                                    }
                                    else
                                    {
                                        hardware += string.Format("{0}", hard.Text) + Environment.NewLine; 
                                    }
                                }
                            }
                        }
                        if (format == ReportFormat.xml)
                        {
                            hardware += "</col>";
                            hardware += "</hardware>"; 
                        }
                    }
                }
            }

            return hardware;
        }

        /// <summary>
        /// Computer and user names come first, escaped in XML, followed by every checked entry under
        /// Machine, including the processor and memory entries also shown in Hardware. The XML tags
        /// are written even when no "System" node exists.
        /// </summary>
        private static string generateMachineSection()
        {
            string machine = string.Empty;
            if (format == ReportFormat.xml)
            {
                machine += "<machine>";
                machine += "<computername>" + EscapeXmlString(ExceptionTrackerDialogCore.InternalCore.Track.OperatingSystem.ComputerName) + "</computername>" + Environment.NewLine;
                machine += "<user>" + EscapeXmlString(ExceptionTrackerDialogCore.InternalCore.Track.OperatingSystem.CurrentUser) + "</user>" + Environment.NewLine;
                machine += "<col>";
            }
            else
            {
                machine += "Computer: " + ExceptionTrackerDialogCore.InternalCore.Track.OperatingSystem.ComputerName + Environment.NewLine;
                machine += "Benutzer: " + ExceptionTrackerDialogCore.InternalCore.Track.OperatingSystem.CurrentUser + Environment.NewLine;   
            }

            foreach (TreeNode item in treeview.Nodes)
            {
                if (item.Text == "System")
                {
                    if (item.Nodes[1].Text == "Machine")
                    {
                        foreach (TreeNode subitem in item.Nodes[1].Nodes[0].Nodes)
                        {
                            if (subitem.Checked)
                            {
                                if (format == ReportFormat.xml)
                                {
                                    machine += string.Format("<item>{0}</item><value>{1}</value>", EscapeXmlString(subitem.Text.Split('=')[0].Trim()), EscapeXmlString(subitem.Text.Split('=')[1].Trim())) + Environment.NewLine;   
                                }
                                else
                                {
                                    machine += string.Format("{0}", subitem.Text) + Environment.NewLine;
                                }
                            }
                        }
                    }
                }
            }
            if (format == ReportFormat.xml)
            {
                machine += "</col>";
                machine += "</machine>";
            }

            return machine;
        }
        #endregion

        /// <summary>
        /// Name and version are escaped in the XML.
        /// </summary>
        private static string generateApplicationSection()
        {
            string application = string.Empty;
            if (format == ReportFormat.xml)
            {
                application += "<app><programm>" + EscapeXmlString(ExceptionTrackerDialogCore.InternalCore.ApplicationName) + "</programm><version>" + EscapeXmlString(ExceptionTrackerDialogCore.InternalCore.ApplicationVersion) + "</version></app>";
            }
            else
            {
                application += "Programm: " + ExceptionTrackerDialogCore.InternalCore.ApplicationName + Environment.NewLine;
                application += "Version: " + ExceptionTrackerDialogCore.InternalCore.ApplicationVersion + Environment.NewLine;   
            }
            
            
            return application;
        }

        /// <summary>
        /// Returns an empty string for null or empty input, so callers can pass values such as a
        /// missing TargetSite name or stack trace without a null check.
        /// </summary>
        private static string EscapeXmlString(string input)
        {
            string output = string.Empty;
            if (!string.IsNullOrEmpty(input))
            {
                // Ampersands are replaced first. If this ran later, the entities added by the
                // following lines would be escaped again, so "<" would end up as "&amp;lt;".
                input = input.Replace("&", "&amp;");
                input = input.Replace("'", "&apos;");
                input = input.Replace("<", "&lt;");
                input = input.Replace(">", "&gt;");
                input = input.Replace("\"", "&quot;");
                // Umlauts and ß become numeric character references, e.g. "Ä" becomes "&#196;", so
                // the report holds them as plain ASCII.
                input = input.Replace("Ä", "&#196;");
                input = input.Replace("Ö", "&#214;");
                input = input.Replace("Ü", "&#220;");
                input = input.Replace("ä", "&#228;");
                input = input.Replace("ö", "&#246;");
                input = input.Replace("ü", "&#252;");
                input = input.Replace("ß", "&#223;");
                output = input;
            }
            

            return output;
        }
    }
}
