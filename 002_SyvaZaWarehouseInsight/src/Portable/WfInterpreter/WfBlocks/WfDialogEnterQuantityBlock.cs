/*
 * Runs one workflow step that collects a quantity for an item line. A configured override event
 * may first veto the step. Otherwise it reads the block parameters and context overrides, gets
 * line and barcode details from the page, applies the scan-required rules, and then either records
 * a quantity of one without a dialog or shows the enter-quantity dialog. Results go into the page
 * context under "dialog_result" and "form.*" keys, with quantities also converted to the line's
 * unit of measure. Static helpers pick the default unit, the starting quantity and the upper limit
 * from the scan behavior and the line totals, and scan listening is turned back on in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks;
using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Per-step state lives in instance fields that Execute fills in order: GetBlockParams first,
    /// then _detail, then the line number when a scan rule needs it.
    /// </summary>
    public class WfDialogEnterQuantityBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Stays -1 unless a "Once" scan rule asks the page for the current line number.
        /// </summary>
        private int _lineNumber = -1;
        private QuantityDialogDetail _detail;
        /// <summary>
        /// Defaults to New until GetBlockParams reads the "StartFrom" field, and it must be read
        /// before the page is asked for dialog details.
        /// </summary>
        private StartFromOption _startFrom = StartFromOption.New;
        private bool _requireLotNumbers;
        private bool _requireSerialNumbers;
        private bool _autoGenerateItemTracking;
        /// <summary>
        /// -1 means the "labeldefaultqty" value was absent or not an integer, and it is passed to
        /// the dialog and the result unchanged.
        /// </summary>
        private int _numLabels = -1;

        /// <summary>
        /// Created once per instance and only assigned for context keys that are present, so values
        /// set in an earlier Execute on the same instance carry over to later ones.
        /// </summary>
        private EnterQuantityDialogOverride _overrides = new EnterQuantityDialogOverride();

        public WfDialogEnterQuantityBlock(XElement blockElement, WfInterpreter interpreter)
            : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Returns false only when the pre-event override vetoes the step, and true after a normal
        /// run; missing details or scan behavior and scan-rule violations are thrown as exceptions.
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDialogEnterQuantityBlock");
            bool overrideSuccess = true;
            try
            {
                // The pre-event lookup passes true and the post-event lookup at the end passes
                // false, so the same override code can hook both before and after the dialog.
                if (_interpreter.HasOverrides)
                {
                    WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(_interpreter.OverrideCode, OverrideEvent.EnterQty, true);
                    if (overrideEvent != null)
                    {
                        overrideSuccess = await _interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, _interpreter.Page.GetPageContext());
                        // An event marked Handled stops the step even if the custom event ran
                        // successfully: Handled=true gives false, and Handled=false with a failed
                        // start also gives false.
                        overrideSuccess = !overrideEvent.Handled && overrideSuccess;
                    }
                }
                if (!overrideSuccess)
                {
                    return false;
                }

                // Must run before GetQuantityDialogDetails, which receives _startFrom and would
                // otherwise always see the default New.
                await GetBlockParams();

                // The page must be a WFPageBase here, or the cast throws InvalidCastException
                // before any dialog work.
                EventBehavior behavior = ((WFPageBase)_interpreter.Page).CurrentEventBehavior;

                _detail = await this._interpreter.Page.GetQuantityDialogDetails(behavior, _startFrom);

                if (_detail == null)
                {
                    throw new Exception("Unable to get item barcode details");
                }

                // The scan behavior is chosen from the workflow name and the item's number,
                // variant, category and tracking code, and it drives every default and limit
                // below.
                ScanBehavior scanBehavior = ConfigManager.Instance.GetScanBehavior(this._interpreter.WorkFlowName, _detail.ItemBC.ItemNumber, _detail.ItemBC.VariantCode, _detail.ItemBC.ItemCategoryCode, _detail.ItemBC.ItemTrackingCode);

                if (scanBehavior == null)
                {
                    throw new Exception(String.Format(TranslationManager.Instance.GetTranslation("err_missing_scan_behavior"), _interpreter.WorkFlowName));
                }

                // May be null, in which case no extension fields are shown or copied back into the
                // context.
                QuantityExtensionHeader quantityExtensions = QuantityExtensionManager.Instance.GetExtension(scanBehavior.QuantityExtensionCode);

                // Scan-required checks only apply when starting a new entry; Existing and Override
                // starts skip them.
                if (_startFrom == StartFromOption.New)
                {
                    if (behavior == EventBehavior.ManualChangeQuantity)
                    {
                        // With "Always", a manual quantity change is never allowed and the step
                        // fails with a translated error.
                        if (scanBehavior.ScanRequiredBehavior == ScanRequiredBehavior.Always)
                        {
                            throw new Exception(TranslationManager.Instance.GetTranslation("ERR_SCAN_REQUIRED_ALWAYS"));
                        }
                        if (scanBehavior.ScanRequiredBehavior == ScanRequiredBehavior.Once)
                        {
                            // A line number of 0 or less skips the "Once" check, so manual entry
                            // is allowed when no line is selected.
                            _lineNumber = _interpreter.Page.GetLineNumber();
                            if (_lineNumber > 0 && !_interpreter.Page.WasLineScanned(_lineNumber))
                            {
                                throw new Exception(TranslationManager.Instance.GetTranslation("ERR_SCAN_REQUIRED_ONCE"));
                            }
                        }
                    }
                    else if (behavior == EventBehavior.ScanItem)
                    {
                        if (scanBehavior.ScanRequiredBehavior == ScanRequiredBehavior.Once)
                        {
                            // Marking the line here is what lets a later manual change on the same
                            // line pass the "Once" check above.
                            _lineNumber = _interpreter.Page.GetLineNumber();
                            if (_lineNumber > 0)
                            {
                                _interpreter.Page.SetLineScanned(_lineNumber);
                            }
                        }
                    }
                }

                // Context overrides replace the barcode's lot and serial before auto-generation,
                // so generation only fills values that are still empty.
                if (!string.IsNullOrEmpty(_overrides.LotNumber))
                {
                    _detail.ItemBC.LotNumber = _overrides.LotNumber;
                }
                if (!string.IsNullOrEmpty(_overrides.SerialNumber))
                {
                    _detail.ItemBC.SerialNumber = _overrides.SerialNumber;
                }

                if (_autoGenerateItemTracking)
                {
                    // A number is generated only when tracking is required and the barcode has
                    // none, and DataUtils writes it into the barcode object.
                    if (_requireLotNumbers && string.IsNullOrEmpty(_detail.ItemBC.LotNumber))
                        await DataUtils.CreateLotNumber(_detail.ItemBC);
                    if (_requireSerialNumbers && string.IsNullOrEmpty(_detail.ItemBC.SerialNumber))
                        await DataUtils.CreateSerialNumber(_detail.ItemBC);
                }

                string defaultUOM;
                decimal initQuantity;
                decimal maxQty;
                decimal minQty = 0.0m;

                // Override starts edit the line's existing to-handle quantity in the line's own
                // unit, bounded from 0 to the line total.
                if (_startFrom == StartFromOption.Override)
                {
                    defaultUOM = _detail.LineUOM;
                    initQuantity = _detail.QuantityToHandle;
                    minQty = 0;
                    maxQty = _detail.TotalQuantity;
                }
                else
                {
                    // New and Existing starts derive unit, start quantity and limit from the scan
                    // behavior; the limit is decimal.MaxValue unless the start is Existing.
                    defaultUOM = GetDefaultUnitOfMeasure(_detail.ItemBC,
                                                         scanBehavior,
                                                         _startFrom,
                                                         _detail.LineUOM);

                    initQuantity = await GetInitQuantity(_detail.ItemBC,
                                                       scanBehavior,
                                                       _startFrom,
                                                       behavior,
                                                       defaultUOM,
                                                       _detail.LineUOM,
                                                       _detail.TotalQuantity,
                                                       _detail.HandledQuantity,
                                                       _detail.QuantityToHandle);

                    maxQty = GetMaxQty(_detail.ItemBC,
                                               _startFrom,
                                               behavior,
                                               defaultUOM,
                                               _detail.LineUOM,
                                               _detail.TotalQuantity,
                                               _detail.HandledQuantity,
                                               _detail.QuantityToHandle);


                    minQty = 0;
                }

                //get nodalog default to one
                bool isNoDialogDefaultToOne = behavior == EventBehavior.ScanItem && scanBehavior.ScanQuantityBehavior == ScanQuantityBehavior.NoDialogDefaultToOne;

                // A missing required serial or lot forces the dialog so the user can enter it;
                // both branches clear the flag, so the order of the checks does not change the
                // outcome.
                if (_requireSerialNumbers && String.IsNullOrEmpty(_detail.ItemBC.SerialNumber))
                {
                    isNoDialogDefaultToOne = false;
                }
                else if (_requireLotNumbers && String.IsNullOrEmpty(_detail.ItemBC.LotNumber))
                {
                    isNoDialogDefaultToOne = false;
                }

                if (isNoDialogDefaultToOne)
                {
                    decimal quantityUOMLine = decimal.One;

                    // One unit in the default UOM is converted into the line's UOM and rounded to
                    // the configured decimal places; if the line has no UOM or uses the same unit,
                    // the quantity stays 1.
                    if (_detail.LineUOM != "" && _detail.LineUOM != defaultUOM)
                    {
                        ItemUnitOfMeasure itemUOMLine = _detail.ItemBC.GetItemUnitOfMeasure(_detail.LineUOM);
                        ItemUnitOfMeasure itemUOMBC = _detail.ItemBC.GetItemUnitOfMeasure(defaultUOM);

                        quantityUOMLine = Math.Round(ItemUnitOfMeasureManagement.ConvertUnitOfMeasure(quantityUOMLine, itemUOMBC, itemUOMLine), ConfigManager.Instance.DecimalPlaces);
                    }

                    // The user quantity is always 1 here, and the line total adds the converted
                    // quantity to what is already to handle; for example, to-handle 5 plus 1 gives
                    // 6.
                    this.SetResultParams(_detail.ItemBC, DialogResult.OK, _detail.ItemBC.SerialNumber, _detail.ItemBC.LotNumber, decimal.One, quantityUOMLine, _detail.QuantityToHandle + quantityUOMLine, defaultUOM, _numLabels, _detail.ItemBC.ExpirationDate);

                }
                else
                {
                    // Scan listening is off while the dialog is open, and the finally block turns
                    // it back on even if the dialog or any later step throws.
                    _interpreter.Page.SetListenForScans(false);
                    EnterQuantityDialogResult result = await EnterQuantityDialog.ShowEnterQuantityDialog(_interpreter.Page.GetNavigation(), _detail.ItemBC, initQuantity, minQty, maxQty, defaultUOM, _requireSerialNumbers, _requireLotNumbers, _numLabels, ConfigManager.Instance.DecimalPlaces, scanBehavior.QuantityValidationBehavior, _overrides, quantityExtensions, _interpreter.Page.GetPageContext());
                    this.SetResultParams(_detail.ItemBC, result);

                    if (quantityExtensions != null)
                    {
                        // Each extension field's result and selected index are copied into the
                        // context; for example, a field named "Reason" sets "Reason" and
                        // "Reason_index".
                        foreach (QuantityExtensionField field in quantityExtensions.Extensions)
                        {
                            _interpreter.Page.GetPageContext()[field.FieldName] = field.ResultValue;
                            _interpreter.Page.GetPageContext()[$"{field.FieldName}_index"] = field.SelectedIndex;
                        }
                    }
                }

                if (_interpreter.HasOverrides)
                {
                    // The post-event runs after the results are written so it can read them, and
                    // its return value is ignored.
                    WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(_interpreter.OverrideCode, OverrideEvent.EnterQty, false);
                    if (overrideEvent != null)
                    {
                        await _interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, _interpreter.Page.GetPageContext());
                    }
                }
            }
            finally
            {
                _interpreter.Page.SetListenForScans(true);
            }

            App.Logger.Trace("Stop WfDialogEnterQuantityBlock");
            return true;
        }

        /// <summary>
        /// Returns a Task so the caller can await it; the fields it sets are ready once it
        /// completes.
        /// </summary>
        private async Task GetBlockParams()
        {
            // "StartFrom" is stored as an integer in the block XML and cast to the enum, with New
            // as the fallback.
            _startFrom = (StartFromOption)_interpreter.GetFieldValueAsInt(_blockElement, "StartFrom", (int)StartFromOption.New);

            // These three flags come from the "requireln", "requiresn" and "autotrackinginfo"
            // attributes, which are read through ExtractValueAsync and can therefore be resolved
            // against the page context.
            string val = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "requireln", null);
            _requireLotNumbers = val.GetBool();

            val = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "requiresn", null);
            _requireSerialNumbers = val.GetBool();

            val = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "autotrackinginfo", null);
            _autoGenerateItemTracking = val.GetBool();

            val = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "labeldefaultqty", "-1");
            // int.TryParse leaves 0 in the out field on failure, so the field is reset to -1 to
            // keep the "not set" meaning.
            if (!int.TryParse(val, out _numLabels))
            {
                _numLabels = -1;
            }

            // Each override key is applied only when present in the page context; the boolean ones
            // go through GetBool, and the text ones are stored with ToString.
            if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_excess"))
            {
                _overrides.AllowExcess = _interpreter.Page.GetPageContext()["override_allow_excess"].GetBool();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_negative"))
            {
                _overrides.AllowNegative = _interpreter.Page.GetPageContext()["override_allow_negative"].GetBool();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_lot"))
            {
                _overrides.AllowChangeLot = _interpreter.Page.GetPageContext()["override_allow_change_lot"].GetBool();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_serial"))
            {
                _overrides.AllowChangeSerial = _interpreter.Page.GetPageContext()["override_allow_change_serial"].GetBool();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_uom"))
            {
                _overrides.AllowChangeUOM = _interpreter.Page.GetPageContext()["override_allow_change_uom"].GetBool();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_allow_change_expiry"))
            {
                _overrides.AllowChangeExpiry = _interpreter.Page.GetPageContext()["override_allow_change_expiry"].GetBool();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_lot_number"))
            {
                _overrides.LotNumber = _interpreter.Page.GetPageContext()["override_lot_number"].ToString();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_serial_number"))
            {
                _overrides.SerialNumber = _interpreter.Page.GetPageContext()["override_serial_number"].ToString();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_description"))
            {
                _overrides.DescriptionCaption = _interpreter.Page.GetPageContext()["override_description"].ToString();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_lot_caption"))
            {
                _overrides.LotCaption = _interpreter.Page.GetPageContext()["override_lot_caption"].ToString();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_serial_caption"))
            {
                _overrides.SerialCaption = _interpreter.Page.GetPageContext()["override_serial_caption"].ToString();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_expiry_caption"))
            {
                _overrides.ExpiryCaption = _interpreter.Page.GetPageContext()["override_expiry_caption"].ToString();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_quantity_caption"))
            {
                _overrides.QuantityCaption = _interpreter.Page.GetPageContext()["override_quantity_caption"].ToString();
            }
            if (_interpreter.Page.GetPageContext().ContainsKey("override_label_caption"))
            {
                _overrides.NumLabelCaption = _interpreter.Page.GetPageContext()["override_label_caption"].ToString();
            }
        }

        /// <summary>
        /// Copies the header context into the page context, then, for New starts only, the selected
        /// line's context; line values overwrite header values with the same key because they are
        /// written later.
        /// </summary>
        private void CopyContext()
        {
            Dictionary<string, object> headerContext = this._interpreter.Page.GetHeaderContext();
            foreach (string name in headerContext.Keys)
            {
                this._interpreter.Page.GetPageContext()[name] = headerContext[name];
            }
            if (_startFrom == StartFromOption.New)
            {
                Dictionary<string, object> context = this._interpreter.Page.GetSelectedLineContext();
                foreach (string key in context.Keys)
                {
                    this._interpreter.Page.GetPageContext()[key] = context[key];
                }
            }

        }

        /// <summary>
        /// Writes the results in the string forms the server expects: the dialog result as its
        /// integer value in text, decimals through ConvertDecimalToStringForServer and the expiry
        /// through ConvertDateTimeToStringServer, while the label count stays an int.
        /// </summary>
        private void SetResultParams(ItemBarcode itemBarcode, DialogResult result, string serialNumber, string lotNumber, decimal quantityUserUOM, decimal quantityLineUOM, decimal totalQtyLineUOM, string unitOfMeasure, int numLabels, DateTime expirationDate)
        {
            this._interpreter.Page.GetPageContext()["dialog_result"] = Convert.ToInt32(result).ToString();

            this._interpreter.Page.GetPageContext()["form.VariantCode"] = itemBarcode.VariantCode;
            this._interpreter.Page.GetPageContext()["form.LotNumber"] = lotNumber;
            this._interpreter.Page.GetPageContext()["form.SerialNumber"] = serialNumber;
            this._interpreter.Page.GetPageContext()["form.QuantityUserUOM"] = quantityUserUOM.ConvertDecimalToStringForServer();
            this._interpreter.Page.GetPageContext()["form.QuantityLineUOM"] = quantityLineUOM.ConvertDecimalToStringForServer();
            this._interpreter.Page.GetPageContext()["form.TotalQuantityLineUOM"] = totalQtyLineUOM.ConvertDecimalToStringForServer();
            this._interpreter.Page.GetPageContext()["form.UnitOfMeasure"] = unitOfMeasure;
            this._interpreter.Page.GetPageContext()["form.NumberOfLabels"] = numLabels;
            this._interpreter.Page.GetPageContext()["form.ExpiryDate"] = expirationDate.ConvertDateTimeToStringServer();
        }

        /// <summary>
        /// Needs _detail from Execute, because it converts the dialog's quantity into the line's
        /// UOM and adds the line's to-handle quantity to get the new total.
        /// </summary>
        private void SetResultParams(ItemBarcode itemBarcode, EnterQuantityDialogResult result)
        {
            decimal quantityUOMLine = result.QuantityUserUOM;
            // Conversion is skipped when the line has no UOM, when the user kept the line's unit,
            // or when the quantity is zero; in those cases the line quantity equals the user
            // quantity.
            if (_detail.LineUOM != "" && _detail.LineUOM != result.UnitOfMeasure && quantityUOMLine != 0.0M)
            {
                ItemUnitOfMeasure itemUOMLine = itemBarcode.GetItemUnitOfMeasure(_detail.LineUOM);
                ItemUnitOfMeasure itemUOMBC = itemBarcode.GetItemUnitOfMeasure(result.UnitOfMeasure);

                quantityUOMLine = Math.Round(ItemUnitOfMeasureManagement.ConvertUnitOfMeasure(quantityUOMLine, itemUOMBC, itemUOMLine), ConfigManager.Instance.DecimalPlaces);
            }

            decimal totalQtyUOMLine = quantityUOMLine + _detail.QuantityToHandle;
            this.SetResultParams(itemBarcode, result.DialogResult, result.SerialNumber, result.LotNumber, result.QuantityUserUOM, quantityUOMLine, totalQtyUOMLine, result.UnitOfMeasure, result.NumberOfLabels, result.ExpirationDate);
        }

        /// <summary>
        /// Picks the unit the dialog opens with; when the chosen source gives an empty string, or
        /// the behavior matches no case, it falls back to the item's base unit.
        /// </summary>
        public static string GetDefaultUnitOfMeasure(ItemBarcode itemBarcode, ScanBehavior scanBehavior, StartFromOption startFrom, string lineUOM)
        {
            string defaultUOM = "";
            switch (scanBehavior.DefaultUnitOfMeasureBehavior)
            {
                case DefaultUnitOfMeasureBehavior.FromLine:
                    // The line's unit is used only for New starts, so FromLine on an Existing
                    // start ends up at the base unit through the fallback below.
                    if (startFrom == StartFromOption.New)
                    {
                        defaultUOM = lineUOM;
                    }
                    break;
                case DefaultUnitOfMeasureBehavior.FromBase:
                    defaultUOM = itemBarcode.BaseUnitOfMeasure;
                    break;
                case DefaultUnitOfMeasureBehavior.FromPutaway:
                    defaultUOM = itemBarcode.PutAwayUnitOfMeasure;
                    break;
                case DefaultUnitOfMeasureBehavior.FromSales:
                    defaultUOM = itemBarcode.SalesUnitOfMeasure;
                    break;
                case DefaultUnitOfMeasureBehavior.FromBarcode:
                    defaultUOM = itemBarcode.UnitOfMeasure;
                    break;
                // Lot-based defaults use the barcode's own unit, the same as FromBarcode.
                case DefaultUnitOfMeasureBehavior.FromLot:
                    defaultUOM = itemBarcode.UnitOfMeasure;
                    break;
            }
            if (defaultUOM == "")
            {
                defaultUOM = itemBarcode.BaseUnitOfMeasure;
            }
            return defaultUOM;
        }

        /// <summary>
        /// Dispatches on the event type; any event other than a manual change or a scan starts at
        /// 0, and negative results are clamped, so a remaining of -3 opens the dialog at 0.
        /// </summary>
        public static async Task<decimal> GetInitQuantity(ItemBarcode itemBarcode, ScanBehavior scanBehavior, StartFromOption startFrom, EventBehavior eventbehavior, string defaultUOM, string lineUOM, decimal lineTotalQuantity, decimal lineHandledQuantity, decimal lineQuantityToHandle)
        {
            decimal result = decimal.Zero;

            if (eventbehavior == EventBehavior.ManualChangeQuantity)
            {
                result = await GetInitQuantityManual(itemBarcode, scanBehavior, startFrom, defaultUOM, lineUOM, lineTotalQuantity, lineHandledQuantity, lineQuantityToHandle);
            }
            else if (eventbehavior == EventBehavior.ScanItem)
            {
                result = await GetInitQuantityScan(itemBarcode, scanBehavior, startFrom, defaultUOM, lineUOM, lineTotalQuantity, lineHandledQuantity, lineQuantityToHandle);
            }

            if (result < 0)
            {
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// The startFrom argument is not read; the start quantity depends only on
        /// ManualQuantityBehavior and the line figures.
        /// </summary>
        public static async Task<decimal> GetInitQuantityManual(ItemBarcode itemBarcode, ScanBehavior scanBehavior, StartFromOption startFrom, string defaultUOM, string lineUOM, decimal lineTotalQuantity, decimal lineHandledQuantity, decimal lineQuantityToHandle)
        {
            decimal result = 0.0M;

            switch (scanBehavior.ManualQuantityBehavior)
            {
                case ManualQuantityBehavior.DefaultToZero:
                    result = 0.0M;
                    break;
                case ManualQuantityBehavior.DefaultToOne:
                    result = 1.0M;
                    break;
                // Passes the line's to-handle quantity, not its total, so a manual change opens at
                // the current to-handle amount converted into the default unit.
                case ManualQuantityBehavior.DefaultToLineQuantity:
                    result = GetLineQty(itemBarcode, defaultUOM, lineUOM,
                                               lineQuantityToHandle);
                    break;
                case ManualQuantityBehavior.DefaultToRemaining:
                    // Manual mode leaves to-handle out of the remaining calculation; total 10 and
                    // handled 3 give 7.
                    result = GetRemainingQtyOnRow(itemBarcode,
                                                 true,
                                                 defaultUOM,
                                                 lineUOM,
                                                 lineTotalQuantity,
                                                 lineHandledQuantity,
                                                 lineQuantityToHandle);
                    break;
                case ManualQuantityBehavior.DefaultToBinQuantity:
                    // Bin and lot quantities are fetched asynchronously, already expressed in the
                    // default unit.
                    result = await DataUtils.GetItemBinQtyByUOM(itemBarcode.ItemNumber, itemBarcode.VariantCode, itemBarcode.BinCode, defaultUOM);
                    break;
                case ManualQuantityBehavior.DefaultToLotQuantity:
                    result = await DataUtils.GetLotSerialQtyByUOM(itemBarcode.ItemNumber, itemBarcode.SerialNumber, itemBarcode.LotNumber, itemBarcode.VariantCode, itemBarcode.BinCode, defaultUOM);
                    break;
            }

            return result;
        }


        /// <summary>
        /// Chooses the start quantity for a scan event from ScanQuantityBehavior; any behavior not
        /// listed starts at 0.
        /// </summary>
        public static async Task<decimal> GetInitQuantityScan(ItemBarcode itemBarcode, ScanBehavior scanBehavior, StartFromOption startFrom, string defaultUOM, string lineUOM, decimal lineTotalQuantity, decimal lineHandledQuantity, decimal lineQuantityToHandle)
        {
            decimal result = 0.0M;

            switch (scanBehavior.ScanQuantityBehavior)
            {
                case ScanQuantityBehavior.DefaultToZero:
                    result = 0.0M;
                    break;
                case ScanQuantityBehavior.DefaultToOne:
                    result = 1.0M;
                    break;
                case ScanQuantityBehavior.DefaultToRemaining:
                    // Scan mode also subtracts what is already to handle: total 10, to-handle 2
                    // and handled 3 give 5.
                    result = GetRemainingQtyOnRow(itemBarcode, false, defaultUOM, lineUOM, lineTotalQuantity, lineHandledQuantity, lineQuantityToHandle);
                    break;
                case ScanQuantityBehavior.DeafultToBarcodeQuantity:
                    result = itemBarcode.BarcodeQuantity;
                    break;
                case ScanQuantityBehavior.DefaultToBinQuantity:
                    result = await DataUtils.GetItemBinQtyByUOM(itemBarcode.ItemNumber, itemBarcode.VariantCode, itemBarcode.BinCode, defaultUOM);
                    break;
                // Reached only when the no-dialog path was cancelled by missing tracking data, so
                // the dialog opens at 1.
                case ScanQuantityBehavior.NoDialogDefaultToOne:
                    result = 1.0M;
                    break;
                case ScanQuantityBehavior.DefaultToLineQuantity:
                    // Unlike the manual path, a scan uses the line's total quantity as the
                    // starting value.
                    result = GetLineQty(itemBarcode, defaultUOM, lineUOM,
                                               lineTotalQuantity);
                    break;
                case ScanQuantityBehavior.DefaultToLotQuantity:
                    result = await DataUtils.GetLotSerialQtyByUOM(itemBarcode.ItemNumber, itemBarcode.SerialNumber, itemBarcode.LotNumber, itemBarcode.VariantCode, itemBarcode.BinCode, defaultUOM);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Converts a line-unit quantity into the default unit only when both units are non-empty
        /// and differ; otherwise the input is returned unchanged.
        /// </summary>
        public static decimal GetLineQty(ItemBarcode itemBarcode, string defaultUOM, string lineUOM, decimal lineTotalQuantity)
        {
            decimal remainingQtyBC = lineTotalQuantity;

            if (lineUOM != defaultUOM && lineUOM != "" && defaultUOM != "")
            {
                ItemUnitOfMeasure itemUOMLine = itemBarcode.GetItemUnitOfMeasure(lineUOM);
                ItemUnitOfMeasure itemUOMBC = itemBarcode.GetItemUnitOfMeasure(defaultUOM);
                remainingQtyBC = ItemUnitOfMeasureManagement.ConvertUnitOfMeasure(remainingQtyBC, itemUOMLine, itemUOMBC);
            }
            return remainingQtyBC;
        }

        /// <summary>
        /// The result can be negative when the line is over-handled, and callers clamp it to zero.
        /// </summary>
        public static decimal GetRemainingQtyOnRow(ItemBarcode itemBarcode, bool manualChange, string defaultUOM, string lineUOM, decimal lineTotalQuantity, decimal lineHandledQuantity, decimal lineQuantityToHandle)
        {
            decimal result;

            if (manualChange)
            {
                result = lineTotalQuantity - lineHandledQuantity;
            }
            else
            {
                result = lineTotalQuantity - (lineQuantityToHandle + lineHandledQuantity);
            }

            // Converts from the line's unit into the default unit the dialog shows, so the
            // remaining quantity and the dialog's unit match.
            if ((lineUOM != "") && (defaultUOM != "") && (lineUOM != defaultUOM))
            {
                ItemUnitOfMeasure itemUOMLine = itemBarcode.GetItemUnitOfMeasure(lineUOM);
                ItemUnitOfMeasure itemUOMBC = itemBarcode.GetItemUnitOfMeasure(defaultUOM);
                result = ItemUnitOfMeasureManagement.ConvertUnitOfMeasure(result, itemUOMLine, itemUOMBC);
            }

            return result;
        }

        /// <summary>
        /// Highest quantity the dialog allows; only Existing starts compute a limit, and negatives
        /// become zero.
        /// </summary>
        public static decimal GetMaxQty(ItemBarcode itemBarcode, StartFromOption startFrom, EventBehavior eventbehavior, string defaultUOM, string lineUOM, decimal lineTotalQuantity, decimal lineHandledQuantity, decimal lineQuantityToHandle)
        {
            // decimal.MaxValue, kept as the value for non-Existing starts.
            decimal result = new decimal(-1, -1, -1, false, (byte)0);
            // The event type picks the remaining formula: with total 10, handled 3 and to-handle
            // 2, an Existing start gives a limit of 5 for a scan and 7 for a manual change.
            bool manualChange = eventbehavior == EventBehavior.ManualChangeQuantity;
            if (startFrom == StartFromOption.Existing)
            {
                result = GetRemainingQtyOnRow(itemBarcode,
                                              manualChange,
                                              defaultUOM,
                                              lineUOM, lineTotalQuantity,
                                              lineHandledQuantity,
                                              lineQuantityToHandle);

            }

            if (result < 0)
            {
                result = 0.0M;
            }

            return result;
        }

    }

}
