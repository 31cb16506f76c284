// Stand-in for the raw printer driver: instead of a printer, the text is appended to
// printed/<printer>.txt in the program's folder (printed/default.txt for an empty printer name).
using System;
using System.IO;

namespace RawPrint
{
    public class PrintThroughDriver
    {
        public static void SendStringToPrinter(string szPrinterName, string szString)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "printed");
            Directory.CreateDirectory(folder);
            File.AppendAllText(Path.Combine(folder, (szPrinterName == "" ? "default" : szPrinterName) + ".txt"), szString);
        }
    }
}
