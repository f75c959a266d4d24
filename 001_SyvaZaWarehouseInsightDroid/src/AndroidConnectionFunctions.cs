/*
 * Reports the device's network identity to shared code through the Xamarin.Forms dependency
 * service: host name, a comma-joined address list, a connectivity guess, a MAC address, the
 * Android ID and a fixed OS name. Each public method wraps its platform calls in a try block and
 * returns an empty string or false when they throw, so callers get a value instead of an
 * exception. GetIsConnected repeats the DNS lookup of the device's own host name and uses
 * IsLoopback to judge the first address it gets back.
 */
using System;
using System.Net;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Org.Json;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Net;
using SyvaZa.WarehouseInsight.PlatformSpecific.Connections;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;
using Java.Lang;
using Java.Math;
using Java.Net;
using Java.Util;
using Application = Android.App.Application;
using Debug = System.Diagnostics.Debug;
using Exception = System.Exception;
using WifiManager = Android.Net.Wifi.WifiManager;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.AndroidConnectionFunctions))]
namespace SyvaZa.WarehouseInsight.Droid
{
    public class AndroidConnectionFunctions : IPlatformSpecificConnectionFunctions
    {
        public string DetermineIpAddress()
        {
            string ipAddress = "";
            try
            {
                IPHostEntry IPAdd = Dns.GetHostEntry(Dns.GetHostName());
                if (IPAdd != null && IPAdd.AddressList != null && IPAdd.AddressList.Length > 0)
                {
                    foreach (var ip in IPAdd.AddressList)
                    {
                        // The comma is added only once something is already in the string, so the
                        // result never starts with a separator.
                        if (ipAddress.Length > 0)
                        {
                            ipAddress += ",";
                        }
                        ipAddress += Convert.ToString(ip);
                    }
                }
            }
            catch
            {
            }
            return ipAddress;
        }

        public string DetermineDeviceHostName()
        {
            string hostName = "";
            try
            {
                hostName = Dns.GetHostName();
            }
            catch
            {
            }
            return hostName;
        }

        /// <summary>
        /// Collect data about the current network. We use this to see if we're connected to the WiFi
        /// </summary>
        /// <returns>
        /// True if the device has a usable, non-loopback address.
        /// </returns>
        public bool GetIsConnected()
        {
            bool isConnected = false;
            try
            {
                var hostname = Dns.GetHostName();
                var serverAddresses = Dns.GetHostEntry(hostname);
                if (serverAddresses != null && serverAddresses.AddressList.Length > 0)
                {
                    var ip = Convert.ToString(serverAddresses.AddressList[0]);
                    if (!string.IsNullOrEmpty(ip) && ip.Equals("0.0.0.0", StringComparison.InvariantCultureIgnoreCase) == false)
                    {
                        isConnected = !IsLoopback(ip);
                    }
                }
            }
            catch
            {
                isConnected = false;
            }
            return isConnected;
        }

        private bool IsLoopback(string ipAddress)
        {
            return ipAddress.Contains(IPAddress.Loopback.ToString());
        }

        /// <summary>
        /// Returns a single MAC address for device.
        /// We specifically look at the "Wlan" interface only
        /// </summary>
        /// <returns>The mac address.</returns>
        public string GetMacAddress()
        {
            string macAddress = string.Empty;
            try
            {
                Dictionary<string, string> macAddresses = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                // The Java enumeration of interfaces is copied into a list so it can be walked
                // with foreach. Interfaces with no hardware address are skipped.
                System.Collections.IList interfaces = Collections.List(NetworkInterface.NetworkInterfaces);

                foreach (var intf in interfaces)
                {
                    var hardwareAddress = (intf as NetworkInterface).GetHardwareAddress();
                    if (hardwareAddress != null)
                    {
                        // BitConverter gives hyphen-separated hex such as "02-00-5E-10-00-01", and
                        // this turns it into "02:00:5E:10:00:01".
                        var addressValue = BitConverter.ToString(hardwareAddress).Replace("-", ":");

                        var intName = (intf as NetworkInterface).DisplayName.ToLower();
                        // Remove digits and any hyphens from the interface name
                        intName = Regex.Replace(intName, @"[\d-]", string.Empty);

                        // Stripping digits and hyphens folds names like "wlan0" and "wlan1" into
                        // one "wlan" key, so a later interface overwrites an earlier one. Keys
                        // compare case-insensitively.
                        macAddresses[intName] = addressValue;
                    }
                }

                if (macAddresses.Count > 0)
                {
                    if (macAddresses.ContainsKey("wlan"))
                    {
                        macAddress = macAddresses["wlan"];
                    }
                    else
                    {
                        // With no wlan entry, this falls back to whichever key the dictionary
                        // enumerates first.
                        macAddress = macAddresses[macAddresses.Keys.First()];
                    }
                }
            }
            catch
            {
            }
            return macAddress;
        }

        public string GetDeviceID()
        {
            string deviceID = string.Empty;
            try
            {
                // Reads Settings.Secure.AndroidId through the application context's content
                // resolver. Any exception leaves the result as an empty string.
                deviceID = Android.Provider.Settings.Secure.GetString(Android.App.Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
            }
            catch
            {
            }
            return deviceID;
        }

        public string GetOperatingSystem()
        {
            return "android";
        }

    }
}
