/*
 * Keeps application settings as a string dictionary, loaded from an ISettingsStorage at
 * construction. Get converts a stored string to the requested type and stores the default when the
 * key is missing or cannot be converted. Set records a value and marks the holder as changed, and
 * Update writes through the store only after a change. UpdateFromXML and GetFullXml move the whole
 * set in and out as XML text under a SettingsData root; SaveSettingToFile writes a given
 * dictionary directly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xaml;
using System.Xml;


namespace Inventory.Settings
{
    public class SettingsHolder
    {
        public delegate void LogFunc(string msg);

        public LogFunc OnLog;

        public Dictionary<string, string> Settings;
        /// <summary>
        /// Set raises this for a new key or a changed value, and Update reads it.
        /// </summary>
        protected bool updated;
        readonly ISettingsStorage store;

        public override string ToString()
        {
            // One key=value pair per line, joined by a line break and two tabs.
            return
                String.Join("\r\n\t\t",
                    Settings.Keys.Select(k => k + "=" + Settings[k]));
        }
        public string XmlText = "";

        public SettingsHolder(LogFunc loggingFunction, ISettingsStorage store)
        {
            OnLog = loggingFunction;
            this.store = store;
            // The store gets this holder before Reload, since Store reads Settings through it.
            store.SetHolder(this);
            Reload();
        }

        public void Set(string name, object value)
        {
            // Invariant, as Get reads doubles, so 0.5 is stored as "0.5" on any locale.
            var val = Convert.ToString(value, CultureInfo.InvariantCulture);
            if (Settings.ContainsKey(name))
            {
                // An identical string leaves updated untouched, so Update skips a needless write.
                if (val != Settings[name])
                {
                    Settings[name] = val;
                    updated = true;
                }
            }
            else
            {
                Settings[name] = val;
                updated = true;
            }
        }

        public T Get<T>(string key, T @default)
        {
            if (Settings.ContainsKey(key))
            {
                try
                {
                    // Enums parse by name, the form Set writes, or by number. Doubles parse
                    // invariantly, matching Set; other types use the current culture.
                    if (typeof (T).IsEnum)
                        return (T)Enum.Parse(typeof(T), Settings[key]);

                    if (typeof(double) == typeof(T))
                        return (T)Convert.ChangeType(Settings[key], typeof(T), NumberFormatInfo.InvariantInfo);
                    return (T) Convert.ChangeType(Settings[key], typeof (T));
                }
                catch
                {
                    // A value that cannot be converted is replaced by the default, so the next
                    // Update writes the default back.
                    Set(key, @default);
                    return @default;
                }
            }
            // A missing key is added with the default, so a later Update writes it through the
            // store.
            Set(key, @default);
            return @default;
        }

        public void Reload()
        {
            // A fresh dictionary, so a failed load leaves the settings empty and every Get falls
            // back to its default.
            Settings = new Dictionary<string, string>();
            XmlTextReader xmlFile = null;
            try
            {
                xmlFile = store.Load();
                // A null reader is only logged here; loading it then throws and ends in the catch
                // below.
                if (xmlFile == null)
                {
                    OnLog("Error: Cannot load settings (file not found)");
                }

                var xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFile);

                // The first SettingsData element anywhere supplies the entries; without one the
                // indexer yields null and the loop throws into the catch. For repeated elements
                // the first value is kept.
                foreach (XmlNode node in xmlDoc.GetElementsByTagName("SettingsData")[0].ChildNodes)
                {
                    if (Settings.ContainsKey(node.Name))
                        continue;
                    var val = node.HasChildNodes ? node.FirstChild.Value : "";
                    Settings.Add(node.Name, val);
                }
                xmlFile.Close();

                OnLog("Settings Loaded");

            }
            catch (Exception ex)
            {
                if (xmlFile != null)
                    xmlFile.Close();
                OnLog("Error: Cannot load settings (" + ex.Message + ")");
            }
        }

        public void Update()
        {
            if (updated)
                store.Store();
        }

        public void UpdateFromXML(string XMLData)
        {
            XmlTextReader xmlFile = null;
            try
            {
                xmlFile = new XmlTextReader(new StringReader(XMLData));
                // DTDs are refused, so the XML text passed in cannot bring in entity definitions.
                xmlFile.DtdProcessing = DtdProcessing.Prohibit;

                var xmlDoc = new XmlDocument();
                xmlDoc.Load(xmlFile);

                foreach (XmlNode node in xmlDoc.GetElementsByTagName("SettingsData")[0].ChildNodes)
                {
                    // Entries go through Set, so a repeated element's last value wins, unlike in
                    // Reload. Only real changes mark the holder for Update.
                    var val = node.HasChildNodes ? node.FirstChild.Value : "";
                    Set(node.Name, val);
                }
                xmlFile.Close();

                OnLog("Settings Updatetd from XML");
                Update();
            }
            catch (Exception ex)
            {
                if (xmlFile != null)
                    xmlFile.Close();
                OnLog("Error: Cannot load settings from XML (" + ex.Message + ")");
            }
        }

        public string GetFullXml()
        {
            try
            {
                var xmlDoc = new XmlDocument();
                XmlElement rootNode = xmlDoc.CreateElement("SettingsData");
                xmlDoc.AppendChild(rootNode);

                foreach (string key in Settings.Keys)
                {
                    XmlElement xmlNode = xmlDoc.CreateElement(key);
                    xmlNode.AppendChild(xmlDoc.CreateTextNode(Settings[key]));
                    rootNode.AppendChild(xmlNode);
                }

                // Same layout as FileSettings.Store, but unindented; an invalid key name gives ""
                // after logging.
                return xmlDoc.OuterXml;
            }
            catch (Exception ex)
            {
                OnLog("Error: Settings not transfered not(" + ex.Message + ")");
                return "";
            }
        }

        /// <summary>
        /// Always writes to settings.xml in the working directory, not to the store's file; an error
        /// is logged, not thrown.
        /// </summary>
        public void SaveSettingToFile(Dictionary<string, string> values)
        {
            XmlWriter xmlFile = null;
            try
            {
                var xmlDoc = new XmlDocument();
                XmlElement rootNode = xmlDoc.CreateElement("SettingsData");
                xmlDoc.AppendChild(rootNode);

                foreach (string key in values.Keys)
                {
                    XmlElement xmlNode = xmlDoc.CreateElement(key);
                    xmlNode.AppendChild(xmlDoc.CreateTextNode(values[key]));
                    rootNode.AppendChild(xmlNode);
                }

                var settings = new XmlWriterSettings
                {
                    NewLineChars = "\r\n",
                    Indent = true,
                    IndentChars = "    "
                };

                // FileMode.Create replaces any previous content.
                using (var fs = new System.IO.FileStream("settings.xml", System.IO.FileMode.Create))
                {
                    xmlFile = XmlWriter.Create(fs, settings);
                    xmlDoc.Save(xmlFile);
                }
            }
            catch (Exception ex)
            {
                OnLog("Error: Settings not saved (" + ex.Message + ")");
            }
        }
    }
}
