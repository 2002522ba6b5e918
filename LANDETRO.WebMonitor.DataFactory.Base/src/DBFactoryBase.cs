/*
 * Declares the contracts between the report pages and a data back end. IDBCore covers settings,
 * database upkeep and every traffic, blocked-content and search query. IDashboard gathers the
 * chart and grid loaders, and small report interfaces each hand back one page of rows with a page
 * count. The enums name sort orders and dashboard panels. Every row type the paged reports return
 * implements ICsvObj, so report data can be exported line by line; no behaviour lives here.
 */
using System;
using System.Collections.Generic;
using System.Data;


namespace LANDETRO.WebMonitor.DataFactory.Base
{
    #region interfaces
    
    #region page interfaces
    /// <summary>
    /// Methods take plain values and return plain values, report interfaces or a DataTable, with
    /// out parameters on GetBackTrackValues and GetSQLiteUpgradeStatus carrying extra results.
    /// </summary>
    public interface IDBCore
    {
        /// <summary>
        /// backTrackCalled is the only input; what is loaded, and from where, is left to the
        /// implementation.
        /// </summary>
        void LoadSettings(bool backTrackCalled);

        /// <summary>
        /// Reporting and anonymization are switched by a bool each, while GetReportingStatus reads
        /// back only the reporting state.
        /// </summary>
        void ChangeReportingEnabled(bool state);
        void ChangeReportingAnonymizationStatus(bool state);
        bool GetReportingStatus();
        bool CheckService();

		/// <summary>
		/// Takes a start moment and returns an int; GetSQLiteUpgradeStatus pairs an int result with
		/// a status text through its out parameter.
		/// </summary>
		int UpdateSqliteDb(DateTime dtStart);
		int GetSQLiteUpgradeStatus(out string statusString);
		
        //sql server
        bool SqlServerTimeout { get; } 
        /// <summary>
        /// These state flags have getters only, so callers can read them but never reset them.
        /// </summary>
        bool FailedToCreateSQLDB { get; } 
        bool OldSQLServerDBSchemaFound { get; }
        bool BackTrackingInProgress { get; }
        /// <summary>
        /// StartBackTrack returns nothing, so its progress and outcome reach a caller only through
        /// BackTrackingInProgress and GetBackTrackValues, which gives a record count and a minimum
        /// date through out parameters.
        /// </summary>
        void StartBackTrack();
        void GetBackTrackValues(out long recordCount, out DateTime minDate);
        /// <summary>
        /// The password goes in and out as a plain string.
        /// </summary>
        string RetrieveSQLServerPassword();
        void SetSQLServerPassword(string pw);

     
        // Report
        ICategoryReport GetCategoryReport(string userFilter, string siteFilter, string domainFilter, SortOn sortField,
            DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);
        /// <summary>
        /// Each traffic report is a pair of overloads, one with three text filters and one without;
        /// both share sort field, date range, nonRefOnly, page number, page size and isSearch. The
        /// filters are all strings in an order that differs per method, so a swapped argument still
        /// compiles: category takes user, site, domain.
        /// </summary>
        ICategoryReport GetCategoryReport(SortOn sortField, DateTime dtFrom, DateTime dtTo, 
            bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);

        /// <summary>
        /// Domain filters come in the order user, site, category.
        /// </summary>
        IDomainReport GetDomainReport(string userFilter, string siteFilter, string categoryFilter, SortOn sortField,
            DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);
        IDomainReport GetDomainReport(SortOn sortField, DateTime dtFrom, DateTime dtTo, 
            bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);

        /// <summary>
        /// Site filters come in the order user, domain, category.
        /// </summary>
        ISiteReport GetSiteReport(string userFilter, string domainFilter, string categoryFilter, SortOn sortField,
            DateTime dtFrom, DateTime dtTo,  bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);
        ISiteReport GetSiteReport(SortOn sortField, DateTime dtFrom, DateTime dtTo,
            bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);

        /// <summary>
        /// User filters come in the order site, category, domain.
        /// </summary>
        IUserReport GetUserReport(string siteFilter, string categoryFilter, string domainFilter, SortOn sortField,
            DateTime dtFrom, DateTime dtTo,  bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);
        IUserReport GetUserReport(SortOn sortField, DateTime dtFrom, DateTime dtTo, 
            bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);


        // Blocked Content
        IBlockedActivityLog GetActivityReport(string userFilter, string categoryFilter, string policyFilter, string policyTypeFilter,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        /// <summary>
        /// Blocked-content queries carry no nonRefOnly or isSearch flag, and the activity log takes
        /// no sort field; its filters are user, category, policy and policy type.
        /// </summary>
        IBlockedActivityLog GetActivityReport(DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);

        /// <summary>
        /// Blocked reports sort by BlockedSortOn, not SortOn; category filters come in the order
        /// policy, policy type, user.
        /// </summary>
        IBlockedCategoryReport GetBlockedCategoryReport(string policyFilter, string policyTypeFilter, string userFilter, BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        IBlockedCategoryReport GetBlockedCategoryReport(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);

        /// <summary>
        /// Policy filters come in the order user, policy type, category.
        /// </summary>
        IBlockedPolicyReport GetBlockedPolicyReport(string userFilter, string policyTypeFilter, string categoryFilter, BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        IBlockedPolicyReport GetBlockedPolicyReport(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);

        /// <summary>
        /// Policy-type filters come in the order user, policy, category.
        /// </summary>
        IBlockedPolicyTypeReport GetBlockedPolicyTypeReport(string userFilter, string policyFilter, string categoryFilter, BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        IBlockedPolicyTypeReport GetBlockedPolicyTypeReport(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        
        /// <summary>
        /// User filters come in the order policy, policy type, category.
        /// </summary>
        IBlockedUserReport GetBlockedUserReport(string policyFilter, string policyTypeFilter, string categoryFilter, BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        IBlockedUserReport GetBlockedUserReport(BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        
        
        //Search
        bool UserSearchResultsFound(string siteFilter, string categoryFilter,
            DateTime dtFrom, DateTime dtTo);
        
        /// <summary>
        /// These search checks take no nonRefOnly flag and Site's second filter is categoryFilter,
        /// whereas the matching ISearch members add nonRefOnly and Site takes domainFilter, so the
        /// two sets are not interchangeable.
        /// </summary>
        bool SiteSearchResultsFound(string userFilter, string categoryFilter, 
            DateTime dtFrom, DateTime dtTo);
        
        bool DomainSearchResultsFound(string userFilter, string siteFilter, string categoryFilter,
            DateTime dtFrom, DateTime dtTo);

        bool CategorySearchResultsFound(string userFilter, string siteFilter,
            DateTime dtFrom, DateTime dtTo);

        /// <summary>
        /// Returns an untyped DataTable whose column names are set by the implementation.
        /// </summary>
        DataTable GetUsersForDDL();
        /// <summary>
        /// The only route from IDBCore to the dashboard panels.
        /// </summary>
        IDashboard GetDashboard();
    }

    /// <summary>
    /// Pairs with ICsvObj: this one gives the header line, the other each data line.
    /// </summary>
    public interface ICsv
    {
        string GetCsvColumns();
    }

    public interface ICsvObj
    {
        /// <summary>
        /// Row types write fields joined by ", " without quoting, and end with a separator, a space
        /// or nothing depending on the type.
        /// </summary>
        string GetCsvRow();
    }

    /// <summary>
    /// The nine properties expose one loader object per dashboard panel.
    /// </summary>
    public interface IDashboard
    {
        ILatestBlockedThreatsGrid LatestBlockedThreats { get; }
        ILatestBlockedRequestsGrid LatestBlockedRequests { get; }
        ILastestBlockedCategoriesGrid LatestBlockedCategories { get; } 

        ITopBlockedCategoriesChart TopBlockedCategoriesByHits { get; }
        ITopCategoriesByBandwidthChart TopCategoriesByBandwidth { get; }
        ITodayBandwidthHitsChart TodayBandwidthHitsChart { get; }
        IBandwidthHitsUsageTrendsChart BandwidthHitsOverTime { get; }
        ITopCategoriesByHitsChart TopCategoriesByHits { get; }
        ITodaysStatsGrid TodaysStats { get; }

        /// <summary>
        /// This overload takes lists of HistoryChart and ActionChart values so a caller can name
        /// particular panels; the other overload takes no selection.
        /// </summary>
        void GetDashboard(List<HistoryChart> historyList, List<ActionChart> actionList);
        void GetDashboard();
    }

    /// <summary>
    /// Each chart and grid interface pairs a void loader with a read-only property; as the loader
    /// returns nothing, its data can reach the caller only through that property.
    /// </summary>
    public interface ILatestBlockedThreatsGrid
    {
        void GetLatestBlockedThreatsGrid();
        /// <summary>
        /// All three grid interfaces expose their rows as List&lt;BlockedUser&gt;, including
        /// ILastestBlockedCategoriesGrid.
        /// </summary>
        List<BlockedUser> LastBlockedList { get; }
    }

    public interface ILatestBlockedRequestsGrid
    {
        void GetLatestBlockedRequestsGrid();
        List<BlockedUser> LastBlockedList { get; }
    }

    public interface ILastestBlockedCategoriesGrid
    {
        void GetLatestBlockedCategoriesGrid();
        List<BlockedUser> LastBlockedList { get; }
    }

    /// <summary>
    /// Three chart interfaces share PieChartObj name-and-count lists, while the today and
    /// usage-trends bandwidth charts share BandwidthHitsChartObj points.
    /// </summary>
    public interface ITopBlockedCategoriesChart
    {
        void GetTopBlockedCategoriesChart();
        List<PieChartObj> TopCategoriesList { get; }
    }

    public interface ITopCategoriesByBandwidthChart
    {
        void GetTopCategoriesByBandwidthChart();
        List<PieChartObj> TopCategoriesList { get; }
    }

    public interface ITodayBandwidthHitsChart
    {
        void GetTodayBandwidthHitsChart();
        List<BandwidthHitsChartObj> ChartList { get; }
    }

    public interface IBandwidthHitsUsageTrendsChart
    {
        void GetBandwidthHitsUsageTrendsChart();
        List<BandwidthHitsChartObj> ChartList { get; }
    }

    public interface ITopCategoriesByHitsChart
    {
        void GetTopCategoriesByHitsChart();
        List<PieChartObj> TopCategoriesList { get; }
    }

    public interface ITodaysStatsGrid
    {
        void GetTodaysStatsGrid();
        /// <summary>
        /// A bare long array; which index holds which total is set by the implementation alone.
        /// </summary>
        long[] StatsSums { get; }
    }

    /// <summary>
    /// Every paged report exposes one page of rows plus TotalPages; Common.GetTotalPages produces
    /// such a count, 25 rows at 10 per page giving 3.
    /// </summary>
    public interface ICategoryReport
    {
        List<Category> CategoryList { get; }
        int TotalPages { get; }
    }

    public interface IDomainReport
    {
        List<Domain> DomainList { get; }
        int TotalPages { get; }
    }

    public interface ISiteReport
    {
        List<Site> SiteList { get; }
        int TotalPages { get; }
    }

    public interface IUserReport
    {
        List<User> UserList { get; }
        int TotalPages { get; }
    }

    public interface IBlockedUserReport
    {
        List<BlockedUser> BlockedUserList { get; }
        int TotalPages { get; }
    }

    public interface IBlockedPolicyTypeReport
    {
        List<BlockedPolicyType> BlockedPolicyTypeList { get; }
        int TotalPages { get; }
    }

    public interface IBlockedPolicyReport
    {
        List<BlockedPolicy> BlockedPolicyList { get; }
        int TotalPages { get; }
    }

    public interface IBlockedCategoryReport
    {
        List<BlockedCategory> BlockedCategoryList { get; }
        int TotalPages { get; }
    }

    public interface IBlockedActivityLog
    {
        /// <summary>
        /// Named BlockedUserList but holds BlockedActivityLogRow items, unlike IBlockedUserReport,
        /// whose list holds BlockedUser.
        /// </summary>
        List<BlockedActivityLogRow> BlockedUserList { get; }
        int TotalPages { get; }
    }

    /// <summary>
    /// Mirrors IDBCore's search checks, each with an added nonRefOnly flag.
    /// </summary>
    public interface ISearch
    {
        bool UserSearchResultsFound(string siteFilter, string categoryFilter,
            DateTime dtFrom, DateTime dtTo, bool nonRefOnly);

        bool SiteSearchResultsFound(string userFilter, string domainFilter,
            DateTime dtFrom, DateTime dtTo, bool nonRefOnly);

        bool DomainSearchResultsFound(string userFilter, string siteFilter, string categoryFilter,
            DateTime dtFrom, DateTime dtTo, bool nonRefOnly);

        bool CategorySearchResultsFound(string userFilter, string siteFilter,
            DateTime dtFrom, DateTime dtTo, bool nonRefOnly);

        DataTable GetUsersForDDL();
    }
    #endregion
    #endregion

    #region enums
    public enum SortOn
    {
        /// <summary>
        /// Each column takes two values, the even one ascending and the next odd one descending, so
        /// value / 2 picks the column (0 name, 1 time, 2 download, 3 upload, 4 hits, 5 sites, 6
        /// users) and value % 2 == 1 means descending.
        /// </summary>
        Name_Asc = 0,     Name_Dsc = 1,      Time_Asc = 2,       Time_Dsc = 3,       Download_Asc = 4,   
        Download_Dsc = 5, Upload_Asc = 6,    Upload_Dsc = 7,     Hits_Asc = 8,       Hits_Dsc = 9, 
        NumOfSites_Asc = 10, NumOfSites_Dsc = 11, NumOfUsers_Asc = 12, NumOfUsers_Dsc = 13,

        // Names used by the report classes and the report pages, each an alias of the member above
        // with the same column and direction.
        NameAsc = Name_Asc, NAME_ASC = Name_Asc, NAMEASC = Name_Asc, SiteNameAsc = Name_Asc, DomainAsc = Name_Asc,
        /// <summary>
        /// With many names on one value, which name Enum.ToString returns is not defined, a switch
        /// over SortOn may list only one name per value, and Enum.Parse of any alias yields the
        /// same value.
        /// </summary>
        SortByUserID = Name_Asc, CategoryName = Name_Asc,
        NameDesc = Name_Dsc, NAME_DESC = Name_Dsc, NAMEDES = Name_Dsc, SiteNameDesc = Name_Dsc, DomainDesc = Name_Dsc,
        SortByUserID_Reverse = Name_Dsc, Descending_CategoryName = Name_Dsc,
        MinutesAsc = Time_Asc, SURFTIME_ASC = Time_Asc, TIMEASC = Time_Asc, SurftimeAsc = Time_Asc, SurfTimeAsc = Time_Asc,
        SortBySurfTime = Time_Asc, SurfTime = Time_Asc,
        MinutesDesc = Time_Dsc, SURFTIME_DESC = Time_Dsc, TIMEDES = Time_Dsc, SurftimeDesc = Time_Dsc, SurfTimeDesc = Time_Dsc,
        SortBySurfTime_Reverse = Time_Dsc, Descending_SurfTime = Time_Dsc,
        /// <summary>
        /// BandwidthIn and BANDWIDTH names sort on download, while BandwidthOut and TOTALBANDWIDTH
        /// names sort on upload.
        /// </summary>
        BytesInAsc = Download_Asc, BandwidthInAsc = Download_Asc, SITEDOWNLOAD_ASC = Download_Asc, BANDWIDTHASC = Download_Asc,
        DownloadAsc = Download_Asc, SortByDownload = Download_Asc, Download = Download_Asc,
        BytesInDesc = Download_Dsc, BandwidthInDesc = Download_Dsc, SITEDOWNLOAD_DESC = Download_Dsc, BANDWIDTHDES = Download_Dsc,
        DownloadDesc = Download_Dsc, SortByDownload_Reverse = Download_Dsc, Descending_Download = Download_Dsc,
        BytesOutAsc = Upload_Asc, BandwidthOutAsc = Upload_Asc, UPLOAD_ASC = Upload_Asc, TOTALBANDWIDTHASC = Upload_Asc,
        UploadAsc = Upload_Asc, SortByUpload = Upload_Asc, Upload = Upload_Asc,
        BytesOutDesc = Upload_Dsc, BandwidthOutDesc = Upload_Dsc, UPLOAD_DESC = Upload_Dsc, TOTALBANDWIDTHDES = Upload_Dsc,
        UploadDesc = Upload_Dsc, SortByUpload_Reverse = Upload_Dsc, Descending_Upload = Upload_Dsc,
        /// <summary>
        /// Here every name without a direction (CategoryName, SurfTime, Download, Upload, Hits,
        /// NumberOfSites, NumberOfUsers) means ascending.
        /// </summary>
        HitsAsc = Hits_Asc, HITS_ASC = Hits_Asc, HITSASC = Hits_Asc, SortByHitsCount = Hits_Asc, Hits = Hits_Asc,
        HitsDesc = Hits_Dsc, HITS_DESC = Hits_Dsc, HITSDES = Hits_Dsc, SortByHistCount_Reverse = Hits_Dsc, Descending_Hits = Hits_Dsc,
        NoOfSitesAsc = NumOfSites_Asc, NOOFSITEASC = NumOfSites_Asc, NumberOfSitesAsc = NumOfSites_Asc,
        SortByNoOfSites = NumOfSites_Asc, NumberOfSites = NumOfSites_Asc,
        NoOfSitesDesc = NumOfSites_Dsc, NOOFSITEDES = NumOfSites_Dsc, NumberOfSitesDesc = NumOfSites_Dsc,
        SortByNoOfSites_Reverse = NumOfSites_Dsc, Descending_NumberOfSites = NumOfSites_Dsc,
        NoOfUsersAsc = NumOfUsers_Asc, NOOFUSERS_ASC = NumOfUsers_Asc, NumberOfUsersAsc = NumOfUsers_Asc, NumberOfUsers = NumOfUsers_Asc,
        NoOfUsersDesc = NumOfUsers_Dsc, NOOFUSERS_DESC = NumOfUsers_Dsc, NumberOfUsersDesc = NumOfUsers_Dsc,
        Descending_NumberOfUsers = NumOfUsers_Dsc
    }

    public enum BlockedSortOn
    {
        /// <summary>
        /// Same pairing as SortOn, with value / 2 giving 0 name, 1 users, 2 sites, 3 policies, 4
        /// breaches, 5 policy type, 6 blocked time, 7 policy, 8 url. The numbers overlap SortOn's
        /// but name other columns, so casting between the enums changes meaning: 2 is time
        /// ascending in SortOn but users ascending here.
        /// </summary>
        Name_Asc = 0, Name_Dsc = 1, NumOfUsers_Asc = 2, NumOfUsers_Dsc = 3,
        NumOfSites_Asc = 4, NumOfSites_Dsc = 5, NumOfPolicies_Asc = 6, NumOfPolicies_Dsc = 7, NumOfBreaches_Asc = 8,
        NumOfBreaches_Dsc = 9, PolicyType_Asc = 10, PolicyType_Dsc = 11,
        BlockedOn_Asc = 12, BlockedOn_Dsc = 13, Policy_Asc = 14, Policy_Dsc = 15, Url_Asc = 16, Url_Dsc = 17,

        // Names used by the blocked report classes and pages, each an alias of the member above with
        // the same column and direction.
        CATEGORYNAME_A = Name_Asc, UserNameAsc = Name_Asc, UserName = Name_Asc, CategoryNameAsc = Name_Asc,
        BlockedUserNameAlphabetical = Name_Asc, SortOnUserAsc = Name_Asc,
        /// <summary>
        /// Unlike SortOn.CategoryName, which is ascending, BlockedSortOn.CategoryName is
        /// descending.
        /// </summary>
        CATEGORYNAME_D = Name_Dsc, UserNameDesc = Name_Dsc, CategoryName = Name_Dsc,
        BlockedUserNameAlphabeticalDescending = Name_Dsc, SortOnUserDesc = Name_Dsc,
        USERS_A = NumOfUsers_Asc, countAsc = NumOfUsers_Asc, USERS = NumOfUsers_Asc, NumberOfUsersAsc = NumOfUsers_Asc,
        noOfUsersAscending = NumOfUsers_Asc,
        /// <summary>
        /// Names without a direction split: NumberOfUsers, NumberOfSites, NumberOfPolicies and
        /// NumberOfBreaches are descending, while UserName, USERS, Sites, Policies, Breaches,
        /// PolicyName, Site and DateTimeBlocked are ascending.
        /// </summary>
        USERS_D = NumOfUsers_Dsc, countDesc = NumOfUsers_Dsc, UsersDescending = NumOfUsers_Dsc, NumberOfUsers = NumOfUsers_Dsc,
        noOfUsersDescending = NumOfUsers_Dsc,
        SITES_A = NumOfSites_Asc, NoOfSitesAsc = NumOfSites_Asc, Sites = NumOfSites_Asc, NumberOfSitesAsc = NumOfSites_Asc,
        NumberOfSitesAscending = NumOfSites_Asc, noOfSitesAscending = NumOfSites_Asc,
        SITES_D = NumOfSites_Dsc, NoOfSitesDesc = NumOfSites_Dsc, SitesDescending = NumOfSites_Dsc, NumberOfSites = NumOfSites_Dsc,
        NumberOfSitesDescending = NumOfSites_Dsc, noOfSitesDescending = NumOfSites_Dsc,
        POLICIES_A = NumOfPolicies_Asc, NoOfPoliciesAsc = NumOfPolicies_Asc, Policies = NumOfPolicies_Asc,
        NumberOfPoliciesAsc = NumOfPolicies_Asc, NumberOfPoliciesAscending = NumOfPolicies_Asc,
        POLICIES_D = NumOfPolicies_Dsc, NoOfPoliciesDesc = NumOfPolicies_Dsc, PoliciesDescending = NumOfPolicies_Dsc,
        NumberOfPolicies = NumOfPolicies_Dsc, NumberOfPoliciesDescending = NumOfPolicies_Dsc,
        BREACHES_A = NumOfBreaches_Asc, NoBlockedAsc = NumOfBreaches_Asc, NoOfBreachesAsc = NumOfBreaches_Asc,
        Breaches = NumOfBreaches_Asc, NumberOfBreachesAsc = NumOfBreaches_Asc, NumberOfBreachesAscending = NumOfBreaches_Asc,
        noOfBreachesAscending = NumOfBreaches_Asc,
        BREACHES_D = NumOfBreaches_Dsc, NoBlockedDesc = NumOfBreaches_Dsc, NoOfBreachesDesc = NumOfBreaches_Dsc,
        BreachesDescending = NumOfBreaches_Dsc, NumberOfBreaches = NumOfBreaches_Dsc, NumberOfBreachesDescending = NumOfBreaches_Dsc,
        noOfBreachesDescending = NumOfBreaches_Dsc,
        /// <summary>
        /// Default is ascending policy type, value 10, while default(BlockedSortOn) is 0, which is
        /// Name_Asc.
        /// </summary>
        PolicyTypeAsc = PolicyType_Asc, policyTypeAscending = PolicyType_Asc, Default = PolicyType_Asc,
        PolicyTypeDesc = PolicyType_Dsc, policyTypeDescending = PolicyType_Dsc, PolicyTypeDescending = PolicyType_Dsc,
        DateTimeBlocked = BlockedOn_Asc, SortOnTimeAsc = BlockedOn_Asc,
        DateTimeBlockedDesc = BlockedOn_Dsc, SortOnTimeDesc = BlockedOn_Dsc,
        /// <summary>
        /// The SortOnReason names sort on the policy column.
        /// </summary>
        PolicyNameAsc = Policy_Asc, PolicyName = Policy_Asc, policyNameAscending = Policy_Asc, SortOnReasonAsc = Policy_Asc,
        PolicyNameDesc = Policy_Dsc, policyNameDescending = Policy_Dsc, SortOnReasonDesc = Policy_Dsc,
        Site = Url_Asc, SortOnUrlAsc = Url_Asc,
        SiteDesc = Url_Dsc, SortOnUrlDesc = Url_Dsc
    }

    public enum HistoryChart
    {
        /// <summary>
        /// Numbering starts at 1, so the four panels are 1 to 4 and the aliases reuse them; 0, the
        /// enum's default, has no name.
        /// </summary>
        TopCategoriesByHitsChart = 1, BandwidthHitsUsageTrendsChart, TodayBandwidthHitsChart, TopCategoriesByBandwidthChart,
        TopCategoriesByHits = TopCategoriesByHitsChart, BandwidthHitsOverTime = BandwidthHitsUsageTrendsChart,
        TodaysBandwidthHits = TodayBandwidthHitsChart, TopCategoriesByBandwidth = TopCategoriesByBandwidthChart
    }

    public enum ActionChart
    {
        /// <summary>
        /// Numbered 1 to 3 with 0 unnamed; together with HistoryChart this names seven of
        /// IDashboard's nine panels, with none for the latest blocked categories grid or today's
        /// stats.
        /// </summary>
        TopBlockedCategoriesChart = 1, LatestBlockedThreatsGrid, LatestBlockedRequestsGrid,
        TopBlocked = TopBlockedCategoriesChart, LatestBlockedThreats = LatestBlockedThreatsGrid,
        LatestBlockedRequests = LatestBlockedRequestsGrid
    }
    #endregion
}
