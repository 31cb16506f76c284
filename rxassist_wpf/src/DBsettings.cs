/*
 * Holds the database connection details as static state shared by the whole process and builds
 * connection strings from it on each read. The MySQL string combines the current ip, port,
 * username, password and database. The two Proscript strings build an OLE DB string from FileDB,
 * either as given or cut back to its containing folder.
 */
using System;
using System.Configuration;
using System.Linq;

namespace rxassist_wpf
{
    public class DBsettings
    {
        // MySQL Setting
        private static string ip;
        /// <summary>
        /// Defaults to the standard MySQL port; the other MySQL fields stay null until they are
        /// set.
        /// </summary>
        private static string port = "3306";
        private static string username;
        private static string password;
        private static string database;

        // Proscript Export Setting
        private static string filedb = null;

        public static string Ip
        {
            get { return ip; }
            set { ip = value; }
        }
        public static string Port
        {
            get { return port; }
            set { port = value; }
        }
        public static string Username
        {
            get { return username; }
            set { username = value; }
        }
        public static string Password
        {
            get { return password; }
            set { password = value; }
        }
        public static string Database
        {
            get { return database; }
            set { database = value; }
        }

        public static string FileDB
        {
            get { return filedb; }
            set { filedb = value; }
        }

        public static string MySQLConnectString
        {
            // Convert Zero Datetime=true makes the MySQL connector return DateTime.MinValue for
            // zero dates instead of failing the conversion.
            get { return string.Format("server={0};port={1};user id={2};Password={3};database={4};Convert Zero Datetime=true", ip, port, username, password, database); }
        }

        public static string ProscriptConnectString
        {
            get { return string.Format("Provider=VFPOLEDB.1;Data Source={0}", filedb); }
        }

        public static string ProscriptFreeConnectString
        {
            get
            {
                // FileDB must be set first, because Split on null throws. Example:
                // "C:\data\rx.dbc" splits into 3 parts; the loop appends "C:\" and then "data\",
                // and returns when the counter reaches 2, giving Data Source=C:\data\. A path with
                // no backslash has one part and yields an empty string.
                string[] parts = filedb.Split('\\');
                int i = parts.Count();
                string connectString = "";

                foreach (string s in parts)
                {
                    connectString += s + "\\";

                    if (i == 2)
                    {
                        return string.Format("Provider=VFPOLEDB.1;Data Source={0}", connectString);
                    }

                    i--;
                }
                return "";
            }
        }
    }
}
