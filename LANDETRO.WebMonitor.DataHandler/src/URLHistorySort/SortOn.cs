/*
 * Column-and-direction sort keys for URL history: values 0 to 4 sort ascending by site, surf time,
 * usage, hits and category, and 5 to 9 sort the same columns descending, so each descending value
 * is its ascending one plus 5, e.g. Hits_Asc 3 and Hits_Desc 8.
 */
namespace URLHistorySort
{
    public enum SortOn
    {
        Site_Asc = 0,
        SurfTime_Asc = 1,
        Usage_Asc = 2,
        Hits_Asc = 3,
        SiteCategory_Asc = 4,
        Site_Desc = 5,
        SurfTime_Desc = 6,
        Usage_Desc = 7,
        Hits_Desc = 8,
        SiteCategory_Desc = 9,

        // Names used by the pages, each an alias of the member above with the same column and direction.
        Name = Site_Asc, SiteName = Site_Asc, SortOnNothing = Site_Asc, NameDesc = Site_Desc, SiteName_DESC = Site_Desc,
        /// <summary>
        /// With shared values, ToString may return any of the aliases, so page names may not
        /// round-trip.
        /// </summary>
        Referrer = Site_Desc, SiteSurfTime = SurfTime_Asc, SiteSurfTime_ASC = SurfTime_Asc, TimeAsc = SurfTime_Asc,
        SiteSurfTimeDesc = SurfTime_Desc, Time = SurfTime_Desc, SiteBytesIn = Usage_Asc, BytesInAsc = Usage_Asc,
        BytesIn_ASC = Usage_Asc, SiteBytesInDesc = Usage_Desc, BytesIn = Usage_Desc, NumHits = Hits_Asc, HitsAsc = Hits_Asc,
        Hits_ASC = Hits_Asc, NumHitsDesc = Hits_Desc, Hits = Hits_Desc, SiteCategory = SiteCategory_Asc,
        Category = SiteCategory_Asc, SiteCategoryDesc = SiteCategory_Desc, Category_DESC = SiteCategory_Desc,
        Client = SiteCategory_Desc,
    }

}
