/*
 * Prints Crystal Reports labels and sheets from MySQL data, taking report paths, printers, paper
 * and copies from XML settings under keys named for each output. printAbstractor routes a scanned
 * barcode to the box or bag label printer. Each of the other methods reads its report path, fills
 * a typed dataset through DBsettings.MySQLConnectString, binds it to the loaded report, sets
 * orientation, printer and paper size, and prints. The bag, box and patient labels then send a
 * configured raw character sequence to the same printer. An empty report path shows a message box
 * and prints nothing; other errors are rethrown to the caller.
 */
using System;
using System.Collections.Generic;
using MySql.Data;
using MySql.Data.MySqlClient;
using System.Data;
using System.Data.SqlClient;
using CrystalDecisions.CrystalReports;
using CrystalDecisions.Shared;
using CrystalDecisions.CrystalReports.Engine;
using System.Windows.Controls;

namespace rxassist_wpf
{
    public static class print
    {
        // print label from barcode scanner
        public static void printAbstractor(string _input)
        {
            // The scanned code may carry a leading "R" reprint mark; it is removed for lookup but the
            // raw input is checked again below to decide whether to count a bag.
            string barcode = _input.ToUpper();
            // Upper-casing first means lower-case scans behave like upper-case ones for the R
            // check and for the box and script lookups.
            if (barcode.StartsWith("R")) barcode = barcode.Substring(1);

            // Box codes are tried first, so a barcode that passes both isBox and isScript prints
            // only a box label. getBox is called a second time to get the id to print.
            if (base_functions.isBox(barcode) && base_functions.getBox(barcode) != null)
            {
                printBoxLabel(base_functions.getBox(barcode));
                return;
            }

            // A code that is neither a known box nor a known script prints nothing and reports
            // nothing.
            if (base_functions.isScript(barcode))
            {
                if (base_functions.getScript(barcode) != null)
                {
                    // update bag count
                    if (!_input.ToUpper().StartsWith("R"))
                    {
                        // Only a scan without the R mark adds one to the bag count of the row
                        // matching the script id and private flag. The update runs before
                        // printing, so the count is already raised if printing then throws.
                        base_functions.runQuery(string.Format("UPDATE `scriptList` SET `bags` = `bags` + 1 WHERE `script_id` = '{0}' AND `is_private` = '{1}'", base_functions.getScript(barcode), base_functions.getPrivateString(barcode)));
                    }

                    // print script bag label
                    printBagLabel(base_functions.getScript(barcode), base_functions.getPrivateString(barcode));
                }
            }
        }
        /// <summary>
        /// Prints one bag label for a script by filling the dataset's tblScript table with patient
        /// details from tblpmr joined to tblpatients. A null script id returns without doing
        /// anything.
        /// </summary>
        public static void printBagLabel(int? scriptID, string privString)
        {
            if (scriptID == null) return;

            string Path = "";

            try
            {
                XMLsettings.Settings set = new XMLsettings.Settings();

                // An empty or absent Reports/BagLabel setting shows a message box and returns
                // before any query or printing.
                if (set.GetSetting("Reports/BagLabel", "").Length > 0)
                {
                    Path = set.GetSetting("Reports/BagLabel", "");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Error Printing Bag Label: Invalid Report Location");
                    return;
                }

                dropsheetDataset ds = new dropsheetDataset();
                // Besides address and contact fields, the query derives a Y/N needmur column from
                // lastmur.
                string squery = " SELECT `tblpmr`.`scriptid`, `tblpatients`.`fname`, `tblpatients`.`surname`, `tblpatients`.`title`,\r\n                                    `tblpatients`.`houseno`, `tblpatients`.`address1`, `tblpatients`.`address2`, `tblpatients`.`address3`,\r\n                                    `tblpatients`.`address4`, `tblpatients`.`postcode`, `tblpatients`.`number`, `tblpatients`.`mobileno`,\r\n                                    `tblpatients`.`email`, `tblpatients`.`consent`, `tblpatients`.`lastmur`,\r\n                                    IF(`lastmur` BETWEEN DATE_SUB(DATE(NOW()), INTERVAL '12' MONTH) AND DATE(NOW())=1,'N','Y') AS `needmur`\r\n                                    FROM `tblpmr`\r\n                                    INNER JOIN `tblpatients` ON `tblpmr`.`number` = `tblpatients`.`number`\r\n                                    WHERE scriptid = '{0}'";
                squery = string.Format(squery, scriptID);
                try
                {
                    using (MySqlConnection sConnection = new MySqlConnection(DBsettings.MySQLConnectString))
                    {
                        MySqlDataAdapter sAdapter = new MySqlDataAdapter(squery, sConnection);
                        sAdapter.Fill(ds.Tables["tblScript"]);
                    }

                }
                catch (System.Exception)
                {
                    // The catch blocks in these methods only rethrow, which keeps the original
                    // stack trace, so database and report errors reach the caller unchanged.
                    throw;
                }

                using (ReportDocument report = new ReportDocument())
                {
                    try
                    {
                        report.Load(Path);
                        // Binds the whole dataset to the report's first table.
                        report.Database.Tables[0].SetDataSource(ds);
                    }
                    catch (System.Exception)
                    {
                        throw;
                    }

                    // Only the exact text Portrait selects portrait; any other value, including an
                    // absent one, prints landscape.
                    if (set.GetSetting("Printing/BagLabel/Orientation", "") == "Portrait")
                    {
                        report.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Portrait;
                    }
                    else
                    {
                        report.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Landscape;
                    }
                    try
                    {
                        report.PrintOptions.PrinterName = set.GetSetting("Printing/BagLabel/Printer", "");

                        System.Drawing.Printing.PrintDocument rxpd = new System.Drawing.Printing.PrintDocument();
                        rxpd.PrinterSettings.PrinterName = set.GetSetting("Printing/BagLabel/Printer", "");

                        // The setting is read as an integer paper kind, defaulting to 0, and cast
                        // to the Crystal PaperSize enum.
                        report.PrintOptions.PaperSize = (PaperSize)set.GetSetting("Printing/BagLabel/PaperRawKind", 0);

                        // Copies default to one and are printed uncollated; FromPage and ToPage
                        // default to 0.
                        report.PrintToPrinter(set.GetSetting("Printing/BagLabel/Copies", 1), false, set.GetSetting("Printing/BagLabel/FromPage", 0), set.GetSetting("Printing/BagLabel/ToPage", 0));

                        string cutCodeRaw = set.GetSetting("Printing/BagLabel/CutCode", "\\x1B\\x64\\x30");
                        // The cut code is stored as text of backslash-separated hex escapes.
                        // Example: "\x41\x42" splits into "", "x41" and "x42". The empty piece is
                        // skipped, and each three-character piece drops its first character and
                        // turns its two hex digits into one character, giving 0x41 then 0x42.
                        // Pieces of any other length are dropped, and non-hex digits make
                        // int.Parse throw.
                        string[] cutCode = cutCodeRaw.Split('\\');
                        string cutCodeCombined = "";

                        for (int i = 0; i < cutCode.Length; i++)
                        {
                            if (cutCode[i].Length == 3)
                            {
                                string temp = cutCode[i].Remove(0, 1);
                                int value = int.Parse(temp, System.Globalization.NumberStyles.HexNumber);
                                cutCodeCombined += (char)value;
                            }
                        }
                        // This check reads the setting with an empty default, so when CutCode is
                        // absent the built-in default is parsed but never sent. Only non-blank
                        // setting text sends the sequence, as raw text to the same printer after
                        // the report.
                        if (set.GetSetting("Printing/BagLabel/CutCode", "").Trim().Length > 0)
                        {
                            RawPrint.PrintThroughDriver.SendStringToPrinter(set.GetSetting("Printing/BagLabel/Printer", ""), cutCodeCombined);
                        }
                    }
                    catch (System.Exception) { throw; }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Prints a box label in the same way as printBagLabel, using the BoxLabel settings and the
        /// boxList row for the id. A null id returns without doing anything.
        /// </summary>
        public static void printBoxLabel(int? boxID)
        {
            if (boxID == null) return;

            string Path = "";

            try
            {
                XMLsettings.Settings set = new XMLsettings.Settings();

                if (set.GetSetting("Reports/BoxLabel", "").Length > 0)
                {
                    Path = set.GetSetting("Reports/BoxLabel", "");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Invalid Report Location");
                    return;
                }

                // boxid is returned under the name id, and label_text is the only other column.
                string squery = string.Format("SELECT `boxid` AS `id`, `label_text` FROM `boxList` WHERE `boxid` = '{0}'", boxID);

                boxDataset ds = new boxDataset();

                using (MySqlConnection sConnection = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    MySqlDataAdapter sAdapter = new MySqlDataAdapter(squery, sConnection);
                    // This fill has no inner try of its own; its errors still reach the caller
                    // through the outer catch, which only rethrows.
                    sAdapter.Fill(ds.Tables["boxes"]);
                }

                using (ReportDocument report = new ReportDocument())
                {
                    try
                    {
                        report.Load(Path);
                        report.Database.Tables[0].SetDataSource(ds);
                    }
                    catch (System.Exception)
                    {
                        throw;
                    }

                    if (set.GetSetting("Printing/BoxLabel/Orientation", "") == "Portrait")
                    {
                        report.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Portrait;
                    }
                    else
                    {
                        report.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Landscape;
                    }
                    try
                    {
                        report.PrintOptions.PrinterName = set.GetSetting("Printing/BoxLabel/Printer", "");

                        System.Drawing.Printing.PrintDocument rxpd = new System.Drawing.Printing.PrintDocument();
                        rxpd.PrinterSettings.PrinterName = set.GetSetting("Printing/BoxLabel/Printer", "");

                        report.PrintOptions.PaperSize = (PaperSize)set.GetSetting("Printing/BoxLabel/PaperRawKind", 0);

                        report.PrintToPrinter(set.GetSetting("Printing/BoxLabel/Copies", 1), false, set.GetSetting("Printing/BoxLabel/FromPage", 0), set.GetSetting("Printing/BoxLabel/ToPage", 0));

                        // Same parsing, and the same rule for sending only a non-blank setting, as
                        // in printBagLabel, under the BoxLabel keys.
                        string cutCodeRaw = set.GetSetting("Printing/BoxLabel/CutCode", "\\x1B\\x64\\x30");
                        string[] cutCode = cutCodeRaw.Split('\\');
                        string cutCodeCombined = "";

                        for (int i = 0; i < cutCode.Length; i++)
                        {
                            if (cutCode[i].Length == 3)
                            {
                                string temp = cutCode[i].Remove(0, 1);
                                int value = int.Parse(temp, System.Globalization.NumberStyles.HexNumber);
                                cutCodeCombined += (char)value;
                            }
                        }
                        if (set.GetSetting("Printing/BoxLabel/CutCode", "").Trim().Length > 0)
                        {
                            RawPrint.PrintThroughDriver.SendStringToPrinter(set.GetSetting("Printing/BoxLabel/Printer", ""), cutCodeCombined);
                        }
                    }
                    catch (System.Exception) { throw; }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Prints a drop sheet from the queries the report object supplies: queryScripts fills
        /// tblScript and queryHomes fills tblHomes, both in one dataset. Unlike the label methods
        /// it sends no cut code.
        /// </summary>
        public static void printDropSheet(report rpt)
        {
            string Path = "";

            XMLsettings.Settings set = new XMLsettings.Settings();

            if (set.GetSetting("Reports/Dropsheet", "").Length > 0)
            {
                Path = set.GetSetting("Reports/Dropsheet", "");
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Invalid Report Location");
                return;
            }

            dropsheetDataset ds = new dropsheetDataset();

            using (MySqlConnection sConnection = new MySqlConnection(DBsettings.MySQLConnectString))
            {
                MySqlDataAdapter sAdapter = new MySqlDataAdapter(rpt.queryScripts, sConnection);
                // This fill sits outside the try, but errors from either fill propagate to the
                // caller, because that catch only rethrows.
                sAdapter.Fill(ds.Tables["tblScript"]);
            }
            try
            {
                using (MySqlConnection hConnection = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    MySqlDataAdapter hAdapter = new MySqlDataAdapter(rpt.queryHomes, hConnection);
                    hAdapter.Fill(ds.Tables["tblHomes"]);
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            if (rpt.includesPublic)
            {
                // When the report includes public scripts, a home row with hnumber 0 and the name
                // Public is added after the queried homes.
                DataRow prow = ds.Tables["tblHomes"].NewRow();
                prow["hnumber"] = 0;
                prow["name"] = "Public";
                ds.Tables["tblHomes"].Rows.Add(prow);
            }

            using (ReportDocument report = new ReportDocument())
            {
                report.Load(Path);
                // SetDataSource on the report itself is given the whole dataset, whereas the label
                // methods bind it through the first table only.
                report.SetDataSource(ds);

                if (set.GetSetting("Printing/Dropsheet/Orientation", "") == "Portrait")
                {
                    report.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Portrait;
                }
                else
                {
                    report.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Landscape;
                }

                report.PrintOptions.PrinterName = set.GetSetting("Printing/Dropsheet/Printer", "");

                using (System.Drawing.Printing.PrintDocument rxpd = new System.Drawing.Printing.PrintDocument())
                {
                    rxpd.PrinterSettings.PrinterName = set.GetSetting("Printing/Dropsheet/Printer", "");
                    report.PrintOptions.PaperSize = (PaperSize)set.GetSetting("Printing/Dropsheet/PaperRawKind", 0);
                    // Printer, paper kind, copies and page range come from the Printing/Dropsheet
                    // keys, with the same defaults as the labels.
                    report.PrintToPrinter(set.GetSetting("Printing/Dropsheet/Copies", 1), false, set.GetSetting("Printing/Dropsheet/FromPage", 0), set.GetSetting("Printing/Dropsheet/ToPage", 0));
                }
            }
        }
        /// <summary>
        /// Follows printDropSheet step for step, but uses the Reports/Detailsheet path and the
        /// Printing/Detailsheet keys.
        /// </summary>
        public static void printDetailSheet(report rpt)
        {
            string Path = "";

            XMLsettings.Settings set = new XMLsettings.Settings();

            if (set.GetSetting("Reports/Detailsheet", "").Length > 0)
            {
                Path = set.GetSetting("Reports/Detailsheet", "");
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("Invalid Report Location");
                return;
            }

            dropsheetDataset ds = new dropsheetDataset();

            using (MySqlConnection sConnection = new MySqlConnection(DBsettings.MySQLConnectString))
            {
                MySqlDataAdapter sAdapter = new MySqlDataAdapter(rpt.queryScripts, sConnection);
                sAdapter.Fill(ds.Tables["tblScript"]);
            }
            try
            {
                using (MySqlConnection hConnection = new MySqlConnection(DBsettings.MySQLConnectString))
                {
                    MySqlDataAdapter hAdapter = new MySqlDataAdapter(rpt.queryHomes, hConnection);
                    hAdapter.Fill(ds.Tables["tblHomes"]);
                }
            }
            catch (System.Exception)
            {
                throw;
            }

            if (rpt.includesPublic)
            {
                // Adds the same Public home row with hnumber 0 as the drop sheet does.
                DataRow prow = ds.Tables["tblHomes"].NewRow();
                prow["hnumber"] = 0;
                prow["name"] = "Public";
                ds.Tables["tblHomes"].Rows.Add(prow);
            }

            using (ReportDocument report = new ReportDocument())
            {
                report.Load(Path);
                report.SetDataSource(ds);

                if (set.GetSetting("Printing/Detailsheet/Orientation", "") == "Portrait")
                {
                    report.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Portrait;
                }
                else
                {
                    report.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Landscape;
                }

                report.PrintOptions.PrinterName = set.GetSetting("Printing/Detailsheet/Printer", "");

                using (System.Drawing.Printing.PrintDocument rxpd = new System.Drawing.Printing.PrintDocument())
                {
                    rxpd.PrinterSettings.PrinterName = set.GetSetting("Printing/Detailsheet/Printer", "");
                    report.PrintOptions.PaperSize = (PaperSize)set.GetSetting("Printing/Detailsheet/PaperRawKind", 0);
                    report.PrintToPrinter(set.GetSetting("Printing/Detailsheet/Copies", 1), false, set.GetSetting("Printing/Detailsheet/FromPage", 0), set.GetSetting("Printing/Detailsheet/ToPage", 0));
                }
            }
        }
        /// <summary>
        /// Prints an ID label for one patient by filling the dataset's tblPatients table from
        /// tblpatients. It then sends the IDLabel cut code under the same rule as the other labels.
        /// </summary>
        public static void printPatient(string patientID)
        {
            string Path = "";

            try
            {
                XMLsettings.Settings set = new XMLsettings.Settings();

                if (set.GetSetting("Reports/IDLabel", "").Length > 0)
                {
                    Path = set.GetSetting("Reports/IDLabel", "");
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("Invalid Report Location");
                    return;
                }

                dropsheetDataset ds = new dropsheetDataset();
                string squery = @"   SELECT fname, surname, title, houseno, address1, address2, address3, address4, postcode, number
                                                    FROM tblpatients WHERE number = @number";
                try
                {
                    using (MySqlConnection sConnection = new MySqlConnection(DBsettings.MySQLConnectString))
                    {
                        MySqlDataAdapter sAdapter = new MySqlDataAdapter(squery, sConnection);
                        // The patient number is bound as a parameter, and a null id is sent as an
                        // empty string, so the fill then matches only rows whose number is empty.
                        sAdapter.SelectCommand.Parameters.AddWithValue("@number", patientID ?? "");
                        sAdapter.Fill(ds.Tables["tblPatients"]);
                    }

                }
                catch (System.Exception)
                {
                    throw;
                }

                using (ReportDocument report = new ReportDocument())
                {
                    try
                    {
                        report.Load(Path);
                        // Binds the dataset to the report's first table, as the other labels do.
                        report.Database.Tables[0].SetDataSource(ds);
                    }
                    catch (System.Exception)
                    {
                        throw;
                    }

                    if (set.GetSetting("Printing/IDLabel/Orientation", "") == "Portrait")
                    {
                        report.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Portrait;
                    }
                    else
                    {
                        report.PrintOptions.PaperOrientation = CrystalDecisions.Shared.PaperOrientation.Landscape;
                    }
                    try
                    {
                        report.PrintOptions.PrinterName = set.GetSetting("Printing/IDLabel/Printer", "");

                        System.Drawing.Printing.PrintDocument rxpd = new System.Drawing.Printing.PrintDocument();
                        rxpd.PrinterSettings.PrinterName = set.GetSetting("Printing/IDLabel/Printer", "");

                        report.PrintOptions.PaperSize = (PaperSize)set.GetSetting("Printing/IDLabel/PaperRawKind", 0);

                        report.PrintToPrinter(set.GetSetting("Printing/IDLabel/Copies", 1), false, set.GetSetting("Printing/IDLabel/FromPage", 0), set.GetSetting("Printing/IDLabel/ToPage", 0));

                        string cutCodeRaw = set.GetSetting("Printing/IDLabel/CutCode", "\\x1B\\x64\\x30");
                        string[] cutCode = cutCodeRaw.Split('\\');
                        string cutCodeCombined = "";

                        for (int i = 0; i < cutCode.Length; i++)
                        {
                            if (cutCode[i].Length == 3)
                            {
                                string temp = cutCode[i].Remove(0, 1);
                                int value = int.Parse(temp, System.Globalization.NumberStyles.HexNumber);
                                cutCodeCombined += (char)value;
                            }
                        }
                        // As with the other labels, the sequence is sent only when the CutCode
                        // setting itself is non-blank.
                        if (set.GetSetting("Printing/IDLabel/CutCode", "").Trim().Length > 0)
                        {
                            RawPrint.PrintThroughDriver.SendStringToPrinter(set.GetSetting("Printing/IDLabel/Printer", ""), cutCodeCombined);
                        }
                    }
                    catch (System.Exception) { throw; }
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }
}
