/*
 * Builds the plain-text support report: fixed notice and contact lines, the cached app version, a
 * network section, and device details from Xamarin.Essentials, with labels taken from
 * TranslationManager. Platform and network lookups are wrapped in catches, so failures leave
 * placeholder or partial text instead of throwing.
 */
using System;
using System.Text;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
	/// <summary>
	/// Tools for packaging up information for error reports, etc.
	/// </summary>
	public class SupportHelper
	{
		/// <summary>
		/// Empty means not fetched yet, so an empty result from the platform is fetched again on
		/// every call.
		/// </summary>
		private string _cachedVersion = string.Empty;

		public string BuildSupportInformationContents()
		{
			var sb = new System.Text.StringBuilder();
			// One catch covers the whole report. An exception stops appending at that point, and
			// the text built so far is still returned.
			try
			{
				sb.AppendLine("Copyright Notice");
				sb.AppendLine("This application is copyright of SyvaZa 2011.  All rights reserved.");
				sb.AppendLine("Any redistribution or reproduction of part or all of the contents in any form is prohibited.");
				sb.AppendLine();
				
				sb.AppendLine("Warehouse Insight");
				sb.AppendLine(string.Format("Version: {0}", GetCachedVersionString()));
				sb.AppendLine();

				sb.AppendLine(TranslationManager.Instance.GetTranslation("about_support_label"));
				sb.AppendLine("support@helpdesk.example");
				sb.AppendLine("1-800-555-0100");
				sb.AppendLine("http://support.helpdesk.example");
				sb.AppendLine();

				sb.Append(TranslationManager.Instance.GetTranslation("about_network_label"));
				sb.AppendLine();
				BuildCurrentNetworkDetails(sb);

				sb.AppendLine(string.Format("Manufacturer: {0}", Xamarin.Essentials.DeviceInfo.Manufacturer));
				sb.AppendLine(string.Format("Model: {0}", Xamarin.Essentials.DeviceInfo.Model));
				sb.AppendLine(string.Format("Device Name: {0}", Xamarin.Essentials.DeviceInfo.Name));
				sb.AppendLine(string.Format("Platform: {0}", Xamarin.Essentials.DeviceInfo.Platform.ToString()));
			}
			catch { }

			return sb.ToString();
		}

		public string GetCachedVersionString()
		{    
			try
			{
				if (string.IsNullOrEmpty(_cachedVersion))
				{
					_cachedVersion = CommonAndroidFunctions.GetCachedVersion();
				}
			}
			catch
			{
				// On failure the cache is reset to empty, so the next call tries again.
				_cachedVersion = string.Empty;
			}
			return _cachedVersion;
		}

		public void BuildCurrentNetworkDetails(StringBuilder info)
		{
			var translationManager = TranslationManager.Instance;
			// The translated time label is used as a composite format string, with the current
			// local time as argument {0}. This line is outside any try, so a malformed format
			// throws FormatException to the caller.
			info.AppendFormat(translationManager.GetTranslation("about_time_label"), DateTime.Now);
			info.AppendLine();

			try
			{
				if (ConnectionHelpers.GetIsConnected())
				{
					info.AppendLine(translationManager.GetTranslation("about_connection_good"));
					info.AppendLine();
				}
				else
				{
					info.AppendLine(translationManager.GetTranslation("about_connection_bad"));
					info.AppendLine();
				}
			}
			catch { }

			// The translated placeholders stay when a lookup throws. The IP is also kept when the
			// lookup returns null or empty, but the host name replaces its placeholder with
			// whatever is returned.
			string deviceHostName = translationManager.GetTranslation("about_no_host");
			string deviceIpAddress = translationManager.GetTranslation("about_no_ip");

			try
			{
				deviceHostName = ConnectionHelpers.DetermineDeviceHostName();
			}
			catch { }

			try
			{
				var foundIpAddress = ConnectionHelpers.DetermineIPAddress();
				if (!string.IsNullOrEmpty(foundIpAddress))
				{
					deviceIpAddress = foundIpAddress;
				}
			}
			catch { }

			info.AppendLine(translationManager.GetTranslation("about_device_name_label"));
			info.AppendLine(deviceHostName);

			info.AppendLine(translationManager.GetTranslation("about_device_ip_label"));
			info.AppendLine(deviceIpAddress);
			info.AppendLine();
		}

	}
}
