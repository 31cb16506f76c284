#pragma warning disable 1591

namespace rxpoller.DataSet1TableAdapters {
    
    
    public class DataSet1 {
        
        public DataSet1() {
        }
    }
}

#pragma warning restore 1591
