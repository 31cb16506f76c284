/*
 * Starts the WPF application as a single instance and supplies a mouse handler that selects a
 * DataGrid cell, or its row, on the first click. Main asks SingleInstance<App> to become the first
 * instance under the Unique key. Only then does it call exceptional.handlers.addHandler, build and
 * run the App, and call Cleanup once Run returns. A launch that fails that check shows a message
 * box and exits without creating an App.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using Microsoft.Shell;
using MySql.Data.MySqlClient;
using rxassist_wpf.Properties;

namespace rxassist_wpf
{
    // Interaction logic for App.xaml
    public partial class App : Application, ISingleInstanceApp
    {
        private const string Unique = "{0DE4EE68-385B-41f9-87C7-0DE051969769}";

        [STAThread]
        public static void Main()
        {

            if (SingleInstance<App>.InitializeAsFirstInstance(Unique))
            {
                exceptional.handlers.addHandler();
                var application = new App();

                application.InitializeComponent();
                application.Run();

                // Allow single instance code to perform cleanup operations
                SingleInstance<App>.Cleanup();              
            } else {
                MessageBox.Show("Application already running");
            }
            

        }

        #region ISingleInstanceApp Members

        /// <summary>
        /// Ignores the arguments it is given and always returns true.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            
            return true;
        }

        #endregion

        
        /// <summary>
        /// Runs before the grid's own click handling and does not set e.Handled, so that handling
        /// still follows. Cells already in edit mode are left alone. Otherwise the cell gets focus
        /// and is selected, or, when the grid uses FullRow selection, its containing row is
        /// selected instead.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var dataGridCell = sender as DataGridCell;
            if (dataGridCell != null && !dataGridCell.IsEditing)
            {
                if (!dataGridCell.IsFocused)
                {
                    dataGridCell.Focus();
                }
                var dataGrid = FindVisualParent<DataGrid>(dataGridCell);
                if (dataGrid != null)
                {
                    if (dataGrid.SelectionUnit != DataGridSelectionUnit.FullRow)
                    {
                        if (!dataGridCell.IsSelected)
                            dataGridCell.IsSelected = true;
                    }
                    else
                    {
                        var dataGridRow = FindVisualParent<DataGridRow>(dataGridCell);
                        if (dataGridRow != null && !dataGridRow.IsSelected)
                        {
                            dataGridRow.IsSelected = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The walk starts at element itself, so a DataGridCell asked for a DataGridCell returns
        /// itself. Each step uses VisualTreeHelper.GetParent, and null comes back once a parent is
        /// missing or is not a UIElement.
        /// </summary>
        static T FindVisualParent<T>(UIElement element) where T : UIElement
        {
            UIElement parent = element; 
            while (parent != null)
            {
                var correctlyTyped = parent as T;
                if (correctlyTyped != null)
                {
                    return correctlyTyped;
                }

                parent = VisualTreeHelper.GetParent(parent) as UIElement; 
            }
            return null;
        }
    }
}
