namespace CatDetailsSort
{
    /// <summary>
    /// Category detail sort order; each column is an ascending value followed by its descending
    /// one.
    /// </summary>
    public enum SortOn
    {
        User_Asc = 0,
        User_Dsc = 1,
        Site_Asc = 2,
        Site_Dsc = 3,
        BW_Asc = 4,
        BW_Dsc = 5,
        Hits_Asc = 6,
        Hits_Dsc = 7,

        // Names used by the pages, each an alias of the member above with the same column and direction.
        USER_ASC_BANDWIDTH_DSC = User_Asc, USER_DSC_BANDWIDTH_DSC = User_Dsc, SITE_ASC_USER_ASC = Site_Asc,
        SITE_DSC_USER_ASC = Site_Dsc, BANDWIDTH_ASC_USER_ASC = BW_Asc, BANDWIDTH_DSC_USER_ASC = BW_Dsc,
        HITS_ASC_USER_ASC = Hits_Asc, HITS_DSC_USER_ASC = Hits_Dsc,
    }
}
