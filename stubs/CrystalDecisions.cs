// Stand-in for the report engine: it lays out nothing. PrintToPrinter hands the raw printer
// stand-in what it was given (report, printer, orientation, paper size, copies) and every row of
// every table of the bound data set as column=value.
using System;
using System.Data;
using System.Linq;
using System.Text;
using CrystalDecisions.Shared;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class ReportDocument : IDisposable
    {
        private string fileName;
        private DataSet dataSource;
        public PrintOptions PrintOptions = new PrintOptions();
        public Database Database;

        public ReportDocument()
        {
            Database = new Database(this);
        }

        public void Load(string filename)
        {
            fileName = filename;
        }

        public void SetDataSource(DataSet dataSet)
        {
            dataSource = dataSet;
        }

        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("report={0} printer={1} orientation={2} papersize={3} copies={4}", fileName, PrintOptions.PrinterName, PrintOptions.PaperOrientation, PrintOptions.PaperSize, nCopies));
            if (dataSource != null)
                foreach (DataTable table in dataSource.Tables)
                    foreach (DataRow row in table.Rows)
                        sb.AppendLine(table.TableName + ": " + string.Join(" ", table.Columns.Cast<DataColumn>().Select(c => c.ColumnName + "=" + row[c])));
            RawPrint.PrintThroughDriver.SendStringToPrinter(PrintOptions.PrinterName, sb.ToString());
        }

        public void Dispose()
        {
        }
    }

    public class PrintOptions
    {
        public PaperOrientation PaperOrientation;
        public string PrinterName = "";
        public PaperSize PaperSize;
    }

    public class Database
    {
        public Tables Tables;

        internal Database(ReportDocument report)
        {
            Tables = new Tables(new Table(report));
        }
    }

    /// <summary>
    /// The stand-in has one data source per report, so every table index and name binds it.
    /// </summary>
    public class Tables
    {
        private Table table;

        internal Tables(Table _table)
        {
            table = _table;
        }

        public Table this[int index] { get { return table; } }
        public Table this[string name] { get { return table; } }
    }

    public class Table
    {
        private ReportDocument report;

        internal Table(ReportDocument _report)
        {
            report = _report;
        }

        public void SetDataSource(DataSet dataSet)
        {
            report.SetDataSource(dataSet);
        }
    }
}

namespace CrystalDecisions.Shared
{
    public enum PaperOrientation { Portrait, Landscape }

    public enum PaperSize { }
}
