using System;
using System.IO;
using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.AndroidConfigurationFunctions))]
namespace SyvaZa.WarehouseInsight.Droid
{
    /// <summary>
    /// Reads and writes Config.xml in the app data folder.
    /// </summary>
    public class AndroidConfigurationFunctions : IPlatformSpecificConfigurationFunctions
    {
        public string LoadDeviceConfigFile()
        {
            // Find path to config file saved on device
            var fileloc = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var filename = Path.Combine(fileloc, "Config.xml");

            // If the Config file doesn't exist make a blank one, and return blank
            if (!File.Exists(filename))
            {
                FileStream config = File.Create(filename);
                config.Close();
                // Empty means no config yet, while null below means the file exists but could not
                // be read; callers may need to tell these apart.
                return "";
            }

            try
            {
                return File.ReadAllText(filename);
            }
            catch
            {
                // The file is read-protected on Android 29 (10+), so just log an error and move on.
                Console.WriteLine("Failed to read Config.xml");
                return null;
            }
        }

        public void SaveDeviceConfigFile(string configContent)
        {
            var fileloc = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var filename = Path.Combine(fileloc, "Config.xml");

            // Write failures are ignored, so a save that fails leaves the previous file or none.
            try
            {
                File.WriteAllText(filename, configContent);
            }
            catch (Exception)
            {
            }
        }
    }
}
