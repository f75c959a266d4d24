/*
 * Shows a workflow's menu as a list and runs the chosen option's action against the workflow page
 * that owns the menu. The list and its row template are built in the constructor, and the menu
 * data is fetched once, on first appearance, through MenuManager. A list selection, a matching
 * keyboard shortcut and ProcessDoubleClick all lead into ProcessMenuClick. ProcessMenuClick copies
 * context into the page context, dispatches on StandardAction to one handler, asks for
 * confirmation if the option needs it, and then fires the server event, reloads or closes.
 * Handlers pass values to later workflow steps by writing keys such as dialog_result and
 * action_result into the shared page context dictionary.
 */
using DevExpress.Mobile.DataGrid;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.Portable.MathSolver;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfData;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Linq;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow
{
    public class WorkflowMenuPage : ContentPage
    {
        /// <summary>
        /// Created by CreateWorkflowPageMenuBar, which is why the constructor calls that method
        /// before assigning Content.
        /// </summary>
        private ListView _listView;
        /// <summary>
        /// Used only to hide the flyout after a list selection when the menu behavior is Default or
        /// Popover.
        /// </summary>
        private readonly WFPageMasterDetail _masterDetailPage;
        /// <summary>
        /// Null until the first OnAppearing finishes awaiting GetMenu. Key handling,
        /// ProcessDoubleClick and the public toggle methods read it, so they depend on that load
        /// having completed.
        /// </summary>
        private Portable.WFMenu _workflowMenu;

        /// <summary>
        /// Passed to MenuManager to fetch the menu and to the table lookup dialogs, and written to
        /// the debug log on each click.
        /// </summary>
        private string WorkflowName { get; set; }
        /// <summary>
        /// While true, list selections and key presses are ignored. ProcessDoubleClick does not
        /// check this flag.
        /// </summary>
        public bool Suspended { get; set; }

        /// <summary>
        /// The page the menu acts on. Several handlers cast it to WFPageBase to reach its
        /// controller, so it is expected to be one.
        /// </summary>
        public IWorkflowPage WorkflowPage { get; set; }
        /// <summary>
        /// Guards the one-time menu load. It is set before the await so that a second OnAppearing
        /// during loading does not start another fetch.
        /// </summary>
        private bool Loaded { get; set; }

        /// <summary>
        /// Builds the list view and makes it the page content. The menu itself is loaded later, in
        /// OnAppearing. Exceptions are shown as error messages and are not rethrown.
        /// </summary>
        public WorkflowMenuPage(IWorkflowPage workflowpage, string workflowName, WFPageMasterDetail masterDetailPage)
        {
            try
            {
                WorkflowName = workflowName;
                WorkflowPage = workflowpage;
                _masterDetailPage = masterDetailPage;

                Title = "Menu";

                CreateWorkflowPageMenuBar();

                Suspended = false;

                Content = _listView;
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WorkflowMenuPage", ex);
            }
        }

        /// <summary>
        /// The menu is fetched only on the first appearance, and later appearances reuse it. The
        /// key handler is attached each time the page appears and removed in OnDisappearing. On the
        /// first appearance, the handler is attached only after the load has been awaited, so keys
        /// are not handled while the menu is loading.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (!Loaded)
            {
                Loaded = true;
                _workflowMenu = await MenuManager.Instance.GetMenu(WorkflowName, ImageManager.Instance);
                _listView.ItemsSource = _workflowMenu.Menus;
            }

            App.KeyManager.KeyPressed += KeyManager_KeyPressed;
        }

        /// <summary>
        /// Builds the lookup key by uppercasing the key and wrapping it in modifier prefixes in a
        /// fixed order: Alt first, then Ctrl, then Shift, each added in front. For example, "f"
        /// with Alt, Ctrl and Shift goes "F" → "ALT+F" → "CTRL+ALT+F" → "SHIFT+CTRL+ALT+F". The
        /// dictionary lookup is exact, so shortcuts in the menu must be written in this same order.
        /// </summary>
        private async void KeyManager_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            if (Suspended) return;
            string search = e.Key.ToUpper();

            if (e.AltPressed)
            {
                search = "ALT+" + search;
            }

            if (e.CtrlPressed)
            {
                search = "CTRL+" + search;
            }

            if (e.ShiftPressed)
            {
                search = "SHIFT+" + search;
            }

            if (_workflowMenu.MenuShortcuts.ContainsKey(search))
            {
                await ProcessMenuClick(_workflowMenu.MenuShortcuts[search]);
            }
        }

        /// <summary>
        /// Treats a double click as an Enter press by running the option bound to the "ENTER"
        /// shortcut. It does nothing if no option has that shortcut.
        /// </summary>
        public async Task ProcessDoubleClick()
        {
            if (_workflowMenu.MenuShortcuts.ContainsKey("ENTER"))
            {
                await ProcessMenuClick(_workflowMenu.MenuShortcuts["ENTER"]);
            }
        }

        /// <summary>
        /// Detaching here stops a hidden menu page from acting on key presses and keeps the handler
        /// from being attached twice when the page reappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            App.KeyManager.KeyPressed -= KeyManager_KeyPressed;
            base.OnDisappearing();
        }

        /// <summary>
        /// Errors during building are shown rather than rethrown. In that case _listView may be
        /// unset when the constructor assigns Content.
        /// </summary>
        private void CreateWorkflowPageMenuBar()
        {
            try
            {
                // Row height is four times the configured label font size, so a label size of 15
                // gives rows 60 units high.
                _listView = new ListView {RowHeight = Convert.ToInt32(CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize) * 4)};

                // Each row is a three-column grid. The icon sits in a fixed 40-unit column, and
                // the remaining width is split two thirds to the caption and one third to the
                // shortcut text. Binding paths are plain strings naming MenuOption properties, so
                // renaming those properties silently breaks the bindings.
                _listView.ItemTemplate = new DataTemplate(() =>
                {
                    Grid grid = new Grid();
                    grid.Padding = new Thickness(5, 10);
                    grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(40)});
                    grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)});
                    grid.ColumnDefinitions.Add(new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)});

                    Image image = new Image();
                    image.SetBinding(Image.SourceProperty, new Binding("IconSource"));
                    // Options without an image hide their icon, leaving the first column empty.
                    image.SetBinding(IsVisibleProperty, new Binding("HasImage"));

                    Label captionLabel = new Label
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                        FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                        VerticalTextAlignment = TextAlignment.Center
                    };

                    captionLabel.SetBinding(Label.TextProperty, "Caption");
                    // Text color and font attributes come from the option, so a bound color
                    // replaces the Black set in the initializer.
                    captionLabel.SetBinding(Label.TextColorProperty, "TextColor");
                    captionLabel.SetBinding(Label.FontAttributesProperty, "FontAttribute");
                    Label shortcutLabel = new Label
                    {
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        TextColor = Color.Black,
                        FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize),
                        VerticalTextAlignment = TextAlignment.Center
                    };

                    shortcutLabel.SetBinding(Label.TextProperty, "Shortcut");
                    // The shortcut label uses the same color and font bindings as the caption, so
                    // both parts of a row are styled alike.
                    shortcutLabel.SetBinding(Label.TextColorProperty, "TextColor");
                    shortcutLabel.SetBinding(Label.FontAttributesProperty, "FontAttribute");
                    grid.Children.Add(image, 0, 0);
                    grid.Children.Add(captionLabel, 1, 0);
                    grid.Children.Add(shortcutLabel, 2, 0);

                    return new ViewCell {View = grid};
                });

                _listView.ItemSelected += ListView_ItemSelected;
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WorkflowMenuPage", ex);
            }
        }

        /// <summary>
        /// Setting SelectedItem back to null at the end raises this event again. The null check
        /// stops that reset from running another action, and clearing the selection lets the same
        /// row be chosen twice in a row.
        /// </summary>
        private async void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            try
            {
                if (Suspended) return;
                if (e.SelectedItem == null) return;
                MenuOption selectedOption = e.SelectedItem as MenuOption;
                // The flyout is hidden before the action runs, so dialogs and pages opened by the
                // action appear over the detail page.
                if (ConfigManager.Instance.MenuBehavior == WMDMMenuBehavior.Default || ConfigManager.Instance.MenuBehavior == WMDMMenuBehavior.Popover)
                {
                    _masterDetailPage.IsPresented = false;
                }

                // ProcessMenuClick catches its own exceptions, so the selection reset after it
                // still runs when an action fails.
                await ProcessMenuClick(selectedOption);
                ((ListView) sender).SelectedItem = null;
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WorkflowMenuPage", ex);
            }

        }

        /// <summary>
        /// Nothing runs while a modal page is open. Header context is always copied into the page
        /// context. Options that require a line stop silently when no line is selected, and
        /// otherwise the line context is copied as well. result starts as true, so options with no
        /// dedicated handler, including Close, still go through confirmation, event, refresh and
        /// close. Confirmation is asked after the action, so a No answer blocks only the follow-up
        /// steps, not the action itself.
        /// </summary>
        private async Task ProcessMenuClick(MenuOption menuOption)
        {
            try
            {
                 // Logged before the modal and line checks, so the log also lists clicks that end
                 // up doing nothing.
                 App.Logger.Debug("Application: [{0}] executing menu: [{1}]", WorkflowName, menuOption.Caption);

                // Returns before any context copying, so a click made while a dialog is open
                // leaves the page context untouched.
                if (Navigation.ModalStack.Count > 0) return;
                // Header values are copied before the line check, so they reach the page context
                // even when a line-requiring option stops early.
                WorkflowPage.CopyHeaderContextToPageContext();
                if (menuOption.RequireLine)
                {
                    if (WorkflowPage.IsLineSelected())
                    {
                        WorkflowPage.CopyLineContextToPageContext();
                    }
                    else
                    {

                        return;
                    }
                }

                bool result = true;
                switch (menuOption.StandardAction)
                {
                    case StandardMenuAction.CustomQuantity:
                        result = await ProcessMenuCustomQuantity(menuOption);
                        break;
                    case StandardMenuAction.CustomText:
                        result = await ProcessMenuCustomText(menuOption);
                        break;
                    case StandardMenuAction.LicensePlateCreate:
                        result = await ProcessMenuLPCreate(menuOption);
                        break;
                    case StandardMenuAction.LicensePlateShow:
                        result = ProcessMenuLPShow();
                        break;
                    case StandardMenuAction.ChangeQuantity:
                        result = await ProcessMenuChangeQuantity();
                        break;
                    case StandardMenuAction.LookupToBarcode:
                        result = await ProcessMenuLookupToBarcode(menuOption);
                        break;
                    case StandardMenuAction.PromptToBarcode:
                        result = await ProcessMenuPromptToBarcode(menuOption);
                        break;
                    case StandardMenuAction.BinInquiry:
                        result = await ProcessMenuBinInquiry();
                        break;
                    case StandardMenuAction.ItemInquiry:
                        result = await ProcessMenuItemInquiry();
                        break;
                    case StandardMenuAction.ItemPicture:
                        result = await ProcessMenuItemPicture();
                        break;
                    case StandardMenuAction.CustomForm:
                        result = await ProcessMenuCustomForm(menuOption);
                        break;
                    case StandardMenuAction.LookupList:
                        result = await ProcessMenuLookupList(menuOption);
                        break;
                    case StandardMenuAction.HideCompleted:
                        result = await ProcessMenuHideCompleted(menuOption);
                        break;
                    case StandardMenuAction.ChoosePicture:
                        result = await ProcessMenuChoosePicture();
                        break;
                    case StandardMenuAction.TakePicture:
                        result = await ProcessMenuTakePicture();
                        break;
                    case StandardMenuAction.StartModule:
                        result = await ProcessMenuStartModule(menuOption);
                        break;
                    case StandardMenuAction.CustomEvent:
                        result = await ProcessMenuCustomEvent(menuOption);
                        break;
                    case StandardMenuAction.OfflineApplication:
                        result = ProcessMenuOfflineApplication();
                        break;
                    default:
                        break;
                }

                // Confirmation is asked only when the action reported success. A cancelled dialog
                // (false) therefore skips the question, and a No answer turns result false.
                if (result && menuOption.RequireConfirm)
                {
                    result = await ProcessMenuRequireConfirm(menuOption);
                }

                if (result)
                {
                    // The event is fired only for a positive NavEventGenID. The two barcode
                    // actions are excluded because their handlers already sent that event ID to
                    // the server themselves.
                    if (menuOption.NavEventGenID > 0 && menuOption.StandardAction != StandardMenuAction.LookupToBarcode && menuOption.StandardAction != StandardMenuAction.PromptToBarcode)
                    {
                        await ProcessMenuFireEvent(menuOption);
                    }

                    // The refresh comes after the server event, so the reloaded data includes what
                    // that event changed.
                    if (menuOption.RefreshOnSuccess)
                    {
                        await ProcessMenuRefreshOnSuccess();
                    }

                    // Close runs last, after the event and refresh have used the page.
                    if (menuOption.StandardAction == StandardMenuAction.Close)
                    {
                        await ProcessMenuClose();
                    }
                }
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "processMenuClick", ex);
            }
        }

        /// <summary>
        /// Evaluates an expression against the given context with EquationSolver.SolveText and
        /// returns the resulting text.
        /// </summary>
        private static string EvaluateText(string expression, Dictionary<string, object> context)
        {
            string result = EquationSolver.SolveText(expression, context);
            return result;
        }

        /// <summary>
        /// Every text setting in this class is resolved the same way. An empty setting uses a fixed
        /// translation key. Otherwise the setting itself is treated as a translation key,
        /// translated and evaluated against the page context; if that yields an empty string, the
        /// raw setting is evaluated instead.
        /// </summary>
        private async Task<bool> ProcessMenuCustomQuantity(MenuOption menuOption)
        {
            var tm = TranslationManager.Instance;

            string title = menuOption.QuantityTitle;
            if (title.Equals("")) title = tm.GetTranslation("custom_value_title");
            else
            {
                title = (EvaluateText(tm.GetTranslation(menuOption.QuantityTitle), WorkflowPage.GetPageContext()));
                if (title.Equals("")) title = (EvaluateText((menuOption.QuantityTitle), WorkflowPage.GetPageContext()));
            }

            string prompt = menuOption.QuantityPrompt1;
            if (prompt.Equals("")) prompt = tm.GetTranslation("custom_value_prompt");
            else
            {
                prompt = (EvaluateText(tm.GetTranslation(menuOption.QuantityPrompt1), WorkflowPage.GetPageContext()));
                if (prompt.Equals("")) prompt = (EvaluateText((menuOption.QuantityPrompt1), WorkflowPage.GetPageContext()));
            }

            // An empty default becomes "0". The IsNullOrEmpty check below therefore skips
            // evaluation only when QuantityDefault is null.
            string defaultValue = menuOption.QuantityDefault == string.Empty ? "0" : menuOption.QuantityDefault;
            if (!string.IsNullOrEmpty(defaultValue)) defaultValue = (EvaluateText((defaultValue), WorkflowPage.GetPageContext()));
            // Empty minimum and maximum settings also become "0" before they are parsed.
            var minimum = menuOption.QuantityMinimum == string.Empty ? "0" : menuOption.QuantityMinimum;
            var maximum = menuOption.QuantityMaximum == string.Empty ? "0" : menuOption.QuantityMaximum;

            // With decimals disallowed, input rounds to 0 places whatever DecimalPlaces says. With
            // decimals allowed and DecimalPlaces = 2, it rounds to 2 places.
            int decimalPointsToRound = !ConfigManager.Instance.AllowDecimals ? 0 : ConfigManager.Instance.DecimalPlaces;

            // All three limits are parsed with the cached server culture, so the decimal separator
            // in the settings must follow that culture.
            InputNumberDialogResult result = await EnterNumberDialog.ShowEnterNumberDialog(Navigation, title, prompt, CommonFunctions.GetDecimal(defaultValue, ConfigManager.Instance.CachedNAVServerCulture), CommonFunctions.GetDecimal(minimum, ConfigManager.Instance.CachedNAVServerCulture), CommonFunctions.GetDecimal(maximum, ConfigManager.Instance.CachedNAVServerCulture), decimalPointsToRound, true, false);
            // Both keys are written whether or not the user confirmed. dialog_result holds the
            // DialogResult enum's numeric value as text, and action_result holds the value
            // formatted for the server.
            WorkflowPage.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();
            WorkflowPage.GetPageContext()["action_result"] = CommonFunctions.ConvertDecimalToStringForServer(result.OutputValue);

            return result.DialogResult == DialogResult.OK;
        }

        /// <summary>
        /// Resolves title and prompt as in ProcessMenuCustomQuantity. The default text is evaluated
        /// only when it is non-empty, and it may be null.
        /// </summary>
        private async Task<bool> ProcessMenuCustomText(MenuOption menuOption)
        {
            var tm = TranslationManager.Instance;

            string title = menuOption.TextTitle;
            if (title.Equals("")) title = tm.GetTranslation("custom_text_title");
            else
            {
                title = (EvaluateText(tm.GetTranslation(menuOption.TextTitle), WorkflowPage.GetPageContext()));
                if (title.Equals("")) title = (EvaluateText((menuOption.TextTitle), WorkflowPage.GetPageContext()));
            }

            string prompt = menuOption.TextPrompt;
            if (prompt.Equals("")) prompt = tm.GetTranslation("custom_text_prompt");
            else
            {
                prompt = (EvaluateText(tm.GetTranslation(menuOption.TextPrompt), WorkflowPage.GetPageContext()));
                if (prompt.Equals("")) prompt = (EvaluateText((menuOption.TextPrompt), WorkflowPage.GetPageContext()));
            }

            string defaultValue = menuOption.TextDefault;
            if (!string.IsNullOrEmpty(defaultValue)) defaultValue = (EvaluateText((defaultValue), WorkflowPage.GetPageContext()));

            InputBoxResult result = await EnterTextDialog.ShowEnterTextDialog(Navigation, title, prompt, defaultValue, menuOption.TextMaxLength, false, false, true);
            WorkflowPage.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();
            // A null text is stored as an empty string, so action_result is never null after this
            // dialog.
            WorkflowPage.GetPageContext()["action_result"] = result.Text ?? "";

            return result.DialogResult == DialogResult.OK;
        }

        /// <summary>
        /// A checked option means a license plate is active, so the click stops it; otherwise the
        /// click starts one. This method does not change Checked or the caption; ToggleLPStartStop
        /// does that.
        /// </summary>
        private async Task<bool> ProcessMenuLPCreate(MenuOption menuOption)
        {
            if (menuOption.Checked)
            {
                await WorkflowPage.GetController().StopLicensePlateAsync();
            }
            else
            {
                await WorkflowPage.GetController().StartLicensePlateAsync();
            }

            return true;
        }

        /// <summary>
        /// Has no action of its own. Returning true lets the shared confirm, event, refresh and
        /// close steps run.
        /// </summary>
        private bool ProcessMenuLPShow()
        {
            return true;
        }

        /// <summary>
        /// Marks the page's event behavior as a manual quantity change, then starts the interpreter
        /// at the named block with the line context copied in. The behavior is not reset here.
        /// </summary>
        private async Task<bool> ProcessMenuChangeQuantity()
        {
            ((WFPageBase)WorkflowPage).CurrentEventBehavior = EventBehavior.ManualChangeQuantity;
            WorkflowPage.CopyLineContextToPageContext();
            bool success =
                await
                    ((WFPageBase)WorkflowPage).Controller.Interpreter.StartWorkflowFromAsync("wmdmcontrollerchangequantityonrow",
                        WorkflowPage.GetPageContext());
            // A false return is reported as a missing block. The exception is thrown to
            // ProcessMenuClick, which shows it.
            if (success == false)
            {
                throw new Exception(String.Format(TranslationManager.Instance.GetTranslation("err_missing_block"),
                    "When Quantity Should Change on a Row"));
            }
            return true;
        }

        /// <summary>
        /// The four lookup keys are written into the page context before the server call, which
        /// receives that context. Custom1 supplies the field list and Custom2 the lookup format.
        /// Each column the user picks is stored as "action_result." plus the column name. The
        /// method returns true even on cancel, so a required confirmation still follows.
        /// </summary>
        private async Task<bool> ProcessMenuLookupToBarcode(MenuOption menuOption)
        {
            var tm = TranslationManager.Instance;

            WorkflowPage.GetPageContext()["table_id"] = menuOption.LookupTable;
            WorkflowPage.GetPageContext()["table_filter"] = menuOption.LookupFilter;
            WorkflowPage.GetPageContext()["table_fields"] = menuOption.Custom1;
            WorkflowPage.GetPageContext()["lookupformat"] = menuOption.Custom2;

            var serverResult = await
                NAVConnectionManagement.Instance.GetResponseFromNAV(menuOption.NavEventGenID, WorkflowPage.GetPageContext());

            // Server errors are checked before any dialog opens, so a failed event shows no
            // lookup.
            CommonFunctions.CheckError(serverResult);

            string title = menuOption.TextTitle;
            if (title.Equals("")) title = tm.GetTranslation("custom_text_title");
            else
            {
                title = (EvaluateText(tm.GetTranslation(menuOption.TextTitle), WorkflowPage.GetPageContext()));
                if (title.Equals("")) title = (EvaluateText((menuOption.TextTitle), WorkflowPage.GetPageContext()));
            }

            string prompt = menuOption.TextPrompt;
            if (prompt.Equals("")) prompt = tm.GetTranslation("custom_text_prompt");
            else
            {
                prompt = (EvaluateText(tm.GetTranslation(menuOption.TextPrompt), WorkflowPage.GetPageContext()));
                if (prompt.Equals("")) prompt = (EvaluateText((menuOption.TextPrompt), WorkflowPage.GetPageContext()));
            }

            TableLookupDialogResult result = await ChooseTableDialog.ShowChooseTableDialog(Navigation, title, prompt, 0, WorkflowPage.GetPageContext(), WorkflowName);
            WorkflowPage.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();
            // Column values and any barcode are applied only after OK, but dialog_result is
            // written in every case.
            if (result.DialogResult == DialogResult.OK)
            {
                foreach (string key in result.ActionResults.Keys)
                {
                    WorkflowPage.GetPageContext()[string.Format("action_result.{0}", key)] = result.ActionResults[key];
                }

                // "Barcode" is checked before "barcode". If both columns exist, only the
                // capitalized one is used.
                if (result.ActionResults.ContainsKey("Barcode"))
                {
                    // Not awaited; barcode handling continues in the background while
                    // ProcessMenuClick finishes.
                    OnBarcodeEntered(this, result.ActionResults["Barcode"].ToString());
                }
                else if (result.ActionResults.ContainsKey("barcode"))
                {
                    OnBarcodeEntered(this, result.ActionResults["barcode"].ToString());
                }
            }

            return true;
        }

        /// <summary>
        /// Uses the application's main page navigation for the dialog, and passes the default text
        /// without evaluating it, unlike ProcessMenuCustomText. Returns false on cancel, which
        /// skips confirmation and every later step in ProcessMenuClick.
        /// </summary>
        private async Task<bool> ProcessMenuPromptToBarcode(MenuOption menuOption)
        {
            string title;
            string prompt;
            var tm = TranslationManager.Instance;

            title = menuOption.TextTitle;
            if (title.Equals("")) title = tm.GetTranslation("custom_text_title");
            else
            {
                title = (EvaluateText(tm.GetTranslation(menuOption.TextTitle), WorkflowPage.GetPageContext()));
                if (title.Equals("")) title = (EvaluateText((menuOption.TextTitle), WorkflowPage.GetPageContext()));
            }

            prompt = menuOption.TextPrompt;
            if (prompt.Equals("")) prompt = tm.GetTranslation("custom_text_prompt");
            else
            {
                prompt = (EvaluateText(tm.GetTranslation(menuOption.TextPrompt), WorkflowPage.GetPageContext()));
                if (prompt.Equals("")) prompt = (EvaluateText((menuOption.TextPrompt), WorkflowPage.GetPageContext()));
            }

            InputBoxResult result = await EnterTextDialog.ShowEnterTextDialog(Application.Current.MainPage.Navigation, title, prompt, menuOption.TextDefault, menuOption.TextMaxLength, false, false, true);
            WorkflowPage.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();
            // The typed text is stored before the server call, so the server event can read it
            // from action_result.
            WorkflowPage.GetPageContext()["action_result"] = result.Text ?? "";

            if (result.DialogResult == DialogResult.OK)
            {
                string barcode = string.Empty;

                WorkflowPage.GetPageContext()["table_id"] = menuOption.LookupTable;
                WorkflowPage.GetPageContext()["table_filter"] = menuOption.LookupFilter;
                WorkflowPage.GetPageContext()["table_fields"] = menuOption.Custom1;
                WorkflowPage.GetPageContext()["lookupformat"] = menuOption.Custom2;

                // The lookup keys and the typed text reach the server in the same context
                // dictionary.
                var serverResult =
                    await
                        NAVConnectionManagement.Instance.GetResponseFromNAV(menuOption.NavEventGenID,
                            WorkflowPage.GetPageContext());
                CommonFunctions.CheckError(serverResult);
                // The barcode is the first value in the server response document.
                barcode = CommonFunctions.GetFirstValueInDocument(serverResult);

                OnBarcodeEntered(this, barcode);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Callers do not await this method. Barcode handling carries on after ProcessMenuClick has
        /// moved on, so exceptions raised here are caught and shown here, not by its try block.
        /// </summary>
        private async void OnBarcodeEntered(object sender, string barcode)
        {
            // The text-only overload is chosen when the page has a text-only barcode block. Both
            // overloads receive the page context.
            Barcode barcodeObject;
            try
            {
                if (WorkflowPage.HasTextOnlyBarcodeBlock())
                {
                    barcodeObject = await BarcodeFactory.GetBarcode(barcode, true, WorkflowPage.GetPageContext());
                }
                else
                {
                    barcodeObject = await BarcodeFactory.GetBarcode(barcode, WorkflowPage.GetPageContext());
                }

                // The barcode's properties are copied into the page context under keys prefixed
                // "barcode." before the controller handles it, so workflow blocks can read them.
                DependencyService.Get<IPlatformSpecificCommonFunctions>().PutPropertiesInContext("barcode.", barcodeObject, WorkflowPage.GetPageContext());

                // Run controller actions
                ((WFPageBase)WorkflowPage).Controller.HandleBarcodeWorkflow(barcodeObject);
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WorkflowMenuPage", ex);
            }
        }

        /// <summary>
        /// The name of the inquiry application comes from the context key bin_inq_app. A missing
        /// key or a non-string value throws, and ProcessMenuClick catches and shows the error.
        /// </summary>
        private async Task<bool> ProcessMenuBinInquiry()
        {
            var context = WorkflowPage.GetPageContext();
            string binInq = (string)context["bin_inq_app"];
            // The selected bin is placed in the same context the inquiry screen receives.
            context["bin_code"] = WorkflowPage.GetSelectedBinCode();
            await WFPageMasterDetail.ShowApplicationScreen(Application.Current.MainPage.Navigation, binInq, context, WorkflowPage);
            return true;
        }

        /// <summary>
        /// Like ProcessMenuBinInquiry, but the application name comes from item_inq_app, and the
        /// item, variant, lot and serial number of the selected line are added first.
        /// </summary>
        private async Task<bool> ProcessMenuItemInquiry()
        {
            var context = WorkflowPage.GetPageContext();
            string itemInq = (string)context["item_inq_app"];
            context["item_number"] = WorkflowPage.GetSelectedItemNumber();
            context["variant_code"] = WorkflowPage.GetSelectedVariantCode();
            context["lot_number"] = WorkflowPage.GetSelectedLotNumber();
            context["serial_number"] = WorkflowPage.GetSelectedSerialNumber();

            await WFPageMasterDetail.ShowApplicationScreen(Application.Current.MainPage.Navigation, itemInq, context, WorkflowPage);
            return true;
        }

        /// <summary>
        /// Does nothing when no item is selected, and always returns true. The request uses its own
        /// case-insensitive dictionary rather than the page context, so only these three keys reach
        /// the server.
        /// </summary>
        private async Task<bool> ProcessMenuItemPicture()
        {
            string itemNumber = WorkflowPage.GetSelectedItemNumber();
            if (itemNumber != "")
            {
                var pageBase = (WFPageBase)WorkflowPage;
                // Screen sizes are rounded to whole numbers with Convert.ToInt32, which rounds
                // halves to even: 1079.5 becomes 1080 and 1080.5 becomes 1080.
                var requestContext = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase)
                {
                    ["item_number"] = itemNumber,
                    ["screen_width"] = Convert.ToInt32(pageBase.ScreenSize.Width).ToString(),
                    ["screen_height"] = Convert.ToInt32(pageBase.ScreenSize.Height).ToString()
                };

                var serverResult = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMInvInquiryMgmt_getItemPicture, requestContext);
                CommonFunctions.CheckError(serverResult);

                // The picture is read from the value attribute of the PICTURE node. A missing node
                // or an empty value shows nothing.
                XElement pictureNode = XmlTools.SelectSingleNode(XDocument.Parse(serverResult), "PICTURE");
                if (pictureNode != null)
                {
                    string picture = pictureNode.Attribute("value").Value;
                    if (picture != "")
                    {
                        // Display time comes from configuration and defaults to 10 when
                        // picture_display_time is not set.
                        int displayTime = ConfigManager.Instance.GetValueAsInt("picture_display_time", 10);
                        await WfDialogShowPictureBlock.ShowPictureDialog(Navigation, "Image", picture, displayTime);
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// This action is no longer supported. The user sees an error, and returning false stops
        /// all follow-up steps.
        /// </summary>
        private async Task<bool> ProcessMenuCustomForm(MenuOption menuOption)
        {
            string errorMessage = string.Format(TranslationManager.Instance.GetTranslation("err_menu_action_deprecated"), menuOption.StandardAction);
            await Messages.ShowError(this, errorMessage);
            return false;
        }

        /// <summary>
        /// Uses the same lookup keys and dialog as ProcessMenuLookupToBarcode, but makes no server
        /// call first and handles no barcode. It returns whether the user pressed OK, so cancelling
        /// stops the follow-up steps.
        /// </summary>
        private async Task<bool> ProcessMenuLookupList(MenuOption menuOption)
        {
            var tm = TranslationManager.Instance;

            WorkflowPage.GetPageContext()["table_id"] = menuOption.LookupTable;
            WorkflowPage.GetPageContext()["table_filter"] = menuOption.LookupFilter;
            WorkflowPage.GetPageContext()["table_fields"] = menuOption.Custom1;
            WorkflowPage.GetPageContext()["lookupformat"] = menuOption.Custom2;

            string title = menuOption.TextTitle;
            if (title.Equals("")) title = tm.GetTranslation("custom_text_title");
            else
            {
                title = (EvaluateText(tm.GetTranslation(menuOption.TextTitle), WorkflowPage.GetPageContext()));
                if (title.Equals("")) title = (EvaluateText((menuOption.TextTitle), WorkflowPage.GetPageContext()));
            }

            string prompt = menuOption.TextPrompt;
            if (prompt.Equals("")) prompt = tm.GetTranslation("custom_text_prompt");
            else
            {
                prompt = (EvaluateText(tm.GetTranslation(menuOption.TextPrompt), WorkflowPage.GetPageContext()));
                if (prompt.Equals("")) prompt = (EvaluateText((menuOption.TextPrompt), WorkflowPage.GetPageContext()));
            }

            TableLookupDialogResult result = await ChooseTableDialog.ShowChooseTableDialog(Navigation, title, prompt, 0, WorkflowPage.GetPageContext(), WorkflowName);
            WorkflowPage.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();
            if (result.DialogResult == DialogResult.OK)
            {
                foreach (string key in result.ActionResults.Keys)
                {
                    WorkflowPage.GetPageContext()[string.Format("action_result.{0}", key)] = result.ActionResults[key];
                }
            }

            return result.DialogResult == DialogResult.OK;
        }

        /// <summary>
        /// Returns false when picking is cancelled (null media file) or when no stream is
        /// available. On success the file name goes to image_file_name and the bytes are stored
        /// base64-encoded through EncodeBlobInContext.
        /// </summary>
        private async Task<bool> ProcessMenuChoosePicture()
        {
            // Small photo size and compression quality 92 keep the encoded image that is placed in
            // the context small.
            var mediaFile = await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
            {
                PhotoSize = PhotoSize.Small,
                CompressionQuality = 92
            });

            if (mediaFile != null)
            {
                Stream stream = mediaFile.GetStream();

                if (stream != null)
                {
                    string filename = Path.GetFileName(mediaFile.Path);
                    WorkflowPage.GetPageContext()["image_file_name"] = filename;

                    string base64 = Convert.ToBase64String(CommonFunctions.ReadAllBytes(stream));

                    ImageManager.EncodeBlobInContext(WorkflowPage.GetPageContext(), base64);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same as ProcessMenuChoosePicture, but the photo comes from the camera instead of the
        /// gallery.
        /// </summary>
        private async Task<bool> ProcessMenuTakePicture()
        {
            var mediaFile = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                PhotoSize = PhotoSize.Small,
                CompressionQuality = 92
            });

            if (mediaFile!=null)
            {
                Stream stream = mediaFile.GetStream();

                if (stream != null)
                {
                    string filename = Path.GetFileName(mediaFile.Path);
                    WorkflowPage.GetPageContext()["image_file_name"] = filename;

                    string base64 = Convert.ToBase64String(CommonFunctions.ReadAllBytes(stream));
                    ImageManager.EncodeBlobInContext(WorkflowPage.GetPageContext(), base64);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Line values are written into the dictionary returned by GetPageContext, replacing keys
        /// with the same name, and that dictionary is passed to the module. The module name is
        /// Custom1 in lowercase.
        /// </summary>
        private async Task<bool> ProcessMenuStartModule(MenuOption menuOption)
        {
            Dictionary<string, object> startingContext = WorkflowPage.GetPageContext();
            var lineContext = WorkflowPage.GetSelectedLineContext();
            foreach (string key in lineContext.Keys)
            {
                startingContext[key] = lineContext[key];
            }

            // Errors are shown here rather than passed on, so this method always returns true and
            // the follow-up steps still run after a failed start.
            try
            {
                await WorkflowPage.ShowActivityIndicatorAsync();
                await WFPageMasterDetail.ShowApplicationScreen(Application.Current.MainPage.Navigation, menuOption.Custom1.ToLower(), startingContext, WorkflowPage);
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WorkflowMenuPage", ex);
            }
            finally
            {
                // The indicator is hidden in finally, so it does not stay visible when the module
                // fails to open.
                WorkflowPage.HideActivityIndicator();
            }

            return true;
        }

        /// <summary>
        /// Runs the interpreter's custom event named by Custom1 with the page context. The method
        /// returns the event's result, or false when it throws, in which case the error is shown
        /// here.
        /// </summary>
        private async Task<bool> ProcessMenuCustomEvent(MenuOption menuOption)
        {
            bool result = false;

            try
            {
                await WorkflowPage.ShowActivityIndicatorAsync();
                result = await ((WFPageBase)WorkflowPage).Controller.Interpreter.StartCustomEventAsync(menuOption.Custom1, WorkflowPage.GetPageContext());
            }
            catch (Exception ex)
            {
                WMDMExceptionHandle.ShowErrorMessage(this, "WorkflowMenuPage", ex);
            }
            finally
            {
                WorkflowPage.HideActivityIndicator();
            }

            return result;
        }

        /// <summary>
        /// Resolves the title and message like the other dialogs. An empty message falls back to
        /// the same DIALOG_CONFIRM_TITLE translation as the title. Only a Yes answer counts as
        /// confirmed.
        /// </summary>
        private async Task<bool> ProcessMenuRequireConfirm(MenuOption menuOption)
        {
            var tm = TranslationManager.Instance;

            string title = menuOption.ConfirmTitle;
            if (title.Equals("")) title = tm.GetTranslation("DIALOG_CONFIRM_TITLE");
            else
            {
                title = (EvaluateText(tm.GetTranslation(menuOption.ConfirmTitle), WorkflowPage.GetPageContext()));
                if (title.Equals("")) title = (EvaluateText((menuOption.ConfirmTitle), WorkflowPage.GetPageContext()));
            }

            string confirmText = menuOption.ConfirmMessage;
            if (confirmText.Equals("")) confirmText = tm.GetTranslation("DIALOG_CONFIRM_TITLE");
            else
            {
                confirmText = (EvaluateText(tm.GetTranslation(menuOption.ConfirmMessage), WorkflowPage.GetPageContext()));
                if (confirmText.Equals("")) confirmText = (EvaluateText((menuOption.ConfirmMessage), WorkflowPage.GetPageContext()));
            }

            DialogResult result = await ConfirmDialog.ShowConfirmDialog(Navigation, title, confirmText);
            return result == DialogResult.Yes;
        }

        /// <summary>
        /// Sends the page context to the server event named by the option's NavEventGenID and
        /// passes the response to CheckSuccess.
        /// </summary>
        private async Task ProcessMenuFireEvent(MenuOption menuOption)
        {
            var serverResult = await
                NAVConnectionManagement.Instance.GetResponseFromNAV(menuOption.NavEventGenID, WorkflowPage.GetPageContext());
            CommonFunctions.CheckSuccess(serverResult);
        }

        private async Task ProcessMenuRefreshOnSuccess()
        {
            // Reloads the document data through the controller of the page.
            await ((WFPageBase)WorkflowPage).Controller.ReloadDocumentDataAsync();
        }

        private async Task ProcessMenuClose()
        {
            await WorkflowPage.ClosePage();
        }

        /// <summary>
        /// Has no action of its own. Returning true lets the follow-up steps in ProcessMenuClick
        /// run.
        /// </summary>
        private bool ProcessMenuOfflineApplication()
        {
            return true;
        }

        /// <summary>
        /// The caption names the next action, so it is the opposite of the new state. For example,
        /// if Checked was true (hiding), the caption becomes the hide_completed text and Checked
        /// becomes false. The page is told the new state only after the list has been rebuilt.
        /// </summary>
        private async Task<bool> ProcessMenuHideCompleted(MenuOption menuOption)
        {
            if (menuOption.Checked)
            {
                menuOption.Caption = TranslationManager.Instance.GetTranslation("mi_hide_completed");
            }
            else
            {
                menuOption.Caption = TranslationManager.Instance.GetTranslation("mi_show_completed");
            }

            menuOption.Checked = !menuOption.Checked;
            // Setting an empty collection and then the menus again makes the list rebuild its
            // rows, so the changed caption appears.
            _listView.ItemsSource = new ObservableCollection<MenuOption>();
            _listView.ItemsSource = _workflowMenu.Menus;

            await WorkflowPage.SetHideCompletedAsync(menuOption.Checked);

            return true;
        }

        /// <summary>
        /// Brings the HideCompleted option in line with a state set elsewhere. Only the first such
        /// option is updated, and the list is rebuilt only when one exists.
        /// </summary>
        public void SetHideCompleted(bool hideCompleted)
        {
            foreach (MenuOption menu in _workflowMenu.Menus)
            {
                if (menu.StandardAction == StandardMenuAction.HideCompleted)
                {
                    if (hideCompleted)
                    {
                        menu.Caption = TranslationManager.Instance.GetTranslation("mi_show_completed");
                    }
                    else
                    {
                        menu.Caption = TranslationManager.Instance.GetTranslation("mi_hide_completed");
                    }

                    menu.Checked = hideCompleted;
                    _listView.ItemsSource = new ObservableCollection<MenuOption>();
                    _listView.ItemsSource = _workflowMenu.Menus;
                    break;
                }
            }
        }

        /// <summary>
        /// Flips every LicensePlateCreate option, not only the first, and sets the caption to the
        /// next action: start when a plate is active, stop otherwise. The list is always rebuilt
        /// afterwards.
        /// </summary>
        public void ToggleLPStartStop()
        {
            foreach (MenuOption menu in _workflowMenu.Menus)
            {
                if (menu.StandardAction == StandardMenuAction.LicensePlateCreate)
                {
                    if (menu.Checked)
                    {
                        menu.Caption = TranslationManager.Instance.GetTranslation("mi_lp_start");
                    }
                    else
                    {
                        menu.Caption = TranslationManager.Instance.GetTranslation("mi_lp_stop");
                    }

                    menu.Checked = !menu.Checked;
                }
            }

            _listView.ItemsSource = new ObservableCollection<MenuOption>();
            _listView.ItemsSource = _workflowMenu.Menus;
        }

        /// <summary>
        /// Enables options that require a line only while a line is selected. Unlike the caption
        /// changes, this does not reset ItemsSource.
        /// </summary>
        public void ProcessLineSelected(bool selected)
        {
            foreach (MenuOption menu in _workflowMenu.Menus)
            {
                if (menu.RequireLine)
                {
                    menu.Disabled = !selected;
                }
            }
        }
    }
}
