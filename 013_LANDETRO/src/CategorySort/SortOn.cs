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
    }
}
