namespace LANDETRO.WebMonitor.GUI
{
    using System;
    using System.Data;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Input checks shared by the rule and settings pages. The lists checked are the session
    /// tables the pages build, with a "Value" column and, for users, an "ItemType" column.
    /// </summary>
    public static class ValidatorMethods
    {
        private static readonly Regex emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool IPValid(string p_sIPAddress)
        {
            return LANDETRO.WebMonitor.DataFactory.Base.Common.IPValid(p_sIPAddress);
        }

        public static bool EmailValid(string p_sEmail)
        {
            return p_sEmail != null && emailRegex.IsMatch(p_sEmail);
        }

        /// <summary>
        /// True when a row's Value equals the text, ignoring case; the text is not trimmed.
        /// </summary>
        public static bool IsValueInList(DataTable p_Table, string p_sValue)
        {
            return IsValueInList(p_Table, p_sValue, null);
        }

        /// <summary>
        /// As above, counting only rows whose ItemType is the given type (null: any type).
        /// </summary>
        public static bool IsValueInList(DataTable p_Table, string p_sValue, string p_sItemType)
        {
            foreach (DataRow row in p_Table.Rows)
            {
                if (string.Equals(row["Value"].ToString(), p_sValue, StringComparison.OrdinalIgnoreCase)
                    && (p_sItemType == null || string.Equals(row["ItemType"].ToString(), p_sItemType, StringComparison.OrdinalIgnoreCase)))
                    return true;
            }
            return false;
        }
    }
}
