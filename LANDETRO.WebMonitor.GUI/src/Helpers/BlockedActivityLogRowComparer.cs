/*
 * Orders blocked activity log rows by user, time, reason or URL, ascending or descending, as
 * chosen by the value passed to the constructor. The descending cases swap the operands instead of
 * negating the result.
 */
using System;
using System.Collections.Generic;
using LANDETRO.WebMonitor.DataFactory.Base;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public class BlockedActivityLogRowComparer : IComparer<BlockedActivityLogRow>
    {
        private BlockedSortOn sortColumn;

        public BlockedActivityLogRowComparer(LANDETRO.WebMonitor.DataFactory.Base.BlockedSortOn sortColumn)
        {
            this.sortColumn = sortColumn;
        }

        public int Compare(BlockedActivityLogRow x, BlockedActivityLogRow y)
        {
            // A null on either side makes the pair compare as equal, so null rows keep no fixed
            // position.
            if (x == null && y == null)
                return 0;
            if (x == null && y != null)
                return 0;
            if (x != null && y == null)
                return 0;

            switch (this.sortColumn)
            {
                case BlockedSortOn.SortOnUserAsc:
                    return x.UserName.CompareTo(y.UserName);

                case BlockedSortOn.SortOnUserDesc:
                    return y.UserName.CompareTo(x.UserName);

                case BlockedSortOn.SortOnTimeAsc:
                    DateTime blocked = x.DateTimeBlocked;
                    return blocked.CompareTo(y.DateTimeBlocked);

                case BlockedSortOn.SortOnTimeDesc:
                    return y.DateTimeBlocked.CompareTo(x.DateTimeBlocked);

                case BlockedSortOn.SortOnReasonAsc:
                    return x.Description.CompareTo(y.Description);

                case BlockedSortOn.SortOnReasonDesc:
                    return y.Description.CompareTo(x.Description);

                case BlockedSortOn.SortOnUrlAsc:
                    return x.Site.CompareTo(y.Site);

                case BlockedSortOn.SortOnUrlDesc:
                    return y.Site.CompareTo(x.Site);

                // Reached only for values not listed above, so SortOnUserAsc is never true here
                // and the rows sort by user name, descending.
                default:
                    if (this.sortColumn == BlockedSortOn.SortOnUserAsc)
                        return x.UserName.CompareTo(y.UserName);
                    else
                        return y.UserName.CompareTo(x.UserName);
            }
        }
    }
}
