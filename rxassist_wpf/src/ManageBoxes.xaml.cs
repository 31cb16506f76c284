/*
 * Lets the user manage the boxes in the boxList table. The user can create and delete boxes,
 * reprint a box label, set a box's label text and scheduled date, and assign scripts from
 * scriptList to the selected box. refreshBoxes reloads two things: the home names offered in the
 * label combo, and the box grid with a script count per box. Selecting a grid row fills the edit
 * controls and the box's script list from the database. Each edit is written to the database as
 * soon as its control changes, usually followed by a reload. The noTrigger flag stops the change
 * handlers from writing back while the controls are being filled from a row.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MySql.Data.MySqlClient;
using System.Data;

namespace rxassist_wpf
{
    /// <summary>
    /// Interaction logic for ManageBoxes.xaml
    /// </summary>
    public partial class ManageBoxes : Window
    {
        /// <summary>
        /// Set to true while refreshBoxes or the grid selection handler fills the controls, so that
        /// the schedule, calendar and label selection handlers skip their database writes. Only the
        /// end of dgBoxes_SelectedCellsChanged sets it back to false.
        /// </summary>
        private bool noTrigger;
        /// <summary>
        /// Filled in place by refreshBoxes and bound to the grid through its DefaultView, so grid
        /// rows are DataRowViews over this table.
        /// </summary>
        DataTable dtBoxes = new DataTable();

        public ManageBoxes()
        {
            InitializeComponent();

            // Clears zero dates before the first load, so an unscheduled box loads as DBNull. The
            // selection handler then shows it as "No", and the schedule handler counts it as not
            // stored.
            base_functions.runQuery("UPDATE `boxList` SET `scheduled_date` = NULL WHERE `scheduled_date` = '0000-00-00'");
            refreshBoxes();
        }

        private void refreshBoxes()
        {
            // Raised before ItemsSource and SelectedIndex are changed below, so any selection
            // events fired by the reload do not write to the database.
            noTrigger = true;

            // Remembered so the same row position can be reselected after the table is refilled.
            int savePos = dgBoxes.SelectedIndex;

            using (MySqlConnection reportConn = new MySqlConnection(DBsettings.MySQLConnectString))
            {
                reportConn.Open();
                string sql = "SELECT `name` FROM `tblhomes` ORDER BY `name`";

                MySqlCommand comm = new MySqlCommand(sql, reportConn);
                MySqlDataReader reader = comm.ExecuteReader();

                comboBoxName.Items.Clear();

                while (reader.Read())
                {
                    // Blank or whitespace-only home names are left out of the label drop-down.
                    if (reader["name"].ToString().Trim().Length > 0)
                    {
                        comboBoxName.Items.Add(reader["name"]);
                    }
                }
            }

            // The LEFT JOIN keeps boxes with no scripts, and COUNT of the joined column gives them
            // 0. Rows come newest boxid first, which btnAdd_Click relies on.
            string sqlScripts = "   SELECT `boxList`.`boxid`, `boxList`.`scheduled_date`, `boxList`.`has_delivery`, `label_text`, COUNT(`script_id`) AS `script_count`, `is_private` \r\n" +
                    "                                FROM `boxList`\r\n" +
                    "                                LEFT JOIN `scriptList`\r\n" +
                    "                                ON `scriptList`.`boxid` = `boxList`.`boxid`\r\n" +
                    "                                GROUP BY `boxList`.`boxid`\r\n" +
                    "                                ORDER BY `boxList`.`boxid` DESC";

            using (MySqlConnection reportConn = new MySqlConnection(DBsettings.MySQLConnectString))
            {
                // The adapter opens and closes the connection itself during Fill, so it is not
                // opened here.
                MySqlDataAdapter adapScripts = new MySqlDataAdapter(sqlScripts, reportConn);

                // The same DataTable is cleared and refilled rather than replaced, so the grid
                // keeps its existing table instance.
                dtBoxes.Clear();
                adapScripts.Fill(dtBoxes);
            }

            dgBoxes.ItemsSource = dtBoxes.DefaultView;

            // Restores the old position only if it still exists. For example, with index 3
            // selected before a delete that leaves 3 rows, nothing is reselected. An index of -1
            // is restored as "no selection".
            if (savePos < dtBoxes.Rows.Count && dtBoxes.Rows.Count > 0)
            {
                dgBoxes.SelectedIndex = savePos;
            }
        }

        private void lstScripts_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lstScripts.SelectedValue != null)
            {
                using (MySqlConnection updateConn = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    updateConn.Open();
                    // Unassigns the script by clearing its boxid. The list text is parsed back
                    // through getScript and getPrivateString, in the same form that
                    // dgBoxes_SelectedCellsChanged wrote it.
                    MySqlCommand comm = new MySqlCommand("UPDATE `scriptList` SET `boxid` = NULL WHERE `script_id` = @scriptid AND `is_private` = @private", updateConn);
                    comm.Parameters.AddWithValue("@scriptid", string.Format("{0}", base_functions.getScript(lstScripts.SelectedValue.ToString())));
                    comm.Parameters.AddWithValue("@private", string.Format("{0}", base_functions.getPrivateString(lstScripts.SelectedValue.ToString())));
                    comm.ExecuteNonQuery();
                }
                // Removed from the list only after the update has run, so a failed update leaves
                // the entry shown.
                lstScripts.Items.RemoveAt(lstScripts.SelectedIndex);
            }
        }

        private void txtAddScript_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {

                // Text that getScript does not recognise, or any text while no box is selected, is
                // left in the box and nothing is written.
                if (base_functions.getScript(txtAddScript.Text) != null && dgBoxes.SelectedItems.Count > 0)
                {
                    // Get selected box.
                    DataRowView boxRow = (DataRowView)dgBoxes.SelectedItems[0];

                    // The typed text is shown as entered, before the database is updated.
                    lstScripts.Items.Add(txtAddScript.Text);
                    using (MySqlConnection updateConn = new MySqlConnection(DBsettings.MySQLConnectString))
                    {
                        updateConn.Open();
                        // Points the script at the selected box's boxid. Any previous box
                        // assignment of that script is overwritten.
                        MySqlCommand comm = new MySqlCommand("UPDATE `scriptList` SET `boxid` = @boxid WHERE `script_id` = @scriptid AND `is_private` = @private", updateConn);
                        comm.Parameters.AddWithValue("@boxid", boxRow["boxid"].ToString());
                        comm.Parameters.AddWithValue("@scriptid", string.Format("{0}", base_functions.getScript(txtAddScript.Text)));
                        comm.Parameters.AddWithValue("@private", string.Format("{0}", base_functions.getPrivateString(txtAddScript.Text)));
                        comm.ExecuteNonQuery();
                    }
                    txtAddScript.Clear();
                }
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnReprint_Click(object sender, RoutedEventArgs e)
        {
            if (dgBoxes.SelectedItems.Count == 0) return;
            DataRowView boxRow = (DataRowView)dgBoxes.SelectedItems[0];

            // The box id is prefixed with "B" before it is passed to getBox.
            print.printBoxLabel(base_functions.getBox("B" + boxRow["boxid"].ToString()));
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // The new box starts with an empty label and has_delivery set to "No".
            base_functions.runQuery("INSERT INTO `boxList` (`label_text`,`has_delivery`) VALUES ('','No')");

            refreshBoxes();
            // The query sorts by boxid descending, so index 0 is the box with the highest boxid.
            dgBoxes.SelectedIndex = 0;
        }

        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (dtBoxes.Rows.Count > 0)
            {
                if (dgBoxes.SelectedItems.Count > 0)
                {
                    MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this box?", "Confirm delete box", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

                    if (result == MessageBoxResult.Yes)
                    {
                        DataRowView boxRow = (DataRowView)dgBoxes.SelectedItems[0];
                        // The box row is deleted first. Then every script still pointing at its
                        // boxid is unassigned.
                        base_functions.runQuery(string.Format("DELETE FROM `boxList` WHERE `boxid` = '{0}'", boxRow["boxid"].ToString()));
                        base_functions.runQuery(string.Format("UPDATE `scriptList` SET `boxid` = NULL WHERE `boxid` = '{0}'", boxRow["boxid"].ToString()));

                        refreshBoxes();
                    }
                }
            }
        }

        private void dgBoxes_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // The guards avoid casting when there is no row selected, for example while the grid
            // is being cleared and refilled.
            if (dgBoxes.Items.Count > 0 && dtBoxes.Rows.Count > 0 && dgBoxes.SelectedItems.Count > 0)
            {
                // Filling the combos and the calendar below fires their change handlers. The flag
                // makes those handlers skip writing until the end of this method.
                noTrigger = true;

                DataRowView boxRow = (DataRowView)dgBoxes.SelectedItems[0];

                comboBoxName.Text = boxRow["label_text"].ToString();

                // A NULL scheduled_date arrives as DBNull, so only a real date selects the second
                // schedule option and moves the calendar to that date.
                if (boxRow["scheduled_date"] is DateTime)
                {
                    comboScheduled.SelectedIndex = 1;
                    calScheduled.SelectedDate = (DateTime)boxRow["scheduled_date"];
                    calScheduled.DisplayDate = (DateTime)boxRow["scheduled_date"];
                }
                else
                {
                    comboScheduled.SelectedIndex = 0;
                }

                lblBoxName.Text = string.Format("Box {0}", boxRow["boxid"]);

                using (MySqlConnection reportConn = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    reportConn.Open();
                    // The box's scripts are reloaded from the database rather than taken from the
                    // grid row, which holds only a count.
                    string sql = string.Format("SELECT `script_id`,`is_private` FROM `scriptList` WHERE `boxid` = {0}", boxRow["boxid"]);

                    MySqlCommand comm = new MySqlCommand(sql, reportConn);
                    MySqlDataReader reader = comm.ExecuteReader();

                    lstScripts.Items.Clear();

                    while (reader.Read())
                    {
                        // Private scripts are listed with a "PRX" prefix. This is the text form
                        // the double-click handler later parses to remove them.
                        if (reader["is_private"].ToString() == "Yes")
                        {
                            lstScripts.Items.Add(string.Format("PRX{0}", reader["script_id"]));
                        }
                        else
                        {
                            lstScripts.Items.Add(reader["script_id"]);
                        }
                    }
                }

                noTrigger = false;
            }
        }

        private void txtAddScript_Loaded(object sender, RoutedEventArgs e)
        {
            txtAddScript.Focus(); // Set focus to the add script box.
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
                return;
            }

            // Any other key moves focus to the add-script box, unless that box or the label combo
            // already has the keyboard focus.
            if (!txtAddScript.IsFocused && !comboBoxName.IsKeyboardFocusWithin)
                txtAddScript.Focus();
        }

        private void btnRefresh_Click(object sender, RoutedEventArgs e)
        {
            refreshBoxes();
        }

        private void comboBoxName_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (dgBoxes.SelectedItems.Count == 0) return;
            DataRowView boxRow = (DataRowView)dgBoxes.SelectedItems[0];

            // Saves the typed label only on Return. Other keys just edit the combo text.
            if (e.Key == Key.Return)
            {
                using (MySqlConnection updateConn = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    updateConn.Open();
                    MySqlCommand comm = new MySqlCommand("UPDATE `boxList` SET `label_text` = @label WHERE `boxid` = @boxid", updateConn);
                    comm.Parameters.AddWithValue("@label", comboBoxName.Text);
                    comm.Parameters.AddWithValue("@boxid", boxRow["boxid"].ToString());
                    comm.ExecuteNonQuery();
                }

                // Updates the in-memory row as well, so the grid shows the new label without a
                // reload.
                boxRow["label_text"] = comboBoxName.Text;
            }
        }

        private void comboScheduled_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped while noTrigger is set, so selecting the stored option while a row is being
            // displayed causes no write.
            if (dtBoxes.Rows.Count > 0 && dgBoxes.Items.Count > 0 && dgBoxes.SelectedItems.Count > 0 && !noTrigger)
            {

                DataRowView boxRow = (DataRowView)dgBoxes.SelectedItems[0];
                ComboBoxItem newItem = (ComboBoxItem)comboScheduled.SelectedItem;

                string storedState, chosenState;
                // The stored state is derived from the row: DBNull is "No" and any date is "Yes".
                // This is compared with the chosen item's content text.
                if (boxRow["scheduled_date"] == DBNull.Value)
                {
                    storedState = "No";
                }
                else
                {
                    storedState = "Yes";
                }
                chosenState = newItem.Content.ToString();

                // Writes only when the choice differs from what is stored. Picking "Yes" for an
                // already scheduled box keeps its existing date.
                if (storedState != chosenState)
                {
                    if (newItem.Content.ToString() == "No")
                    {
                        // The LEFT JOIN applies the change to the box and to every script assigned
                        // to it in a single statement. A box with no scripts still has its own
                        // date cleared.
                        base_functions.runQuery(string.Format(@"UPDATE `boxList`
                                                    LEFT JOIN `scriptList`
                                                    ON `scriptList`.`boxid` = `boxList`.`boxid`
                                                    SET `boxList`.`scheduled_date` = NULL,
                                                    `scriptList`.`scheduled_date` = NULL
                                                    WHERE `boxList`.`boxid` = '{0}'", boxRow["boxid"].ToString()));
                    }
                    else
                    {
                        // Switching to "Yes" schedules the box and its scripts for today's date.
                        // The calendar can then move that date.
                        base_functions.runQuery(string.Format(@"UPDATE `boxList`
                                                    LEFT JOIN `scriptList`
                                                    ON `scriptList`.`boxid` = `boxList`.`boxid`
                                                    SET `boxList`.`scheduled_date` = '{0:yyyy-MM-dd}',
                                                    `scriptList`.`scheduled_date` = '{0:yyyy-MM-dd}'
                                                    WHERE `boxList`.`boxid` = '{1}'", DateTime.Now, boxRow["boxid"].ToString()));
                    }

                    refreshBoxes();
                }
            }
        }

        private void calScheduled_SelectedDatesChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reached when the user picks a date. The date set by the selection handler while
            // noTrigger is true is ignored.
            if (dtBoxes.Rows.Count > 0 && dgBoxes.Items.Count > 0 && dgBoxes.SelectedItems.Count > 0 && !noTrigger)
            {

                DataRowView boxRow = (DataRowView)dgBoxes.SelectedItems[0];
                // Writes the picked date, formatted as yyyy-MM-dd, to the box and to all of its
                // assigned scripts.
                base_functions.runQuery(string.Format(@"UPDATE `boxList`
                                                    LEFT JOIN `scriptList`
                                                    ON `scriptList`.`boxid` = `boxList`.`boxid`
                                                    SET `boxList`.`scheduled_date` = '{0:yyyy-MM-dd}',
                                                    `scriptList`.`scheduled_date` = '{0:yyyy-MM-dd}'
                                                    WHERE `boxList`.`boxid` = '{1}'", calScheduled.SelectedDate, boxRow["boxid"].ToString()));
                refreshBoxes();
            }
        }

        private void comboBoxName_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dtBoxes.Rows.Count > 0 && dgBoxes.Items.Count > 0 && dgBoxes.SelectedItems.Count > 0 && !noTrigger)
            {
                // The combo's Text still holds the old value during SelectionChanged, so the newly
                // picked home name is copied in before it is saved.
                if (e.AddedItems.Count > 0)
                {
                    comboBoxName.Text = e.AddedItems[0].ToString();
                }

                DataRowView boxRow = (DataRowView)dgBoxes.SelectedItems[0];
                using (MySqlConnection updateConn = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    updateConn.Open();
                    MySqlCommand comm = new MySqlCommand("UPDATE `boxList` SET `label_text` = @label WHERE `boxid` = @boxid", updateConn);
                    comm.Parameters.AddWithValue("@label", comboBoxName.Text);
                    comm.Parameters.AddWithValue("@boxid", boxRow["boxid"].ToString());
                    comm.ExecuteNonQuery();
                }

                // Keeps the grid row in step with the saved label, as the Return-key handler does.
                boxRow["label_text"] = comboBoxName.Text;
            }

        }
    }
}
