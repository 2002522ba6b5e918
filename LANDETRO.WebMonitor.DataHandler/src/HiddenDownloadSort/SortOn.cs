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

        // Names used by the pages, each an alias of the member above with the same column and direction.
        LastHit = LastTime_Asc, LastHit_DESC = LastTime_Desc, Hits = Count_Asc, Hits_DESC = Count_Desc,
        FileType = Filetype_Asc, FileType_DESC = Filetype_Desc, ContentType = Contenttype_Asc,
        ContentType_DESC = Contenttype_Desc, URL = URL_Asc, URL_DESC = URL_Desc, IP = IP_Asc, IP_DESC = IP_Desc,
    }

}
