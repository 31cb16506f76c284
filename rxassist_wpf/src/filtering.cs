/*
 * Keeps the filter state for the script list: a homes table and two ListBoxes, one for the
 * date-added limit and one for the time-in-bin limit. The table's first row is an All entry (home
 * -1), followed by one row per home that has scripts in the chosen bin. homeFilter reloads the
 * table for a bin and carries tick states across reloads in the enabled list. It then calls
 * update, which keeps All and the individual homes from being ticked together and refreshes the
 * counts. buildFilterlist turns the state into a summary line, and buildQuery and buildPrintQuery
 * turn it into SQL that still holds placeholders for the caller to format. In both lists, index 6
 * means no limit.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Text;
using MySql.Data.MySqlClient;

namespace rxassist_wpf
{
    class filtering
    {
        /// <summary>
        /// Total number of ticked homes.
        /// </summary>
        public int countTicked;
        
        /// <summary>
        /// Total number of homes.
        /// </summary>
        public int countMax;
        
        /// <summary>
        /// ListBox containing the different script age options.
        /// </summary>
        public ListBox lstAge;
        
        /// <summary>
        /// Datatable containing the consolidated list of homes.
        /// </summary>
        public DataTable homes = new DataTable();
        
        /// <summary>
        /// Whether all homes are ticked or not.
        /// </summary>
        public bool allTicked = true;
        
        /// <summary>
        /// Whether all homes were ticked prior to last set of events.
        /// </summary>
        private bool wasTicked = true;
        
        /// <summary>
        /// All homes that are ticked.
        /// </summary>
        private List<int> enabled = new List<int>();
    
        /// <summary>
        /// ListBox containing the different bin age options.
        /// </summary>
        public ListBox lstAgeInBin = new ListBox();

        
        /// <summary>
        /// Only stores the two lists; homes has no columns or rows until homeFilter runs.
        /// </summary>
        public filtering(ListBox _lstAge, ListBox _lstAgeInBin)
        {
            lstAge      = _lstAge;
            lstAgeInBin = _lstAgeInBin;
        }
        
        /// <summary>
        /// Updates the current and total counts of ticked homes. Also sets "All"'s state accordingly.
        /// </summary>
        public void update()
        {
            // Update count
            if (homes.Select("home = -1 and toggled = true").Count() > 0)
            {
                allTicked   = true;
            }
            else
            {
                allTicked = false;
            }
            // countTicked and countMax leave out the All row, so with All and three homes shown,
            // countMax is 3.
            countTicked = homes.Select("home <> -1 and toggled = true").Count();
            countMax    = homes.Select("home <> -1").Count();
            
            // If All is ticked, previously all but one were ticked, and at least one current is ticked, "untick" All. (Prevents bug)
            if (allTicked == true && wasTicked == true && countTicked > 0)
            {
                // Rows[0] is the All row because homeFilter inserts it there. Example: All is on,
                // then the user ticks home 5. update sees All on now, All on before and one home
                // ticked, so All is turned off, which also leaves wasTicked false for the next
                // call.
                homes.Rows[0]["toggled"] = allTicked = false;
            }
            
            // If All was ticked, then was re-ticked, untick all others.
            if (allTicked == true && wasTicked == false)
            {
                // Reached when All has just been ticked after being off. Every home is unticked
                // and the count reset, so All and individual homes are never on together after
                // update.
                foreach (DataRow row in homes.Rows)
                {
                    if (Convert.ToInt32(row["home"]) == -1)
                    {
                        row["toggled"] = true;
                    }
                    else
                    {
                        row["toggled"] = false;
                    }
                }
                countTicked = 0;
            }
            
            // Update wasTicked
            wasTicked = allTicked;
        }
        
        /// <summary>
        /// Resets all filters.
        /// </summary>
        public void resetFilter()
        {
            // Reset homes
            foreach (DataRow row in homes.Rows)
            {
                if (Convert.ToInt32(row["home"]) == -1)
                {
                    row["toggled"] = true;
                }
                else
                {
                    row["toggled"] = false;
                }
            }
            // Reset lists
            lstAge.SelectedIndex      = 6;
            // Index 6 falls to the default branch of every age switch, so neither age limit
            // applies and buildFilterlist omits both.
            lstAgeInBin.SelectedIndex = 6;
            // With All now on, update sets allTicked and wasTicked to true. If All had been off,
            // the second branch in update runs and clears the homes once more.
            update();
        }

        /// <summary>
        /// Populates homes
        /// </summary>
        public void homeFilter(int binid)
        {
            // Before the table is rebuilt, each shown row's tick is copied into enabled, keyed by
            // home number, with -1 for All. Homes absent from the current table keep whatever
            // entry they had, so a tick survives while a home is missing from one bin and returns
            // in another.
            if (homes.Rows.Count > 0)
            {
                foreach (DataRow row in homes.Rows)
                {
                    if (Convert.ToBoolean(row["toggled"]) == true)
                    {
                        // The Contains check keeps each home number in enabled at most once.
                        if (!enabled.Contains(Convert.ToInt32(row["home"]))) enabled.Add(Convert.ToInt32(row["home"]));
                    }
                    else
                    {
                        enabled.Remove(Convert.ToInt32(row["home"]));
                    }
                }
            }
            // The schema is rebuilt on every call, with toggled as an extra column that the query
            // does not fill.
            homes.Columns.Clear();
            homes.Rows.Clear();
            homes.Columns.Add("home", Type.GetType("System.Int32"));
            homes.Columns.Add("name", Type.GetType("System.String"));
            homes.Columns.Add("boxes", Type.GetType("System.Int32"));
            homes.Columns.Add("bags", Type.GetType("System.Int32"));
            homes.Columns.Add("toggled", Type.GetType("System.Boolean"));

            string query = @"   SELECT `scriptList`.`home`,`name`,`t`.`boxes`, `s`.`bags`
                                FROM `scriptList`
                                LEFT JOIN (SELECT `home`, COUNT(`boxid`) AS `boxes` FROM `scriptList` WHERE `boxid` IS NOT NULL AND `binid` = {0} GROUP BY `home`) AS `t`
                                ON `t`.`home` = `scriptList`.`home`
                                LEFT JOIN (SELECT `home`, SUM(`bags`) AS `bags` FROM `scriptList` WHERE `boxid` IS NULL AND `binid` = {0} GROUP BY `home`) AS `s`
                                ON `s`.`home` = `scriptList`.`home`
                                LEFT JOIN `tblhomes`
                                ON `tblhomes`.`hnumber` = `scriptList`.`home`
                                WHERE `binid` = {0}
                                GROUP BY `scriptList`.`home`";
            // Bins 0 and 1 both read binid 0 rows and are told apart by scheduled_date: 0 takes
            // rows with no date and 1 takes rows with one. The replacement goes into all three {0}
            // spots, so the box and bag totals follow the same split. Example: binid 1 yields
            // binid = 0 AND scriptList.scheduled_date IS NOT NULL in each place.
            if (binid == 0)
            {
                query = string.Format(query, @"0
                                AND `scriptList`.`scheduled_date` IS NULL");
            }
            else if (binid == 1)
            {
                query = string.Format(query, @"0
                                AND `scriptList`.`scheduled_date` IS NOT NULL");
            }
            else
            {
                // Any other bin number is used as is, so 3 gives binid = 3.
                query = string.Format(query, binid);
            }
            
            using (MySqlConnection conn = new MySqlConnection(DBsettings.MySQLConnectString))
            {
                // Fill opens and closes the connection itself and maps result columns onto the
                // prepared columns by name.
                MySqlDataAdapter adpt = new MySqlDataAdapter(query, conn);
                adpt.Fill(homes);
                
                // Modify homes
                foreach (DataRow row in homes.Rows)
                {
                    // The LEFT JOIN subqueries give NULL for a home with no boxes, or no box-less
                    // bag rows, in this bin; those become 0.
                    if (row["boxes"] == DBNull.Value)
                    {
                        row["boxes"] = 0;
                    }
                    if (row["bags"] == DBNull.Value)
                    {
                        row["bags"] = 0;
                    }
                    // Ticks are restored from enabled, so a home listed for the first time starts
                    // unticked.
                    if (enabled.Contains(Convert.ToInt32(row["home"])))
                    {
                        row["toggled"] = true;
                    }
                    else
                    {
                        row["toggled"] = false;
                    }
                    // Home 0 always shows as Public, whatever name the join returned.
                    if (Convert.ToInt32(row["home"]) == 0)
                    {
                        row["name"] = "Public";
                    }
                }
                
                // Add All
                DataRow allRow = homes.NewRow();
                allRow["home"]    = -1;
                allRow["name"]    = "All";
                allRow["boxes"]   = DBNull.Value;
                allRow["bags"]    = DBNull.Value;
                // All starts ticked when it was ticked before, or when nothing has been recorded
                // yet, as on the first load.
                if (enabled.Contains(-1) || enabled.Count == 0)
                {
                    allRow["toggled"] = true;
                }
                else
                {
                    allRow["toggled"] = false;
                }
                // This row must stay at index 0, because update writes to Rows[0] when it unticks
                // All.
                homes.Rows.InsertAt(allRow, 0);

                // Running update here refreshes countTicked and countMax for the new rows and
                // settles any clash between All and the restored home ticks.
                update();
            }
        }

        /// <summary>
        /// Builds a string representing the current filtering applied.
        /// </summary>
        /// <returns></returns>
        public string buildFilterlist()
        {
            // Example: All off, 2 of 5 homes ticked and a date limit chosen gives Homes: 2/5;
            // Date: followed by that item's content and a trailing space.
            bool    all   = false;
            int     count = 0;
            int     total = 0;
            StringBuilder sb = new StringBuilder();

            foreach (DataRow row in homes.Rows)
            {
                // Rows with no home number are skipped. total counts every home except All,
                // whether ticked or not.
                if (row["home"] != DBNull.Value)
                {
                    if (Convert.ToInt32(row["home"]) != -1) total++;
                    if (Convert.ToInt32(row["home"]) == -1)
                    {
                        if (Convert.ToBoolean(row["toggled"]))
                        {
                            all = true;
                        }
                    }
                    else if (Convert.ToBoolean(row["toggled"]))
                    {
                        count++;
                    }
                }
            }
            
            if (all)
            {
                sb.Append("Homes: All");
            }
            else
            {
                sb.Append(string.Format("Homes: {0}/{1}", count, total));
            }
            if (lstAge.SelectedIndex != 6)
            {
                if (sb.Length > 0)
                {
                    sb.Append("; ");
                }
                sb.Append("Date: ");
                // The selected item is cast to ContentControl, so the list items must be
                // ContentControls such as ListBoxItem; their Content is appended as text.
                sb.Append(((ContentControl)lstAge.SelectedItem).Content);
            }
            if (lstAgeInBin.SelectedIndex != 6)
            {
                if (sb.Length > 0)
                {
                    sb.Append("; ");
                }
                sb.Append("Age in Bin: ");
                sb.Append(((ContentControl)lstAgeInBin.SelectedItem).Content);
            }
            sb.Append(" ");
            return sb.ToString();
        }
        
        /// <summary>
        /// Builds an SQL query to populate the scriptlist according to the filters selected.
        /// </summary>
        public string buildQuery()
        {
            string     home_condition;
            string     age_condition;
            // The returned text still holds {0} after IN, which must be filled with the bins
            // before the query can run.
            const string query = @"
                    SELECT `script_id`, `patient_id`, `is_private`, `scriptList`.`home`, CONCAT(`title`,' ',`fname`,' ', `surname`) AS `name`,
                    TRIM(CONCAT(`houseno`,`housename`,' ',`address1`,',',`address2`,' ',`postcode`)) AS `address`, DATEDIFF(NOW(),`date_added`) AS `age`, DATEDIFF(NOW(),`date_modified`) AS `ageinbin`,
                    `date_added`, `date_printed`, `date_dispatched`, `date_delivered`, `scheduled_date`, `date_modified`, `date_failed`
                    FROM `scriptList`
                    INNER JOIN `tblpatients`
                    ON `tblpatients`.`number` = `scriptList`.`patient_id`
                    WHERE `binid` IN {0}";
            string     binAge_condition;
            StringBuilder homeIDs = new StringBuilder();

            // Homes
            if (countTicked > 0)
            {
                // Runs only when some home is ticked, and relies on update having turned All off
                // in that case; otherwise -1 would join the list. With no home ticked there is no
                // home condition, so every home is included.
                foreach (DataRow row in homes.Rows)
                {
                    if (Convert.ToBoolean(row["toggled"]))
                    {
                        if (homeIDs.Length > 0)
                        {
                            homeIDs.Append(",");
                        }
                        homeIDs.Append(Convert.ToInt32(row["home"]));
                    }
                }
                // Example: homes 0 and 5 ticked give scriptList.home IN (0,5).
                home_condition = string.Format("`scriptList`.`home` IN ({0})", homeIDs.ToString());
            }
            else
            {
                home_condition = "";
            }

            // Age in Bin
            switch (lstAgeInBin.SelectedIndex)
            {
                // DATEDIFF counts calendar days from date_modified to NOW(): a script moved
                // yesterday has 1, so it falls outside case 0 and inside case 1. Any index outside
                // 0 to 5, including 6, adds no condition.
                case 0: // < 1 Day old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) < 1";
                    break;
                case 1: // < 2 Days old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) < 2";
                    break;
                case 2: // < 4 Days old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) < 4";
                    break;
                case 3: // <= 7 Days old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) <= 7";
                    break;
                case 4: // 8+ Days old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) > 7";
                    break;
                case 5: // 35+ Days old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) >= 35";
                    break;
                default:
                    binAge_condition = "";
                    break;
            }
            
            // Age of details
            switch (lstAge.SelectedIndex) 
            {
                // The date_added limits grow as 1, 7, 28, 56, 112 and 224 days for indices 0 to 5;
                // other indices add none.
                case 0:
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 1";
                    break;
                case 1: // 1/4
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 7";
                    break;
                case 2: // 2/4
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 28";
                    break;
                case 3: // 3/4
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 56";
                    break;
                case 4: // 4/4
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 112";
                    break;
                case 5:
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 224";
                    break;
                default:
                    age_condition = "";
                    break;
            }

            // Each non-empty condition is appended with AND after the IN clause, so the order of
            // appending does not change which rows match.
            var formQuery = new StringBuilder(query);
            if (home_condition.Length > 0)
            {
                formQuery.Append(@"
                    AND ").Append(home_condition);
            }
            if (age_condition.Length > 0)
            {
                formQuery.Append(@"
                    AND ").Append(age_condition);
            }
            if (binAge_condition.Length > 0)
            {
                formQuery.Append(@"
                    AND ").Append(binAge_condition);
            }
            return formQuery.ToString();
        }
        
        /// <summary>
        /// Builds an SQL query to retrieve the scripts to print.
        /// </summary>
        public report buildPrintQuery()
        {
            // Applies the same filters as buildQuery, and also returns a homes query and whether
            // public scripts are included, packed into a report.
            string home_condition;
            string age_condition;
            string binAge_condition;
            // usePublic ends true when home 0 is ticked or when no home is ticked at all.
            bool   usePublic = false;
            // {0} and {1} take the age labels and {2} the bin name; they are quoted constants in
            // the select list, so every row carries them. The INNER JOIN on tblpmr drops scripts
            // with no tblpmr rows, and COUNT(keyid) with the GROUP BY below gives each script's
            // item count.
            string query = @"
                    SELECT `script_id` AS `scriptid`, `patient_id`, `tblpatients`.`number`, `is_private`, `scriptList`.`home`, `title`,`fname`,`surname`,
                    `houseno`,`address1`,`address2`,`address3`,`address4`,`postcode`,
                    '{0}' AS `maxage`, '{1}' AS `maxageinbin`, '{2}' AS `binname`,
                    `qty`, `dispensed`, `boxid`, `bags`, COUNT(`keyid`) AS `itemcount`,
                    DATEDIFF(NOW(),`date_added`) AS `age`, DATEDIFF(NOW(),`date_modified`) AS `ageinbin`,
                    `date_added`, `date_dispatched`, `date_delivered`, `scheduled_date`, `date_failed`
                    FROM `scriptList`
                    INNER JOIN `tblpatients`
                    ON `tblpatients`.`number` = `scriptList`.`patient_id`
                    INNER JOIN `tblpmr`
                    ON `tblpmr`.`scriptid` = `scriptList`.`script_id`
                    WHERE `binid` IN ";
            StringBuilder homeIDs = new StringBuilder();
            // Home details are read for the ticked homes only, or for all homes when none is
            // ticked.
            string homesQuery = @"SELECT `hnumber`,`name`,`address1`,`address2`,`address3`,`address4`,`postcode`,`telephone`
                      FROM `tblhomes`
                      WHERE `hnumber` IN ({0})";
            
            // Homes
            if (countTicked > 0)
            {
                foreach (DataRow row in homes.Rows)
                {
                    if (Convert.ToBoolean(row["toggled"]))
                    {
                        if (homeIDs.Length > 0)
                        {
                            homeIDs.Append(",");
                        }
                        homeIDs.Append(Convert.ToInt32(row["home"]));
                        if (Convert.ToInt32(row["home"]) == 0)
                        {
                            usePublic = true;
                        }
                    }
                }
                home_condition = string.Format("`scriptList`.`home` IN ({0})", homeIDs.ToString());
                // The same id list filters both the scripts query and the homes query.
                homesQuery     = string.Format(homesQuery, homeIDs.ToString());
            }
            else
            {
                home_condition = "";
                homesQuery = @"SELECT `hnumber`,`name`,`address1`,`address2`,`address3`,`address4`,`postcode`,`telephone`
                      FROM `tblhomes`";
                usePublic = true;
            }

            // Age in Bin
            string maxageinbincondition = "";
            // Uses the same limits as buildQuery, plus a label for the report; the default branch
            // leaves the label empty.
            switch (lstAgeInBin.SelectedIndex)
            {
                case 0: // < 1 Day old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) < 1";
                    maxageinbincondition = "Less than 1 Day old";
                    break;
                case 1: // < 2 Days old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) < 2";
                    maxageinbincondition = "Less than 2 Days old";
                    break;
                case 2: // < 4 Days old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) < 4";
                    maxageinbincondition = "Less than 4 Days old";
                    break;
                case 3: // <= 7 Days old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) <= 7";
                    maxageinbincondition = "Up to 7 Days old";
                    break;
                case 4: // 8+ Days old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) > 7";
                    maxageinbincondition = "More than 7 Days old";
                    break;
                case 5: // 35+ Days old
                    binAge_condition = "DATEDIFF(NOW(),`date_modified`) >= 35";
                    maxageinbincondition = "35 or more Days old";
                    break;
                default:
                    binAge_condition = "";
                    break;
            }
            
            // Age
            string maxagecondition = "";
            // Uses the same date_added limits as buildQuery, and each label matches its day count,
            // so 28 days reads Up to 4 Weeks old.
            switch (lstAge.SelectedIndex) 
            {
                case 0:
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 1";
                    maxagecondition = "Up to 1 Day old";
                    break;
                case 1: // 1/4
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 7";
                    maxagecondition = "Up to 7 Days old";
                    break;
                case 2: // 2/4
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 28";
                    maxagecondition = "Up to 4 Weeks old";
                    break;
                case 3: // 3/4
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 56";
                    maxagecondition = "Up to 8 Weeks old";
                    break;
                case 4: // 4/4
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 112";
                    maxagecondition = "Up to 16 Weeks old";
                    break;
                case 5:
                    age_condition = "DATEDIFF(NOW(),`date_added`) <= 224";
                    maxagecondition = "Up to 32 Weeks old";
                    break;
                default:
                    age_condition = "";
                    break;
            }
            
            // Build scripts query
            var formQuery = new StringBuilder(string.Format(query, maxagecondition, maxageinbincondition, @"{1}"));
            // The Format above filled {0} and {1} with the labels and turned {2} into a literal
            // {1}. Appending {0} right after IN leaves the final text with {0} for the bin list
            // and {1} for the bin name, both to be filled later. Example: with no limits the
            // select holds '' AS maxage, '' AS maxageinbin, '{1}' AS binname.
            formQuery.Append(@"{0}");
            if (home_condition.Length > 0)
            {
                formQuery.Append(@"
                    AND ").Append(home_condition);
            }
            if (age_condition.Length > 0)
            {
                formQuery.Append(@"
                    AND ").Append(age_condition);
            }
            if (binAge_condition.Length > 0)
            {
                formQuery.Append(@"
                    AND ").Append(binAge_condition);
            }
            // Grouping by scriptid gives one row per script, which COUNT(keyid) needs.
            formQuery.Append(@"
                    GROUP BY `scriptid`");
                    
            //Build report
            report newReport = new report();
            newReport.queryScripts = formQuery.ToString();
            newReport.queryHomes = homesQuery;
            newReport.includesPublic = usePublic;
            return newReport;
        }
    }
}
