/*
 * Carries a signature dialog's outcome: the entered name, the image data as a string and how the
 * dialog closed, all set by the constructor.
 */
using SyvaZa.WarehouseInsight.Portable.Enums;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class SignatureDialogResult
    {
        public string Name { get; set; }

        public string ImageData { get; set; }

        public DialogResult DialogResult { get; set; }

        public SignatureDialogResult(string name, string imageData, DialogResult result)
        {
            Name = name;
            ImageData = imageData;
            DialogResult = result;
        }
    }
}
