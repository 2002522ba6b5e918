/*
 * Orders RuleWebCategory items by Priority through the non-generic IComparer, for sorts that pass
 * plain objects; null items sort first when ascending and last otherwise.
 */
using System;
using System.Collections.Generic;

namespace LANDETRO.WebMonitor.GUI
{
    public class RuleWebAdvancedCategoryComparer : System.Collections.IComparer
    {
        Enums.SortDirection m_direction;

        public RuleWebAdvancedCategoryComparer(Enums.SortDirection sortDirection)
        {
            m_direction = sortDirection;
        }

        int System.Collections.IComparer.Compare(object x, object y)
        {
            // The casts throw InvalidCastException for any other type, while null passes through
            // to the null checks below.
            RuleWebCategory ruleX = (RuleWebCategory)x;
            RuleWebCategory ruleY = (RuleWebCategory)y;

            if ( ruleX == null && ruleY == null )
                return 0;
            else if ( ruleX == null && ruleY != null )
                return (m_direction == Enums.SortDirection.Ascending) ? -1 : 1;
            else if ( ruleX != null && ruleY == null )
                return (m_direction == Enums.SortDirection.Ascending) ? 1 : -1;
            else 
                return (m_direction == Enums.SortDirection.Ascending) ?
                    ruleX.Priority.CompareTo(ruleY.Priority) : ruleY.Priority.CompareTo(ruleX.Priority);
        }
    }
}
