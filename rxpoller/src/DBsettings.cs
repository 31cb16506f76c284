/*
 * Holds database connection settings in static fields shared by the whole process. It builds two
 * connection strings from them: a MySQL key-value string from the server fields, and a VFPOLEDB
 * provider string from a file path. Each getter joins the current field values on every read, so
 * the setters must run before a connection string is used.
 */
namespace rxpoller
{
    public class DBsettings
    {
        private static string ip;
        /// <summary>
        /// Starts at 3306, so callers that never set Port still get a complete port entry.
        /// </summary>
        private static string port = "3306";
        private static string username;
        private static string password;
        private static string database;
        private static string filedb; 

        public static string Ip
        {
            get
            {
                return DBsettings.ip;
            }
            set
            {
                DBsettings.ip = value;
            }
        }
        public static string Port
        {
            get
            {
                return DBsettings.port;
            }
            set
            {
                DBsettings.port = value;
            }
        }
        public static string Username
        {
            get
            {
                return DBsettings.username;
            }
            set
            {
                DBsettings.username = value;
            }
        }
        public static string Password
        {
            get
            {
                return DBsettings.password;
            }
            set
            {
                DBsettings.password = value;
            }
        }
        public static string Database
        {
            get
            {
                return DBsettings.database;
            }
            set
            {
                DBsettings.database = value;
            }
        }
        public static string FileDB
        {
            get
            {
                return DBsettings.filedb;
            }
            set
            {
                DBsettings.filedb = value;
            }
        }

       public static string MySQLConnectString
        {
            get
            {
                // Null fields join as empty text. For example, with only ip set to "db1", this
                // yields server=db1;port=3306;user id=;Password=;database=;.
                return "server=" + ip + ";port=" + port + ";user id=" + username + ";Password=" + password + ";database=" + database + ";";
            }
           
        }
       public static string ProscriptConnectString
       {
           get
           {
               // Uses filedb alone, so none of the MySQL fields affect it.
               return "Provider=VFPOLEDB.1;Data Source=" +filedb; 
                 
           }
       }
    }
}
