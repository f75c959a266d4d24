/*
 * Holds UI text translations in one shared dictionary keyed by lower-cased name and compared
 * case-insensitively. Entries come from a bundled resource, taking each KEY's value for the
 * current culture, and from NAV's T elements. Neither loader clears the dictionary, so later loads
 * overwrite matching keys and keep the rest. GetTranslation looks keys up and falls back to a
 * default when one is missing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace SyvaZa.WarehouseInsight.Portable
{
    public class TranslationManager
    {
        private static TranslationManager _instance;
        private Dictionary<string, string> Translations;

        private TranslationManager()
        {
            Translations = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        }

        public static TranslationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TranslationManager();
                }

                return _instance;
            }
        }

        public async Task LoadTranslationsFromNAV()
        {
            App.Logger?.Trace("Start Translations::LoadTranslationsFromNAV");
            string responseNav = await NAVConnectionManagement.Instance.GetResponseFromNAV(NavGenEventID.WMDMMiscMgmt_getTranslations);
            CommonFunctions.CheckError(responseNav);
            var document = XDocument.Parse(responseNav);
            // Each T element's n attribute is the key and its text the translation.
            foreach (var element in document.Descendants("T"))
            {
                Translations[element.Attribute("n").Value.ToLower()] = element.Value;
            }
            App.Logger?.Trace("Stop Translations::LoadTranslationsFromNAV");
        }

        public void LoadTranslationsFromFile(IFileManagement fileManagement, string resourcename)
        {
            App.Logger?.Trace("Start Translations::LoadTranslationsFromFile");
            XDocument document = XDocument.Parse(fileManagement.LoadTextFromResource(resourcename));
            string CurrentCulture = CultureInfo.CurrentCulture.Name;
            foreach (XElement element in document.Descendants("KEY"))
            {
                // A KEY with no value node found for the current culture name, e.g. en-US, is
                // skipped and keeps any earlier text.
                var transNode = XmlTools.SelectSingleNode(element, "value", "culture", CurrentCulture);
                if (transNode != null)
                {
                    Translations[element.Attribute("name").Value.ToLower()] = transNode.Value;
                }
            }
            App.Logger?.Trace("Stop Translations::LoadTranslationsFromFile");
        }

        /// <summary>
        /// Falls back to the key as passed, with its original casing: a missing "Save" returns
        /// "Save", not "save".
        /// </summary>
        public string GetTranslation(string key)
        {
            return GetTranslation(key, false, key);
        }

        /// <summary>
        /// Lookup ignores case. A missing key throws only when throwException is set, with the
        /// lower-cased key in the message; otherwise defaultValue comes back.
        /// </summary>
        public string GetTranslation(string key, bool throwException, string defaultValue)
        {
            key = key.ToLower();

            if (!Translations.ContainsKey(key))
            {
                if (throwException)
                {
                    throw new Exception(string.Format("Translation for [{0}] not found.", key));
                }
                else
                {
                    return defaultValue;
                }
            }

            return Translations[key];
        }
    }
}
