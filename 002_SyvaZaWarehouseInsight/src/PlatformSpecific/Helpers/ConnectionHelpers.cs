/*
 * Exposes device identity and network facts, caching each one in a static field on its first
 * non-empty read so later reads skip the platform call. An empty cached string means not loaded
 * yet, so a platform call that returns empty is repeated on every access. Connectivity, host name
 * and the raw address list are fetched fresh on each call.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using SyvaZa.WarehouseInsight.Portable;
using System.Net.NetworkInformation;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Helpers
{
    public static class ConnectionHelpers
	{
		static string _ipAdress = "";
        static string _macAddress = "";
        static string _uniqueGUID = "";
        static string _deviceID = "";
        static string _OS = "";

        public static string IPAddress
		{
			get
			{
				if (string.IsNullOrEmpty (_ipAdress)) {
					string allIpAddresses = DetermineIPAddress ();
                    if (!string.IsNullOrEmpty (allIpAddresses))
                    {
                        _ipAdress = allIpAddresses.Split (',').ToList().FirstOrDefault ();
                    }                    
				}

				return _ipAdress;
			}
		}

        public static string MacAddress
        {
            get
            {
                if (string.IsNullOrEmpty (_macAddress)) {
					_macAddress = DependencyService.Get<IPlatformSpecificConnectionFunctions> ().GetMacAddress ();
                }
                return _macAddress;
            }
        }

        public static string UniqueGUID
        {
            get
            {
                if (string.IsNullOrEmpty (_uniqueGUID)) {
					// A new GUID is created once per process and kept only in this static field,
					// so it differs after each restart.
					_uniqueGUID = Guid.NewGuid ().ToString ();
                }
                return _uniqueGUID;
            }
        }

        public static string DeviceID
        {
            get
            {
                if (string.IsNullOrEmpty (_deviceID)) {
					_deviceID = DependencyService.Get<IPlatformSpecificConnectionFunctions> ().GetDeviceID ();
                }
                return _deviceID;
            }
        }

        public static string OperatingSystem
        {
            get
            {
                if (string.IsNullOrEmpty (_OS)) {
					_OS = DependencyService.Get<IPlatformSpecificConnectionFunctions> ().GetOperatingSystem ();
                }
                return _OS;
            }
        }

        /// <summary>
        /// Not cached, so each call reflects the connection state at that moment.
        /// </summary>
        public static bool GetIsConnected()
        {
            return DependencyService.Get<IPlatformSpecificConnectionFunctions> ().GetIsConnected ();            
        }

        

        public static string DetermineDeviceHostName()
        {
			return DependencyService.Get<IPlatformSpecificConnectionFunctions> ().DetermineDeviceHostName ();			
        }

        public static string DetermineIPAddress()
        {
            return DependencyService.Get<IPlatformSpecificConnectionFunctions>().DetermineIpAddress();
		}
    }
}
