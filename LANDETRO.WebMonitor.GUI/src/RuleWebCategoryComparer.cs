/*
 * Orders RuleWebCategory items by DisplayCategories in the chosen direction, with null items first
 * when ascending and last otherwise. Compare is an explicit interface implementation, so it is
 * reachable only through an IComparer<RuleWebCategory> reference, such as a List.Sort argument.
 */
using System;
using System.Collections.Generic;

namespace LANDETRO.WebMonitor.GUI
{
    public class RuleWebCategoryComparer : System.Collections.Generic.IComparer<RuleWebCategory>
    {
        Enums.SortDirection m_direction;

        public RuleWebCategoryComparer(Enums.SortDirection sortDirection)
        {
            m_direction = sortDirection;
        }

        #region IComparer<> Members

        #region IComparable<RuleWebCategory> Members

        /// <summary>
        /// Only Ascending is tested; Asc and asc are aliases of it, so they match too, and any
        /// other value sorts descending by swapping the operands.
        /// </summary>
        int System.Collections.Generic.IComparer<RuleWebCategory>.Compare(RuleWebCategory x, RuleWebCategory y)
        {
            RuleWebCategory ruleWebCategoryX = x;
            RuleWebCategory ruleWebCategoryY = y;

            if (ruleWebCategoryX == null && ruleWebCategoryY == null)
                return 0;
            else if (ruleWebCategoryX == null && ruleWebCategoryY != null)
                return m_direction == Enums.SortDirection.Ascending ? -1 : 1;
            else if (ruleWebCategoryX != null && ruleWebCategoryY == null)
                return m_direction == Enums.SortDirection.Ascending ? 1 : -1;
            else
                return m_direction == Enums.SortDirection.Ascending ?
                ruleWebCategoryX.DisplayCategories.CompareTo(ruleWebCategoryY.DisplayCategories) :
                ruleWebCategoryY.DisplayCategories.CompareTo(ruleWebCategoryX.DisplayCategories);
        }

        #endregion

        #endregion
    }
}
