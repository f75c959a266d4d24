/*
 * Reads a configuration scan whose payload is XML, possibly with escaped angle brackets. The key
 * and value attributes of its OPTION elements are loaded into a case-insensitive lookup, which
 * GetConfigParam serves. The constructor validates before parsing, so a payload that is not XML
 * even after unescaping throws a translated error that includes the text.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable.Barcodes
{
    public class ConfigurationBarcode : Barcode
    {
        private const string ReloadCommand = "RELOAD";

        private string ConfigXml { get; set; }

        private Dictionary<string, string> ConfigParams = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);

        public ConfigurationBarcode(string barcode) : base(barcode)
        {
            ConfigXml = barcode;

            // Only &lt; and &gt; are unescaped before the second attempt; other entities stay as
            // they are.
            if (!IsValidXML())
            {
                ConfigXml = ConfigXml.Replace("&lt;", "<").Replace("&gt;", ">");
                if (!IsValidXML())
                {
                    throw new Exception(string.Format(TranslationManager.Instance.GetTranslation("invalid_config_barcode"), ConfigXml));
                }
            }

            ParseConfig();
        }

        /// <summary>
        /// Any parse exception is swallowed and reported as false, and so is a document without a
        /// root.
        /// </summary>
        private bool IsValidXML()
        {
            bool valid = false;
            try
            {
                valid = XDocument.Parse(ConfigXml).Root != null;
            }
            catch
            {
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Returns null when the key is absent. Matching ignores case through the dictionary's
        /// comparer.
        /// </summary>
        public string GetConfigParam(string key)
        {
            string result = null;

            key = key.ToLower();

            if (ConfigParams.ContainsKey(key))
            {
                result = ConfigParams[key];
            }

            return result;
        }

        private void ParseConfig()
        {
            var configDoc = XDocument.Parse(ConfigXml);

            var options = configDoc.Descendants("OPTION");

            // Matches OPTION elements at any depth by exact element name. A later OPTION with the
            // same key overwrites an earlier one, and an OPTION missing either attribute makes
            // Attribute return null, so the loop throws.
            foreach (var option in options)
            {
                ConfigParams[option.Attribute("key").Value] = option.Attribute("value").Value;
            }
        }
    }
}
