#pragma warning disable 1591

namespace rxpoller {
    
    
    public class DataSet1 : System.Data.DataSet {
        
        public DataSet1() {
            Tables.Add("tblScript");
        }
    }
}

#pragma warning restore 1591
