/*
 * Shows the scripts of one of nine bins, narrowed by the age lists and home checkboxes, and lets
 * scans move scripts between bins or print labels. Settings load first, then a filtering object
 * and a bins object are built over the named controls, and choosing bin 0 starts the first load.
 * refresh reloads the homes from filter and then the scripts, whose query from filter.buildQuery
 * takes its bin condition from binCondition. Every scan and every modal dialog ends in refresh,
 * while filter changes reload only the scripts. The print buttons fill the same bin condition,
 * plus the bin's label, into filter's print query.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using MySql.Data.MySqlClient;

namespace rxassist_wpf
{
    /// <summary>
    /// The nine bins, the filters and the script list of the current bin, the scan boxes, and the
    /// print and manage buttons.
    /// </summary>
    public partial class MainWindow : Window
    {
        private bins bins;
        private filtering filter;

        public MainWindow()
        {
            base_functions.loadSettings();
            InitializeComponent();

            lstAge.SelectedIndex = 6;
            lstAgeInBin.SelectedIndex = 6;
            filter = new filtering(lstAge, lstAgeInBin);
            bins = new bins(btnPending, bdrPending, btnScheduled, bdrScheduled, btnDispatch, bdrDispatch, btnDelivered, bdrDelivered, btnNotDelivered, bdrNotDelivered, btnLabelled, bdrLabelled, btnDispensed, bdrDispensed, btnCollected, bdrCollected, btnNotCollected, bdrNotCollected, txtBinName, txtCurrentAction);
            // Attached before changeBin(0), so a binChanged raised by that call already reaches
            // refresh.
            bins.binChanged += bins_binChanged;
            bins.changeBin(0);

            // Wired once the filter and the bins exist; the start values above need no query.
            lstAge.SelectionChanged += lstAge_SelectionChanged;
            lstAgeInBin.SelectionChanged += lstAge_SelectionChanged;
        }

        /// <summary>
        /// What follows `binid` IN in the script queries, as homeFilter builds it: Pending and
        /// Scheduled are both bin 0, told apart by the scheduled date.
        /// </summary>
        private string binCondition()
        {
            // Example: binid 4 gives "(4)", so the query reads `binid` IN (4); ids 0 and 1 both
            // read IN (0) and differ only in the scheduled-date test.
            if (bins.binid == 0) return "(0) AND `scriptList`.`scheduled_date` IS NULL";
            if (bins.binid == 1) return "(0) AND `scriptList`.`scheduled_date` IS NOT NULL";
            return "(" + bins.binid + ")";
        }

        private void bins_binChanged(BinChangedEventArgs e)
        {
            refresh();
        }

        /// <summary>
        /// Reloads the homes of the current bin, then the script list.
        /// </summary>
        private void refresh()
        {
            // The list lets go of its old view first, so it holds no view of filter.homes while
            // homeFilter runs; the new DefaultView is bound afterwards.
            icHomes.ItemsSource = null;
            filter.homeFilter(bins.binid);
            icHomes.ItemsSource = filter.homes.DefaultView;
            refreshScripts();
        }

        private void refreshScripts()
        {
            // A new table on each call, so rows of the last bin never mix in; Fill opens and
            // closes the connection itself, and the using block disposes it.
            DataTable scripts = new DataTable();
            using (MySqlConnection conn = new MySqlConnection(DBsettings.MySQLConnectString))
            {
                // string.Format puts binCondition into the {0} of the query, so any literal brace
                // in that query would have to be doubled.
                new MySqlDataAdapter(string.Format(filter.buildQuery(), binCondition()), conn).Fill(scripts);
            }
            dgScripts.ItemsSource = scripts.DefaultView;
            txtFilter.Text = filter.buildFilterlist();
        }

        private void btnBin_Click(object sender, RoutedEventArgs e)
        {
            // All nine bin buttons share this handler; the button is matched by reference, and a
            // sender found in no bin changes nothing.
            foreach (bin b in bins.index)
            {
                if (b.button == sender) bins.changeBin(b.id);
            }
        }

        private void lstAge_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Shared by both age lists; only the scripts reload, and the homes stay as they are.
            refreshScripts();
        }

        private void chkHome_Click(object sender, RoutedEventArgs e)
        {
            filter.update();
            refreshScripts();
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            filter.resetFilter();
            refreshScripts();
        }

        private void dgScripts_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            // Only DateTime columns get the converter; the cast assumes the generated column is
            // bound through a Binding, and other types keep the grid's own display.
            if (e.PropertyType == typeof(DateTime))
            {
                ((Binding)((DataGridBoundColumn)e.Column).Binding).Converter = new DateTimeConverter();
            }
        }

        private void txtScan_KeyUp(object sender, KeyEventArgs e)
        {
            // Only Return acts: the scan is moved into the current bin, the box is cleared for the
            // next scan, and the whole view reloads because the move changes what this bin holds.
            if (e.Key == Key.Return)
            {
                base_functions.setBin(txtScan.Text, bins.binid);
                txtScan.Clear();
                refresh();
            }
        }

        private void txtLabelScan_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // getID gives a number only for a patient ID scan, as AI90001 gives 90001 in the
                // tests; anything else goes to printAbstractor, which can change bag counts, hence
                // the refresh.
                int? patient = base_functions.getID(txtLabelScan.Text);
                if (patient != null)
                {
                    print.printPatient(patient.ToString());
                }
                else
                {
                    print.printAbstractor(txtLabelScan.Text);
                }
                txtLabelScan.Clear();
                refresh();
            }
        }

        /// <summary>
        /// The report of what is filtered, for the current bin and under its name.
        /// </summary>
        private report buildReport(report.reportType type)
        {
            // The print query takes two placeholders: {0} gets the same condition as the screen
            // query and {1} the bin label, so bin 4 fills in "(4)" and getBinLabel(4).
            report rpt = filter.buildPrintQuery();
            rpt.queryScripts = string.Format(rpt.queryScripts, binCondition(), bins.getBinLabel(bins.binid));
            rpt.type = type;
            return rpt;
        }

        private void btnDropSheet_Click(object sender, RoutedEventArgs e)
        {
            print.printDropSheet(buildReport(report.reportType.dropsheet));
        }

        private void btnDetailSheet_Click(object sender, RoutedEventArgs e)
        {
            print.printDetailSheet(buildReport(report.reportType.detail));
        }

        private void btnManageBoxes_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, so refresh sees the changes made in it.
            new ManageBoxes().ShowDialog();
            refresh();
        }

        private void btnManageBatches_Click(object sender, RoutedEventArgs e)
        {
            new ManageBatches().ShowDialog();
            refresh();
        }
    }
}
