/*
 * Orders users by UserName in either direction; a null user sorts first when ascending and last
 * when descending.
 */
using System;
using System.Collections.Generic;
using LANDETRO.WebMonitor.DataFactory.Base;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public class UserComparer : IComparer<User>
    {
        bool sortAscending;

        public UserComparer(bool sortAscending)
        {
            this.sortAscending = sortAscending;
        }

        #region IComparer<User> Members

        public int Compare(User x, User y)
        {
            if (x == null && y == null)
                return 0;
            else if (x == null && y != null)
                return sortAscending ? -1 : 1;
            else if (x != null && y == null)
                return sortAscending ? 1 : -1;
            else
                return sortAscending ? x.UserName.CompareTo(y.UserName) :
                                       y.UserName.CompareTo(x.UserName);
        }

        #endregion
    }
}
