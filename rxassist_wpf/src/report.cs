/*
 * Holds the settings for one report: its script and home query texts, its detail or dropsheet
 * type, and a public-inclusion flag.
 */
using System.Windows;
using System.Data.Common;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using MySql.Data.MySqlClient;

namespace rxassist_wpf
{
    public class report
    {
        public string queryScripts;
        public string queryHomes;
        public reportType type;
        public bool includesPublic;

        public enum reportType { detail, dropsheet };

        public report()
        {

        }
    }
}
