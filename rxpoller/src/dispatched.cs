/*
 * Marks a script as dispatched by its ID from a small top-most form, and prints the reports named
 * in settings under BagLabel and IDLabel through Crystal Reports. The form takes an ID typed or
 * scanned into its text box and runs a parameterised MySQL UPDATE when Enter is pressed or the
 * button is clicked. It then reselects the text so the next ID overwrites it. Both print methods
 * read a report path and printer options from XML settings, fill a DataSet with one parameterised
 * query, bind it to the loaded report and print. They can then send a raw string, built from a
 * settings entry, to the same printer. Database and print failures are shown in message boxes and
 * are not thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using System.Runtime.InteropServices;
using MySql.Data.MySqlClient;

namespace rxpoller
{
    /// <summary>
    /// Fixed-size top-most dialog. Escape closes it from the form handler, which sees keys first
    /// because KeyPreview is on, or from the text box handler.
    /// </summary>
    public class dispatched : Form
    {
        /// <summary>
        /// InitializeComponent never assigns this, so it stays null and the null check in Dispose
        /// skips it.
        /// </summary>
        private IContainer components;

        private TextBox txtScriptID;
        private Button btnClose;
        private Button btnMarkDispatched;

        [DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        public static extern bool SystemParametersInfo(uint uiAction, uint uiParam, uint pvParam, uint fWinIni);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        private const int SW_SHOWNORMAL = 1;
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int cmdShow);

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton sends Enter typed in the text box to btnMarkDispatched_Click, so a scan that
        /// ends in Enter marks the script at once.
        /// </summary>
        private void InitializeComponent()
        {
            txtScriptID = new System.Windows.Forms.TextBox();
            btnClose = new System.Windows.Forms.Button();
            btnMarkDispatched = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // txtScriptID
            // 
            txtScriptID.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            txtScriptID.Location = new System.Drawing.Point(12, 12);
            txtScriptID.Name = "txtScriptID";
            txtScriptID.Size = new System.Drawing.Size(186, 20);
            txtScriptID.TabIndex = 0;
            txtScriptID.KeyDown += new KeyEventHandler(txtScriptID_KeyDown);
            // 
            // btnClose
            // 
            btnClose.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnClose.Location = new System.Drawing.Point(12, 38);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(75, 23);
            btnClose.TabIndex = 1;
            btnClose.Text = "Close";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += new System.EventHandler(btnClose_Click);
            // 
            // btnMarkDispatched
            // 
            btnMarkDispatched.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnMarkDispatched.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            btnMarkDispatched.Location = new System.Drawing.Point(93, 38);
            btnMarkDispatched.Name = "btnMarkDispatched";
            btnMarkDispatched.Size = new System.Drawing.Size(105, 23);
            btnMarkDispatched.TabIndex = 2;
            btnMarkDispatched.Text = "Mark Dispatched";
            btnMarkDispatched.UseVisualStyleBackColor = true;
            btnMarkDispatched.Click += new System.EventHandler(btnMarkDispatched_Click);
            // 
            // dispatched
            // 
            AcceptButton = btnMarkDispatched;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(211, 73);
            Controls.Add(btnMarkDispatched);
            Controls.Add(btnClose);
            Controls.Add(txtScriptID);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            KeyPreview = true;
            MaximizeBox = false;
            MaximumSize = new System.Drawing.Size(217, 98);
            MinimizeBox = false;
            MinimumSize = new System.Drawing.Size(217, 98);
            Name = "dispatched";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Mark Script Despatched";
            TopMost = true;
            Load += new System.EventHandler(dispatched_Load);
            KeyDown += new System.Windows.Forms.KeyEventHandler(dispatched_KeyDown);
            ResumeLayout(false);
            PerformLayout();

        }

        public dispatched()
        {
            InitializeComponent();

        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Runs on a click and also on Enter in the text box, through AcceptButton. An ID that
        /// matches no row updates nothing and shows no message.
        /// </summary>
        private void btnMarkDispatched_Click(object sender, EventArgs e)
        {
            try
            {
                // The using block disposes the connection, also when the update throws.
                using (MySqlConnection MyCon = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    MyCon.Open();

                    // One statement sets both the flag and the server's current time, so the two
                    // columns are always written together for a row.
                    string CommandText = "UPDATE `scriptList` SET `dispatched` = 'Yes', " +
                                                                "`date_dispatched` = NOW() " +
                                          "WHERE `script_id` = @scriptId";

                    MySqlCommand updateCommand = new MySqlCommand(CommandText, MyCon);
                    // The raw text is bound as a string parameter, untrimmed and possibly empty,
                    // and is not spliced into the SQL.
                    updateCommand.Parameters.AddWithValue("@scriptId", txtScriptID.Text);
                    updateCommand.ExecuteNonQuery();
                }
            }
            catch (Exception error)
            {
                // Shows the full exception text, stack included. Execution then falls through to
                // the reselect below.
                MessageBox.Show(error.ToString());
            }

            // Runs after both success and failure. Selecting all the text means the next scanned
            // ID replaces the old one instead of being appended to it.
            txtScriptID.Focus();
            txtScriptID.SelectionStart = 0;
            txtScriptID.SelectionLength = txtScriptID.TextLength;
        }

        private void dispatched_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }
        /// <summary>
        /// Wired directly to the text box, separately from the form-level Escape handler.
        /// </summary>
        private void txtScriptID_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Pulls the form to the front when it opens, so input goes to the text box without a
        /// click.
        /// </summary>
        private void dispatched_Load(object sender, EventArgs e)
        {
            // The same system parameter is set once before the window is shown and activated, and
            // again with another value right after. Keep this order around ShowWindowAsync and
            // SetForegroundWindow.
            SystemParametersInfo(0x2001, 0, 0, 0x01 | 0x02);
            ShowWindowAsync(this.Handle, SW_SHOWNORMAL);
            SetForegroundWindow(this.Handle);
            SystemParametersInfo(0x2001, 200000, 200000, 0x01 | 0x02);

            TopMost = true;
            this.BringToFront();
            this.Focus();

            // Gives focus and a full selection, leaving the box in the same state as after each
            // update.
            txtScriptID.Focus();
            txtScriptID.SelectionStart = 0;
            txtScriptID.SelectionLength = txtScriptID.TextLength;

        }
    }

    /// <summary>
    /// Each method builds its own settings object, connection and report, so calls share no state.
    /// </summary>
    public static class print
    {
        /// <summary>
        /// Prints the Reports/BagLabel report for one script ID, joining tblpmr to tblpatients on
        /// number.
        /// </summary>
        public static void printLabel(string scriptID)
        {
            string ReportName = "";
            try
            {
                XMLsettings.Settings settings = new XMLsettings.Settings();
                // If the path is empty or missing, the method shows a message here and prints
                // nothing.
                if (settings.GetSetting("Reports/BagLabel", "").Length > 0)
                {
                    ReportName = settings.GetSetting("Reports/BagLabel", "");
                }
                else
                {
                    MessageBox.Show("Invalid Report Location");
                    return;
                }

                // Typed set. Its tblScript table receives the query rows and is the table the
                // report binds to below.
                DataSet1 dataSet = new DataSet1();

                // needmur is computed in SQL as 'N' or 'Y' from lastmur and today's date, so the
                // report receives it as a plain column.
                string query = " SELECT `tblpmr`.`scriptid`, `tblpatients`.`fname`, `tblpatients`.`surname`, `tblpatients`.`title`,\r\n                                    `tblpatients`.`houseno`, `tblpatients`.`address1`, `tblpatients`.`address2`, `tblpatients`.`address3`,\r\n                                    `tblpatients`.`address4`, `tblpatients`.`postcode`, `tblpatients`.`number`, `tblpatients`.`mobileno`,\r\n                                    `tblpatients`.`email`, `tblpatients`.`consent`, `tblpatients`.`lastmur`,\r\n                                    IF(`lastmur` BETWEEN DATE_SUB(DATE(NOW()), INTERVAL '12' MONTH) AND DATE(NOW())=1,'N','Y') AS `needmur`\r\n                                    FROM `tblpmr`\r\n                                    INNER JOIN `tblpatients` ON `tblpmr`.`number` = `tblpatients`.`number`\r\n                                    WHERE scriptid = @scriptid";

                try
                {
                    using (MySqlConnection MyCon = new MySqlConnection(DBsettings.MySQLConnectString))
                    {
                        MySqlDataAdapter adapter = new MySqlDataAdapter(query, MyCon);
                        adapter.SelectCommand.Parameters.AddWithValue("@scriptid", scriptID);
                        // Fill opens and closes the connection itself. A failure here returns
                        // before any report is created.
                        adapter.Fill(dataSet.Tables["tblScript"]);
                    }
                }
                catch (Exception ex)
                {

                    MessageBox.Show("Error connecting to MySQL server to obtain bag label information\n Error:" + ex.Message);
                    return;
                }

                ReportDocument cryRpt = new ReportDocument();

                try
                {
                    // A load or binding failure is only shown. The method still sets the print
                    // options and prints.
                    cryRpt.Load(ReportName);
                    cryRpt.Database.Tables["tblScript"].SetDataSource(dataSet);

                }
                catch (Exception error)
                {
                    MessageBox.Show(error.ToString());
                }
                // Any value other than exactly "Portrait", including a missing one, gives
                // Landscape.
                if (settings.GetSetting("Printing/BagLabel/Orientation", "") == "Portrait")
                {
                    cryRpt.PrintOptions.PaperOrientation = PaperOrientation.Portrait;
                }
                else
                {
                    cryRpt.PrintOptions.PaperOrientation = PaperOrientation.Landscape;
                }

                try
                {
                    cryRpt.PrintOptions.PrinterName = settings.GetSetting("Printing/BagLabel/Printer", "");
                    System.Drawing.Printing.PrintDocument FormPrint = new System.Drawing.Printing.PrintDocument();
                    FormPrint.PrinterSettings.PrinterName = settings.GetSetting("Printing/BagLabel/Printer", "");
                    // The stored integer is cast straight to the PaperSize enum, so it must hold
                    // that enum's raw value. The default is 0.
                    cryRpt.PrintOptions.PaperSize = (PaperSize)settings.GetSetting("Printing/BagLabel/PaperRawKind", 0);

                    // Copies default to 1 and collation is off. FromPage and ToPage both default
                    // to 0.
                    cryRpt.PrintToPrinter(settings.GetSetting("Printing/BagLabel/Copies", 1), false, settings.GetSetting("Printing/BagLabel/FromPage", 0), settings.GetSetting("Printing/BagLabel/ToPage", 0));
                    // The setting holds hex escapes separated by backslashes. For example,
                    // "\x41\x42" splits into "", "x41" and "x42". The empty piece is skipped. Each
                    // three-character piece loses its first character and is parsed as hex, so
                    // 0x41 and 0x42 are appended in that order.
                    string cutCode = settings.GetSetting("Printing/BagLabel/CutCode", "\\x1B\\x64\\x30");
                    string[] actCode = cutCode.Split('\\');
                    string pCut = "";
                    foreach (string Code in actCode)
                    {
                        // Pieces of any other length are ignored. A three-character piece with a
                        // non-hex digit throws after the report has already printed, and that
                        // skips the send below.
                        if (Code.Length == 3)
                        {
                            string hexcode = Code.Remove(0, 1);
                            int value = Int32.Parse(hexcode, System.Globalization.NumberStyles.HexNumber);
                            pCut += (char)value;
                        }
                    }

                    // The string is sent only when the stored setting is non-blank. When the
                    // setting is missing, the default above is parsed but never sent.
                    if (settings.GetSetting("Printing/BagLabel/CutCode", "").Trim().Length != 0)
                    {
                        RawPrint.PrintThroughDriver.SendStringToPrinter(settings.GetSetting("Printing/BagLabel/Printer", ""), pCut);
                    }
                }
                catch (Exception error)
                {
                    MessageBox.Show(error.ToString());
                }
                // Reached after the inner catches. An exception caught only by the outer handler
                // skips this call.
                cryRpt.Dispose();
            }
            catch (Exception error)
            {
                // Catches failures outside the inner blocks, such as errors while reading
                // settings.
                MessageBox.Show("General Error: " + error.ToString());
            }
        }

        /// <summary>
        /// Follows the same flow as printLabel for the Reports/IDLabel report, keyed by patient
        /// number.
        /// </summary>
        public static void printPatient(string patientID)
        {
            string ReportName = "";
            try
            {

                XMLsettings.Settings settings = new XMLsettings.Settings();
                if (settings.GetSetting("Reports/IDLabel", "").Length > 0)
                {
                    ReportName = settings.GetSetting("Reports/IDLabel", "");
                }
                else
                {
                    MessageBox.Show("Invalid Report Location");
                    return;
                }

                // Untyped set. The table name here must match the name passed to Fill below.
                DataSet dataSet = new DataSet();
                dataSet.Tables.Add("tblPatients");
                // Declaring number in advance fixes it as a string column. Fill adds the other
                // selected columns with their database types.
                dataSet.Tables["tblPatients"].Columns.Add("number", System.Type.GetType("System.String"));

                string query = "   SELECT fname, surname, title, houseno, address1, address2, address3, address4, postcode, number\r\n" +
                               "                                                    FROM tblpatients WHERE number = @number";

                try
                {
                    using (MySqlConnection MyCon = new MySqlConnection(DBsettings.MySQLConnectString))
                    {
                        MySqlDataAdapter adapter = new MySqlDataAdapter(query, MyCon);
                        adapter.SelectCommand.Parameters.AddWithValue("@number", patientID);
                        adapter.Fill(dataSet.Tables["tblPatients"]);
                    }
                }
                catch (Exception ex)
                {

                    MessageBox.Show("Error connecting to MySQL server to obtain id label information\n Error:" + ex.Message);
                    return;
                }

                ReportDocument cryRpt = new ReportDocument();

                try
                {
                    cryRpt.Load(ReportName);
                    // Binds by position, so the report's first table gets this data whatever its
                    // name is.
                    cryRpt.Database.Tables[0].SetDataSource(dataSet);
                }
                catch (Exception error)
                {
                    MessageBox.Show(error.ToString());
                }

                if (settings.GetSetting("Printing/IDLabel/Orientation", "") == "Portrait")
                {
                    cryRpt.PrintOptions.PaperOrientation = PaperOrientation.Portrait;
                }
                else
                {
                    cryRpt.PrintOptions.PaperOrientation = PaperOrientation.Landscape;
                }
                try
                {
                    cryRpt.PrintOptions.PrinterName = settings.GetSetting("Printing/IDLabel/Printer", "");
                    System.Drawing.Printing.PrintDocument FormPrint = new System.Drawing.Printing.PrintDocument();
                    FormPrint.PrinterSettings.PrinterName = settings.GetSetting("Printing/IDLabel/Printer", "");
                    cryRpt.PrintOptions.PaperSize = (PaperSize)settings.GetSetting("Printing/IDLabel/PaperRawKind", 0);

                    cryRpt.PrintToPrinter(settings.GetSetting("Printing/IDLabel/Copies", 1), false, settings.GetSetting("Printing/IDLabel/FromPage", 0), settings.GetSetting("Printing/IDLabel/ToPage", 0));
                    // Parsed and sent by the same rules as the bag label cut code, using the
                    // IDLabel keys and printer.
                    string cutCode = settings.GetSetting("Printing/IDLabel/CutCode", "\\x1B\\x64\\x30");
                    string[] actCode = cutCode.Split('\\');
                    string pCut = "";
                    foreach (string Code in actCode)
                    {
                        if (Code.Length == 3)
                        {
                            string hexcode = Code.Remove(0, 1);
                            int value = Int32.Parse(hexcode, System.Globalization.NumberStyles.HexNumber);
                            pCut += (char)value;
                        }
                    }

                    if (settings.GetSetting("Printing/IDLabel/CutCode", "").Trim().Length != 0)
                    {
                        RawPrint.PrintThroughDriver.SendStringToPrinter(settings.GetSetting("Printing/IDLabel/Printer", ""), pCut);
                    }


                }
                catch (Exception error)
                {
                    MessageBox.Show(error.ToString());
                }
                cryRpt.Dispose();

            }
            catch (Exception error)
            {
                MessageBox.Show("General Error: " + error.ToString());
            }
        }

    }
}
