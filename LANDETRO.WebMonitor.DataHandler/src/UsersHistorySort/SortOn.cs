namespace UsersHistorySort
{
    /// <summary>
    /// User history sort order; the descending values are the ascending ones plus four.
    /// </summary>
    public enum SortOn
    {
        User_Asc = 0,
        SurfTime_Asc = 1,
        Usage_Asc = 2,
        Hits_Asc = 3,
        User_Desc = 4,
        SurfTime_Desc = 5,
        Usage_Desc = 6,
        Hits_Desc = 7,

        // Names used by the pages, each an alias of the member above with the same column and direction.
        Name = User_Asc, NameDesc = User_Desc, SurfTimeAsc = SurfTime_Asc, SurfTimeDesc = SurfTime_Desc,
        BytesInAsc = Usage_Asc, BytesInDesc = Usage_Desc, HitsAsc = Hits_Asc, HitsDesc = Hits_Desc,
    }
}
