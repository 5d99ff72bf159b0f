/*
 * Persists a SettingsHolder's dictionary to one XML file. Load returns a reader over the file for
 * SettingsHolder.Reload, and Store writes every key as an element under a SettingsData root.
 * SetHolder has to run before Store; SettingsHolder's constructor calls it.
 */
using System;
using System.Xml;

namespace Inventory.Settings
{
    public class FileSettings : ISettingsStorage
    {
        SettingsHolder settingsholder;
        protected string file = "";
        public FileSettings(string fileName)
        {
            file = fileName;
        }

        public void SetHolder(SettingsHolder settingsholder)
        {
            this.settingsholder = settingsholder;
        }

        public XmlTextReader Load()
        {
            return new XmlTextReader(file);
        }

        public void Store()
        {
            XmlWriter xmlFile = null;
            try
            {
                var xmlDoc = new XmlDocument();
                XmlElement rootNode = xmlDoc.CreateElement("SettingsData");
                xmlDoc.AppendChild(rootNode);

                // Each key becomes an element name, so a key that is not a valid XML name throws
                // and the save is logged as failed.
                foreach (string key in settingsholder.Settings.Keys)
                {
                    XmlElement xmlNode = xmlDoc.CreateElement(key);
                    xmlNode.AppendChild(xmlDoc.CreateTextNode(settingsholder.Settings[key]));
                    rootNode.AppendChild(xmlNode);
                }

                var settings = new XmlWriterSettings
                {
                    NewLineChars = "\r\n",
                    Indent = true,
                    IndentChars = "    "
                };

                // FileMode.Create truncates an existing file, so entries no longer in the
                // dictionary vanish from it.
                using (var fs = new System.IO.FileStream(file, System.IO.FileMode.Create))
                {
                    xmlFile = XmlWriter.Create(fs, settings);
                    xmlDoc.Save(xmlFile);
                }

                settingsholder.OnLog("Settings saved");

            }
            catch (Exception ex)
            {
                settingsholder.OnLog("Error: Settings not saved (" + ex.Message + ")");
            }
        }
    }
}
