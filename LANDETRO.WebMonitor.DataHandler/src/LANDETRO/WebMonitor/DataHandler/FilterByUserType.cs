/*
 * User filter modes; NoFilter is an alias of None.
 */
namespace LANDETRO.WebMonitor.DataHandler
{
    public enum FilterByUserType
    {
        None = 0,
        ExcludeOnly = 1,
        AllowOnly = 2,
        NoFilter = None,
    }
}
