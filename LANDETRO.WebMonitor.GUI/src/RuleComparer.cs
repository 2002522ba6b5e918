/*
 * Orders Rule objects by RuleOrder for non-generic IComparer sorts, in the direction fixed at
 * construction.
 */
namespace LANDETRO.WebMonitor.GUI
{
    using System;
    using System.Collections;

    public class RuleComparer : IComparer
    {
        private Enums.SortDirection m_direction;

        public RuleComparer(Enums.SortDirection sortDirection)
        {
            this.m_direction = sortDirection;
        }

        /// <summary>
        /// Both arguments are cast to Rule, so any other type throws InvalidCastException. Nulls
        /// come first in Asc order and last in any other direction. For two rules with RuleOrder 1
        /// and 3, the result is -1 in Asc and 1 otherwise, because the operands are swapped.
        /// </summary>
        int IComparer.Compare(object x, object y)
        {
            Rule rule = (Rule)x;
            Rule rule2 = (Rule)y;
            if ((rule == null) && (rule2 == null))
            {
                return 0;
            }
            if ((rule == null) && (rule2 != null))
            {
                if (this.m_direction != Enums.SortDirection.Asc)
                {
                    return 1;
                }
                return -1;
            }
            if ((rule != null) && (rule2 == null))
            {
                if (this.m_direction != Enums.SortDirection.Asc)
                {
                    return -1;
                }
                return 1;
            }
            if (this.m_direction != Enums.SortDirection.Asc)
            {
                return rule2.RuleOrder.CompareTo(rule.RuleOrder);
            }
            return rule.RuleOrder.CompareTo(rule2.RuleOrder);
        }
    }
}
