using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Java.Util;

using SyvaZa.WarehouseInsight.PlatformSpecific.Helpers;

using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.CommonFunctions_Android))]
namespace SyvaZa.WarehouseInsight.Droid
{
    public class CommonFunctions_Android : IPlatformSpecificCommonFunctions
    {
        public Size GetScreenSize()
        {
            var metrics = MainActivity.Instance.Resources.DisplayMetrics;

            // Gives the size in device-independent units; for example, 1080 pixels at density 3 is
            // 360 wide.
            return new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
        }

        /// <summary>
        /// What size scale are we at? Android will return different widths & heights depending on the density.
        /// </summary>
        /// <returns></returns>
        public float GetScreenDensity()
        {
            var metrics = MainActivity.Instance.Resources.DisplayMetrics;
            return metrics.Density;
        }

        /// <summary>
        /// Add all of the object's public properties to the current context
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="context"></param>
        public void PutPropertiesInContext(string prefix, object obj, Dictionary<string, object> context)
        {
            if (obj == null)
            {
                return;
            }

            System.Reflection.PropertyInfo[] properties = obj.GetType().GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            foreach (var property in properties)
            {
                if (!property.CanRead)
                {
                    continue;
                }

                // Only share simple types, not collections. Leave the shared collections in the Library layer
                if (property.PropertyType == typeof(string) || property.PropertyType == typeof(decimal) || property.PropertyType == typeof(int) || property.PropertyType == typeof(bool) || property.PropertyType.IsEnum)
                {
                    var key = $"{prefix}{property.Name}";
                    try
                    {
                        // A getter that throws is skipped and its key is left as it was.
                        context[key] = property.GetValue(obj, null);
                    }
                    catch
                    {
                        // Some properties can't be read, so we'll just swallow the exception.
                    }
                }
            }
        }

        /// <summary>
        /// Returns the version of the running app.
        /// </summary>
        /// <returns></returns>
        public string GetCachedVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Just return the executing location
        /// </summary>
        /// <returns></returns>
        public string GetCodeBase()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase;
        }
    }
}
