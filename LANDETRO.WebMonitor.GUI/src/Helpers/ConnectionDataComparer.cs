/*
 * Orders connection records for a sortable grid. The constructor fixes a column and a direction,
 * and Compare picks the matching field, swapping the operands for descending order. Null records
 * sort first when ascending and last otherwise, and columns without a case fall back to the Order
 * field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public class ConnectionDataComparer : IComparer<ConnectionData>
    {
        private Enums.SortDirection sortDirection;
        private Enums.SortColumn sortColumn;

        public ConnectionDataComparer(Enums.SortColumn sortColumn, Enums.SortDirection sortDirection)
        {
            this.sortColumn = sortColumn;
            this.sortDirection = sortDirection;
        }
        #region IComparer<ConnectionData> Members

        public int Compare(ConnectionData x, ConnectionData y)
        {

            if (x == null && y == null)
                return 0;

            // Any direction other than Ascending is treated as descending, both for nulls and for
            // every column.
            if (x == null && y != null)
            {
                if (sortDirection == Enums.SortDirection.Ascending)
                    return -1;

                return 1;
            }

            if (x != null && y == null)
            {
                if (sortDirection == Enums.SortDirection.Ascending)
                    return 1;

                return -1;
            }

            switch (sortColumn)
            {

                case Enums.SortColumn.User:
                    if (sortDirection == Enums.SortDirection.Ascending)
                        return x.User.CompareTo(y.User);
                    else
                        return y.User.CompareTo(x.User);

                case Enums.SortColumn.Ip:
                    if (sortDirection == Enums.SortDirection.Ascending)
                        return x.IP.CompareTo(y.IP);
                    else
                        return y.IP.CompareTo(x.IP);

                // Time sorting uses EndTime, so connections are ordered by when they ended.
                case Enums.SortColumn.Time:
                    if (sortDirection == Enums.SortDirection.Ascending)
                        return x.EndTime.CompareTo(y.EndTime);
                    else
                        return y.EndTime.CompareTo(x.EndTime);

                // For example, ascending order with BytesReceived values of 500 and 2000 puts the
                // 500-byte record first.
                case Enums.SortColumn.Size:
                    if (sortDirection == Enums.SortDirection.Ascending)
                        return x.BytesReceived.CompareTo(y.BytesReceived);
                    else
                        return y.BytesReceived.CompareTo(x.BytesReceived);

                case Enums.SortColumn.Category:
                    if (sortDirection == Enums.SortDirection.Ascending)
                        return x.Category.CompareTo(y.Category);
                    else
                        return y.Category.CompareTo(x.Category);

                case Enums.SortColumn.Url:
                    if (sortDirection == Enums.SortDirection.Ascending)
                        return x.URL.CompareTo(y.URL);
                    else
                        return y.URL.CompareTo(x.URL);

                case Enums.SortColumn.Status:
                    if (sortDirection == Enums.SortDirection.Ascending)
                        return x.Status.CompareTo(y.Status);
                    else
                        return y.Status.CompareTo(x.Status);

                // Covers columns without their own case by sorting on the Order field in the
                // chosen direction.
                default:
                    if (sortDirection == Enums.SortDirection.Ascending)
                        return x.Order.CompareTo(y.Order);
                    else
                        return y.Order.CompareTo(x.Order);
            }
        }

        #endregion
    }
}
