namespace rxassist_wpf
{
    /// <summary>
    /// Data for the drop and detail sheets and the bag and patient labels; each query fills its
    /// table with the columns it selects.
    /// </summary>
    public class dropsheetDataset : System.Data.DataSet
    {
        public dropsheetDataset()
        {
            Tables.Add("tblScript");
            Tables.Add("tblHomes");
            Tables.Add("tblPatients");
        }
    }

    /// <summary>
    /// Data for the box label.
    /// </summary>
    public class boxDataset : System.Data.DataSet
    {
        public boxDataset()
        {
            Tables.Add("boxes");
        }
    }
}
