namespace URLHistorySort
{
    /// <summary>
    /// URL history sort order; the descending values are the ascending ones plus five.
    /// </summary>
    public enum SortOn
    {
        Site_Asc = 0,
        SurfTime_Asc = 1,
        Usage_Asc = 2,
        Hits_Asc = 3,
        SiteCategory_Asc = 4,
        Site_Desc = 5,
        SurfTime_Desc = 6,
        Usage_Desc = 7,
        Hits_Desc = 8,
        SiteCategory_Desc = 9,
    }

}
