/*
 * Holds a web category's name, set directly or through the constructor.
 */
using System.Xml.Serialization;

namespace LANDETRO.WebMonitor.GUI
{
	public class WebCategory
	{
		public string Name = "";
		public WebCategory()
		{
		}
		public WebCategory(string p_sCategoryName)
		{
			Name = p_sCategoryName;
		}
	}
}
