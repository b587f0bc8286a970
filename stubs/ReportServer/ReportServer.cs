// Stand-in for the report server that ExceptionTrackerDialog posts its reports to, for trying the
// dialog on this machine: an HttpListener on a loopback address that checks the posted fields
// apikey and report, saves a valid report as a file and answers <response><code>N</code></response>.
// Start: mono ReportServer.exe ADDRESS PORT APIKEY APPLICATIONNAME FOLDER
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace ReportServer
{
    public static class ReportServer
    {
        public static void Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.WriteLine("Aufruf: ReportServer.exe ADRESSE PORT APIKEY ANWENDUNGSNAME ORDNER");
                return;
            }
            Start(args[0], int.Parse(args[1]), args[2], args[3], args[4]);
            Console.WriteLine("Report-Server läuft auf http://{0}:{1}/", args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Answers requests on a background thread until the returned listener is closed.
        /// </summary>
        public static HttpListener Start(string address, int port, string apiKey, string application, string folder)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://{0}:{1}/", address, port));
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    byte[] reply = Encoding.UTF8.GetBytes("<response><code>" + Check(context.Request, apiKey, application, folder) + "</code></response>");
                    context.Response.ContentType = "text/xml; charset=utf-8";
                    context.Response.OutputStream.Write(reply, 0, reply.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private static int Check(HttpListenerRequest request, string apiKey, string application, string folder)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            using (StreamReader reader = new StreamReader(request.InputStream))
            {
                foreach (string pair in reader.ReadToEnd().Split('&'))
                {
                    int split = pair.IndexOf('=');
                    if (split > 0)
                        fields[WebUtility.UrlDecode(pair.Substring(0, split))] = WebUtility.UrlDecode(pair.Substring(split + 1));
                }
            }
            string key, report;
            if (request.HttpMethod != "POST" || !fields.TryGetValue("apikey", out key) || !fields.TryGetValue("report", out report))
                return -3;
            if (key != apiKey)
                return -1;

            XmlDocument document = new XmlDocument { XmlResolver = null };
            try { document.LoadXml(report); }
            catch (XmlException) { return -11; }
            XmlNode programm = document.SelectSingleNode("/etreport/app/programm");
            if (programm == null || programm.InnerText != application)
                return -2;

            try { File.WriteAllText(Path.Combine(folder, "report-" + DateTime.Now.ToString("yyyyMMdd-HHmmss-fffffff") + ".xml"), report); }
            catch (Exception) { return -12; }
            return 12;
        }
    }
}
