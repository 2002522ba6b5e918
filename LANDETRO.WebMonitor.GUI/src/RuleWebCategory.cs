/*
 * Holds one web-category rule: its priority, ID, action and default flag, and a category
 * expression whose setter rebuilds CategoriesArray from the assigned text on each assignment.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace LANDETRO.WebMonitor.GUI
{
	public class RuleWebCategory
	{
		public enum WebCategoriesAction
		{
			Allow = 0,
			Warn = 1,
			Block = 2,
			Quarantine = 3
		}
		public int Priority = 0;
		public string ID=string.Empty;
		public WebCategoriesAction Action = WebCategoriesAction.Allow;
		public bool IsDefault = false;
        private string m_sCategories = string.Empty;

        public string Categories
        {
            get
            {
                return m_sCategories;
            }
            set
            {
                m_sCategories = value;
                CategoriesArray.Clear();
                // Example: "Games AND News" becomes "Games|News" and yields two entries. A literal
                // '|' in the text also splits, and an empty string yields one empty entry.
                string[] sCatArray = m_sCategories.Replace(" AND ", "|").Split('|');

                foreach (string sCat in sCatArray)
                {
                    CategoriesArray.Add(sCat);
                }
            }
        }

		public string DisplayCategories=string.Empty;
        public ArrayList CategoriesArray = new ArrayList(); 
        

	}
}
