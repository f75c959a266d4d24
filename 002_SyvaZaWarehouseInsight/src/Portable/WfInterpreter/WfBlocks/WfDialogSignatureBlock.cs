/*
 * Captures a signature through a modal dialog while barcode scanning is paused and writes the
 * numeric dialog result to the page context. On OK it also stores the captured image through
 * ImageManager, together with the signer's name. Scanning is re-enabled in a finally block whether
 * or not the dialog or storage throws. A separate static helper turns a SignaturePadView's image
 * stream into a Xamarin.Forms Image.
 */
using System;
using System.Threading.Tasks;
using System.Xml.Linq;

using SignaturePad.Forms;
using Xamarin.Forms;

using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Workflow;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

using System.IO;

namespace SyvaZa.WarehouseInsight.Portable.WfInterpreter.WfBlocks
{
    /// <summary>
    /// Executes the WfDialogSignature block
    /// </summary>
    class WfDialogSignatureBlock : WfBlock, IWfBlock
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:WfDialogSignatureBlock"/> class.
        /// </summary>
        /// <param name="blockElement">Block element.</param>
        /// <param name="interpreter">Interpreter.</param>
        public WfDialogSignatureBlock(XElement blockElement, WfInterpreter interpreter) : base(blockElement, interpreter)
        {
        }

        /// <summary>
        /// Execute the block
        /// </summary>
        public async Task<bool> Execute()
        {
            App.Logger.Trace("Start WfDialogSignatureBlock");

            try
            {
                // requirename defaults to "0", so unless the block sets it, the dialog is asked
                // not to require a name.
                string nameControl = await _interpreter.ExtractValueAsync(_interpreter.Page.GetPageContext(), _blockElement, "requirename", "0");
                bool requireName = CommonFunctions.GetBool(nameControl);

                _interpreter.Page.SetListenForScans(false);

                SignatureDialogResult result = await CaptureSignatureDialog.ShowCaptureSignatureDialog(_interpreter.Page.GetNavigation(),
                                                                                                        TranslationManager.Instance.GetTranslation("sign_title"), 
                                                                                                        TranslationManager.Instance.GetTranslation("sign_prompt"), 
                                                                                                        requireName);

                _interpreter.Page.GetPageContext()["dialog_result"] = Convert.ToInt32(result.DialogResult).ToString();

                // A cancelled dialog writes nothing else, so any earlier image blob or
                // signature_name in the context is left as it was.
                if (result.DialogResult == DialogResult.OK)
                {
                    ImageManager.EncodeBlobInContext(_interpreter.Page.GetPageContext(), result.ImageData);
                    _interpreter.Page.GetPageContext()["signature_name"] = result.Name;
                }
            }
            finally
            {
                _interpreter.Page.SetListenForScans(true);
            }

            App.Logger.Trace("Stop WfDialogSignatureBlock");
            return true;
        }

        /// <summary>
        /// Not used by Execute. Any exception while reading the stream is caught, and the Image is
        /// returned without a Source.
        /// </summary>
        public async static Task<Image> getImageFromSignature(SignaturePadView signature, SignatureImageFormat format)
        {
            Image img = new Image();
            try
            {
                Stream inStream = await signature.GetImageStreamAsync(format, true, true) as MemoryStream;
                // The bytes are copied out once so the ImageSource factory can hand out a fresh
                // MemoryStream over the same data each time it is invoked.
                byte[] imageData = ((MemoryStream)inStream).ToArray();
                img.Source = ImageSource.FromStream(() => new MemoryStream(imageData));
            }
            catch(Exception e)
            {
                var message = e.Message;
            }

            return img;
        }
    }
}
