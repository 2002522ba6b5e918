namespace HiddenDownloadSort
{
    /// <summary>
    /// Hidden download sort order; even values sort ascending and the next odd value sorts the same
    /// column descending.
    /// </summary>
    public enum SortOn
    {
        LastTime_Asc = 0,
        LastTime_Desc = 1,
        Count_Asc = 2,
        Count_Desc = 3,
        Filetype_Asc = 4,
        Filetype_Desc = 5,
        Contenttype_Asc = 6,
        Contenttype_Desc = 7,
        URL_Asc = 8,
        URL_Desc = 9,
        IP_Asc = 10,
        IP_Desc = 11,
    }

}
