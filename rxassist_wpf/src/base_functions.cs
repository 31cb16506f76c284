/*
 * Provides static helpers that load database settings and that parse and check item codes given as
 * strings. Patient numbers start with I, boxes with B, and scripts are plain numbers or, when
 * private, start with PRX; any code may also begin with one zone letter. stripZone removes that
 * letter only when it matches the General/Prefix setting. The is methods check format alone, while
 * the get methods also count matching rows in tblpatients, boxList or scriptList before returning
 * the number. setBin relies on these checks to pick the UPDATE it hands to runQuery.
 */
using System;
using System.Windows;
using MySql.Data.MySqlClient;
namespace rxassist_wpf
{
    class base_functions
    {
        // Load the settings file
        public static void loadSettings()
        {
            XMLsettings.Settings reader = new XMLsettings.Settings();
            DBsettings.FileDB = reader.GetSetting("Proscript/Database", "");

            DBsettings.Ip = reader.GetSetting("MySQL/IP", "");
            // Port is written only when an IP is set and the configured port is not 3306, so in
            // every other case DBsettings.Port keeps its earlier value.
            if (DBsettings.Ip != "" && reader.GetSetting("MySQL/Port", 3306) != 3306)
            {
                DBsettings.Port = "" + reader.GetSetting("MySQL/Port", 3306);
            }
            DBsettings.Username = reader.GetSetting("MySQL/Username", "");
            DBsettings.Password = reader.GetSetting("MySQL/Password", "");
            // A missing Database setting becomes the text (none).
            DBsettings.Database = reader.GetSetting("MySQL/Database", "(none)");
        }

        #region ID checking
        public static bool isNumeric(object Expression)
        {
            double result;
            // Convert.ToString turns null into an empty string, which fails to parse.
            // NumberStyles.Any with the invariant culture also accepts signs, decimal points,
            // exponents and thousands separators, so 1,000 counts as numeric.
            return double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out result);
        }
        public static bool isID(string _id)
        {
            // stripZone returns null for a zone letter that does not match the configured prefix,
            // which makes the id invalid.
            string id = stripZone(_id);
            if (id == null)
            {
                return false;
            }

            // Replace removes every I, so I42 passes with 42, and I4I2 also passes because 42
            // remains.
            if (id.StartsWith("I") && isNumeric(id.Replace("I", "")))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static int? getID(string _id)
        {
            if (isID(_id))
            {
                // A valid format is not enough: the number must also appear in tblpatients. The
                // first row of the count query decides the result, and a zero count gives null.
                string id = stripZone(_id).Replace("I", "");
                string testid = @"SELECT COUNT(*) AS `count`
                                             FROM `tblpatients`
                                             WHERE `number` = @id";
                using (MySqlConnection conn = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    conn.Open();
                    MySqlCommand sqlCommand = new MySqlCommand(testid, conn);
                    sqlCommand.Parameters.AddWithValue("@id", id);
                    MySqlDataReader Reader = sqlCommand.ExecuteReader();

                    while (Reader.Read())
                    {
                        if (Convert.ToInt32(Reader["count"]) > 0 )
                        {
                            return Convert.ToInt32(id);
                        } else {
                            return null;
                        }
                    }
                }
            }
            return null;
        }

        public static bool isBox(string _box)
        {
            string box = stripZone(_box);
            if (box == null)
            {
                return false;
            }

            if (box.StartsWith("B") && isNumeric(box.Replace("B", "")))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static int? getBox(string _box)
        {
            if (isBox(_box))
            {
                // The box number is returned only when boxList holds a row with that boxid;
                // otherwise the method ends in null.
                string box = stripZone(_box).Replace("B", "");
                string testbox = @"SELECT COUNT(*) AS `count`
                                             FROM `boxList`
                                             WHERE `boxid` = @box";
                using (MySqlConnection conn = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    conn.Open();
                    MySqlCommand sqlCommand = new MySqlCommand(testbox, conn);
                    sqlCommand.Parameters.AddWithValue("@box", box);
                    MySqlDataReader Reader = sqlCommand.ExecuteReader();

                    while (Reader.Read())
                    {
                        if (Convert.ToInt32(Reader["count"]) > 0 )
                        {
                            return Convert.ToInt32(box);
                        } else {
                            return null;
                        }
                    }
                }
            }
            return null;
        }

        public static bool isScript(string _script)
        {
            string script = stripZone(_script);
            if (script == null)
            {
                return false;
            }

            // No leading letter is needed here: after zone stripping, both 45 and PRX45 pass,
            // since only PRX is removed before the numeric test.
            if (isNumeric(script.Replace("PRX", "")))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static int? getScript(string _script)
        {
            if (isScript(_script))
            {
                string script = stripZone(_script).Replace("PRX", "");
                string testscript = @"SELECT COUNT(*) AS `count`
                                             FROM `scriptList`
                                             WHERE `script_id` = @script
                                             AND `is_private` = @private";
                using (MySqlConnection conn = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    conn.Open();
                    MySqlCommand sqlCommand = new MySqlCommand(testscript, conn);
                    sqlCommand.Parameters.AddWithValue("@script", script);
                    // Public and private scripts share numbers, so the lookup also matches
                    // is_private. PRX45 is checked as script 45 with Yes, and plain 45 as script
                    // 45 with No.
                    sqlCommand.Parameters.AddWithValue("@private", getPrivateString(_script));
                    MySqlDataReader Reader = sqlCommand.ExecuteReader();

                    while (Reader.Read())
                    {
                        if (Convert.ToInt32(Reader["count"]) > 0 )
                        {
                            return Convert.ToInt32(script);
                        } else {
                            return null;
                        }
                    }
                }
            } 
            return null;
        }

        public static string getZone(string _id)
        {
            // Example: XB12 reduces to X12, which is not numeric and is longer than one character,
            // so X is returned. B12 reduces to 12 and gives null, as does a lone letter such as X.
            string _item = _id.ToUpper();
            _item = _item.Replace("B", "").Replace("PRX", "").Replace("I", "");
            if (isNumeric(_item))
            {
                return null;
            }
            if (_item.Length > 1)
            {
                if (!isNumeric(_item.Substring(0,1)))
                {
                    return _item.Substring(0, 1);
                } else {
                    return null;
                }
            }
            return null;
        }

        public static string stripZone(string _id)
        {
            string _item = _id.ToUpper();
            _item = _item.Replace("B", "").Replace("PRX", "").Replace("I", "");
            if (isNumeric(_item))
            {
                // With no zone letter the code comes back uppercased and otherwise unchanged, so
                // b12 becomes B12.
                return _id.ToUpper();
            }
            // A zone is accepted only as the very first character, followed by digits once the
            // markers are removed. With General/Prefix set to X, XB12 returns B12 and XPRX45
            // returns PRX45. Under that setting YB12 returns null, and BX12 returns null in every
            // case.
            if (_item.Length > 0 && isNumeric(_item.Substring(1)) && _item.Substring(0,1) == _id.ToUpper().Substring(0,1))
            {
                XMLsettings.Settings reader = new XMLsettings.Settings();
                if (getZone(_id) == reader.GetSetting("General/Prefix", ""))
                {
                    return _id.Substring(1).ToUpper();
                }
                else
                {
                    return null;
                }
            } else {
                return null;
            }
        }

        public static bool isValidID(string _id)
        {
            if (isBox(_id) || isScript(_id))
            {
                return true;
            }
            return false;
        }

        public static bool isPrivate(string _id)
        {
            // PRX must survive zone stripping, so XPRX45 under zone X is private while 45 is not.
            if (isScript(_id) && stripZone(_id).StartsWith("PRX"))
            {
                return true;
            }
            return false;
        }
        
        public static string getPrivateString(string _id)
        {
            if (isPrivate(_id))
            {
                return "Yes";
            }
            return "No";
        }
        #endregion
        #region Misc functions
        #region Setting bins
        /// <summary>
        /// Sets _item to _bin location.
        /// </summary>
        /// <param name="_item">Script/Box</param>
        /// <param name="_bin">-1 Printed, 0 Fridge, 1 Picking, 2 Assembly, 3 Central Hub, 4 Delivery, 5 New, 6/7/8 Failed</param>
        public static void setBin(string _item, int _bin)
        {
            string query;
            string binDate = "";
            // Only bins 2 to 4 and 6 to 8 stamp a date: 2 and 6 set date_dispatched, 3 and 7 set
            // date_delivered, and 4 and 8 set date_failed. Any other bin changes binid alone.
            switch (_bin) {
                case 2:
                case 6:
                    binDate = ", `date_dispatched` = NOW()";
                    break;
                case 3:
                case 7:
                    binDate = ", `date_delivered` = NOW()";
                    break;
                case 4:
                case 8:
                    binDate = ", `date_failed` = NOW()";
                    break;
            }
            // Box codes are tried first. A code that is neither a box nor a script, or whose
            // number is not in the database, leaves the method without running anything.
            if (isBox(_item))
            {
                if (getBox(_item) != null)
                {
                    // Moving a box updates every scriptList row with that boxid. Example:
                    // setBin("B12", 3) builds UPDATE scriptList SET binid = '3' , date_delivered =
                    // NOW() WHERE boxid = '12'.
                    query = string.Format(@"UPDATE `scriptList` SET `binid` = '{0}' {2} WHERE `boxid` = '{1}'", _bin, getBox(_item), binDate);
                } else {
                    return;
                }
            } else if (isScript(_item))
            {
                if (getScript(_item) != null)
                {
                    // Scripts are matched on both number and is_private, so PRX45 and 45 move
                    // separately.
                    query = string.Format(@"UPDATE `scriptList` SET `binid` = '{0}' {3} WHERE `script_id` = '{1}' AND `is_private` = '{2}'", _bin, getScript(_item), getPrivateString(_item), binDate);
                }
                else {
                    return;
                }
            } else {
                return;
            }
            runQuery(query);
        }
        #endregion
        /// <summary>
        /// Each call opens its own connection, runs the text as a non-query with no parameters, and
        /// closes the connection when the using block ends.
        /// </summary>
        public static void runQuery(string _query)
        {
            using (MySqlConnection conn = new MySqlConnection(DBsettings.MySQLConnectString))
            {
                conn.Open();
                MySqlCommand sqlCommand = new MySqlCommand(_query, conn);
                sqlCommand.ExecuteNonQuery();
            }
        }
        #endregion
    }
}
