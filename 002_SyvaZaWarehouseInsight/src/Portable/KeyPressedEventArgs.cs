using System;

namespace SyvaZa.WarehouseInsight.Portable
{
	/// <summary>
	/// Event data for a key press.
	/// </summary>
	public class KeyPressedEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="T:SyvaZa.WarehouseInsight.Portable.KeyPressedEventArgs"/> class.
		/// </summary>
		/// <param name="key">Key.</param>
		/// <param name="altPressed">Alt pressed.</param>
		/// <param name="ctrlPressed">Ctrl pressed.</param>
		/// <param name="shiftPressed">Shift pressed.</param>
		public KeyPressedEventArgs(string key, bool altPressed, bool ctrlPressed, bool shiftPressed)
		{
			// Key is the platform's key name string, separate from the character fed to barcode
			// detection.
			Key = key;
			AltPressed = altPressed;
			CtrlPressed = ctrlPressed;
			ShiftPressed = shiftPressed;
		}

		public string Key { get; private set; }
		public bool AltPressed { get; private set; }
		public bool CtrlPressed { get; private set; }
		public bool ShiftPressed { get; private set; }
		/// <summary>
		/// Settable by handlers, unlike the other properties; nothing shown here reads it back.
		/// </summary>
		public bool Handled { get; set; }
	}
}
