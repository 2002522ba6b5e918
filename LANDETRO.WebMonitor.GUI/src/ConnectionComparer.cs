/*
 * Orders ConnectionData items by their Order field for non-generic sorts. The order is ascending
 * only for SortDirection.asc and descending for any other value. Nulls come first when ascending
 * and last otherwise.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// This class performs custom sorting
    /// </summary>
    public class ConnectionComparer : IComparer
    {
        private Enums.SortDirection m_direction;

        public ConnectionComparer(Enums.SortDirection sortDirection)
        {
            m_direction = sortDirection;
        }

        int IComparer.Compare(Object x, Object y)
        {
            // Throws InvalidCastException if the list holds anything other than ConnectionData.
            ConnectionData c1 = (ConnectionData)x;
            ConnectionData c2 = (ConnectionData)y;

            if (c1 == null && c2 == null)
                return 0;
            if (c1 == null && c2 != null)
                return m_direction != Enums.SortDirection.asc ? 1 : -1;
            if (c1 != null && c2 == null)
                return m_direction != Enums.SortDirection.asc ? -1 : 1;

            return m_direction != Enums.SortDirection.asc ? c2.Order.CompareTo(c1.Order) : c1.Order.CompareTo(c2.Order);
        }
    }
}
