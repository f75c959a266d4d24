/*
 * Turns one workflow XML block element into the object that runs it, chosen by the element's type
 * attribute. WfInterpreter calls GetBlock from EvaluateBlockWorkflowAsync each time it reaches a
 * block element, so a new block object is built on every visit and nothing is cached here. Each
 * constructor gets the element and the interpreter, whose ExtractValueAsync and GetFieldValue
 * helpers read the element's value and field children. Retired and unknown types end in a
 * translated exception instead of a block.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter
{
	public class WfBlockFactory
	{
        /// <summary>
        /// Picks the class with a single switch on the lowercased type. Every case either builds a
        /// new block or throws. The interpreter calls this outside its try around Execute, so
        /// exceptions thrown here reach the caller of the interpreter instead of being shown and
        /// turned into a false result.
        /// </summary>
        public IWfBlock GetBlock(Dictionary<string, object> context, XElement blockElement, WfInterpreter interpreter)
		{
            IWfBlock block = null;
			// The element must carry a type attribute. Lowercasing makes the match ignore case, so
			// "Controls_If" and "controls_if" both select WfControlsIfBlock. The lowered name is
			// also what appears in the error messages below.
			string blockName = blockElement.Attribute("type").Value.ToLower();
			
			switch(blockName)
			{
				// Event entry points and controller hooks all share WfEmptyBlock. The interpreter
				// walks a block's next and child block elements only when that block's Execute
				// returns true. So whether the statements under, for example, a customevent block
				// run depends on what WfEmptyBlock.Execute returns.
				case "wmdmcontrollerinitform":
				case "wmdmcontrollerreloaddocumentdata":
				case "wmdmcontrollerhandlelicenseplatescan":
				case "wmdmcontrollerhandleitembarcode":
				case "wmdmcontrollerhandlebinbarcode":
				case "wmdmcontrollerchangequantityonrow":
				case "wmdmdocumentnotes":
				case "wmdmonafterrowselect":
				case "reserveadd":
				case "reservechange":
				case "reservedelete":
				case "customevent":
				case "wmdmcontrollerhandledocumentbarcode":
                case "wmdmcontrollerhandletagbarcode":
                case "wmdmcontrollerhandlelptemplatescan":
                case "wmdmcontrollerstartlp":
                case "wmdmcontrollerstoplp":
                case "wmdmcontrollerhandlelocationscan":
                case "wmdmcontrollercloseform":
                    block = new WfEmptyBlock(blockElement, interpreter);
					break;
				case "wmdmdialogsinputtextform":
                    block = new WfDialogEnterTextBlock(blockElement, interpreter);
					break;
				case "wmdmdialogsmessage":
                    block = new WfShowMessageBlock(blockElement, interpreter);
                    break;
                // The v2 suffix is part of the key. A type written without it, such as
                // wmdmloaddataset, falls through to the unknown-type exception at the end.
                case "wmdmloaddatasetv2":
                    block = new WfLoadDataSetBlock(blockElement, interpreter);
                    break;
                case "wmdmruneventv2":
                    block = new WfRunEventBlock(blockElement, interpreter);
                    break;
                case "wmdmruneventtovaluev2":
                    block = new WfRunEventToValueBlock(blockElement, interpreter);
                    break;
                case "wmdmruneventtosettablefieldvalue":
                    block = new WfRunEventToSetTableValueBlock(blockElement, interpreter);
					break;
				case "wmdmsettitle":
                    block = new WfSetTitleBlock(blockElement, interpreter);
                    break;
                case "wmdmsetstatus":
                    block = new WfSetStatusBlock(blockElement, interpreter);
					break;
				case "wmdmevaldec":
                    block = new WfEvalDecBlock(blockElement, interpreter);
                    break;
				case "wmdmevaltext":
                    block = new WfEvalTextBlock(blockElement, interpreter);
					break;
				case "knownevent":
                    block = new WfVariableKnownEventBlock(blockElement, interpreter);
					break;
				case "dialog_result":
                    block = new WfVariableDialogResultBlock(blockElement, interpreter);
					break;
				// When the logic, variable, number and text types below sit inside a value
				// element, ExtractValueAsync builds them here, runs them, and then takes the
				// interpreter's LastValue as their result.
				case "controls_if":
                    block = new WfControlsIfBlock(blockElement, interpreter);
					break;
				case "logic_boolean":
                    block = new WfLogicBooleanBlock(blockElement, interpreter);
					break;
				case "logic_compare":
                    block = new WfLogicCompareBlock(blockElement, interpreter);
					break;
				case "logic_operation":
                    block = new WfLogicOperationBlock(blockElement, interpreter);
					break;
				case "logic_negate":
                    block = new WfLogicNegateBlock(blockElement, interpreter);
					break;
				case "variables_get":
                    block = new WfVariableGetBlock(blockElement, interpreter);
					break;
				case "variables_set":
                    block = new WfVariableSetBlock(blockElement, interpreter);
					break;
				case "math_number":
                    block = new WfMathNumber(blockElement, interpreter);
                    break;
                case "text":
                    block = new WfTextBlock(blockElement, interpreter);
                    break;
                case "wmdmshowmanualsearchcontrol":
                    block = new WfShowSearchControlBlock(blockElement, interpreter);
                    break;
                case "wmdmsetheaderlabel":
                    block = new WfSetHeaderLabelBlock(blockElement, interpreter);
                    break;
				case "wmdmstartworkflowfrombarcode":
					block = new WfStartWorkflowFromBarcodeBlock(blockElement, interpreter);
					break;
				case "wmdmbarcodetocontext":
					block = new WfBarcodeToContextBlock(blockElement, interpreter);
					break;
                case "wmdmclose":
                    block = new WfCloseBlock(blockElement, interpreter);
					break;
				case "wmdminspectcontext":
                    block = new WfInspectContextBlock(blockElement, interpreter);
					break;
				// Retired types stop the workflow with the translated err_block_type_deprecated
				// text. That text is formatted with two arguments: the retired block's display
				// name and the block to use instead. Both quantity dialog names here produce the
				// same message.
				case "wmdmdialogsinputquantityform":
				case "wmdmenterquantitydialog":
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_block_type_deprecated"), "Ask for Quantity", "Enter Quantity"));
                case "wmdmdialogsenterlotserial":
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_block_type_deprecated"), "Ask for Lot/Serial and Quantity", "Enter Quantity"));
                case "wmdmdialogssignature":
                    block = new WfDialogSignatureBlock(blockElement, interpreter);
					break;
				// Unlike most retired types, this one passes the lowercased type name itself as
				// the first format argument instead of a display name.
				case "wmdmstartmodule":
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_block_type_deprecated"), blockName, "Start Module"));
                case "wmdmconfirm":
                    block = new WfConfirmBlock(blockElement, interpreter);
					break;
				case "wmdmdialogschooseoptionbtn":
                    block = new WfDialogChooseButtonBlock(blockElement, interpreter);
					break;
				case "wmdmdialogschooseoption":
                    block = new WfDialogChoosePickerBlock(blockElement, interpreter);
					break;
				// Both names are aliases for the date dialog, so workflows saved under either one
				// build WfDialogChooseDateBlock.
				case "executeblockinputdateform":
				case "wmdmdialogsinputdateform":
                    block = new WfDialogChooseDateBlock(blockElement, interpreter);
					break;
				case "wmdmaddconfigtocontext":
                    block = new WfConfigToContextBlock(blockElement, interpreter);
					break;
				// The two copy-to-form types are mapped to WfEmptyBlock, the same class as the
				// event hooks at the top, not to a dedicated block class.
				case "wmdmcopytoform":
                    block = new WfEmptyBlock(blockElement, interpreter);
                    break;
				case "wmdmcopyavariabletoform":
                    block = new WfEmptyBlock(blockElement, interpreter);
                    break;
				case "wmdmconvertdecimaltoserverformat":
                    block = new WfConvertDecimalToServerFormatBlock(blockElement, interpreter);
					break;
				case "wmdmconfigurelinefields":
                    block = new WfConfigureLineFields(blockElement, interpreter);
					break;
				case "wmdmstartanevent":
                    block = new WfStartEventBlock(blockElement, interpreter);
					break;
				case "wmdmadddocumentlinetocontext":
                    block = new WfDocumentLineToContextBlock(blockElement, interpreter);
					break;
				case "wmdmadddocumentheadertocontext":
                    block = new WfDocumentHeaderToContextBlock(blockElement, interpreter);
					break;
				case "wmdmchecknewdocumentscanned":
                    block = new WfCheckNewDocScannedBlock(blockElement, interpreter);
					break;
				case "wmdmisanylottracked":
                    block = new WfIsAnyLotTrackedBlock(blockElement, interpreter);
					break;
				case "wmdmisanyserialtracked":
                    block = new WfIsAnySerialTrackedBlock(blockElement, interpreter);
					break;
				// The replacement named here, Find a Matching Line, corresponds to
				// wmdmfindmatchingline below, which builds WfFindLineByColumnsBlock.
				case "wmdmstandarditemhandling":
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_block_type_deprecated"), "Standard DMS item barcode handling", "Find a Matching Line"));
                case "wmdmcontrollertextonlybarcode":
                    block = new WfTextOnlyBarcodeBlock(blockElement, interpreter);
					break;
				// Like wmdmstartmodule, this passes the raw lowercased name as the first argument,
				// and it points to the same replacement as the case above.
				case "wmdmfindmatchinglinevialotserial":
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_block_type_deprecated"), blockName, "Find a Matching Line"));
                case "wmdmfindanyline":
                    block = new WfFindAnyLineBlock(blockElement, interpreter);
					break;
				// Both names build WfFindLineByColumnsBlock, so a matching-line block and a
				// by-columns block share one class.
				case "wmdmfindmatchingline":
				case "wmdmfindlinebycolumns":
                    block = new WfFindLineByColumnsBlock(blockElement, interpreter);
					break;
				case "wmdmdatagrid":
                    block = new WfDataGridBlock(blockElement, interpreter);
					break;
				case "wmdmeditablepanelv2":
                    block = new WfEditablePanelBlock(blockElement, interpreter);
					break;
				case "wmdmshowpicture":
                    block = new WfDialogShowPictureBlock(blockElement, interpreter);
					break;
				case "wmdmdialogsinputnumberform":
                    block = new WfDialogEnterNumberBlock(blockElement, interpreter);
					break;
				case "wmdmdialogslookup":
                    block = new WfDialogChooseTableBlock(blockElement, interpreter);
					break;
				case "wmdmdialogsenterquantityform":
                    block = new WfDialogEnterQuantityBlock(blockElement, interpreter);
					break;
				case "wmdmscanbarcode":
                    block = new WfScanBarcodeBlock(blockElement, interpreter);
					break;
				case "wmdmdialogsshowreservations":
                    block = new WfShowReservationsBlock(blockElement, interpreter);
					break;
                // The prefix decides the class. wmdmstartlp and wmdmstoplp build dedicated license
                // plate blocks, while the controller hooks wmdmcontrollerstartlp and
                // wmdmcontrollerstoplp at the top map to WfEmptyBlock.
                case "wmdmstartlp":
                    block = new WfStartLicensePlateBlock(blockElement, interpreter);
					break;
                case "wmdmstoplp":
                    block = new WfStopLicensePlateBlock(blockElement, interpreter);
					break;
				case "wmdmdialogsshowlplist":
                    block = new WfShowLPListBlock(blockElement, interpreter);
					break;
				case "wmdmdialogsshowassignlp":
                    block = new WfDialogShowLPAssignBlock(blockElement, interpreter);
					break;
				case "wmdmdialogsshowanerror":
                    block = new WfShowErrorBlock(blockElement, interpreter);
					break;
				case "wmdmdisplaymode":
                    block = new WfDisplayModeBlock(blockElement, interpreter);
					break;
				case "wmdmshowremaining":
                    block = new WfShowRemainingBlock(blockElement, interpreter);
					break;
				case "wmdmopenurl":
                    block = new WfOpenURLBlock(blockElement, interpreter);
					break;
				case "wmdmrunintent":
                    block = new WfRunIntentBlock(blockElement, interpreter);
					break;
                // Any other type throws. The message is the translated err_block_type_unknown text
                // filled with the lowercased name, followed directly by the element's outer XML so
                // the failing block can be located in the workflow.
                default:
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("err_block_type_unknown"), blockName) + XmlTools.GetOuterXML(blockElement));
            }

            // Only cases that assigned a new block reach this line, so a normal return is never
            // null.
            return block;
		}
    }
}
