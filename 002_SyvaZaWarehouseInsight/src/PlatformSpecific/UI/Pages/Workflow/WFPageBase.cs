/*
 * Builds the shared screen used by workflow pages and carries the per-page state that the workflow
 * interpreter reads and changes. The constructor stacks a search bar, page header, document
 * header, data grid or card panel, and footer with status bar into one grid, then lays a centred
 * activity indicator over it. A case-insensitive context dictionary is exposed through
 * GetPageContext and CopyPageContext, and the most recent barcode of each kind is kept so
 * IsColumnMatch can test grid values against scans. Closing runs the interpreter's close workflow
 * and any form-close override events, pops the page, then completes the master-detail page's
 * pending result. Subclasses supply data loading, line finding and selection through the abstract
 * members.
 */
using System;
using System.Threading.Tasks;
using System.Data;
using System.Linq;
using Xamarin.Essentials;
using System.Collections.Generic;
using Xamarin.Forms;
using Debug = System.Diagnostics.Debug;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.Helpers;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Effects;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public abstract class WFPageBase : ContentPage, IWorkflowPage
    {
        /// <summary>
        /// Main layout grid; rows are added by each Create* method in the constructor, and children
        /// are placed by fixed row index, so the call order there decides which row definition each
        /// panel gets.
        /// </summary>
        protected Grid _gridLayoutMain;
        protected SearchBar _searchBar;
        protected StackLayout _headerLayout;
        protected Frame _rcvHeaderTableLayout;
        protected StackLayout _headerTableLayout;
        /// <summary>
        /// Shown while work is pending; started and stopped through the reference-counted
        /// ShowActivityIndicatorAsync and HideActivityIndicator, not by setting IsRunning directly.
        /// </summary>
        protected ActivityIndicator activityIndicator = new ActivityIndicator();
        /// <summary>
        /// Page content: holds the main grid stretched to full size with the activity indicator
        /// drawn on top of it.
        /// </summary>
        public AbsoluteLayout absoluteLayout = new AbsoluteLayout();
        /// <summary>
        /// Grid and card panel share row 3 and both start hidden, so a subclass decides which of
        /// the two to show.
        /// </summary>
        protected WMDMDataGrid _grid;
        protected CardPanel _cardPanel;
        protected Frame _rcvFooterLayout;
        protected StackLayout _footerPanel;
        protected StackLayout _statusBar;
        /// <summary>
        /// Passes through to the master-detail page, so it depends on MasterDetailPage having been
        /// set by the constructor.
        /// </summary>
        public WorkflowMenuPage MenuPage
        {
            get
            {
                return MasterDetailPage.MenuPage;
            }
        }

        public WFPageMasterDetail MasterDetailPage { get; protected set; }

        /// <summary>
        /// Workflow variables for this page, keyed case-insensitively so "ItemNo" and "itemno"
        /// refer to the same entry.
        /// </summary>
        protected Dictionary<string, object> _context;
        /// <summary>
        /// Names the grid columns that hold bin, item, lot, serial and similar values;
        /// IsColumnMatch reads it without a null check, so ConfigureLineFields must be called
        /// first.
        /// </summary>
        protected CommonLineFields _commonLineFields;
        /// <summary>
        /// Refreshed from the platform service each time the page appears, so it holds its default
        /// until the first OnAppearing.
        /// </summary>
        public Size ScreenSize;
        public bool HasCommonLineFields
        {
            get
            {
                return _commonLineFields != null;
            }
        }
        /// <summary>
        /// Runs the Create* calls in this order because each adds the next row definition.
        /// Definitions are index-based: search, page header and document header take rows 0 to 2
        /// (Auto), the footer method adds the fourth definition (Star), which becomes row 3 where
        /// the grid and card panel sit, and the footer placed at row 4 gets the Auto definition
        /// added by CreateGridControl. Reordering these calls changes which panel stretches.
        /// </summary>
        public WFPageBase(string workflowName, WFPageMasterDetail masterDetailPage)
        {
            Title = "";
            WorkflowName = workflowName;
            MasterDetailPage = masterDetailPage;
            _searchBar = null;
            _statusBar = null;

            // Invariant-culture ignore-case comparison keeps key lookups the same whatever the
            // device culture.
            _context = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            _commonLineFields = null;


            LastItemBarcodeScanned = null;
            LastBinBarcodeScanned = null;
            LastTagBarcodeScanned = null;
            LastBarcodeScanned = null;
            LastLPBarcodeScanned = null;
            LastLocationBarcodeScanned = null;
            // Default for colon handling; AddLabel itself takes the flag as a parameter and does
            // not read this property.
            ForceColons = true;

            Disposed = false;
            _gridLayoutMain = new Grid { RowSpacing = 0,ColumnSpacing = 0};
            _gridLayoutMain.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            CreateSearchControl();
            CreatePageHeaderPanel();
            CreateDocumentHeaderPanel();
            CreateStatusAndDocumentFooterPanel();
            CreateGridControl();
            CreateCardPanel();

            // Flags All with bounds (0, 0, 1, 1) make the main grid fill the whole absolute
            // layout.
            AbsoluteLayout.SetLayoutFlags(_gridLayoutMain, AbsoluteLayoutFlags.All);
            AbsoluteLayout.SetLayoutBounds(_gridLayoutMain, new Rectangle(0, 0, 1, 1));

            // Proportional position (0.5, 0.5) with AutoSize centres the indicator at its natural
            // size over the grid.
            AbsoluteLayout.SetLayoutFlags(activityIndicator, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(activityIndicator, new Rectangle(0.5, 0.5, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            activityIndicator.Color = ColorCollections.ActivityIndicator;
            absoluteLayout.Children.Add(_gridLayoutMain);
            absoluteLayout.Children.Add(activityIndicator);
            Content = absoluteLayout;
        }

        protected override void OnAppearing()
        {
            // Disposed tracks visibility rather than real disposal: it is cleared whenever the
            // page comes back on screen and set again when it leaves.
            Disposed = false;
            base.OnAppearing();
            ScreenSize = DependencyService.Get<IPlatformSpecificCommonFunctions>().GetScreenSize();
        }

        protected override void OnDisappearing()
        {
            // Marks the page as gone so IsDisposed reports true while another page is on top or
            // after this one is popped.
            Disposed = true;
            base.OnDisappearing();
        }

        /// <summary>
        /// Virtual, but an override must still add exactly one row definition and use row 0, or
        /// every later panel's row index points at the wrong definition.
        /// </summary>
        protected virtual void CreateSearchControl()
        {
            _searchBar = new SearchBar
            {
                IsVisible = false,
                Placeholder = TranslationManager.Instance.GetTranslation("filter_prompt"),
                HeightRequest = 40,
                Margin = new Thickness(0, 0, 0, 15)
            };

            // Auto height lets the hidden search bar take no space until it is made visible.
            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _gridLayoutMain.Children.Add(_searchBar, 0, 0);
        }

        private void CreatePageHeaderPanel()
        {
            // Page header row 1 starts hidden; AddLabel makes a layout visible as soon as it gets
            // its first label.
            _headerLayout = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Start, IsVisible = false };
            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _gridLayoutMain.Children.Add(_headerLayout, 0, 1);
        }
        protected void CreateDocumentHeaderPanel()
        {
            _headerTableLayout = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Start, IsVisible = false };
            // Rounded frame around the document header table; both start hidden and are shown by
            // subclasses when header data exists.
            _rcvHeaderTableLayout = new Frame
            {
                BorderColor = ColorCollections.PanelBorder,
                BackgroundColor = ColorCollections.HeaderPanelBG,
                VerticalOptions = LayoutOptions.Start,
                Padding = 0,
                CornerRadius = 8,
                Margin = new Thickness(5, 5, 5, 5),
                IsVisible = false
            };
            _rcvHeaderTableLayout.Content = _headerTableLayout;
            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _gridLayoutMain.Children.Add(_rcvHeaderTableLayout, 0, 2);
        }
        protected void CreateStatusAndDocumentFooterPanel()
        {
            // Outer stack anchors the footer frame and status bar to the bottom of their row.
            StackLayout stackLayoutFooterOuter = new StackLayout
            {
                IsVisible = true,
                Spacing = 0,
                VerticalOptions = LayoutOptions.End
            };

            // Footer frame whose visibility PopulateFooterLabels controls: shown only when at
            // least one footer label was added.
            _rcvFooterLayout = new Frame
            {
                BorderColor = ColorCollections.PanelBorder,
                BackgroundColor = ColorCollections.FooterPanelBG,
                Padding = 0,
                CornerRadius = 8,
                Margin = new Thickness(5, 5, 5, 5),
                IsVisible = false
            };

            _footerPanel = new StackLayout { Spacing = 0, VerticalOptions = LayoutOptions.Start };
            _rcvFooterLayout.Content = _footerPanel;

            // Status bar stays hidden until SetStatusBar first puts text in it.
            _statusBar = new StackLayout { IsVisible = false, BackgroundColor = ColorCollections.StatusBarBG, Padding = new Thickness(5, 0, 0, 0) };

            stackLayoutFooterOuter.Children.Add(_rcvFooterLayout);
            stackLayoutFooterOuter.Children.Add(_statusBar);

            // This definition ends up as row 3, the stretching row used by the grid and card
            // panel, not the footer's row.
            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            _gridLayoutMain.Children.Add(stackLayoutFooterOuter, 0, 4);
        }

        protected void CreateGridControl()
        {
            // The grid receives the workflow name and combined user id from the constructor, so
            // WorkflowName must be assigned before this runs.
            _grid = new WMDMDataGrid(WorkflowName, UserManager.CombinedUserId, MasterDetailPage)
            {
                IsVisible = false
            };
            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _gridLayoutMain.Children.Add(_grid, 0, 3);
        }

        protected void CreateCardPanel()
        {
            // Card panel sits in the same row as the grid and gets this page as its owner.
            _cardPanel = new CardPanel(WorkflowName, UserManager.CombinedUserId, this)
            {
                IsVisible = false
            };
            _gridLayoutMain.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            _gridLayoutMain.Children.Add(_cardPanel, 0, 3);
        }

        public void CloseMenu()
        {
        }

        /// <summary>
        /// Returns true so the platform's default back navigation is suppressed; the close workflow
        /// and the pop then run later on the main thread. The close workflow is skipped when no
        /// interpreter exists, but the page is popped either way.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (Controller.Interpreter != null)
                {
                    await Controller.Interpreter.StartWorkflowFromAsync("wmdmcontrollercloseform", GetPageContext());
                }
                await Application.Current.MainPage.Navigation.PopAsync(ConfigManager.Instance.ShowPageAnimations);
            });
            return true;
        }

        public WfPageController Controller { get; protected set; }

        /// <summary>
        /// Needs Controller.Interpreter to be non-null. A "before" form-close override runs first:
        /// the close workflow runs only when that event returns true and does not mark itself
        /// handled. An "after" override then runs whether or not the close workflow ran. Example:
        /// the before event returns true with Handled set, so continueExecution becomes false and
        /// the close workflow is skipped, but the after event and the pop still happen.
        /// </summary>
        public virtual async Task ClosePage()
        {
            bool continueExecution = true;
            if (Controller.Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Controller.Interpreter.OverrideCode, OverrideEvent.FormClose, true);
                if (overrideEvent != null)
                {
                    continueExecution = await Controller.Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, GetPageContext());
                    continueExecution = !overrideEvent.Handled && continueExecution;
                }
            }
            if (continueExecution)
            {
                await Controller.Interpreter.StartWorkflowFromAsync("wmdmcontrollercloseform", GetPageContext());
            }
            if (Controller.Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Controller.Interpreter.OverrideCode, OverrideEvent.FormClose, false);
                if (overrideEvent != null)
                {
                    await Controller.Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, GetPageContext());
                }
            }
            await Application.Current.MainPage.Navigation.PopAsync(ConfigManager.Instance.ShowPageAnimations);
            // Completes the task the master-detail page waits on; TaskCompletionSource.SetResult
            // throws if it was already completed, so ClosePage must not finish twice for the same
            // pending task.
            MasterDetailPage._tcs.SetResult(true);
        }

        /// <summary>
        /// Adds one row made of an optional caption and a value to the given layout and shows that
        /// layout if it was hidden. Caption and value must not be null. Bold applies to the caption
        /// when there is one, otherwise to the value. Example: caption "Qty", forceColon true,
        /// value "5" gives "Qty:" followed by "5".
        /// </summary>
        protected virtual void AddLabel(string caption, string value, bool forceColon, bool boldText, StackLayout layout)
        {
            if (!layout.IsVisible)
            {
                layout.IsVisible = true;
            }

            StackLayout stackLayout = new StackLayout { Padding = new Thickness(5, 0, 0, 0), Orientation = StackOrientation.Horizontal };

            // An empty caption means a value-only row, which also moves any bold styling onto the
            // value label.
            if (!caption.Equals(""))
            {
                if (forceColon && !caption.EndsWith(":"))
                {
                    caption += ":";
                }
                Label captionLabel = new Label
                {
                    IsVisible = true,
                    TextColor = ColorCollections.Black,
                    FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                    Text = caption,
                    VerticalOptions = LayoutOptions.End,
                    MinimumWidthRequest = 500,
                };
                if (boldText)
                {
                    captionLabel.FontAttributes = FontAttributes.Bold;
                }
                stackLayout.Children.Add(captionLabel);
            }

            // Turns the two-character sequence backslash-n in the text into real line breaks, so
            // "A\nB" shows on two lines.
            value = value.Replace("\\n", Environment.NewLine);
            Label valueLabel = new Label
            {
                IsVisible = true,
                TextColor = ColorCollections.Black,
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                Text = value,
                VerticalOptions = LayoutOptions.End
            };

            if (caption.Equals("") && boldText)
            {
                valueLabel.FontAttributes = FontAttributes.Bold;
            }
            stackLayout.Children.Add(valueLabel);
            layout.Children.Add(stackLayout);
        }

        /// <summary>
        /// Replaces whatever was in the status bar with a single label, so repeated calls never
        /// stack messages.
        /// </summary>
        public virtual void SetStatusBar(string text)
        {
            _statusBar.Children.Clear();

            Label statusBarLabel = new Label
            {
                FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                TextColor = Xamarin.Forms.Color.Black,
                Text = text
            };

            _statusBar.Children.Add(statusBarLabel);

            if (!_statusBar.IsVisible)
            {
                _statusBar.IsVisible = true;
            }
        }

        /// <summary>
        /// True only when this page is last on the navigation stack and also last on the modal
        /// stack; an empty stack counts as on top. Example: with no modals open and this page last
        /// in the navigation stack, the result is true. With any modal page open, the result is
        /// false unless that modal is this page.
        /// </summary>
        public bool IsPageOnTop()
        {
            bool onTop = true;
            bool onModalTop = true;
            IReadOnlyList<Xamarin.Forms.Page> navigationStack = GetNavigation().NavigationStack;
            if (navigationStack.Count > 0)
            {
                onTop = navigationStack[navigationStack.Count - 1].Equals(this);
            }
            IReadOnlyList<Xamarin.Forms.Page> modalStack = GetNavigation().ModalStack;
            if (modalStack.Count > 0)
            {
                onModalTop = modalStack[modalStack.Count - 1].Equals(this);
            }
            return onTop && onModalTop;
        }

        public abstract void AddHeaderLabel(string caption, string value, bool forceColon);
        public abstract void ClearHeaderContextFromPageContext();

        public abstract void ClearLineContextFromPageContext();
        public abstract void CopyHeaderContextToPageContext();
        public abstract void CopyLineContextToPageContext();
        public virtual Dictionary<string, object> GetPageContext()
        {
            return _context;
        }
        public abstract Task<bool> FindAnyLine(string columnToFind, string searchValue);
        public abstract Task<bool> FindMatchingLine();
        public abstract WfPageController GetController();
        protected void ClearFooterLabels()
        {
            _footerPanel.Children.Clear();
            _rcvFooterLayout.IsVisible = false;
        }
        /// <summary>
        /// Always clears the footer first, so a null row or no column definitions leaves it empty
        /// and hidden.
        /// </summary>
        public void PopulateFooterLabels(DataRow row)
        {
            bool foundCaptionOnlyColumn = false;

            ClearFooterLabels();

            if (row == null || _grid.NAVColumns == null)
            {
                return;
            }
            foreach (string columnName in _grid.NAVColumns.Keys)
            {
                ColumnProperty columnProperties = _grid.NAVColumns[columnName];
                // Footer labels are built from columns hidden in the grid that still have a
                // non-zero editor, so hidden fields appear below the grid instead.
                if (!columnProperties.Visible && columnProperties.Editor != 0)
                {
                    string captionToUse = "";
                    if (columnProperties.ShowCaption)
                    {
                        captionToUse = columnProperties.Caption;
                    }
                    // The caption is shown only when ShowCaption is set; bold goes on captioned
                    // labels, and a caption-less label shows just the value in normal weight.
                    AddLabel(captionToUse, row[columnName].ToString(), true, !captionToUse.Equals(""), _footerPanel);
                    foundCaptionOnlyColumn = true;
                }
            }
            _rcvFooterLayout.IsVisible = foundCaptionOnlyColumn;
        }
        public abstract System.Collections.Generic.Dictionary<string, object> GetHeaderContext();
        public abstract int GetLineNumber();
        public abstract System.Collections.Generic.List<LPRequiredLine> GetLPAssignableLines(string toteSourceNumber);
        public abstract Task<QuantityDialogDetail> GetQuantityDialogDetails(EventBehavior eventbehavior, StartFromOption startingFrom);
        public abstract string GetSelectedBinCode();
        public abstract string GetSelectedItemNumber();
        public abstract string GetSelectedLotNumber();
        public abstract string GetSelectedSerialNumber();

        public abstract string GetSelectedVariantCode();
        /// <summary>
        /// True when any reservation entry has the same lot and serial, ignoring case, and still
        /// has base quantity not yet handled. Example: QtyBase 5 with QtyToHandleBase 3 counts,
        /// while 5 with 5 does not. An empty list gives false.
        /// </summary>
        public bool IsLotSerialPreDefined(string serialNumber, string lotNumber, List<ReservationEntry> reservationEntries)
        {
            return reservationEntries.Any(x => x.LotNumber.Equals(lotNumber, StringComparison.InvariantCultureIgnoreCase) && 
                                               x.SerialNumber.Equals(serialNumber, StringComparison.InvariantCultureIgnoreCase) && 
                                               x.QtyBase > x.QtyToHandleBase);
        }
        /// <summary>
        /// Decides whether one grid cell agrees with the latest scans; the first column rule whose
        /// name matches is applied and unmatched columns return false. Item-related rules are
        /// skipped when no item barcode was scanned, so such a column falls through to the shelf
        /// check and then false. The value must be a string, or a DateTime for the expiry column,
        /// or the cast throws.
        /// </summary>
        public bool IsColumnMatch(string columnName, object value, FindLineBehaviorHeader behavior)
        {
            bool matches = false;
            if (columnName.Equals(_commonLineFields.BinCodeColumn, StringComparison.CurrentCultureIgnoreCase))
            {
                // With the "req_bins" setting off, any bin value matches. With it on and a bin
                // scanned, the bin must match, or the cell must be blank with Update blank
                // behaviour. With no bin scanned, the result is the IgnoreBins flag.
                if (ConfigManager.Instance.GetValueAsBool("req_bins", false))
                {
                    string columnValue = (string)value;
                    if (LastBinBarcodeScanned != null)
                    {
                        matches = LastBinBarcodeScanned.BinNumber.Equals(columnValue, StringComparison.CurrentCultureIgnoreCase);
                        if (!matches && columnValue.Equals("") && behavior.BlankBehavior == BlankBinBehavior.Update)
                        {
                            matches = true;
                        }
                    }
                    else
                    {
                        if (!matches)
                        {
                            matches = behavior.IgnoreBins;
                        }
                    }
                }
                else
                {
                    matches = true;
                }
            }
            else if (LastItemBarcodeScanned != null && columnName.Equals(_commonLineFields.ItemNumberColumn, StringComparison.CurrentCultureIgnoreCase))
            {
                matches = LastItemBarcodeScanned.ItemNumber.Equals((string)value, StringComparison.CurrentCultureIgnoreCase);
            }
            else if (LastItemBarcodeScanned != null && columnName.Equals(_commonLineFields.VariantCodeColumn, StringComparison.CurrentCultureIgnoreCase))
            {
                matches = LastItemBarcodeScanned.VariantCode.Equals((string)value, StringComparison.CurrentCultureIgnoreCase);
            }
            else if (LastItemBarcodeScanned != null && columnName.Equals(_commonLineFields.LotNumberColumn, StringComparison.CurrentCultureIgnoreCase))
            {
                String columnValue = (string)value;
                // A blank lot on the line accepts any scanned lot.
                if (columnValue.Equals(""))
                {
                    matches = true;
                }
                else
                {
                    matches = LastItemBarcodeScanned.LotNumber.Equals(columnValue, StringComparison.CurrentCultureIgnoreCase);
                }
            }
            else if (LastItemBarcodeScanned != null && columnName.Equals(_commonLineFields.ExpiryDateColumn, StringComparison.CurrentCultureIgnoreCase))
            {
                DateTime columnValue = (DateTime)value;

                // The configured minimum date on either side means no expiry is known, so it
                // matches anything. Otherwise the dates must be exactly equal.
                if (columnValue.Equals(ConfigManager.Instance.MinDate) || LastItemBarcodeScanned.ExpirationDate.Equals(ConfigManager.Instance.MinDate))
                {
                    matches = true;
                }
                else
                {
                    matches = LastItemBarcodeScanned.ExpirationDate.Equals(columnValue);
                }
            }
            else if (LastItemBarcodeScanned != null && (columnName.Equals(_commonLineFields.SerialNumberColumn, StringComparison.CurrentCultureIgnoreCase)))
            {
                String columnValue = (string)value;
                if (columnValue.Equals(""))
                {
                    matches = true;
                }
                else
                {
                    matches = LastItemBarcodeScanned.SerialNumber.Equals(columnValue, StringComparison.CurrentCultureIgnoreCase);
                }
            }
            else if (LastItemBarcodeScanned != null && columnName.Equals(_commonLineFields.UnitOfMeasureColumn, StringComparison.CurrentCultureIgnoreCase))
            {
                // Here it is the scanned unit that acts as a wildcard: a barcode without a unit
                // matches any line unit.
                if (LastItemBarcodeScanned.UnitOfMeasure.Equals(""))
                {
                    matches = true;
                }
                else
                {
                    matches = LastItemBarcodeScanned.UnitOfMeasure.Equals((string)value, StringComparison.CurrentCultureIgnoreCase);
                }
            }
            else if (columnName.Equals(_commonLineFields.ShelfNumberColumn, StringComparison.CurrentCultureIgnoreCase))
            {
                String columnValue = (string)value;
                // With a tag scanned, the shelf must match, or the cell may be blank under Update
                // behaviour. With no tag scanned, only lines with a blank shelf match.
                if (LastTagBarcodeScanned != null)
                {
                    matches = LastTagBarcodeScanned.ShelfNumber.Equals(columnValue, StringComparison.CurrentCultureIgnoreCase);
                    if (!matches && columnValue.Equals("") && behavior.BlankBehavior == BlankBinBehavior.Update)
                    {
                        matches = true;
                    }
                }
                else
                {
                    if (columnValue.Equals(""))
                    {
                        matches = true;
                    }
                }
            }
            return matches;
        }
        /// <summary>
        /// Default for pages without a quantity concept; subclasses override it to return a line's
        /// remaining quantity.
        /// </summary>
        public virtual decimal GetQtyLeftToHandle(DataRow row)
        {
            return Decimal.Zero;
        }
        public abstract System.Threading.Tasks.Task<int> LoadDataSetAsync(int eventID);
        /// <summary>
        /// Counts outstanding Show calls so nested operations keep the indicator running until the
        /// last one hides it.
        /// </summary>
        protected int ActivityIndicatorCount { get; set; }
        /// <summary>
        /// Starts the spinner only on the first request. The one-millisecond delay makes the method
        /// yield before returning, giving the main thread a turn to draw the indicator before the
        /// caller continues.
        /// </summary>
        public async Task ShowActivityIndicatorAsync()
        {
            ActivityIndicatorCount++;
            if (!activityIndicator.IsRunning)
            {
                activityIndicator.IsRunning = true;
                await Task.Delay(1);
            }
        }
        /// <summary>
        /// Stops the spinner only when every Show has been matched. The count is clamped at zero,
        /// so an extra Hide cannot leave it negative. Example: two Shows then one Hide keeps it
        /// running, and a second Hide stops it.
        /// </summary>
        public void HideActivityIndicator()
        {
            ActivityIndicatorCount--;
            if (ActivityIndicatorCount <= 0)
            {
                ActivityIndicatorCount = 0;
                if (activityIndicator.IsRunning)
                {
                    activityIndicator.IsRunning = false;
                }
            }
        }
        public bool _hasTextOnlyBarcodeBlock;
        public bool HasTextOnlyBarcodeBlock()
        {
            return _hasTextOnlyBarcodeBlock;
        }
        public abstract void OnStartLicensePlate();
        public abstract void OnStopLicensePlate();
        public virtual void ConfigureLineFields(CommonLineFields lineFields)
        {
            _commonLineFields = lineFields;
        }
        /// <summary>
        /// Merges the given entries into this page's context, overwriting existing keys. Keys
        /// differing only in case collapse into one entry, with the last one copied winning.
        /// </summary>
        public virtual void CopyContext(Dictionary<string, object> context)
        {
            foreach (string key in context.Keys)
            {
                this._context[key] = context[key];
            }
        }
        public virtual INavigation GetNavigation()
        {
            return Application.Current.MainPage.Navigation;
        }
        public virtual ContentPage GetPage()
        {
            return this;
        }
        /// <summary>
        /// Returns a new dictionary with the same case-insensitive comparer. The value objects
        /// themselves are the same references, so changing a mutable value affects both copies.
        /// </summary>
        public virtual Dictionary<string, object> CopyPageContext()
        {
            Dictionary<String, object> copiedContext = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
            foreach (string key in _context.Keys)
            {
                copiedContext[key] = _context[key];
            }
            return copiedContext;
        }
        /// <summary>
        /// Default returns an empty dictionary; pages with selectable lines override it.
        /// </summary>
        public virtual Dictionary<string, object> GetSelectedLineContext()
        {
            return new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
        }
        /// <summary>
        /// Reflects on-screen state from OnAppearing and OnDisappearing, not object lifetime.
        /// </summary>
        public virtual bool IsDisposed()
        {
            return Disposed;
        }

        public EventBehavior CurrentEventBehavior { get; set; }
        public void SetCurrentBehavior(EventBehavior behavior)
        {
            CurrentEventBehavior = behavior;
        }
        public Barcode LastBarcodeScanned { get; set; }
        public ItemBarcode LastItemBarcodeScanned { get; set; }
        public BinBarcode LastBinBarcodeScanned { get; set; }
        public TagBarcode LastTagBarcodeScanned { get; set; }
        public LPBarcode LastLPBarcodeScanned { get; set; }
        public LocationBarcode LastLocationBarcodeScanned { get; set; }
        /// <summary>
        /// LastBarcodeScanned is always replaced, while only the typed property for the barcode's
        /// kind changes, and the first matching type check wins. Earlier scans of other kinds
        /// remain in place, so an item scan followed by a bin scan leaves both available to
        /// IsColumnMatch. A null barcode clears only LastBarcodeScanned.
        /// </summary>
        public void SetLastBarcodeScanned(Barcode barcode)
        {
            LastBarcodeScanned = barcode;
            if (barcode is ItemBarcode)
            {
                LastItemBarcodeScanned = (ItemBarcode)barcode;
            }
            else if (barcode is BinBarcode)
            {
                LastBinBarcodeScanned = (BinBarcode)barcode;
            }
            else if (barcode is LPBarcode)
            {
                LastLPBarcodeScanned = (LPBarcode)barcode;
            }
            else if (barcode is TagBarcode)
            {
                LastTagBarcodeScanned = (TagBarcode)barcode;
            }
            else if (barcode is LocationBarcode)
            {
                LastLocationBarcodeScanned = (LocationBarcode)barcode;
            }

        }
        public abstract void SetDisplayMode(DisplayModeType mode, bool autoAdvance, bool allowFindLine);
        public abstract Task SetHideCompletedAsync(bool hideCompleted);
        public abstract void SetLineScanned(int lineNumber);
        public abstract void SetShowRemaining(ShowRemainingMode mode);
        public abstract void SetStatusBarText(string text);
        public abstract void ScanBarcode(string barcode);
        /// <summary>
        /// Sets the page title shown in the navigation bar; the constructor starts it empty.
        /// </summary>
        public void SetTitle(string caption)
        {
            Title = caption;
        }
        public abstract void ShowSearchControl(bool visible);
        public bool ForceColons { get; set; }
        public bool Disposed { get; set; }
        public string WorkflowName { get; set; }
        public abstract Task<int> UpdateDataSetAsync(int eventID);
        public abstract bool WasLineScanned(int lineNumber);
        public abstract bool IsLineSelected();
        public abstract void SetListenForScans(bool listen);
    }
}
