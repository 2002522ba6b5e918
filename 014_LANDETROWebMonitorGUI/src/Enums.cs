namespace LANDETRO.WebMonitor.GUI
{
    public class Enums
    {
        public Enums()
        {
        }

        #region Quarantine
        public enum QuarItem { Approve, Delete }
        #endregion

        #region GridListComparer

        /// <summary>
        /// Columns by which a grid list can be sorted, used together with SortDirection.
        /// </summary>
        public enum SortColumn { User, Ip, Time, Size, Category, Url, Status }
        public enum SortDirection { Ascending, Descending }

        #endregion
    }
}
