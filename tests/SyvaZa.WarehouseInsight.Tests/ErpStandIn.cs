using System;
using System.Diagnostics;
using System.IO;

namespace SyvaZa.WarehouseInsight.Tests
{
    /// <summary>
    /// The ERP stand-in (stubs/ErpServer) run as a process on a free loopback port, answering from
    /// a data folder of its own that the test fills with reply files.
    /// </summary>
    internal sealed class ErpStandIn : IDisposable
    {
        private readonly Process _process;

        public ErpStandIn()
        {
            Folder = NewFolder("erp");
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, "ErpServer.exe") + "\" 0 \"" + Folder + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            _process = Process.Start(start);
            UrlBase = _process.StandardOutput.ReadLine() ?? throw new InvalidOperationException("The ERP stand-in did not start.");
        }

        public static string BinFolder
        {
            get { return Path.GetDirectoryName(new Uri(typeof(ErpStandIn).Assembly.CodeBase).LocalPath); }
        }

        public string Folder { get; }

        public string UrlBase { get; }

        /// <summary>
        /// The on-premise endpoint, as a configuration barcode names it.
        /// </summary>
        public string WebService
        {
            get { return UrlBase + "EventManager.asmx"; }
        }

        /// <summary>
        /// Every call so far: the event id, then key=value for each parameter.
        /// </summary>
        public string[] Requests
        {
            get
            {
                string log = Path.Combine(Folder, "requests.log");
                return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
            }
        }

        /// <summary>
        /// A temporary folder outside the work tree.
        /// </summary>
        public static string NewFolder(string name)
        {
            string folder = Path.Combine(Path.GetTempPath(), "whi-tests", name + "-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The configuration barcode that points a device at this ERP: config WH1, company CRONUS,
        /// user sign-in.
        /// </summary>
        public string ConfigBarcode()
        {
            return "%config%<ANY><OPTION key=\"config_id\" value=\"WH1\" /><OPTION key=\"company\" value=\"CRONUS\" />"
                + "<OPTION key=\"webservice\" value=\"" + WebService + "\" /><OPTION key=\"login_mode\" value=\"1\" /></ANY>";
        }

        /// <summary>
        /// Starts from the sample replies that ship beside the stand-in.
        /// </summary>
        public void UseSampleData()
        {
            foreach (string file in Directory.GetFiles(Path.Combine(BinFolder, "sample-data")))
            {
                File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)), true);
            }
        }

        public void Reply(int eventId, string xml)
        {
            File.WriteAllText(Path.Combine(Folder, eventId + ".xml"), xml);
        }

        /// <summary>
        /// The reply to event eventId when the call has the parameter key=value.
        /// </summary>
        public void Reply(int eventId, string key, string value, string xml)
        {
            File.WriteAllText(Path.Combine(Folder, eventId + "." + key + "=" + value + ".xml"), xml);
        }

        public void Dispose()
        {
            if (!_process.HasExited)
            {
                _process.Kill();
                _process.WaitForExit();
            }
            _process.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
