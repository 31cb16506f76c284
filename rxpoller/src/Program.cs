/*
 * Starts the rxpoller dispatched window after reading the MySQL settings into DBsettings.
 */
using System;
using System.Windows.Forms;

namespace rxpoller
{
    public static class Program
    {
        /// <summary>
        /// Reads the MySQL settings with the keys and defaults that rxassist_wpf uses.
        /// </summary>
        public static void loadSettings()
        {
            XMLsettings.Settings reader = new XMLsettings.Settings();
            DBsettings.Ip = reader.GetSetting("MySQL/IP", "");
            // Port is set only when an IP is given and the port differs from 3306; an IP with port
            // 3307 gives "3307", otherwise DBsettings.Port keeps its value.
            if (DBsettings.Ip != "" && reader.GetSetting("MySQL/Port", 3306) != 3306)
            {
                DBsettings.Port = "" + reader.GetSetting("MySQL/Port", 3306);
            }
            DBsettings.Username = reader.GetSetting("MySQL/Username", "");
            DBsettings.Password = reader.GetSetting("MySQL/Password", "");
            DBsettings.Database = reader.GetSetting("MySQL/Database", "(none)");
        }

        /// <summary>
        /// WinForms needs the single-threaded apartment for its UI thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            loadSettings();
            Application.Run(new dispatched());
        }
    }
}
