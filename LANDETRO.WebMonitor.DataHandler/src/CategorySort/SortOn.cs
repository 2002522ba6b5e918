namespace CategorySort
{
    /// <summary>
    /// Category report sort order, each column given as an ascending value followed by its
    /// descending one.
    /// </summary>
    public enum SortOn
    {
        BW_Asc = 0,
        BW_Dsc = 1,
        Sites_Asc = 2,
        Sites_Dsc = 3,
        Users_Asc = 4,
        Users_Dsc = 5,
        Categories_Asc = 6,
        Categories_Dsc = 7,

        // Names used by the pages, each an alias of the member above with the same column and direction.
        BANDWIDTH_ASC_SITES_ASC = BW_Asc, BANDWIDTH_DSC_SITES_DSC = BW_Dsc, SITES_ASC_BANDWIDTH_ASC = Sites_Asc,
        SITES_DSC_BANDWIDTH_DSC = Sites_Dsc, USERS_ASC_BANDWIDTH_DSC = Users_Asc, USERS_DSC_BANDWIDTH_DSC = Users_Dsc,
        CATEGORY_ASC = Categories_Asc, CATEGORY_DSC = Categories_Dsc,
    }
}
