/*
 * Serializable name-and-count pair used as one slice in the top-category chart lists, with both
 * values behind plain get-and-set properties.
 */
using System;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class PieChartObj
    {
        private string nameValue;
        private long countValue;

        public string NameValue
        {
            get
            {
                return nameValue;
            }

            set
            {
                nameValue = value;
            }
        }

        public long CountValue
        {
            get
            {
                return countValue;
            }

            set
            {
                countValue = value;
            }
        }
    }
}
