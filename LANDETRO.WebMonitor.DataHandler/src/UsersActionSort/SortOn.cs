namespace UsersActionSort
{
    /// <summary>
    /// Sort order for the user action list; the only option is by user, ascending.
    /// </summary>
    public enum SortOn
    {
        User_Asc = 0,

        // Column added for the pages that name it.
        DateAndTime = 1,
    }
}
