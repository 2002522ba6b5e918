/*
 * Orders blocked users by user name in the direction set at construction, placing null entries
 * first when ascending and last when descending.
 */
using System;
using System.Collections.Generic;
using LANDETRO.WebMonitor.DataFactory.Base;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public class BlockedUserComparer : IComparer<BlockedUser>
    {
        bool sortAscending;

        public BlockedUserComparer( bool sortAscending)
        {
            this.sortAscending = sortAscending;
        }

        #region IComparer<BlockedUser> Members

        public int Compare(BlockedUser x, BlockedUser y)
        {
            if (x == null && y == null)
                return 0;

            // For example, sorting ascending with x null and y present returns -1, so the null
            // sorts before y.
            if (x == null && y != null)
            {
                if (this.sortAscending == false)
                    return 1;

                return -1;
            }

            if (x != null && y == null)
            {
                if (this.sortAscending == false)
                    return -1;

                return 1;
            }

            if (this.sortAscending == false)
                return y.UserName.CompareTo(x.UserName);
            return x.UserName.CompareTo(y.UserName);
        }

        #endregion
    }
}
