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
    }
}
