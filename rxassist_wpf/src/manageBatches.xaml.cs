/*
 * Lets the user schedule boxes and scripts onto calendar dates and see what is scheduled for one
 * date. Picking a date in calScheduled runs refreshBatches, which loads that date's boxes and the
 * scripts not covered by a scheduled box into dtBoxes, prefixes their ids and binds them to
 * dgBoxes. It then calls refreshDates to reload every scheduled date for BoldedDatesConverter.
 * Pressing Return with a scanned id in txtInput puts the selected date on the matching box and its
 * scripts, or on a script; double-clicking a grid row clears that row's date. Each change goes
 * through runNonQuery and is followed by both refreshes so the grid and calendar stay in step.
 */
namespace rxassist_wpf
{
    using MySql.Data.MySqlClient;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class ManageBatches : Window
    {
        /// <summary>
        /// Reused across refreshes: Clear drops the rows but keeps the columns built by the first
        /// Fill, and the grid binds to its DefaultView.
        /// </summary>
        DataTable dtBoxes = new DataTable();

        /// <summary>
        /// Holds every distinct scheduled date; refreshDates clears and refills this one instance,
        /// which BoldedDatesConverter.list also references.
        /// </summary>
        public List<DateTime> listDates = new List<DateTime>();

        public ManageBatches()
        {
            this.InitializeComponent();

            // Clean up any invalid scheduled dates
            base_functions.runQuery("UPDATE `boxList` SET `scheduled_date` = NULL WHERE `scheduled_date` = '0000-00-00'");
            base_functions.runQuery("UPDATE `scriptList` SET `scheduled_date` = NULL WHERE `scheduled_date` = '0000-00-00'");

            // The zero dates are nulled first so the reads below only meet NULL or real dates.
            // refreshBatches returns at once unless the calendar already has a selection, so
            // refreshDates is also called on its own.
            this.refreshBatches();
            this.refreshDates();
        }


        private void refreshDates()
        {
            this.listDates.Clear();

            // The first part takes every script date and the second adds box dates not already
            // there. The subquery filters out NULL because NOT IN against a list holding NULL
            // matches no row, which would drop every box date. NULL itself can still come back
            // from either part.
            string strQuery = @" SELECT DISTINCT `scheduled_date` FROM `scriptList`
                            UNION ALL
                            SELECT DISTINCT `scheduled_date` FROM `boxList` WHERE `scheduled_date` NOT IN (SELECT `scheduled_date` FROM `scriptList` WHERE `scheduled_date` IS NOT NULL)";

            using (MySqlConnection conn = new MySqlConnection(DBsettings.MySQLConnectString))
            {
                conn.Open();
                MySqlCommand cmd = new MySqlCommand(strQuery, conn);
                MySqlDataReader reader = cmd.ExecuteReader();
                DateTime dtConverted;
                while (reader.Read())
                {
                    // On a NULL (read as an empty string) or an unparsable value TryParse fails
                    // and leaves dtConverted at DateTime.MinValue, which is still added.
                    DateTime.TryParse(reader["scheduled_date"].ToString(), out dtConverted);
                    this.listDates.Add(dtConverted);
                }
            }

            // Assigns the reference, not a copy, so the converter reads the same list that later
            // refreshes refill.
            BoldedDatesConverter.list = this.listDates;
        }


        private void refreshBatches()
        {
            // Only the first selected date is used below.
            if (this.calScheduled.SelectedDates.Count == 0) {
                return;
            }
            this.dtBoxes.Clear();
            // Box rows get an empty is_private, so only scripts can take the PRX prefix. A script
            // is listed only when it has no box or its box is not scheduled on the same date;
            // otherwise it shows through its box row. The LEFT JOIN keeps scripts with no matching
            // patient, though CONCAT then yields a NULL name.
            string strQuery = @"   SELECT CAST(`boxList`.`boxid` AS CHAR) AS `id`, `label_text` AS `name`, 'Box'  AS `type`, '' AS `is_private`
                                FROM `boxList`
                                WHERE `scheduled_date` = '{0:yyyy-MM-dd}'
                                UNION ALL
                                SELECT CAST(`scriptList`.`script_id` AS CHAR) AS `id`, CONCAT(`title`,' ',`fname`,' ', `surname`) AS `name`, 'Script' AS `type`, `is_private`
                                FROM `scriptList`
                                LEFT JOIN `tblpatients`
                                ON  `tblpatients`.`number` = `scriptList`.`patient_id`
                                WHERE `scriptList`.`scheduled_date` = '{0:yyyy-MM-dd}'
                                AND (`boxid` IS NULL 
                                OR `boxid` NOT IN (SELECT `boxList`.`boxid`
                                FROM `boxList`
                                WHERE `scheduled_date` = '{0:yyyy-MM-dd}'))";

            // Each {0:yyyy-MM-dd} becomes the selected date as four-digit year, month and day
            // joined by hyphens, the same form the scan handler stores.
            strQuery = string.Format(strQuery, this.calScheduled.SelectedDates[0]);

            // Open a connection 
            using (MySqlConnection conn = new MySqlConnection(DBsettings.MySQLConnectString))
            {
                MySqlDataAdapter da = new MySqlDataAdapter(strQuery, conn);
                // Fill opens and closes the connection itself because it is not open here.
                da.Fill(this.dtBoxes);
            }
            // Set the is_private scripts and the boxes
            foreach (DataRow dr in this.dtBoxes.Rows) {
                // The prefixed id is what the double-click handler later passes to getBox,
                // getScript and getPrivateString. This keeps a private script apart from a
                // non-private one with the same number, and a box apart from a script.
                if (dr["is_private"].ToString() == "Yes") { dr["id"] = string.Format("PRX{0}", dr["id"]); }
                // Worked example: private script 42 becomes PRX42, box 7 becomes B7, and a
                // non-private script 42 stays 42.
                if (dr["type"].ToString() == "Box") { dr["id"] = string.Format("B{0}", dr["id"]); }
            }

            dgBoxes.ItemsSource = this.dtBoxes.DefaultView;

            // Reloads the dates so the calendar's bold marks follow any change that led here.
            this.refreshDates();
        }


        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


        private void calScheduled_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            refreshBatches();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is checked first, so it closes the window even while typing. Any other key
            // but Return moves focus to txtInput so scanned characters land there; Return then
            // submits whatever the box holds.
            if (e.Key == Key.Escape) {
                this.Close();
            } else if (!this.txtInput.IsFocused && e.Key != Key.Return) {
                this.txtInput.Focus();
            } else if (e.Key == Key.Return) {
                // Scan functionality
                if (this.calScheduled.SelectedDate != null && (base_functions.getBox(this.txtInput.Text) != null || base_functions.getScript(this.txtInput.Text) != null))
                {
                    // isBox and isScript are tested separately rather than as either/or, so each
                    // update runs whenever its own test passes.
                    if (base_functions.isBox(this.txtInput.Text))
                    {
                        // The box and its scripts take the same date in one statement. The left
                        // join also dates a box that holds no scripts yet.
                        runNonQuery(@"UPDATE `boxList`
                                                    LEFT JOIN `scriptList`
                                                    ON `scriptList`.`boxid` = `boxList`.`boxid`
                                                    SET `boxList`.`scheduled_date` = @date,
                                                    `scriptList`.`scheduled_date` = @date
                                                    WHERE `boxList`.`boxid` = @boxid",
                                    new MySqlParameter("@date", string.Format("{0:yyyy-MM-dd}", this.calScheduled.SelectedDate)),
                                    new MySqlParameter("@boxid", base_functions.getBox(this.txtInput.Text)));
                    }
                    if (base_functions.isScript(this.txtInput.Text))
                    {
                        // Matching on is_private as well as script_id keeps a private script and a
                        // non-private one with the same number apart.
                        runNonQuery(@"UPDATE `scriptList`
                                                    SET `scriptList`.`scheduled_date` = @date
                                                    WHERE `scriptList`.`script_id` = @scriptid
                                                    AND `scriptList`.`is_private` = @isprivate",
                                    new MySqlParameter("@date", string.Format("{0:yyyy-MM-dd}", this.calScheduled.SelectedDate)),
                                    new MySqlParameter("@scriptid", base_functions.getScript(this.txtInput.Text)),
                                    new MySqlParameter("@isprivate", base_functions.getPrivateString(this.txtInput.Text)));
                    }
                    // Refresh the lists
                    this.refreshDates();
                    this.refreshBatches();
                    // The input is cleared only after a recognised scan on a picked date, so other
                    // text stays visible in the box.
                    this.txtInput.Clear();
                }
            }
        }
        
        private void dgBoxes_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only the first selected row is acted on.
            if (this.dgBoxes.SelectedItems.Count == 0) {
                return;
            }
            DataRowView selectedRow = (DataRowView)this.dgBoxes.SelectedItems[0];
            // Remove the selected item from the schedule
            if (base_functions.getBox(selectedRow["id"].ToString()) != null || base_functions.getScript(selectedRow["id"].ToString()) != null)
            {
                // The id here is the prefixed form built in refreshBatches. Clearing a box also
                // clears every script joined to it, mirroring how the scan handler set them
                // together.
                if (base_functions.isBox(selectedRow["id"].ToString()))
                {
                    runNonQuery(@"UPDATE `boxList`
                                                    LEFT JOIN `scriptList`
                                                    ON `scriptList`.`boxid` = `boxList`.`boxid`
                                                    SET `boxList`.`scheduled_date` = NULL,
                                                    `scriptList`.`scheduled_date` = NULL
                                                    WHERE `boxList`.`boxid` = @boxid",
                                new MySqlParameter("@boxid", base_functions.getBox(selectedRow["id"].ToString())));
                }
                if (base_functions.isScript(selectedRow["id"].ToString()))
                {
                    // Same is_private match as the scan handler, so only the listed script loses
                    // its date.
                    runNonQuery(@"UPDATE `scriptList`
                                                    SET `scriptList`.`scheduled_date` = NULL
                                                    WHERE `scriptList`.`script_id` = @scriptid
                                                    AND `scriptList`.`is_private` = @isprivate",
                                new MySqlParameter("@scriptid", base_functions.getScript(selectedRow["id"].ToString())),
                                new MySqlParameter("@isprivate", base_functions.getPrivateString(selectedRow["id"].ToString())));
                }
                // Refresh the lists
                this.refreshDates();
                this.refreshBatches();
            }
        }

        /// <summary>
        /// Opens a fresh connection for each statement and disposes the command and connection even
        /// when ExecuteNonQuery throws; values travel as parameters rather than being spliced into
        /// the SQL.
        /// </summary>
        private static void runNonQuery(string strQuery, params MySqlParameter[] parameters)
        {
            using (MySqlConnection conn = new MySqlConnection(DBsettings.MySQLConnectString))
            {
                conn.Open();
                using (MySqlCommand cmd = new MySqlCommand(strQuery, conn))
                {
                    cmd.Parameters.AddRange(parameters);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
