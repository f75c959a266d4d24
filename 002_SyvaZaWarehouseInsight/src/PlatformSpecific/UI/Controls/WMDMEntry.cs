/*
 * An Entry with a plain keyboard, black text and a font size taken from the configured default
 * label size. Spell check and text prediction are turned off.
 */
using Xamarin.Forms;

using SyvaZa.WarehouseInsight.Portable;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.UI.Controls
{
	public class WMDMEntry : Entry
	{
        /// <summary>
        /// Only this class can set it, and the constructor sets it to null.
        /// </summary>
        public KeyEventManager KeyManager{ get; private set;}

		public WMDMEntry()
		{
            KeyManager = null;
            Keyboard = Keyboard.Create(KeyboardFlags.None);
			// Font size comes from ConfigManager's DefaultLabelSize, so entries match WMDMLabel
			// text.
			this.FontSize = CommonAndroidFunctions.GetLabelSize(ConfigManager.Instance.DefaultLabelSize);
            TextColor = Color.Black;
            IsSpellCheckEnabled = false;
            IsTextPredictionEnabled = false;
		}
	}
}
