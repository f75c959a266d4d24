/*
 * XML-decodes the error text, optionally logs the message, the exception message and the stack
 * trace, then shows only the exception's message to the user.
 */
using System;
using SyvaZa.WarehouseInsight.Portable;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
	/// <summary>
	/// Shows error messages to the user and optionally logs them.
	/// </summary>
	public class WMDMExceptionHandle
	{
		public static void ShowErrorMessage(Page page, string message, Exception ex)
		{
			ShowErrorMessage(page, message, ex, true);
		}

		/// <summary>
		/// Because this is async void, callers cannot await it, and it returns to them once the
		/// dialog call starts.
		/// </summary>
		public static async void ShowErrorMessage(Page page, string message, Exception ex, bool logException)
		{
			string exceptionMessage = XmlTools.DecodeXML(ex.Message);
			message = XmlTools.DecodeXML(message);

			if (logException)
			{
				App.Logger.Error(message);
				App.Logger.Error(exceptionMessage);
				App.Logger.Error(ex.StackTrace);
			}

			await Messages.ShowError(page, exceptionMessage);
		}
	}
}
