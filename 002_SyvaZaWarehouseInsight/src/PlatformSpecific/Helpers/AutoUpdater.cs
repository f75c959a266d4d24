/*
 * Decides whether a newer Android build is available and fetches it, either from the back end in
 * base64 chunks or by handing a URL to the device. CheckUpdateAvailable requests version XML,
 * ParseVersionXML fills the version and size properties, and CompareVersions sets UpdateRequired
 * by comparing the installed version with the ANDROID version. DownloadLatestVersion picks its
 * route by DownloadURL. When DownloadURL is empty, chunks are appended to the local update file
 * and InstallDownloadedVersion opens that file; otherwise the unescaped URL is opened on the
 * device. The instance is a lazily created singleton, so these properties persist between calls.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
    public class AutoUpdater
    {
        // Singleton components
        private static AutoUpdater _instance;

        // Private functional components
        private Version ExtensionVersion { get; set; }
        private Version ConfiguredVersion { get; set; }
        private Version DeviceVersion { get; set; }
        /// <summary>
        /// Stays null until a version reply with a root element is parsed; CompareVersions treats
        /// null as no update.
        /// </summary>
        public Version DownloadVersion { get; set; }

        public bool UpdateRequired { get; set; }
        public string DownloadURL { get; set; } = "";
        /// <summary>
        /// Expected size in bytes of the update, read from the SIZE element. It only sets the size
        /// of the progress steps; the download itself stops on an empty chunk.
        /// </summary>
        public long FileSize { get; set; }
        readonly string update_file_name = "whi_update.apk";

        #region Class Lifecylce Methods ................................................

        private AutoUpdater()
        {
            // Read once from the platform's cached version string when the singleton is built;
            // System.Version throws if that string is not two to four numeric parts.
            DeviceVersion = new Version(CommonAndroidFunctions.GetCachedVersion());
        }

        public static AutoUpdater Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new AutoUpdater();
                }

                return _instance;
            }
        }

        #endregion

        #region Update Detection

        public async Task<bool> CheckUpdateAvailable()
        {
            var parameters = new Dictionary<string, object>
            {
              { "file_type", 1}
            };

            string result = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getVersionInfo, parameters);
            CommonFunctions.CheckError(result, true);
            ParseVersionXML(result);
            CompareVersions();

            return UpdateRequired;
        }

        void ParseVersionXML(string xml)
        {
            if (!string.IsNullOrEmpty(xml))
            {
                XDocument doc = XDocument.Parse(xml);
                if (doc.Root != null)
                {
                    XElement e = doc.Root.Element("EXTENSION");
                    if (e != null && !string.IsNullOrEmpty(e.Value) && !e.Value.Equals(
                        "x.x.x.x", StringComparison.CurrentCultureIgnoreCase) )
                    {
                        ExtensionVersion = new Version(e.Value);
                    }
                    else
                    {
                        ExtensionVersion = new Version("0.0.0.0");
                    }
                    e = doc.Root.Element("CONFIGURED");
                    if (e != null && !string.IsNullOrEmpty(e.Value))
                    {
                        ConfiguredVersion = new Version(e.Value);
                    }
                    else
                    {
                        ConfiguredVersion = new Version("0.0.0.0");
                    }
                    e = doc.Root.Element("ANDROID");
                    if (e != null && !string.IsNullOrEmpty(e.Value))
                    {
                        DownloadVersion = new Version(e.Value);
                    }
                    else
                    {
                        DownloadVersion = new Version("0.0.0.0");
                    }
                    e = doc.Root.Element("SIZE");
                    if (e != null && !string.IsNullOrEmpty(e.Value))
                    {
                        // Int64.Parse throws on non-numeric text, and that exception propagates
                        // out of CheckUpdateAvailable.
                        FileSize = Int64.Parse(e.Value);
                    }
                    else
                    {
                        FileSize = 0;
                    }
                }
            }
        }

        void CompareVersions()
        {
            if (DownloadVersion == null)
            {
                this.UpdateRequired = false;
                return;
            }

            int result = this.DeviceVersion.CompareTo(this.DownloadVersion);
            if (result == 0 || result > 0)
            {
                this.UpdateRequired = false;
            }
            else
            {
                this.UpdateRequired = true;
            }
        }

        #endregion

        #region Installing the Update

        public void InstallDownloadedVersion()
        {
           // The downloaded file is opened only on the chunked route; when DownloadURL is set, the
           // URL was handed to the device and nothing happens here.
           if (string.IsNullOrEmpty(DownloadURL))
            {
                DependencyService.Get<IIntents>().OpenFile(this.update_file_name);
            }
        }
        #endregion

        #region Download the Update

        public async Task DownloadLatestVersion(ProgressBar bar)
        {
            if (string.IsNullOrEmpty(DownloadURL))
            {
                await DownloadLatestVersionNAV(bar);
            } else
            {
                // DownloadURL is unescaped before the Uri is built; a malformed result throws
                // UriFormatException here.
                var uri = new Uri(System.Uri.UnescapeDataString(DownloadURL));
                DownloadLatestVersionURL(uri);
            }
        }

        public void DownloadLatestVersionURL(Uri uri)
        {
            Device.OpenUri(uri);
        }

        public async Task DownloadLatestVersionNAV(ProgressBar bar)
        {
            long CHUNK_SIZE = 2000000;
            // Integer division sets the progress steps. A 5,000,000-byte file gives 2 chunks and a
            // step of 0.5, so the third request would reach 1.5 and is clamped to 1. Files under
            // 2,000,000 bytes give 0 chunks, leaving the step at 1 so the first request fills the
            // bar.
            long totalChunks = (FileSize / CHUNK_SIZE);
            double progressIncrement = 1;

            if (totalChunks > 0)
            {
                progressIncrement = 1d / totalChunks;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)
            {
                {"chunksize", CHUNK_SIZE},
                {"file_type", (int)1}
            };

            try
            {
                // Writes empty text to the update file before the loop; the chunks below are then
                // appended to it in offset order.
                FileManager.Instance.SaveTextToFile(update_file_name, "");
                bool keepGoing = true;
                int offset = 0;
                while (keepGoing)
                {
                    // The offset is a chunk index, not a byte position: it rises by one per
                    // request, alongside the fixed chunksize parameter.
                    parameters["offset"] = offset;

                    string result = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getLatestVersion, parameters);
                    CommonFunctions.CheckError(result, true);

                    // An empty reply ends the loop, but the bar is still advanced once more for
                    // that final request.
                    if (string.IsNullOrEmpty(result))
                    {
                        keepGoing = false;
                    }
                    else
                    {
                        var data = Convert.FromBase64String(result);
                        await FileManager.Instance.AppendBytesToFile(update_file_name, data);
                    }

                    offset++;
                    double v = (offset * progressIncrement);
                    if (v > 1)
                    {
                        v = 1;
                    }

                    await bar.ProgressTo(v, 250, Easing.Linear);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including invalid base64 in a chunk, is reported here and not
                // rethrown, so the caller's await completes normally with whatever was appended so
                // far.
                WMDMExceptionHandle.ShowErrorMessage(null, "Error downloading latest version.", ex);
            }
        }
        #endregion
    }
}
