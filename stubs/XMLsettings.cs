// Stand-in for the settings reader: reads settings.xml from the program's folder, where a path
// such as "MySQL/IP" is element IP under MySQL under the root. A missing file or key gives the
// default.
using System;
using System.IO;
using System.Xml;

namespace XMLsettings
{
    public class Settings
    {
        public string GetSetting(string path, string defaultValue)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "settings.xml");
            if (!File.Exists(file)) return defaultValue;
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            XmlNode node = doc.DocumentElement.SelectSingleNode(path);
            return node == null ? defaultValue : node.InnerText;
        }

        public int GetSetting(string path, int defaultValue)
        {
            int value;
            return int.TryParse(GetSetting(path, ""), out value) ? value : defaultValue;
        }
    }
}
