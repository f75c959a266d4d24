/*
 * Keeps the offline application definitions and the entries users record for them while offline,
 * backed by two XML files. Definitions arrive as XML either from NAV or from the saved copy.
 * ParseOfflineApplications turns each APPLICATION element into an OfflineApplicationHeader with
 * its fields, stores it by lower-cased code and rewrites offlinedocuments.xml. Entries live in a
 * separate tree, DATA/APP/USER/ENTRIES/ENTRY/FIELD. That tree is held in _offlineData and written
 * whole to offlineappdata.xml after each change. SendEntries flattens a DataTable of entries into
 * a context for the application's event, and once the call is accepted it deletes the stored
 * entries for that application and user.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class OfflineApplicationManager
    {
        /// <summary>
        /// One shared instance is handed out through Instance; the constructor is private.
        /// </summary>
        private static OfflineApplicationManager _instance;

        /// <summary>
        /// Definitions by code. The comparer ignores case and keys are also lower-cased on insert
        /// and lookup, so "pick" and "PICK" name the same application. Every load clears it first.
        /// </summary>
        private Dictionary<string, OfflineApplicationHeader> Applications;

        /// <summary>
        /// Last XML parsed by ParseOfflineApplications. SaveToFile writes exactly this document, so
        /// it must have been set before SaveToFile runs.
        /// </summary>
        private static XDocument _offlineDocument;

        /// <summary>
        /// Entries tree rooted at DATA. It stays null until ReadFileEntriesDataAsync runs, and each
        /// read replaces it wholesale.
        /// </summary>
        private static XDocument _offlineData;

        private readonly string _appfileName = "offlinedocuments.xml";
        private readonly string _datafilename = "offlineappdata.xml";

        private OfflineApplicationManager()
        {
            Applications = new Dictionary<string, OfflineApplicationHeader>(StringComparer.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Creates the instance on first access and returns that same object afterwards.
        /// </summary>
        public static OfflineApplicationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OfflineApplicationManager();
                }

                return _instance;
            }
        }

        public void ClearOfflineApps()
        {
            Applications.Clear();
        }

        /// <summary>
        /// Clears first, so if the request, CheckError or the parse throws, no definitions are left
        /// in memory. On success the response also replaces the saved file.
        /// </summary>
        public async Task LoadOfflineApplicationsFromNAV(IFileManagement fileManagement)
        {
            App.Logger.Trace("Start OfflineManager::LoadOfflineApplicationsFromNAV");
            ClearOfflineApps();
            
            string responseNav = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getOfflineApplications);
            CommonFunctions.CheckError(responseNav);
            ParseOfflineApplications(fileManagement, responseNav);
            App.Logger.Trace("Stop OfflineManager::LoadOfflineApplicationsFromNAV");
        }

        /// <summary>
        /// Expects APPLICATION elements at any depth, each with a HEADER holding CODE, EVENT_ID,
        /// AUTO_CLOSE, ENTRY_MODE and AUTO_SEND, and FIELD elements carrying every child read
        /// below. .Value is read straight off each Element call, so each child must be present.
        /// Numeric codes are cast directly to the enums.
        /// </summary>
        public void ParseOfflineApplications(IFileManagement fileManagement, string xml)
        {
            App.Logger.Trace("Start OfflineManager::ParseOfflineApplications");
            // The document is kept so SaveToFile can persist it. The file then mirrors the last
            // parsed XML, even when that XML came from the file itself or was the empty
            // placeholder.
            _offlineDocument = XDocument.Parse(xml);
            foreach (var element in _offlineDocument.Descendants("APPLICATION"))
            {
                var elementHeader = element.Element("HEADER");
                var appHeader = new OfflineApplicationHeader
                {
                    Code = elementHeader.Element("CODE").Value,
                    EventID = CommonFunctions.GetInt(elementHeader.Element("EVENT_ID").Value),
                    AutoClose = (OfflineApplicationHeader.AutoCloseOption)CommonFunctions.GetInt(elementHeader.Element("AUTO_CLOSE").Value),
                    EntryMode = (OfflineApplicationHeader.EntryModeOption)CommonFunctions.GetInt(elementHeader.Element("ENTRY_MODE").Value),
                    AutoSend = CommonFunctions.GetBool(elementHeader.Element("AUTO_SEND").Value),
                };

                // Descendants rather than Elements, so FIELD nodes nested at any depth under this
                // APPLICATION are included.
                foreach (var el in element.Descendants("FIELD"))
                {
                    var DataSetRows = appHeader.Fields;

                    // OPTION_VALUES is split on commas, so "Red,Green,Blue" gives three options
                    // whose positions SendEntries later sends as indexes. An empty value gives a
                    // single empty option.
                    DataSetRows.Add(new OfflineApplicationField
                    {
                        FieldName = el.Element("FIELD_NAME").Value,
                        Caption = el.Element("FIELD_CAPTION").Value,
                        Prompt = el.Element("FIELD_PROMPT").Value,
                        DataType = (FieldDataType)CommonFunctions.GetInt(el.Element("DATA_TYPE").Value),
                        Required = CommonFunctions.GetBool(el.Element("REQUIRED").Value),
                        OptionValues = new List<string>(el.Element("OPTION_VALUES").Value.Split(',')),
                        DefaultValue = el.Element("DEFAULT_VALUE").Value,
                        RepeatMode = (OfflineApplicationField.RepeatModeOption)CommonFunctions.GetInt(el.Element("REPEAT_MODE").Value),
                    });
                }
                // A repeated code overwrites the earlier definition.
                Applications[appHeader.Code.ToLower()] = appHeader;
            }
            SaveToFile(fileManagement);
            App.Logger.Trace("Stop OfflineManager::ParseOfflineApplications");
        }

        /// <summary>
        /// Returns null for an unknown code instead of throwing; matching ignores case.
        /// </summary>
        public OfflineApplicationHeader GetApplication(string key)
        {
            key = key.ToLower();

            if (!Applications.ContainsKey(key))
            {
                return null;
            }

            return Applications[key];
        }

        /// <summary>
        /// An empty or missing file falls back to an empty OFFLINEAPPS root, which leaves no
        /// definitions and writes that empty root back to the file. Any other failure, including
        /// malformed XML, is rethrown wrapped with the original as inner exception.
        /// </summary>
        public async Task LoadOfflineApplicationsFromFile(IFileManagement fileManagement)
        {
            App.Logger.Trace("Start OfflineManager::LoadOfflineApplicationsFromFile");

            try
            {
                ClearOfflineApps();

                string saveValue = await fileManagement.LoadTextFromFile(_appfileName);
                if (string.IsNullOrEmpty(saveValue))
                {
                    ParseOfflineApplications(fileManagement, "<OFFLINEAPPS></OFFLINEAPPS>");
                }
                else
                {
                    ParseOfflineApplications(fileManagement, saveValue);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                ParseOfflineApplications(fileManagement, "<OFFLINEAPPS></OFFLINEAPPS>");
            }
            catch (Exception e)
            {
                throw new Exception("Error loading offline documents", e);
            }

            App.Logger.Trace("Stop OfflineManager::LoadOfflineApplicationsFromFile");
        }

        /// <summary>
        /// Writes the whole last-parsed document, not the Applications dictionary.
        /// </summary>
        private void SaveToFile(IFileManagement fileManagement)
        {
            string saveValue = _offlineDocument.ToString();
            fileManagement.SaveTextToFile(_appfileName, saveValue);
        }

        /// <summary>
        /// Reloads the entries tree from disk, replacing whatever is in memory. An empty or missing
        /// file gives an empty DATA root; other errors are wrapped and rethrown.
        /// </summary>
        private async Task ReadFileEntriesDataAsync(IFileManagement fileManagement)
        {
            try
            {
                string saveValue = await fileManagement.LoadTextFromFile(_datafilename);
                if (string.IsNullOrEmpty(saveValue))
                {
                    _offlineData = XDocument.Parse("<DATA></DATA>");
                }
                else
                {
                    _offlineData = XDocument.Parse(saveValue);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                _offlineData = XDocument.Parse("<DATA></DATA>");
            }
            catch (Exception e)
            {
                throw new Exception("Error loading offline data", e);
            }
        }

        /// <summary>
        /// Walks DATA, then APP whose name equals appname, then USER whose name equals username,
        /// comparing names exactly and case-sensitively. With create false it only looks, and
        /// returns null when the tree is not loaded or any level is absent. With create true it
        /// loads the tree if needed and adds missing APP and USER elements in memory only, leaving
        /// the caller to save.
        /// </summary>
        private async Task<XElement> GetUserEntryNodeAsync(IFileManagement fileManagement, string appname, string username, bool create)
        {
            XElement nodeUser = null;

            if (_offlineData == null && create)
            {
                await ReadFileEntriesDataAsync(fileManagement);
            }

            if (_offlineData != null)
            {
                XElement nodeApp =
                (from el in _offlineData.Descendants()
                 where el.Name.LocalName == "APP" && (string)el.Attribute("name") == appname
                 select el).FirstOrDefault();

                if (nodeApp == null && create)
                {
                    // New APP elements go under the first DATA element found.
                    var nodeData =
                    (from el in _offlineData.Descendants()
                     where el.Name.LocalName == "DATA"
                     select el).FirstOrDefault();

                    nodeApp = new XElement("APP");
                    XmlTools.SetAttributeValue(nodeApp, "name", appname);
                    nodeData.Add(nodeApp);
                }

                if (nodeApp != null)
                {
                    nodeUser = (from el in nodeApp.Descendants()
                                where el.Name.LocalName == "USER" && (string)el.Attribute("name") == username
                                select el).FirstOrDefault();

                    if (nodeUser == null && create)
                    {
                        nodeUser = new XElement("USER");
                        XmlTools.SetAttributeValue(nodeUser, "name", username);
                        nodeApp.Add(nodeUser);
                    }
                }
            }

            return nodeUser;
        }

        /// <summary>
        /// Always rereads the file first, so the result reflects what was last saved rather than
        /// the in-memory tree. The table must already have the columns. Rows are appended, not
        /// replaced, and nothing is added when the application or user has no node.
        /// </summary>
        public async Task GetEntriesAsync(IFileManagement fileManagement, string appname, string username, DataTable dataset)
        {
            await ReadFileEntriesDataAsync(fileManagement);
            var nodeUser = await GetUserEntryNodeAsync(fileManagement, appname, username, false);
            if (nodeUser != null)
            {
                GetEntries(nodeUser, dataset);
            }
        }

        /// <summary>
        /// Each ENTRY under the user becomes one row. Each FIELD's name attribute must name an
        /// existing column, and that column's type picks the conversion: decimal and double columns
        /// go through GetDecimal, int columns through GetInt, and anything else gets the raw text.
        /// </summary>
        private void GetEntries(XElement nodeUser, DataTable dataset)
        {
            IEnumerable<XElement> entryNodes =
                from el in nodeUser.Descendants()
                where el.Name.LocalName == "ENTRY"
                select el;

            if (entryNodes != null)
            {
                foreach (var node in entryNodes)
                {
                    var newRow = dataset.NewRow();
                    IEnumerable<XElement> fieldNodes =
                    from el in node.Descendants()
                    where el.Name.LocalName == "FIELD"
                    select el;

                    foreach (var fld in fieldNodes)
                    {
                        var dataType = newRow.Table.Columns[fld.Attribute("name").Value].DataType;
                        if ((dataType == typeof(decimal)) || (dataType == typeof(double)))
                        {
                            newRow[fld.Attribute("name").Value] = CommonFunctions.GetDecimal(fld.Value);
                        }
                        else if (dataType == typeof(int))
                        {
                            newRow[fld.Attribute("name").Value] = CommonFunctions.GetInt(fld.Value);
                        }
                        else
                        {
                            newRow[fld.Attribute("name").Value] = fld.Value;
                        }
                    }
                    dataset.Rows.Add(newRow);
                }
            }
        }

        /// <summary>
        /// Replaces the user's stored entries rather than merging them: the old ENTRIES element is
        /// removed and one ENTRY per row is written, with a FIELD for every column. For example,
        /// two rows with columns ITEM and QTY give two ENTRY elements of two FIELDs each. The whole
        /// tree, including other applications and users, is then written back to the file.
        /// </summary>
        public async Task SaveFileEntriesDataAsync(IFileManagement fileManagement, string appname, string username, DataTable dataset)
        {
            if (_offlineData == null)
            {
                await ReadFileEntriesDataAsync(fileManagement);
            }

            var nodeUser = await GetUserEntryNodeAsync(fileManagement, appname, username, true);

            //// Clear Existing Entries
            var nodeEntries =
            (from el in nodeUser.Descendants()
             where el.Name.LocalName == "ENTRIES"
             select el).FirstOrDefault();

            if (nodeEntries != null)
            {
                nodeEntries.Remove();
            }

            //// Add Entries
            nodeEntries = new XElement("ENTRIES");
            nodeUser.Add(nodeEntries);

            foreach (DataRow row in dataset.Rows)
            {
                XElement nodeEntry = new XElement("ENTRY");

                foreach (DataColumn column in dataset.Columns)
                {
                    XElement nodeField = new XElement("FIELD");
                    XmlTools.SetAttributeValue(nodeField, "name", column.ColumnName);
                    // ToString turns every value into text; GetEntries converts it back by column
                    // type on reload.
                    nodeField.Value = row[column.ColumnName].ToString();
                    nodeEntry.Add(nodeField);
                }
                nodeEntries.Add(nodeEntry);
            }

            //// Save Entries
            fileManagement.SaveTextToFile(_datafilename, _offlineData.ToString());
        }

        /// <summary>
        /// Does nothing when the header has no event (EventID 0). Otherwise every row and header
        /// field is flattened into one context: "count" holds the row count, and each cell goes
        /// under entry_{row}_{field}, e.g. entry_0_QTY. Option fields send the position of the
        /// cell's text in OptionValues. With options Red,Green,Blue, a cell "Green" sends 1 and
        /// text not in the list sends -1. Stored entries are cleared only after CheckError has run
        /// on the response.
        /// </summary>
        public async Task SendEntries(IFileManagement fileManagement, string username, OfflineApplicationHeader header, DataTable dataset)
        {
            if (header.EventID != 0)
            {
                // Context keys compare case-insensitively.
                Dictionary<string, object> context = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
                context["count"] = dataset.Rows.Count;

                int rowIdx = 0;

                foreach (DataRow row in dataset.Rows)
                {
                    foreach (var field in header.Fields)
                    {
                        if (field.DataType == FieldDataType.Option)
                        {
                            int selectedIndex = field.OptionValues.IndexOf(row[field.FieldName].ToString());
                            context[string.Format("entry_{0}_{1}", rowIdx, field.FieldName)] = selectedIndex;
                        }
                        else
                        {
                            context[string.Format("entry_{0}_{1}", rowIdx, field.FieldName)] = row[field.FieldName];
                        }
                    }
                    rowIdx = rowIdx + 1;
                }

                string responseNav = await NAVConnectionManagement.Instance.GetResponseFromNAV(header.EventID, context);
                CommonFunctions.CheckError(responseNav);

                // Clears under header.Code, so the entries must have been saved under that same
                // application name, matched case-sensitively, to be removed.
                await ClearAppEntriesFromFileAsync(fileManagement, header.Code, username);
            }
        }

        /// <summary>
        /// Removes the user's ENTRIES element, keeps the APP and USER nodes, and saves the file. It
        /// works on the in-memory tree without loading it, so nothing happens if the tree has not
        /// been read yet or the user has no node.
        /// </summary>
        public async Task ClearAppEntriesFromFileAsync(IFileManagement fileManagement, string appname, string username)
        {
            var nodeUser = await GetUserEntryNodeAsync(fileManagement, appname, username, false);
            if (nodeUser != null)
            {
                //// Clear Existing Entries
                var nodeEntries =
                (from el in nodeUser.Descendants()
                 where el.Name.LocalName == "ENTRIES"
                 select el).FirstOrDefault();

                if (nodeEntries != null)
                {
                    nodeEntries.Remove();
                }

                //// Save Entries
                fileManagement.SaveTextToFile(_datafilename, _offlineData.ToString());
            }
        }
    }
}
