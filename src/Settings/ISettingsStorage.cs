/*
 * Settings storage contract: takes a SettingsHolder, stores it, loads XML.
 */
using System.Xml;

namespace Inventory.Settings
{
    public interface ISettingsStorage
    {
        void SetHolder(SettingsHolder settingsholder);
        void Store();
        XmlTextReader Load();
    }
}
