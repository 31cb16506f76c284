using System;
using System.IO;
using MySql.Data.MySqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tests
{
    /// <summary>
    /// The test database, reached with the programs' own settings.xml. Test rows use ids from
    /// 90000 up and box labels starting "test", and each test class removes them first.
    /// </summary>
    static class Db
    {
        static Db()
        {
            rxassist_wpf.base_functions.loadSettings();
        }

        public static void clear()
        {
            run("DELETE FROM `scriptList` WHERE `script_id` >= 90000");
            run("DELETE FROM `tblpatients` WHERE `number` >= 90000");
            run("DELETE FROM `tblpmr` WHERE `scriptid` >= 90000");
            run("DELETE FROM `boxList` WHERE `label_text` LIKE 'test%'");
        }

        public static long run(string sql, params object[] values)
        {
            using (MySqlConnection conn = new MySqlConnection(rxassist_wpf.DBsettings.MySQLConnectString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@" + i, values[i]);
                cmd.ExecuteNonQuery();
                return cmd.LastInsertedId;
            }
        }

        public static object scalar(string sql, params object[] values)
        {
            using (MySqlConnection conn = new MySqlConnection(rxassist_wpf.DBsettings.MySQLConnectString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(sql, conn);
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// A patient with one medication record for the given script, as the label queries join them.
        /// </summary>
        public static void patientWithScript(int patient, int script, string isPrivate = "No")
        {
            run("INSERT IGNORE INTO `tblpatients` (`number`,`title`,`fname`,`surname`,`postcode`) VALUES (@0,'Mrs','Ann','Test','AB1 2CD')", patient);
            run("INSERT INTO `scriptList` (`script_id`,`is_private`,`patient_id`) VALUES (@0,@1,@2)", script, isPrivate, patient);
            run("INSERT INTO `tblpmr` (`scriptid`,`number`,`qty`) VALUES (@0,@1,28)", script, patient);
        }

        /// <summary>
        /// What the printer stand-ins write to printed/default.txt while the action runs.
        /// </summary>
        public static string printed(Action action)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printed", "default.txt");
            string before = File.Exists(file) ? File.ReadAllText(file) : "";
            action();
            return File.Exists(file) ? File.ReadAllText(file).Substring(before.Length) : "";
        }
    }
}
