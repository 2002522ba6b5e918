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
    }
}
