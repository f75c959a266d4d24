/*
 * Declares screen size, density and cached version queries, and a call that writes an object's
 * properties into a context dictionary under a prefix.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
	public interface IPlatformSpecificCommonFunctions
	{
		Size GetScreenSize();
		float GetScreenDensity();
		void PutPropertiesInContext(string prefix, object o, Dictionary<string, object> context);
		string GetCachedVersion();
	}
}
