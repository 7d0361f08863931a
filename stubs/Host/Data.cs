// Stand-in for the host program's data layer: STATION records (a bin's stock figures) kept in memory,
// filled by the host part and read back by bin.
using System.Collections.Generic;

namespace ValviVik.ATR.Data
{
    public class STATION
    {
        public string CribBin { get; set; }
        public int EffectiveDefaultQty { get; set; }
        public int? BinQuantity { get; set; }
        public int? BinCapacity { get; set; }
    }
}

namespace Csla.WORMapper
{
    public class WORMapperBusinessBase<T> where T : class
    {
        private static readonly Dictionary<object, T> _records = new Dictionary<object, T>();

        public static void Put(object id, T record)
        {
            _records[id] = record;
        }

        /// <summary>The record kept under id, or null.</summary>
        public static T Get(object id)
        {
            T record;
            return _records.TryGetValue(id, out record) ? record : null;
        }
    }
}
