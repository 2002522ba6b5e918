namespace URLDetailsSort
{
    /// <summary>
    /// URL detail sort order; the descending values are the ascending ones plus three.
    /// </summary>
    public enum SortOn
    {
        User_Asc = 0,
        Usage_Asc = 1,
        Hits_Asc = 2,
        User_Desc = 3,
        Usage_Desc = 4,
        Hits_Desc = 5,

        // Names used by the pages, each an alias of the member above with the same column and direction.
        UserName_ASC = User_Asc, UserName_DESC = User_Desc, Usage_ASC = Usage_Asc, UsageInMegabytes = Usage_Desc,
        UserHits_ASC = Hits_Asc, UserHits = Hits_Desc,
    }
}
