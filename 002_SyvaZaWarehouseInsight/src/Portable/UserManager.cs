/*
 * Keeps the current Windows and application credentials in static properties and moves them
 * between memory, the device config and the login dialog. DoWindowsSignIn and DoUserSignIn first
 * try the saved credentials: they decrypt the stored password, load it through the Set methods and
 * check it with TestLogin, and show WMDMLoginPage when that fails. SaveCredentialsToConfig,
 * DeleteCredentialsFromConfig and SignOut change the saved values and then persist the config
 * file. Application passwords stay in memory in the EncryptPassword form, while Windows passwords
 * stay plain.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable.Enums;
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;
using SyvaZa.WarehouseInsight.PlatformSpecific.UI.Pages.Miscellaneous;

namespace SyvaZa.WarehouseInsight.Portable
{
	public static class UserManager
	{
		// widows authentication details
		public static string WindowsUserId { get; private set; }
		public static string WindowsUserPassword { get; private set; }
		public static string WindowsUserDomain { get; private set; }
		public static bool WindowsLoggedIn { get; private set; }

		// web authentication details
		public static string UserId { get; private set; }
		public static string UserPassword { get; private set; }
		public static string UserDomain { get; private set; }
		public static bool UserLoggedIn { get; private set; }

		public static void SetWindowsCredentials(string username, string password)
		{
			WindowsUserPassword = password;

			var domain = "";
			var userid = "";
			SplitUserNameFromDomain(username, ref domain, ref userid);
			WindowsUserDomain = domain;
			WindowsUserId = userid;
		}

		public static void SetUserCredentials(string username, string password)
		{
			// Shifts the plain password here, so a value read from config must be decrypted before
			// it is passed in, as DoUserSignIn does.
			UserPassword = EncryptPassword(password);

			var domain = "";
			var userid = "";
			SplitUserNameFromDomain(username, ref domain, ref userid);
			UserDomain = domain;
			UserId = userid;
		}

		private static void SplitUserNameFromDomain(string username, ref string domain, ref string userid)
		{
			domain = "";
			userid = "";
			var strings = username.Split('\\');
			if (strings.Length != 0)
			{
				if (strings.Length > 1)
				{
					domain = strings[0];
					userid = strings[1];
				}
				else
					userid = strings[0];
			}
		}

		/// <summary>
		/// Joins the two ids with no separator, so "ops" and "user1" give "opsuser1".
		/// </summary>
		public static string CombinedUserId => string.Format("{0}{1}", WindowsUserId, UserId);

		#region password_encryption

		/// <summary>
		/// Shifts characters in cycles of ten positions, the first five up by one and the next five
		/// down by one, so "abcdefg" becomes "bcdefef". A character above U+7FFF makes
		/// Convert.ToInt16 throw OverflowException.
		/// </summary>
		public static string EncryptPassword(string value)
		{
			var result = "";
			var dup = 0;
			foreach (var chr in value)
			{
				char ch;
				if (dup < 5)
					ch = (char)(System.Convert.ToInt16(chr) + 1);
				else
					ch = (char)(System.Convert.ToInt16(chr) - 1);

				result += ch.ToString();
				dup++;
				if (dup == 10)
					dup = 0;
			}
			return result;
		}

		/// <summary>
		/// Applies the opposite shifts, so "bcdefef" gives back "abcdefg". The Replace calls run
		/// first and shorten the text, which moves the ten-character cycle for every later
		/// character.
		/// </summary>
		public static string DecryptPassword(string value)
		{
			value = value.Replace("&gt;", ">");
			value = value.Replace("&!;", " ");
			var result = "";
			var dup = 0;

			foreach (var chr in value)
			{
				char ch;
				if (dup < 5)
					ch = (char)(System.Convert.ToInt16(chr) - 1);
				else
					ch = (char)(System.Convert.ToInt16(chr) + 1);

				result += ch.ToString();
				dup++;
				if (dup == 10)
					dup = 0;
			}
			return result;
		}

		#endregion password_encryption

		private static string BuildUserName(string domain, string userid)
		{
			var result = "";
			ConfigManager.Instance.DefaultUserDomain.Trim();
			if (!domain.Equals(""))
			{
				result = domain;
				if (!result.EndsWith("\\"))
					result += "\\";
			}
			result += userid.Trim();
			return result;
		}

		/// <summary>
		/// The saved Windows credentials are cleared only in Windows login mode, and the in-memory
		/// ids and passwords stay set until ClearLoggedInState.
		/// </summary>
		public static void SignOut()
		{
			ConfigManager.Instance.DefaultUserDomain = "";
			ConfigManager.Instance.DefaultUserName = "";
			ConfigManager.Instance.DefaultUserPassword = "";
			UserLoggedIn = false;
			if (ConfigManager.Instance.LoginMethod == ConfigManager.LoginMode.Windows)
			{
				ConfigManager.Instance.DefaultWindowsDomain = "";
				ConfigManager.Instance.DefaultWindowsName = "";
				ConfigManager.Instance.DefaultWindowsPassword = "";
				WindowsLoggedIn = false;
			}
			ConfigManager.Instance.SaveDeviceConfigFile(FileManager.Instance);
		}

		/// <summary>
		/// The sign-in methods count the login as passed when no exception leaves this call.
		/// </summary>
		public static async Task TestLogin(bool windowsLogin)
		{
			var parameters = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase);
			int eventId = 0;
			if (windowsLogin)
				eventId = NavGenEventID.WMDMMiscMgmt_testConnection;
			else
				eventId = NavGenEventID.WMDMMiscMgmt_validateLogin;

			var responseError = await NAVConnectionManagement.Instance.GetResponseFromNAV(eventId);
			CommonFunctions.CheckSuccess(responseError);
		}

		/// <summary>
		/// Under SaaS both Windows and User modes need a Windows sign-in; when none is needed,
		/// WindowsLoggedIn is set true so later checks pass.
		/// </summary>
		public static async Task DoWindowsSignIn()
		{
			bool doWindowsSignIn = false;
			if (ConfigManager.Instance.IsSaaS())
			{
				doWindowsSignIn = ConfigManager.Instance.LoginMethod == ConfigManager.LoginMode.Windows ||
												  ConfigManager.Instance.LoginMethod == ConfigManager.LoginMode.User;
			}
			else
			{
				doWindowsSignIn = ConfigManager.Instance.LoginMethod == ConfigManager.LoginMode.Windows;
			}

			if (doWindowsSignIn)
			{
				if (!UserManager.WindowsLoggedIn)
				{
					var showDialog = true;
					if (!string.IsNullOrEmpty(ConfigManager.Instance.DefaultWindowsName) &&
							!string.IsNullOrEmpty(ConfigManager.Instance.DefaultWindowsPassword))
					{
						// Any exception while loading or testing the stored credentials is
						// swallowed and keeps showDialog true, so the user is asked instead.
						try
						{
							UserManager.SetWindowsCredentials(
								BuildUserName(ConfigManager.Instance.DefaultWindowsDomain, ConfigManager.Instance.DefaultWindowsName),
								DecryptPassword(ConfigManager.Instance.DefaultWindowsPassword));
							await UserManager.TestLogin(true);
							showDialog = false;
							UserManager.WindowsLoggedIn = true;
						}
						catch { }
					}
					// WindowsLoggedIn becomes true only when the prefilled dialog returns OK.
					if (showDialog)
						UserManager.WindowsLoggedIn = (await WMDMLoginPage.ShowLoginDialog(true,

								BuildUserName(ConfigManager.Instance.DefaultWindowsDomain, ConfigManager.Instance.DefaultWindowsName),
								DecryptPassword(ConfigManager.Instance.DefaultWindowsPassword))) == DialogResult.OK;
				}
			}
			else
				WindowsLoggedIn = true;
		}

		public static async Task DoUserSignIn()
		{
			// Only User login mode asks for application credentials; any other mode marks
			// UserLoggedIn true.
			if (ConfigManager.Instance.LoginMethod == ConfigManager.LoginMode.User)
			{
				if (!UserLoggedIn)
				{
					var showDialog = true;
					if (!string.IsNullOrEmpty(ConfigManager.Instance.DefaultUserName) &&
							!string.IsNullOrEmpty(ConfigManager.Instance.DefaultUserPassword))
					{
						try
						{
							UserManager.SetUserCredentials(
								BuildUserName(ConfigManager.Instance.DefaultUserDomain, ConfigManager.Instance.DefaultUserName),
								DecryptPassword(ConfigManager.Instance.DefaultUserPassword));
							await TestLogin(false);
							showDialog = false;
							UserManager.UserLoggedIn = true;
						}
						catch { }
					}
					if (showDialog)
						UserManager.UserLoggedIn = (await WMDMLoginPage.ShowLoginDialog(false, BuildUserName(ConfigManager.Instance.DefaultUserDomain, ConfigManager.Instance.DefaultUserName),
							DecryptPassword(ConfigManager.Instance.DefaultUserPassword))) == DialogResult.OK;
				}
			}
			else
				UserLoggedIn = true;
		}

		/// <summary>
		/// Resets memory only, so credentials saved in config survive for the next sign-in.
		/// </summary>
		public static void ClearLoggedInState()
		{
			UserLoggedIn = false;
			UserDomain = "";
			UserId = "";
			UserPassword = "";
			WindowsLoggedIn = false;
			WindowsUserDomain = "";
			WindowsUserId = "";
			WindowsUserPassword = "";
		}

		/// <summary>
		/// Windows passwords are shifted here because memory holds them plain, while UserPassword
		/// is already shifted and is copied as-is.
		/// </summary>
		public static void SaveCredentialsToConfig(bool windowsLogin)
		{
			if (windowsLogin)
			{
				ConfigManager.Instance.DefaultWindowsDomain = UserManager.WindowsUserDomain;
				ConfigManager.Instance.DefaultWindowsName = UserManager.WindowsUserId;
				ConfigManager.Instance.DefaultWindowsPassword = EncryptPassword(UserManager.WindowsUserPassword);
			}
			else
			{
				ConfigManager.Instance.DefaultUserDomain = UserManager.UserDomain;
				ConfigManager.Instance.DefaultUserName = UserManager.UserId;
				ConfigManager.Instance.DefaultUserPassword = UserManager.UserPassword;
			}
			ConfigManager.Instance.SaveDeviceConfigFile(FileManager.Instance);
		}

		public static void DeleteCredentialsFromConfig(bool windowsLogin)
		{
			if (windowsLogin)
			{
				ConfigManager.Instance.DefaultWindowsDomain = "";
				ConfigManager.Instance.DefaultWindowsName = "";
				ConfigManager.Instance.DefaultWindowsPassword = "";
			}
			else
			{
				ConfigManager.Instance.DefaultUserDomain = "";
				ConfigManager.Instance.DefaultUserName = "";
				ConfigManager.Instance.DefaultUserPassword = "";
			}
			ConfigManager.Instance.SaveDeviceConfigFile(FileManager.Instance);
		}
	}
}
