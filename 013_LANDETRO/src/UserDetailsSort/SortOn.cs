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
    }
}
