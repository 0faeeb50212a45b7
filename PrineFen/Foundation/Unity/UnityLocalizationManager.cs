/*
 * Loads localized strings for the current culture from an XML file at Localization/<culture
 * name>/Text and serves them by key. Setting Culture or calling Reload goes through ApplyCulture,
 * which clears the dictionary and calls ReadTextData(folder). That in turn walks the XML
 * recursively with ReadTextData(node, key), flattening nested StringGroup elements into dot-joined
 * keys. GetText and GetFormattedText look keys up and return the key itself when it is missing.
 * Awake must run before any culture change, because loading logs through the console captured
 * there.
 */
using System;
using System.Xml;
using System.Text;
using System.Globalization;
using System.Collections.Generic;

namespace PrineFen.Foundation.Unity
{
    // Class represents Unity-based localization manager that provides localized text.
    internal class UnityLocalizationManager : UnityServiceManager, ILocalizationManager, ITextProvider
    {
        /// <summary>
        /// Starts as invariant, so assigning InvariantCulture or null before anything is loaded
        /// compares equal and loads nothing; call Reload in that case.
        /// </summary>
        private CultureInfo _culture = CultureInfo.InvariantCulture;
        /// <summary>
        /// Case-insensitive comparer: keys keep the case written in the XML, yet lookups such as
        /// "Menu.Play" and "menu.play" find the same entry.
        /// </summary>
        private Dictionary<string, string> _textData = new Dictionary<string, string>(256, StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// One builder reused by GetFormattedText so that each formatted call does not allocate a
        /// new builder.
        /// </summary>
        private StringBuilder _tmpString = new StringBuilder(256);
        private IConsole _console;
        private string _assetsFolderPath;

        private const string _nodata = "<nodata>";
        private const string _localizationFolderName = "Localization";
        private const string _localizationTextFileName = "Text";
        private const string _localizationXmlRootName = "Text";
        private const string _localizationXmlStringGroupName = "StringGroup";
        private const string _localizationXmlStringName = "String";
        private const string _localizationXmlStringIdName = "id";

        void Awake()
        {
            _console = AppTools.Console;
        }

        // Gets or sets the culture used for text localization.
        public CultureInfo Culture
        {
            get
            {
                return _culture;
            }
            set
            {
                // Null is treated as the invariant culture, which reads from the "Invariant"
                // folder.
                if (value == null)
                {
                    value = CultureInfo.InvariantCulture;
                }

                // Assigning the current culture again does not re-read the file; Reload forces a
                // re-read.
                if (_culture != value)
                {
                    ApplyCulture(value);
                    _culture = value;
                }
            }
        }

        // Gets the assets folder path for current culture settings.
        public string AssetsFolderPath
        {
            get { return _assetsFolderPath; }
        }

        // Reloads localization manager.
        public void Reload()
        {
            ApplyCulture(_culture);
        }

        // Clears current localization.
        public void Clear()
        {
            _textData.Clear();
        }

        // Gets localized string by specified identifier.
        public string GetText(string textId)
        {
            // Null or empty ids yield an empty string rather than echoing the id.
            if (String.IsNullOrEmpty(textId))
            {
                return String.Empty;
            }

            string result;
            if (_textData.TryGetValue(textId.ToLowerInvariant(), out result))
            {
                return result;
            }

            // Unknown ids come back unchanged, so untranslated text shows its key on screen.
            return textId;
        }

        // Gets formatted localized string defined by specified format identifer and formatting arguments.
        public string GetFormattedText(string formattedTextId, params object[] args)
        {
            if (String.IsNullOrEmpty(formattedTextId))
            {
                return String.Empty;
            }

            string textString;
            // A missing id is returned unformatted and args are ignored; for a found entry,
            // AppendFormat throws if a placeholder index is not less than args.Length.
            if (_textData.TryGetValue(formattedTextId, out textString))
            {
                // Resetting the length reuses the shared buffer without leftovers from the
                // previous call.
                _tmpString.Length = 0;
                _tmpString.AppendFormat(textString, args);
                return _tmpString.ToString();
            }

            return formattedTextId;
        }

        // Gets the name of service manager.
        public override string Name
        {
            get { return "LocalizationManager"; }
        }

        private void ApplyCulture(CultureInfo culture)
        {
            // Clearing first means a failed read leaves no entries from the old culture, and an
            // exception partway through parsing keeps only the entries added before it.
            Clear();

            if (ReadTextData(culture.Name))
            {
                _console.Log(this, "New culture set: {0} ({1})", culture.EnglishName, culture.Name);
            }
            else
            {
                _console.LogWarning(this,
                    "Failed to read text data for culture: {0} ({1})", culture.EnglishName, culture.Name);
            }
        }

        private bool ReadTextData(string folderName)
        {
            if (String.IsNullOrEmpty(folderName))
            {
                // The invariant culture has an empty Name, so it maps here; for example "fr-FR"
                // gives "Localization/fr-FR/Text", while invariant gives
                // "Localization/Invariant/Text".
                folderName = "Invariant";
            }

            string localizationAssetsFolderPath = _localizationFolderName + "/" + folderName;
            string localizationTextFilePath = localizationAssetsFolderPath + "/" + _localizationTextFileName;

            IDataFolder localizationFolder = AppTools.FileSystem.GetFolder(FolderId.Localization);
            // Updated before reading, so the path changes even when the read then fails.
            _assetsFolderPath = localizationAssetsFolderPath;

            try
            {
                XmlNode xmlDoc = localizationFolder.ReadXml(localizationTextFilePath);
                // Only a root element named Text is read; another root name yields no entries but
                // still returns true.
                XmlNodeList rootNode = xmlDoc.SelectNodes("/" + _localizationXmlRootName);
                foreach (XmlNode node in rootNode)
                {
                    ReadTextData(node, String.Empty);
                }

                return true;
            }
            catch (Exception ex)
            {
                _console.LogException(this, ex);
            }

            return false;
        }

        private void ReadTextData(XmlNode node, string keyAccum)
        {
            // Groups are walked before the strings at the same level. With duplicates, a root
            // String with id "a.b" loses to String "b" inside group "a", because the nested one is
            // added first.
            foreach (XmlNode childNode in node.SelectNodes(_localizationXmlStringGroupName))
            {
                string key = GetKey(childNode, keyAccum);
                ReadTextData(childNode, key);
            }

            foreach (XmlNode childNode in node.SelectNodes(_localizationXmlStringName))
            {
                string key = GetKey(childNode, keyAccum);
                // First occurrence wins; later keys equal to it (ignoring case) are logged and
                // dropped.
                if (!_textData.ContainsKey(key))
                {
                    _textData.Add(key, childNode.InnerText);
                }
                else
                {
                    _console.LogWarning(this, "The key '{0}' already present in dictionary, skipping", key);
                }
            }
        }

        private string GetKey(XmlNode node, string key)
        {
            var idAttr = node.Attributes[_localizationXmlStringIdName];
            // A node without a non-empty id adds nothing to the key, so an id-less String is
            // stored under its group's key, or under the empty key at the root.
            if (idAttr != null && !String.IsNullOrEmpty(idAttr.Value))
            {
                if (String.IsNullOrEmpty(key))
                {
                    return idAttr.Value;
                }

                return key + "." + idAttr.Value;
            }

            return key;
        }
    }
}
