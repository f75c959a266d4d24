using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using DevExpress.MobileDataGrid;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Enums;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI
{
	/// <summary>
	/// Card view that shows one row of DataSet at a time, one label per visible column, with
	/// Prev/Next buttons below the scrolling card.
	/// </summary>
	public class CardPanel : StackLayout
	{
		public Grid CardGridLayout { get; set; }
		public Button PrevButton { get; set; }
		public Button NextButton { get; set; }
		public int RowCount { get; private set; }
		public bool AutoAdvance { get; set; }
		public bool AllowFindLine { get; set; }
		public Dictionary<string, ColumnProperty> Columns { get; set; }
		public DataTable DataSet { get; set; }
		private WFPageBase _parentPage;
		/// <summary>
		/// Index into DataSet.Rows of the row on display. It starts at 0 and only SelectRecord
		/// moves it, so it stays in range only while rows are not removed.
		/// </summary>
		private int _lastSelectedIndex;
		private string WorkflowName { get; set; }
		private string UserName { get; set; }
		private Dictionary<string, Label> Labels { get; set; }

		public CardPanel(string workflowName, string userName, WFPageBase owner)
		{
			WorkflowName = workflowName;
			_parentPage = owner;

			UserName = userName;
			// Keeps UserName non-null so profile lookups and saves get an empty string rather than
			// null.
			if (string.IsNullOrEmpty(UserName))
				UserName = "";

			Labels = new Dictionary<string, Label>();
			Columns = null;
			DataSet = null;
			VerticalOptions = LayoutOptions.FillAndExpand;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			CreatePanel();
			CreateNextPrevButtons();
			RowCount = 0;
			_lastSelectedIndex = 0;

			//subscribe to key events
			App.KeyManager.LeftPressed += KeyManager_LeftPressed;
			App.KeyManager.RightPressed += KeyManager_RightPressed;
			App.KeyManager.UpPressed += KeyManager_UpPressed;
			App.KeyManager.DownPressed += KeyManager_DownPressed;
			// Released while the owner page is hidden, so a closed page's panel is not held.
			owner.Appearing += Page_Appearing;
			owner.Disappearing += Page_Disappearing;
		}

		private void Page_Appearing(object sender, EventArgs e)
		{
			Page_Disappearing(sender, e);
			App.KeyManager.LeftPressed += KeyManager_LeftPressed;
			App.KeyManager.RightPressed += KeyManager_RightPressed;
			App.KeyManager.UpPressed += KeyManager_UpPressed;
			App.KeyManager.DownPressed += KeyManager_DownPressed;
		}

		private void Page_Disappearing(object sender, EventArgs e)
		{
			App.KeyManager.LeftPressed -= KeyManager_LeftPressed;
			App.KeyManager.RightPressed -= KeyManager_RightPressed;
			App.KeyManager.UpPressed -= KeyManager_UpPressed;
			App.KeyManager.DownPressed -= KeyManager_DownPressed;
		}

		protected void CreatePanel()
		{
			CardGridLayout = new Grid { Padding = new Thickness(5, 5) };
			CardGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			CardGridLayout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

			var contentLayout = new StackLayout
			{
				Padding = 5,
				Children =
				{
					CardGridLayout
				}
			};

			var scrollView = new ScrollView
			{
				Content = contentLayout
			};

			var border = new Frame
			{
				Padding = 0,
				Margin = new Thickness(5, 5, 5, 0),
				BorderColor = ColorCollections.PanelBorder,
				BackgroundColor = ColorCollections.LightGrey,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				CornerRadius = 8,
				Content = scrollView
			};

			Children.Add(border);

			// A long press anywhere on the card content opens the column chooser. The can-execute
			// delegate always returns true, so the command is never disabled.
			var longPressCommand = new Command(() =>
			{
				ShowChooseColumns();
			},
            () =>
            {
                return true;
            });

			contentLayout.Effects.Add(new LongPressedEffect());
			LongPressedEffect.SetCommand(contentLayout, longPressCommand);
		}

		/// <summary>
		/// Create Prev and Next buttons for scrolling through the records in the current DataSet.
		/// </summary>
		protected void CreateNextPrevButtons()
		{
            PrevButton = new Button
            {
                Text = TranslationManager.Instance.GetTranslation("btn_prev"),
                BackgroundColor = ColorCollections.ButtonBG,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            PrevButton.Clicked += PrevButton_Clicked;

            NextButton = new Button
            {
                Text = TranslationManager.Instance.GetTranslation("btn_next"),
                BackgroundColor = ColorCollections.ButtonBG,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            NextButton.Clicked += NextButton_Clicked;

            var stackChildren = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 0, 5, 5),
                Children =
                {
                    PrevButton,
                    NextButton
                }
            };

            Children.Add(stackChildren);
		}

		private void NextButton_Clicked(object sender, EventArgs e)
		{
			ChangeRecord(1);
		}

		private void PrevButton_Clicked(object sender, EventArgs e)
		{
			ChangeRecord(-1);
		}

		private void KeyManager_RightPressed(object sender)
		{
			if (RespondLeftRight)
				ChangeRecord(1);
		}

		private void KeyManager_LeftPressed(object sender)
		{
			if (RespondLeftRight)
				ChangeRecord(-1);
		}

		/// <summary>
		/// Up and Down step through records just like Left and Right do.
		/// </summary>
		private void KeyManager_DownPressed(object sender)
		{
			if (RespondLeftRight)
				ChangeRecord(1);
		}

		private void KeyManager_UpPressed(object sender)
		{
			if (RespondLeftRight)
				ChangeRecord(-1);
		}

		/// <summary>
		/// Determines if we should respond to left and right key presses for changing record.
		/// </summary>
		/// <returns>true if we should change record on left or right push</returns>
		public bool RespondLeftRight
		{
			// True only when the top page of the main navigation stack is this panel's
			// MasterDetailPage, so a modal or pushed page over it stops key paging.
			get
			{
				var navigationStack = Xamarin.Forms.Application.Current.MainPage.Navigation.NavigationStack;
				// Count - 1 assumes the stack is never empty. An empty stack would throw here.
				return (navigationStack[navigationStack.Count - 1] == _parentPage.MasterDetailPage);
			}
		}

        /// <summary>
        /// Setup Next and Prev buttons IsEnabled property based on the current record and total records
        /// </summary>
        private void SetNextPrevEnabledStates()
		{
			PrevButton.IsEnabled = (_lastSelectedIndex != 0);
			// With no DataSet, Next is disabled. Prev only checks the index, so it can stay
			// enabled after the DataSet is cleared.
			NextButton.IsEnabled = (DataSet != null) ? (_lastSelectedIndex < DataSet.Rows.Count - 1) : false;
		}

        /// <summary>
        /// Load the dataset into the view and display for the current record
        /// </summary>
        /// <param name="dataset">The dataset</param>
        public async Task<bool> LoadDataSetAsync(Dictionary<string, ColumnProperty> columns, DataTable dataset)
		{
			DataSet = dataset;
			Columns = columns;

			// Labels must exist before a record is selected, because UpdateRowView only fills
			// labels already in the Labels dictionary.
			CreateLabels();

			// Yields once so the new labels can lay out before the first record is shown.
			await Task.Delay(1);

			SelectFirstRecord();

			// Tells the menu page whether any line exists, so it can enable or disable line
			// actions.
			if (DataSet != null && (DataSet.Rows.Count > 0))
				_parentPage.MenuPage.ProcessLineSelected(true);
			else
				_parentPage.MenuPage.ProcessLineSelected(false);

			return true;
        }

        /// <summary>
        /// Select the first record in the dataset for display
        /// </summary>
        public void SelectFirstRecord()
		{
			SelectRecord(0);
		}

        /// <summary>
        /// Select the next record in the dataset for display
        /// </summary>
        public void SelectNextRecord()
		{
			SelectRecord(_lastSelectedIndex + 1);
		}

        /// <summary>
        /// Set the current card panel page to show the specified record
        /// </summary>
        /// <param name="index">The index of the record</param>
        public void SelectRecord(int index)
		{
			// An out-of-range index is ignored and the current row stays shown. The button states
			// are still refreshed either way.
			if (DataSet != null)
				if ((DataSet.Rows.Count > 0) && (index >= 0) && (index < DataSet.Rows.Count))
				{
					_lastSelectedIndex = index;
					UpdateRowView(DataSet.Rows[_lastSelectedIndex]);
				}

			SetNextPrevEnabledStates();
		}

		public void ClearPanelView()
		{
			RowCount = 0;
			CardGridLayout.Children.Clear();
			Labels.Clear();
		}

		/// <summary>
		/// Graphically lays out the Label controls for the Card Layout View using the Grid Layout
		/// Call this if you change the columns that should be viewable.
		/// </summary>
		public void CreateLabels()
		{
			// Rebuilding starts from an empty grid. RowCount goes back to 0, so new labels start
			// at grid row 0.
			ClearPanelView();

			//build a new dictionary with only valid columns for sorting
			var cols = new Dictionary<ColumnProperty, int>();

			foreach (string key in Columns.Keys)
			{
				ColumnProperty cp = Columns[key];

				//get card column overrides if any
                var override_column = ProfileManager.Instance.GetCardColumnOverrides(WorkflowName, UserName, cp.MappingName);

				// A saved per-user override changes the shared ColumnProperty in Columns itself,
				// not a copy. Later code that reads Visible and Index sees the override.
				if (override_column != null)
				{
					//override column settings w/ new visible and index properties.
					cp.Visible = override_column.Visible;
					cp.Index = override_column.GridIndex;
					cols[cp] = cp.Index;
				}
				else  //no override columns. Use the default settings.
				{
					cols[cp] = cp.Index;
				}
			}

			//reorder the columns by index
			foreach (var col in cols.OrderBy(key => key.Value))
			{
				if (col.Key.Visible)
				{
					var caption = (col.Key.ShowCaption) ? col.Key.Caption : "";

					AddLabel(col.Key.MappingName, caption, forceColon: true, boldText: true);
				}
			}
		}

		public void AddLabel(string mappingName, string caption, bool forceColon, bool boldText)
		{
			// Only a non-empty caption gets a caption label in column 0. Otherwise the value label
			// spans both columns.
			if (!caption.Equals(""))
			{
				if (forceColon)
					if (!caption.EndsWith(":"))
						caption += ":";

				var lblCaption = new Label
				{
					IsVisible = true,
					TextColor = Color.Black,
					FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
					Text = caption,
					VerticalOptions = LayoutOptions.End
				};

				if (boldText)
					lblCaption.FontAttributes = FontAttributes.Bold;

				// Each call takes one grid row. The caption and the value share the row given by
				// RowCount.
				CardGridLayout.Children.Add(lblCaption, 0, RowCount);
			}

			var lblValues = new Label
			{
				IsVisible = true,
				TextColor = Color.Black,
				FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
				Text = "",
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.End
			};

			if (caption.Equals("") && boldText)
				lblValues.FontAttributes = FontAttributes.Bold;

			if (caption.Equals(""))
			{
				CardGridLayout.Children.Add(lblValues, 0, RowCount);
				Grid.SetColumnSpan(lblValues, 2);
			}
			else
			{
				CardGridLayout.Children.Add(lblValues, 1, RowCount);
				Grid.SetColumnSpan(lblValues, 1);
			}

			// Keyed by mapping name, so a second label for the same mapping replaces the first in
			// the dictionary. The old label stays in the grid.
			Labels[mappingName] = lblValues;
			RowCount++;
		}

		/// <summary>
		/// Rebuilds the labels in the order the chooser returned. This path never consults the
		/// profile overrides.
		/// </summary>
		private void UpdateVisibleColumns(System.Collections.ObjectModel.ObservableCollection<ColumnChooserData> visibleColumns)
		{
			try
			{
				//remove all existing labels in the grid
				ClearPanelView();

				//add the labels back that are in the visibleColumns
				//update the keys in the dictionary
				foreach (var col in visibleColumns)
				{
					if (col.Visible)
					{
						// Throws if the chooser returns a name that is not in Columns. The catch
						// below reports it.
						ColumnProperty columnProperty = Columns[col.ColumnName];
						var caption = (columnProperty.ShowCaption) ? columnProperty.Caption : "";

						AddLabel(columnProperty.MappingName, caption, forceColon: true, boldText: true);
					}
				}

				SelectRecord(_lastSelectedIndex);
			}
			catch (Exception exp)
			{
				WMDMExceptionHandle.ShowErrorMessage(null, "UpdateVisibleColumns", exp, true);
			}
		}

		public void ChangeRecord(int offset)
		{
			if (DataSet != null)
			{
				var selectedRecordIndex = _lastSelectedIndex + offset;

				// Moves that would leave the row range are ignored, so paging at either end does
				// nothing.
				if (selectedRecordIndex >= 0 && selectedRecordIndex < DataSet.Rows.Count)
					SelectRecord(selectedRecordIndex);
			}
        }

		/// <summary>
		/// Update the view for the specified row.
		/// </summary>
		/// <param name="row">The row to lookup corresponding data to display in view.</param>
		public void UpdateRowView(DataRow row)
		{
			if (row != null)
			{
				foreach (var key in Labels.Keys)
				{
					// Every label key must be a key in Columns, and a column in the row's table,
					// or this throws.
					ColumnProperty cp = Columns[key];
					UpdateLabelValue(Labels[cp.MappingName], row[key], cp.DataType);
				}
			}
		}

		/// <summary>
		/// Update the label's displayed value for the specified field type.
		/// </summary>
		/// <param name="lblValue">The label being updated.</param>
		/// <param name="value">The value to update with.</param>
		/// <param name="dataType">The fields format expected.</param>
		public void UpdateLabelValue(Label lblValue, object value, FieldDataType dataType)
		{
            if (dataType == FieldDataType.Decimal)
                lblValue.Text = CommonFunctions.GetDecimal(value).ToString(ConfigManager.Instance.DecimalDisplayFormat);
            else
                lblValue.Text = value.ToString();
		}

        /// <summary>
        /// Update the existing DataSet with the changed data values found in the set of updated rows.  Query is based on the Line Number mapped value.
        /// </summary>
        /// <param name="updatedRows">The set of update data returned to determine which data to update in the main DataSet.</param>
        /// <param name="lineNumberMappingName">Returns the mapped LineNumber value from the dataset.  This is usually a platform setup property value but sometimes is required from a custom form.</param>
        public void UpdateDataSet(DataTable updatedRows, string lineNumberMappingName)
		{
			bool advanceToNextRecord = false;

			foreach (DataRow updatedRowData in updatedRows.Rows)
			{
				bool foundSourceLine = false;

				// Rows are matched by comparing the line number column as text. Only the first
				// match is updated, and only columns that exist in DataSet are copied.
				foreach (DataRow existingRowData in DataSet.Rows)
				{
					if (existingRowData[lineNumberMappingName].ToString() == updatedRowData[lineNumberMappingName].ToString())
					{
						//same line number, now replace all the data.
						foreach (DataColumn updatedDataRow in updatedRows.Columns)
						{
							if (DataSet.Columns.Contains(updatedDataRow.ColumnName))
								existingRowData[updatedDataRow.ColumnName] = updatedRowData[updatedDataRow.ColumnName];
						}

						foundSourceLine = true;
						break;
					}
				}

				//if not found, add a new row.
				if (!foundSourceLine)
				{
					DataRow newrow = DataSet.NewRow();

					// A new row copies every updated column by name, so updatedRows must not carry
					// columns that DataSet lacks.
					foreach (DataColumn updatedDataRow in updatedRows.Columns)
					{
						newrow[updatedDataRow.ColumnName] = updatedRowData[updatedDataRow.ColumnName];
					}

					DataSet.Rows.Add(newrow);
				}
			}

            //try to figure out if the record is fully handled or not
            //if so, go to the next record.
			advanceToNextRecord = false;
			if (AutoAdvance && GetSelectedRow() != null && _parentPage.GetQtyLeftToHandle(GetSelectedRow()) <= 0)
			{
				// Looks forward from the current row for the first row with quantity left to
				// handle and selects it. Rows before the current one are never considered.
				for (int index = (_lastSelectedIndex + 1); ((!advanceToNextRecord) && (index < DataSet.Rows.Count)); index++)
				{
					advanceToNextRecord = _parentPage.GetQtyLeftToHandle(DataSet.Rows[index]) > 0;
					if (advanceToNextRecord)
						SelectRecord(index);
				}
			}

			//if we have not selected a new record (i.e. moved to next line) keep on current line and update
			if (!advanceToNextRecord)
				SelectRecord(_lastSelectedIndex);

			//Determine if the next button shoudl be enabled/disabled
			SetNextPrevEnabledStates();

			if (DataSet != null && (DataSet.Rows.Count > 0))
				_parentPage.MenuPage.ProcessLineSelected(true);
			else
				_parentPage.MenuPage.ProcessLineSelected(false);
		}

		/// <summary>
		/// Returns the string value of the respect mapped column in the currently selected row.
		/// </summary>
		/// <param name="columnMappingName"></param>
		/// <returns></returns>
		public string GetSelectedColumnValueAsString(string columnMappingName)
		{
			// A missing column or no selection gives an empty string. The cast throws if the
			// stored value is not a string.
			var result = "";
			var rowData = GetSelectedRow();
			if (rowData != null)
			{
				if (rowData.Table.Columns.Contains(columnMappingName))
				{
					result = (string)rowData[columnMappingName];
				}
			}

			return result;
		}

		/// <summary>
		/// Gets the line that is currently selected in the detailed view
		/// </summary>
		/// <returns></returns>
		public DataRow GetSelectedRow()
		{
			DataRow result = null;
			// A negative index is never stored, so only the upper bound needs checking.
			if (DataSet != null && _lastSelectedIndex < DataSet.Rows.Count)
				result = DataSet.Rows[_lastSelectedIndex];

			return result;
		}


		/// <summary>
		/// Finds a row with the specified value for the specified column.
		/// </summary>
		/// <param name="columnToFind"></param>
		/// <param name="searchValue"></param>
		/// <returns>true if the value found; otherwise false.</returns>
		public async Task<bool> FindAnyLine(string columnToFind, string searchValue)
		{
			// The search uses current-culture, case-insensitive comparison. The cast throws on a
			// non-string or DBNull cell.
			for (int index = 0; index < DataSet.Rows.Count; index++)
			{
				if (((string)DataSet.Rows[index][columnToFind]).Equals(searchValue, StringComparison.CurrentCultureIgnoreCase))
				{
					SelectRecord(index);
					return await Task.FromResult(true);
				}
			}

			return await Task.FromResult(false);
		}

		public async Task<bool> FindMatchingLineByColumns(List<string> columnsToMatch, List<string> columnMappingNames, FindLineBehaviorHeader behavior)
		{
			int selectedRecordIndex = -1;
			DataRow selectedRow = null;
			int firstMatchingIndex = 0;
			int lastMatchingIndex = DataSet.Rows.Count;

			//only needed if AllowFindLine is true.
			if (!AllowFindLine)
			{
				// This narrows the search to the current row.
				firstMatchingIndex = _lastSelectedIndex;
				lastMatchingIndex = Math.Min(_lastSelectedIndex + 1, DataSet.Rows.Count);
			}

			//Try to find the passed in value on the passed in column.
			//If we reach the last record in the dataset, do not attempt to wrap around.
			for (int currentIndex = firstMatchingIndex; currentIndex < lastMatchingIndex; currentIndex++)
			{
				DataRow currentRow = DataSet.Rows[currentIndex];
				bool doesRecordMatch = false;

				//Ensure that every value matches.
				for (int nextSearchValue = 0; nextSearchValue < columnsToMatch.Count; nextSearchValue++)
				{
					// Every search value must match its paired mapping column, so both lists must
					// have the same length and order.
					doesRecordMatch = _parentPage.IsColumnMatch(columnsToMatch[nextSearchValue], currentRow[columnMappingNames[nextSearchValue]], behavior);

					if (!doesRecordMatch)
						break;  //value does not match. const searchValues were not met, exit.
				}

				if (doesRecordMatch)
				{
					bool isMatch = true;

					//found a match for all pass in search values.
					selectedRecordIndex = currentIndex;
					// The last row that matched all columns is remembered even when the quantity
					// or lot/serial checks fail. The search may end selecting a row that failed
					// those checks.
					selectedRow = currentRow;

					//if ConsiderQuantityh is true, this line must have quantity left to handle.
					if (behavior.ConsiderQuantity)
					{
						isMatch = _parentPage.GetQtyLeftToHandle(currentRow) > 0;
					}

					//if LotSerial is scanned, check the lot serial.
					bool isLotSerialMatch = true;
					if (_parentPage.LastItemBarcodeScanned != null)
					{
						if (!string.IsNullOrEmpty(_parentPage.LastItemBarcodeScanned.SerialNumber) || !string.IsNullOrEmpty(_parentPage.LastItemBarcodeScanned.LotNumber))
						{
							// Reads the reservation list stored directly in the row's cell. A
							// missing or different type gives null to the lot/serial check.
							var resEntry = currentRow["reservation_entries"] as List<ReservationEntry>;
							isLotSerialMatch = _parentPage.IsLotSerialPreDefined(_parentPage.LastItemBarcodeScanned.SerialNumber, _parentPage.LastItemBarcodeScanned.LotNumber, resEntry);
						}
					}

					isMatch = isMatch && isLotSerialMatch;
					//found the match that matters, found and break.
					if (isMatch)
						break;
				}
			}

			//only change selected line if we found a line.
			if (selectedRow != null)
				SelectRecord(selectedRecordIndex);

			// Returns true whenever any row matched the column values, even if it failed the
			// quantity or lot/serial checks.
			return await Task.FromResult(selectedRecordIndex != -1);
		}

		public bool IsLineSelected()
		{
			return (GetSelectedRow() != null);
		}

		public Dictionary<string,object> GetSelectedLineContext()
		{
			// Keys are the column property Name, not the mapping name, and lookups ignore case.
			// Every table column must exist in Columns.
			var result = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
			var selectedRow = GetSelectedRow();

			if (selectedRow != null)
			{
				foreach (DataColumn column in selectedRow.Table.Columns)
				{
					var columnProperty = Columns[column.ColumnName];
					if (columnProperty.DataType == FieldDataType.Boolean)
					{
						result[columnProperty.Name] = CommonFunctions.GetBool(selectedRow[column.ColumnName]);
					}
					else
					{
						result[columnProperty.Name] = selectedRow[column.ColumnName];
					}
				}
			}

			return result;
		}

		/// <summary>
		/// This is async void, so exceptions from the dialog or the update cannot be awaited by the
		/// caller.
		/// </summary>
		public async void ShowChooseColumns()
		{
			var availableColumns = GetAvailableColumns();
			DialogResult dr = await ShowAvailableColumnsDialog(availableColumns);

			if (dr == DialogResult.OK)
				UpdateVisibleColumns(availableColumns);
		}

		/// <summary>
		/// Builds the chooser list with the shown columns first, in label order, then the hidden
		/// ones. Columns without a caption are left out, and Index counts only the columns that are
		/// listed.
		/// </summary>
		private System.Collections.ObjectModel.ObservableCollection<ColumnChooserData> GetAvailableColumns()
		{
			var list = new System.Collections.ObjectModel.ObservableCollection<ColumnChooserData>();

			//start first with already visible columns in the workflow
			//visible columns are labels in the dictionary.
			int startoffset = 0;
			foreach (string key in Labels.Keys)
			{
				ColumnProperty columnProperty = Columns[key];

				//label only visible for columns with captions
				if (!string.IsNullOrEmpty(columnProperty.Caption))
				{
					list.Add(new ColumnChooserData
					{
						Caption = columnProperty.Caption,
						Visible = true,
						Index = startoffset,
						Location = ColumnChooserData.ColumnLocation.Grid,
						Width = 0,
						ColumnName = columnProperty.MappingName
					});
					startoffset++;
				}
			}

			//Now see what columns are not visible and add them to the list
			foreach (string key in Columns.Keys)
			{
				if (!Labels.ContainsKey(key))
				{
					ColumnProperty columnProperty = Columns[key];

					//label only visible for columns with captions
					if (!string.IsNullOrEmpty(columnProperty.Caption))
					{
						list.Add(new ColumnChooserData
						{
							Caption = columnProperty.Caption,
							Visible = false,
							Index = startoffset,
							Location = ColumnChooserData.ColumnLocation.Grid,
							Width = 0,
							ColumnName = columnProperty.MappingName
						});
						startoffset++;
					}
				}
			}

			return list;
		}

		private Task<DialogResult> ShowAvailableColumnsDialog(System.Collections.ObjectModel.ObservableCollection<ColumnChooserData> columns)
		{
			var taskCompletionSource = new TaskCompletionSource<DialogResult>();
			// The task completes only when the chooser page sets the result on the completion
			// source. The push itself is not awaited.
			this.Navigation.PushModalAsync(new GridChooseColumnsPage(taskCompletionSource, "Choose Columns", columns, true), ConfigManager.Instance.ShowPageAnimations);
			return taskCompletionSource.Task;
		}

		public void SaveState()
		{
			ProfileManager.Instance.SaveCardState(WorkflowName, UserName, Labels, Columns);
		}
	}
}
