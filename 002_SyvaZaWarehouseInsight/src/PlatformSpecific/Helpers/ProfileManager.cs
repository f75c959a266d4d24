/*
 * Keeps per-user layout settings for data grids and cards in one XML document held in memory and
 * written through the platform's ISaveAndLoad service. LoadProfileDocument must have finished
 * filling the shared static _profileDocument before any other member runs, because every lookup
 * starts from it. The Save methods walk or create a PROFILE/USER/GRIDS/GRID or
 * PROFILE/USER/CARDS/CARD path, rewrite that node's children, and then write the whole document
 * back under one file name. The Get...Overrides methods only read: when the user, grid, card or
 * column node is absent they return null, or false for the hide-completed flag.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using Xamarin.Forms;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
    public class ProfileManager
    {
        /// <summary>
        /// Created lazily by Instance; the private constructor leaves this getter as the way to
        /// obtain it.
        /// </summary>
        static ProfileManager _instance = null;
        /// <summary>
        /// Static and shared by every caller; stays null until LoadProfileDocument completes.
        /// </summary>
        static XDocument _profileDocument = null;
        readonly string _fileName = "userprofile2.xml";

        ProfileManager()
        {
        }

        public static ProfileManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ProfileManager();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Loads only once: when the document is already set, nothing is read. Because the method
        /// is async void, callers cannot await it, so the document may still be null right after
        /// the call returns.
        /// </summary>
        public async void LoadProfileDocument()
        {
            try
            {
                if (_profileDocument == null)
                {
                    string profileStr = await DependencyService.Get<ISaveAndLoad>().LoadText(_fileName);
                    // An empty file gives a bare PROFILE root, so later lookups always find a
                    // PROFILE element. A null result would throw here and land in the general
                    // catch below.
                    if (profileStr.Equals(string.Empty))
                    {
                        _profileDocument = XDocument.Parse("<PROFILE></PROFILE>");
                    }
                    else
                    {
                        _profileDocument = XDocument.Parse(profileStr);
                    }
                }
            }
            catch (FileNotFoundException)
            {
                // A missing file is treated like an empty profile and shows no message, unlike the
                // general catch.
                _profileDocument = XDocument.Parse("<PROFILE></PROFILE>");
            }
            catch (Exception ex)
            {
                _profileDocument = XDocument.Parse("<PROFILE></PROFILE>");
                // Any other failure, including malformed XML, also resets the document to an empty
                // PROFILE, so the user's earlier settings are not loaded for this session.
                WMDMExceptionHandle.ShowErrorMessage(null, "Error loading profile", ex);
            }
        }

        /// <summary>
        /// Returns the GRID element for this user and grid. Any missing USER, GRIDS or GRID level
        /// is created along the way, so even a read through this method changes the in-memory
        /// document. For example, a first call for user "u1" and grid "g" adds USER name="u1", then
        /// GRIDS, then GRID name="g".
        /// </summary>
        public XElement GetGridNode(string gridName, string username)
        {
            XElement profileNode = _profileDocument.Descendants("PROFILE").FirstOrDefault();
            XElement userNode = (from el in profileNode.Elements() where (el.Name.LocalName == "USER" && (string)el.Attribute("name") == username) select el).FirstOrDefault();
            if (userNode == null)
            {
                userNode = new XElement("USER", new XAttribute("name", username));
                profileNode.Add(userNode);
            }
            XElement gridsNode = (from el in userNode.Elements() where el.Name.LocalName == "GRIDS" select el).FirstOrDefault();
            if (gridsNode == null)
            {
                gridsNode = new XElement("GRIDS");
                userNode.Add(gridsNode);
            }
            // Descendants is used here, so a GRID element nested deeper under GRIDS would also
            // match.
            XElement gridNode = (from el in gridsNode.Descendants() where (el.Name.LocalName == "GRID" && (string)el.Attribute("name") == gridName) select el).FirstOrDefault();
            if (gridNode == null)
            {
                gridNode = new XElement("GRID", new XAttribute("name", gridName));
                gridsNode.Add(gridNode);
            }
            return gridNode;
        }

        /// <summary>
        /// Same create-as-needed walk as GetGridNode, but along the CARDS/CARD branch of the same
        /// USER element.
        /// </summary>
        public XElement GetCardNode(string cardName, string username)
        {
            XElement profileNode = _profileDocument.Descendants("PROFILE").FirstOrDefault();
            XElement userNode = (from el in profileNode.Elements() where (el.Name.LocalName == "USER" && (string)el.Attribute("name") == username) select el).FirstOrDefault();
            if (userNode == null)
            {
                userNode = new XElement("USER", new XAttribute("name", username));
                profileNode.Add(userNode);
            }
            XElement cardsNode = (from el in userNode.Elements() where el.Name.LocalName == "CARDS" select el).FirstOrDefault();
            if (cardsNode == null)
            {
                cardsNode = new XElement("CARDS");
                userNode.Add(cardsNode);
            }
            XElement cardNode = (from el in cardsNode.Descendants() where (el.Name.LocalName == "CARD" && (string)el.Attribute("name") == cardName) select el).FirstOrDefault();
            if (cardNode == null)
            {
                cardNode = new XElement("CARD", new XAttribute("name", cardName));
                cardsNode.Add(cardNode);
            }
            return cardNode;
        }

        /// <summary>
        /// Only updates the in-memory document. The change reaches the file on the next
        /// SaveGridState or SaveCardState, because both write the whole document.
        /// </summary>
        public void SaveHideCompleted(string gridName, string username, bool hideCompleted)
        {
            XElement gridNode = GetGridNode(gridName, username);
            XElement hideCompletedNode = (from el in gridNode.Descendants() where el.Name.LocalName == "HIDECOMPLETED" select el).FirstOrDefault();
            if (hideCompletedNode == null)
            {
                // The flag is stored as "1" or "0", which GetHideCompleted compares against "1".
                hideCompletedNode = new XElement("HIDECOMPLETED", new XAttribute("value", hideCompleted ? "1" : "0"));
                gridNode.Add(hideCompletedNode);
            }
            else
            {
                XmlTools.SetAttributeValue(hideCompletedNode, "value", (hideCompleted ? "1" : "0"));
            }
        }

        /// <summary>
        /// Defaults to false when the user, grid or HIDECOMPLETED node is missing. Unlike
        /// SaveHideCompleted, it creates no nodes.
        /// </summary>
        public bool GetHideCompleted(string gridName, string username)
        {
            bool hideCompleted = false;
            XElement userNode = (from el in _profileDocument.Descendants() where el.Name.LocalName == "USER" && (string)el.Attribute("name") == username select el).FirstOrDefault();
            if (userNode != null)
            {
                XElement gridNode = (from el in userNode.Descendants() where el.Name.LocalName == "GRID" && (string)el.Attribute("name") == gridName select el).FirstOrDefault();
                if (gridNode != null)
                {
                    XElement hideCompletedNode = (from el in gridNode.Elements() where el.Name.LocalName == "HIDECOMPLETED" select el).FirstOrDefault();
                    if (hideCompletedNode != null)
                    {
                        // Any value other than "1" counts as false. A HIDECOMPLETED element with
                        // no value attribute would throw here.
                        hideCompleted = (hideCompletedNode.Attribute("value").Value == "1");
                    }
                }
            }
            return hideCompleted;
        }

        public void SaveGridState(string gridName, string username, WMDMDataGrid dataGrid)
        {
            // Returns without saving when there is no grid or no column map, leaving any earlier
            // saved state untouched.
            if (dataGrid == null || dataGrid.NAVColumns == null) return;

            XElement gridNode = GetGridNode(gridName, username);
            XElement columnNode = null;
            string colVisible = "0";
            string colWidth = "";
            int colIndex = 0;
            string isGrouped = "0";
            ColumnSortDirection sortDir = ColumnSortDirection.None;
            // The grid node's columns are removed first, so the saved state holds exactly the columns in
            // NAVColumns for this pass and no entries left from earlier layouts.
            gridNode.Elements("COLUMN").Remove();
            // Columns with no matching grid column get indices starting at 100000. For example,
            // two such columns become 100000 and 100001, so they sort after any real grid
            // position.
            int hiddenCols = 100000;
            foreach (string colName in dataGrid.NAVColumns.Keys)
            {
                ColumnProperty cp = dataGrid.NAVColumns[colName];
                // Because the columns were just removed, this lookup only finds a column added earlier
                // in this same loop, so two entries with the same MappingName share one element
                // and the later one's values win.
                columnNode = (from el in gridNode.Elements() where (el.Name.LocalName == "COLUMN" && (string)el.Attribute("name") == cp.MappingName) select el).FirstOrDefault();
                if (columnNode == null)
                {
                    columnNode = new XElement("COLUMN", new XAttribute("name", cp.MappingName));
                    gridNode.Add(columnNode);
                }
                // NAVColumns holds every known column, while dataGrid.Columns holds those in the
                // grid. A column present only in NAVColumns takes the else branch.
                DevExpress.Mobile.DataGrid.GridColumn datagridCol = dataGrid.Columns[cp.MappingName];
                if (datagridCol != null)
                {
                    isGrouped = datagridCol.IsGrouped ? "1" : "0";
                    sortDir = (ColumnSortDirection)datagridCol.SortOrder;
                    // A visible column with width 0 is saved as hidden, so it is restored hidden.
                    colVisible = datagridCol.IsVisible && datagridCol.Width > 0 ? "1" : "0";
                    // The width is rounded to a whole number. For example, 120.6 is stored as
                    // "121" and reads back as 121.0 in GetGridColumnOverrides.
                    colWidth = Math.Round(datagridCol.Width).ToString();
                    // The index is the column's current position in the grid's collection, so
                    // reordered columns keep their new order when restored.
                    colIndex = dataGrid.Columns.IndexOf(datagridCol);
                    columnNode.SetAttributeValue("index", colIndex.ToString());
                    columnNode.SetAttributeValue("visible", colVisible);
                    columnNode.SetAttributeValue("width", colWidth);
                    columnNode.SetAttributeValue("grouped", isGrouped);
                    // The sort direction is stored as the enum's integer value, which
                    // GetGridColumnOverrides casts back to ColumnSortDirection.
                    columnNode.SetAttributeValue("sorting", ((int)sortDir).ToString());
                }
                else
                {
                    // These columns get only visible and index attributes. When they are read
                    // back, width, sorting and grouped are left at ColumnProperty's defaults.
                    columnNode.SetAttributeValue("visible", "0");
                    columnNode.SetAttributeValue("index", hiddenCols.ToString());
                    hiddenCols++;
                }
            }
            // The whole document is written, carrying all users' grids and cards, plus any pending
            // hide-completed change.
            string output = _profileDocument.ToString();
            DependencyService.Get<ISaveAndLoad>().SaveText(_fileName, output);
        }

        /// <summary>
        /// Rebuilds a card's column list. Labels are the fields shown on the card, and columns are
        /// every field that could be shown. Every key in labels must also be a key in columns, or
        /// the lookup below throws.
        /// </summary>
        public void SaveCardState(string cardName, string username, System.Collections.Generic.Dictionary<string, Label> labels, System.Collections.Generic.Dictionary<string, ColumnProperty> columns)
        {
            if (labels == null || columns == null) return;

            XElement cardNode = GetCardNode(cardName, username);
            XElement columnNode = null;
            // All child nodes of the card are cleared, so the saved list reflects only this call's
            // labels and columns.
            cardNode.RemoveNodes();
            int index = 0;
            // Shown fields come first, numbered from 0 in the labels dictionary's enumeration
            // order.
            foreach (string boundField in labels.Keys)
            {
                ColumnProperty cp = columns[boundField];
                columnNode = new XElement("COLUMN", new XAttribute("name", cp.MappingName));
                cardNode.Add(columnNode);
                XmlTools.SetAttributeValue(columnNode, "index", index.ToString());
                XmlTools.SetAttributeValue(columnNode, "visible", "1");
                index += 1;
            }
            // Fields with no label follow, hidden, with indices continuing the count. For example,
            // labels {A, B} and columns {A, B, C} give A=0 and B=1 visible, and C=2 hidden.
            foreach (string boundField in columns.Keys)
            {
                if (!labels.ContainsKey(boundField))
                {
                    ColumnProperty cp = columns[boundField];
                    columnNode = new XElement("COLUMN", new XAttribute("name", cp.MappingName));
                    cardNode.Add(columnNode);
                    XmlTools.SetAttributeValue(columnNode, "index", index.ToString());
                    XmlTools.SetAttributeValue(columnNode, "visible", "0");
                    index += 1;
                }
            }
            string output = _profileDocument.ToString();
            DependencyService.Get<ISaveAndLoad>().SaveText(_fileName, output);
        }

        /// <summary>
        /// Reads a card column's saved index and visibility into a new ColumnProperty. Returns null
        /// when no saved entry exists, so callers can tell "no override" from saved values.
        /// </summary>
        public ColumnProperty GetCardColumnOverrides(string cardName, string username, string mappingName)
        {
            ColumnProperty senderColumn = null;
            XElement userNode = (from el in _profileDocument.Descendants() where el.Name.LocalName == "USER" && (string)el.Attribute("name") == username select el).FirstOrDefault();
            if (userNode != null)
            {
                XElement cardNode = (from el in userNode.Descendants() where el.Name.LocalName == "CARD" && (string)el.Attribute("name") == cardName select el).FirstOrDefault();
                if (cardNode != null)
                {
                    XElement columnNode = (from el in cardNode.Elements() where el.Name.LocalName == "COLUMN" && (string)el.Attribute("name") == mappingName select el).FirstOrDefault();
                    if (columnNode != null)
                    {
                        senderColumn = new ColumnProperty();
                        if (columnNode.Attribute("index") != null)
                        {
                            senderColumn.GridIndex = int.Parse(columnNode.Attribute("index").Value);
                        }
                        if (columnNode.Attribute("visible") != null)
                        {
                            // Visibility is stored as "0" or "1". Only 1 means visible, and a
                            // non-numeric value throws in int.Parse.
                            senderColumn.Visible = (int.Parse(columnNode.Attribute("visible").Value) == 1);
                        }
                    }
                }
            }
            return senderColumn;
        }

        /// <summary>
        /// Same lookup as GetCardColumnOverrides but under the grid branch. It also restores width,
        /// sort direction and grouping, each only when its attribute is present. Otherwise the
        /// property keeps its ColumnProperty default.
        /// </summary>
        public ColumnProperty GetGridColumnOverrides(string gridName, string username, string mappingName)
        {
            ColumnProperty senderColumn = null;
            XElement userNode = (from el in _profileDocument.Descendants() where el.Name.LocalName == "USER" && (string)el.Attribute("name") == username select el).FirstOrDefault();
            if (userNode != null)
            {
                XElement gridNode = (from el in userNode.Descendants() where el.Name.LocalName == "GRID" && (string)el.Attribute("name") == gridName select el).FirstOrDefault();
                if (gridNode != null)
                {
                    XElement columnNode = (from el in gridNode.Elements() where el.Name.LocalName == "COLUMN" && (string)el.Attribute("name") == mappingName select el).FirstOrDefault();
                    if (columnNode != null)
                    {
                        senderColumn = new ColumnProperty();
                        if (columnNode.Attribute("width") != null)
                        {
                            senderColumn.Width = double.Parse(columnNode.Attribute("width").Value);
                        }
                        if (columnNode.Attribute("index") != null)
                        {
                            senderColumn.GridIndex = int.Parse(columnNode.Attribute("index").Value);
                        }
                        if (columnNode.Attribute("visible") != null)
                        {
                            senderColumn.Visible = (int.Parse(columnNode.Attribute("visible").Value) == 1);
                        }
                        if (columnNode.Attribute("sorting") != null)
                        {
                            // Reverses the integer stored by SaveGridState. For example, "0"
                            // becomes the enum member whose value is 0.
                            senderColumn.SortDirection = (ColumnSortDirection)(int.Parse(columnNode.Attribute("sorting").Value));
                        }
                        if (columnNode.Attribute("grouped") != null)
                        {
                            senderColumn.Grouped = (int.Parse(columnNode.Attribute("grouped").Value) == 1);
                        }
                    }
                }
            }
            return senderColumn;
        }
    }
}
