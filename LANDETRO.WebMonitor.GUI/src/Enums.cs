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
        public enum SortDirection { Ascending, Descending, Asc = Ascending, asc = Ascending }

        #endregion

        #region wmlh.dll GetState

        /// <summary>
        /// GetState ids (PL_) and the component states (ST_) that close the page, as the numeric
        /// calls of the other rule pages use them.
        /// </summary>
        public enum Monitor { PL_LICENSE = 1, PL_CORE = 3, ST_RECORD_SESSION = 3, ST_NOT_EXIST = 4 }
        public enum eLicensingState { LICENSING_UNINSTALLED = 0 }

        #endregion
    }
}
