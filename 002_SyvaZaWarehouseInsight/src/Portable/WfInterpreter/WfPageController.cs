using SyvaZa.WarehouseInsight.Portable.Barcodes;
using SyvaZa.WarehouseInsight.Portable.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter
{
    /// <summary>
    /// Owns one WfInterpreter per page and runs each page event in the same order: the pre-override
    /// event, then the blueprint workflow, then the post-override event.
    /// </summary>
    public class WfPageController
    {
        public WfInterpreter Interpreter { get; set; }

        public WfPageController()
        {
        }

        /// <summary>
        /// Must be awaited before any other member is used, because every handler dereferences
        /// Interpreter without a null check.
        /// </summary>
        public async Task CreateInterpreter(String workflowname)
        {
            Workflow wfBlueprint = await WorkflowManager.Instance.GetWorkFlow(workflowname);
            String wfXML = wfBlueprint.XML;

            if (!String.IsNullOrEmpty(wfBlueprint.OverrideCode))
            {
                App.Logger.Debug("[{0} has override [{1}]", workflowname, wfBlueprint.OverrideCode);
                var wfOverride = WorkflowOverrideManager.Instance.GetOverride(wfBlueprint.OverrideCode);
                if (wfOverride != null)
                {
                    Workflow overrideFlow = await WorkflowManager.Instance.GetWorkFlow(wfOverride.WorkflowName);
                    if (overrideFlow != null)
                    {
                        String overrideXML = overrideFlow.XML;
                        // An XML declaration would end in "?>", so the tag search below must start
                        // after it or it would pick that ">" instead of the root's opening tag.
                        if (overrideXML.StartsWith("<?xml"))
                        {
                            overrideXML = overrideXML.Substring(overrideXML.IndexOf("?>") + 2);
                        }
                        int startIndex;
                        int endIndex;

                        //Find the index of the closing of the opening tag
                        startIndex = overrideXML.IndexOf(">");
                        //Find the last index of the closing tag
                        endIndex = overrideXML.LastIndexOf("</");

                        //The trim start and end will throw us off just get the middle
                        overrideXML = overrideXML.Substring(startIndex + 1, endIndex - startIndex - 1);

                        //insert our overridden workflow wfxml as the middle of the main blueprint
                        endIndex = wfXML.LastIndexOf("</");
                        // The override blocks go in just before the blueprint's closing root tag,
                        // so they follow the blueprint's own blocks.
                        wfXML = wfXML.Insert(endIndex, overrideXML);
                    }
                    
                }
            }

			// OverrideCode is passed even when the override workflow was not found, so
			// HasOverrides may still see the code.
			Interpreter = new WfInterpreter(workflowname, wfXML, wfBlueprint.OverrideCode);
			
        }

        /// <summary>
        /// sourceBarcode is not used here; only startingContext is passed to the workflows.
        /// </summary>
        public async Task<bool> InitPageAsync(SyvaZa.WarehouseInsight.Portable.Barcodes.Barcode sourceBarcode,
            Dictionary<string, object> startingContext)
        {
            try
            {
                //Do not allow data updates to occur while we are loading the data.
                await Interpreter.Page.ShowActivityIndicatorAsync();

                Boolean proceed = true;
                //First let's check to see if we have an override with handled
                if (Interpreter.HasOverrides)
                {
                    WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                        OverrideEvent.FormOpen, true);
                    if (overrideEvent != null)
                    {
                        proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, startingContext);
                        // A Handled override event skips the blueprint even if it returned true. A
                        // false result also skips it.
                        proceed = !overrideEvent.Handled && proceed;
                    }
                }
                if (proceed)
                {
                    await Interpreter.StartWorkflowFromAsync("wmdmcontrollerinitform", startingContext);
                }

                // The post-blueprint override event runs even when the blueprint was skipped, and
                // it gets the current page context, not startingContext.
                if (Interpreter.HasOverrides)
                {
                    WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                        OverrideEvent.FormOpen, false);
                    if (overrideEvent != null)
                    {
                        //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                        await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    }
                }

                // A workflow may already have closed the page, and reloading a disposed page is
                // avoided.
                if (!Interpreter.Page.IsDisposed()) //They could have closed the form due ot an error before getting here or it wasn't created
                {
                    await ReloadDocumentDataAsync(false);
                }
            }
            finally
            {
                Interpreter.Page.HideActivityIndicator();
            }

            return true;
        }

        /// <summary>
        /// Errors from the reload workflow are always swallowed. With closeOnError set, the page is
        /// popped instead. The result is always true.
        /// </summary>
        public async Task<bool> ReloadDocumentDataAsync(Boolean closeOnError = false)
        {
            Boolean close = false;
            try
            {
                await Interpreter.StartWorkflowFromAsync("wmdmcontrollerreloaddocumentdata", Interpreter.Page.GetPageContext());
            }
            catch
            {
                if (closeOnError)
                {
                    close = true;
                }
            }
            if (close)
            {
                await Application.Current.MainPage.Navigation.PopAsync(ConfigManager.Instance.ShowPageAnimations);
            }

            return true;
        }

        /// <summary>
        /// The page is told first, so the workflows see its state for a started license plate.
        /// </summary>
        public async Task StartLicensePlateAsync()
        {
            Interpreter.Page.OnStartLicensePlate();

            Boolean proceed = true;
            //First let's check to see if we have an override with handled
            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.StartLP, true);
                if (overrideEvent != null)
                {
                    proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    proceed = !overrideEvent.Handled && proceed;
                }
            }
            if (proceed)
            {
                await Interpreter.StartWorkflowFromAsync("wmdmcontrollerstartlp", Interpreter.Page.GetPageContext());
            }

            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.StartLP, false);
                if (overrideEvent != null)
                {
                    //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                    await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                }
            }
        }
        /// <summary>
        /// Uses the same pre-override, blueprint, post-override order as StartLicensePlateAsync.
        /// </summary>
        public async Task StopLicensePlateAsync()
        {
            {
                Interpreter.Page.OnStopLicensePlate();

                Boolean proceed = true;
                //First let's check to see if we have an override with handled
                if (Interpreter.HasOverrides)
                {
                    WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                        OverrideEvent.StopLP, true);
                    if (overrideEvent != null)
                    {
                        proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                        proceed = !overrideEvent.Handled && proceed;
                    }
                }
                if (proceed)
                {
                    await Interpreter.StartWorkflowFromAsync("wmdmcontrollerstoplp", Interpreter.Page.GetPageContext());
                }

                if (Interpreter.HasOverrides)
                {
                    WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                        OverrideEvent.StopLP, false);
                    if (overrideEvent != null)
                    {
                        //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                        await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    }
                }
            }
        }

        /// <summary>
        /// Records the scan before dispatch so that context blocks can read LastBarcodeScanned. A
        /// barcode type not listed here is recorded but runs no workflow.
        /// </summary>
        public void HandleBarcodeWorkflow(Barcode barcode)
        {
            Interpreter.Page.SetLastBarcodeScanned(barcode);
            if (barcode is BinBarcode)
            {
                HandleBinBarcode(barcode as BinBarcode);
            }
            else if (barcode is ItemBarcode)
            {
                HandleItemBarcode(barcode as ItemBarcode);
            }
            else if (barcode is LPBarcode)
            {
                HandleLicensePlateBarcode(barcode as LPBarcode);
            }
            else if (barcode is LPTemplateBarcode)
            {
                HandleLPTemplateBarcode(barcode as LPTemplateBarcode);
            }
            else if (barcode is TextOnlyBarcode)
            {
                HandleUnknownTextBarcode(barcode as TextOnlyBarcode);
            }
            else if (barcode is DocumentBarcode)
            {
                HandleDocumentBarcode(barcode as DocumentBarcode);
            }
            else if (barcode is TagBarcode)
            {
                HandleTagBarcode(barcode as TagBarcode);
            }
            else if (barcode is LocationBarcode)
            {
                HandleLocationBarcode(barcode as LocationBarcode);
            }
        }

        /// <summary>
        /// async void: the caller cannot await this, and an exception here is not returned to
        /// HandleBarcodeWorkflow. The other scan handlers share this.
        /// </summary>
        public async void HandleLocationBarcode(LocationBarcode locationBarcode)
        {
            Interpreter.Page.SetLastBarcodeScanned(locationBarcode);
            Interpreter.Page.SetCurrentBehavior(EventBehavior.ScanLocation);

            Boolean proceed = true;
            //First let's check to see if we have an override with handled
            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.LocationScan, true);
                if (overrideEvent != null)
                {
                    proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    proceed = !overrideEvent.Handled && proceed;
                }
            }
            if (proceed)
            {
                await Interpreter.StartWorkflowFromAsync("wmdmcontrollerhandlelocationscan", Interpreter.Page.GetPageContext());

            }

            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.LocationScan, false);
                if (overrideEvent != null)
                {
                    //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                    await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                }
            }
        }

        protected async void HandleTagBarcode(TagBarcode tagBarcode)
        {
            Interpreter.Page.SetLastBarcodeScanned(tagBarcode);
            Interpreter.Page.SetCurrentBehavior(EventBehavior.ScanTag);

            Boolean proceed = true;
            //First let's check to see if we have an override with handled
            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.TagScan, true);
                if (overrideEvent != null)
                {
                    proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    proceed = !overrideEvent.Handled && proceed;
                }
            }
            if (proceed)
            {
                await Interpreter.StartWorkflowFromAsync("wmdmcontrollerhandletagbarcode", Interpreter.Page.GetPageContext());
            }

            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.TagScan, false);
                if (overrideEvent != null)
                {
                    //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                    await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                }
            }
        }
        /// <summary>
        /// The last scanned barcode is not set again here; HandleBarcodeWorkflow already set it
        /// before this call.
        /// </summary>
        protected async void HandleDocumentBarcode(DocumentBarcode documentBarcode)
        {
            Boolean proceed = true;
            Interpreter.Page.SetCurrentBehavior(EventBehavior.ScanDocument);
            //First let's check to see if we have an override with handled
            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.DocumentScan, true);
                if (overrideEvent != null)
                {
                    proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    proceed = !overrideEvent.Handled && proceed;
                }
            }
            if (proceed)
            {
                await Interpreter.StartWorkflowFromAsync("wmdmcontrollerhandledocumentbarcode", Interpreter.Page.GetPageContext());
            }

            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.DocumentScan, false);
                //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                if (overrideEvent != null)
                {
                    await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                }
            }
        }

        protected async void HandleItemBarcode(ItemBarcode itemBarcode)
        {
            Interpreter.Page.SetLastBarcodeScanned(itemBarcode);
            Interpreter.Page.SetCurrentBehavior(EventBehavior.ScanItem);

            Boolean proceed = true;
            //First let's check to see if we have an override with handled
            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.ItemScan, true);
                if (overrideEvent != null)
                {
                    proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    proceed = !overrideEvent.Handled && proceed;
                }
            }
            if (proceed)
            {
                await Interpreter.StartWorkflowFromAsync("wmdmcontrollerhandleitembarcode", Interpreter.Page.GetPageContext());
            }

            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.ItemScan, false);
                if (overrideEvent != null)
                {
                    //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                    await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                }
            }
        }

        protected async void HandleUnknownTextBarcode(TextOnlyBarcode textOnlyBarcode)
        {
            Boolean proceed = true;
            Interpreter.Page.SetCurrentBehavior(EventBehavior.ScanText);
            //First let's check to see if we have an override with handled
            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.TextScan, true);
                if (overrideEvent != null)
                {
                    proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    proceed = overrideEvent.Handled == false && proceed;
                }
            }
            if (proceed)
            {
                await Interpreter.StartWorkflowFromAsync("wmdmcontrollertextonlybarcode", Interpreter.Page.GetPageContext());
            }

            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.TextScan, false);
                if (overrideEvent != null)
                {
                    //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                    await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                }
            }
        }

        protected async void HandleLPTemplateBarcode(LPTemplateBarcode bcLPTemplate)
        {
            Boolean proceed = true;
            Interpreter.Page.SetCurrentBehavior(EventBehavior.ScanLPTemplate);

            //First let's check to see if we have an override with handled
            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.LPTemplateScan, true);
                if (overrideEvent != null)
                {
                    proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    proceed = !overrideEvent.Handled && proceed;
                }
            }
            if (proceed)
            {
                await Interpreter.StartWorkflowFromAsync("wmdmcontrollerhandlelptemplatescan", Interpreter.Page.GetPageContext());
            }

            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.LPTemplateScan, false);
                if (overrideEvent != null)
                {
                    //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                    await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                }
            }
        }
        protected async void HandleLicensePlateBarcode(LPBarcode licensePlate)
        {
            Interpreter.Page.SetLastBarcodeScanned(licensePlate);
            Interpreter.Page.SetCurrentBehavior(EventBehavior.ScanLP);

            Boolean proceed = true;
            //First let's check to see if we have an override with handled
            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.LPScan, true);
                if (overrideEvent != null)
                {
                    proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    proceed = !overrideEvent.Handled && proceed;
                }
            }
            if (proceed)
            {
                await Interpreter.StartWorkflowFromAsync("wmdmcontrollerhandlelicenseplatescan", Interpreter.Page.GetPageContext());
            }

            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.LPScan, false);
                if (overrideEvent != null)
                {
                    //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                    await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                }
            }
        }

        protected async void HandleBinBarcode(BinBarcode binBarcode)
        {
            Interpreter.Page.SetLastBarcodeScanned(binBarcode);
            Interpreter.Page.SetCurrentBehavior(EventBehavior.ScanBin);

            Boolean proceed = true;
            //First let's check to see if we have an override with handled
            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.BinScan, true);
                if (overrideEvent != null)
                {
                    proceed = await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                    proceed = !overrideEvent.Handled && proceed;
                }
            }
            if (proceed)
            {
                await Interpreter.StartWorkflowFromAsync("wmdmcontrollerhandlebinbarcode", Interpreter.Page.GetPageContext());
            }

            if (Interpreter.HasOverrides)
            {
                WorkflowOverrideEvent overrideEvent = WorkflowOverrideManager.Instance.GetOverrideEvent(Interpreter.OverrideCode,
                    OverrideEvent.BinScan, false);
                if (overrideEvent != null)
                {
                    //if they didn't handle the life cycle then proceed to execute the override now that the blueprint has finished
                    await Interpreter.StartCustomEventAsync(overrideEvent.OverrideEventName, Interpreter.Page.GetPageContext());
                }
            }
        }
    }
}
