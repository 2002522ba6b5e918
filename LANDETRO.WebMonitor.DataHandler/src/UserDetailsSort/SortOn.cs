namespace UserDetailsSort
{
    /// <summary>
    /// Usage report sort order; ascending values come before all descending ones.
    /// </summary>
    public enum SortOn
    {
        Site_Asc = 0,
        Usage_Asc = 1,
        Hits_Asc = 2,
        Site_Desc = 3,
        Usage_Desc = 4,
        Hits_Desc = 5,

        // Names used by the pages, each an alias of the member above with the same column and direction.
        SitesUp = Site_Asc, Sites = Site_Desc, BandwidthUp = Usage_Asc, BandwithDown = Usage_Desc,
        HitsUp = Hits_Asc, HitsDown = Hits_Desc,
    }
}
