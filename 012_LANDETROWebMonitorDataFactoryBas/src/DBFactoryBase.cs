using System;
using System.Collections.Generic;
using System.Data;


namespace LANDETRO.WebMonitor.DataFactory.Base
{
    #region interfaces
    
    #region page interfaces
    /// <summary>
    /// Contract for a report data provider; the page layer works only through this interface.
    /// </summary>
    public interface IDBCore
    {
        /// <summary>
        /// The flag tells the implementation whether the call comes after a back-track was started.
        /// </summary>
        void LoadSettings(bool backTrackCalled);

        void ChangeReportingEnabled(bool state);
        void ChangeReportingAnonymizationStatus(bool state);
        bool GetReportingStatus();
        bool CheckService();

		/// <summary>
		/// Returns an int status; its meaning is set by the implementation.
		/// </summary>
		int UpdateSqliteDb(DateTime dtStart);
		int GetSQLiteUpgradeStatus(out string statusString);
		
        //sql server
        bool SqlServerTimeout { get; } 
        bool FailedToCreateSQLDB { get; } 
        bool OldSQLServerDBSchemaFound { get; }
        bool BackTrackingInProgress { get; }
        void StartBackTrack();
        /// <summary>
        /// Outputs the record count and earliest date used for back-tracking.
        /// </summary>
        void GetBackTrackValues(out long recordCount, out DateTime minDate);
        string RetrieveSQLServerPassword();
        void SetSQLServerPassword(string pw);

     
        // Report
        ICategoryReport GetCategoryReport(string userFilter, string siteFilter, string domainFilter, SortOn sortField,
            DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);
        /// <summary>
        /// Overloads without filter strings return the unfiltered report for the same range and
        /// paging.
        /// </summary>
        ICategoryReport GetCategoryReport(SortOn sortField, DateTime dtFrom, DateTime dtTo, 
            bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);

        /// <summary>
        /// Each report returns one page of rows plus TotalPages for the whole result; pageNumber
        /// and recordsPerPage select the page.
        /// </summary>
        IDomainReport GetDomainReport(string userFilter, string siteFilter, string categoryFilter, SortOn sortField,
            DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);
        IDomainReport GetDomainReport(SortOn sortField, DateTime dtFrom, DateTime dtTo, 
            bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);

        ISiteReport GetSiteReport(string userFilter, string domainFilter, string categoryFilter, SortOn sortField,
            DateTime dtFrom, DateTime dtTo,  bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);
        ISiteReport GetSiteReport(SortOn sortField, DateTime dtFrom, DateTime dtTo,
            bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);

        IUserReport GetUserReport(string siteFilter, string categoryFilter, string domainFilter, SortOn sortField,
            DateTime dtFrom, DateTime dtTo,  bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);
        IUserReport GetUserReport(SortOn sortField, DateTime dtFrom, DateTime dtTo, 
            bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch);


        // Blocked Content
        IBlockedActivityLog GetActivityReport(string userFilter, string categoryFilter, string policyFilter, string policyTypeFilter,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        /// <summary>
        /// Blocked reports take no nonRefOnly flag, unlike the browsing reports.
        /// </summary>
        IBlockedActivityLog GetActivityReport(DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);

        IBlockedCategoryReport GetBlockedCategoryReport(string policyFilter, string policyTypeFilter, string userFilter, BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        IBlockedCategoryReport GetBlockedCategoryReport(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);

        IBlockedPolicyReport GetBlockedPolicyReport(string userFilter, string policyTypeFilter, string categoryFilter, BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        IBlockedPolicyReport GetBlockedPolicyReport(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);

        IBlockedPolicyTypeReport GetBlockedPolicyTypeReport(string userFilter, string policyFilter, string categoryFilter, BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        IBlockedPolicyTypeReport GetBlockedPolicyTypeReport(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        
        IBlockedUserReport GetBlockedUserReport(string policyFilter, string policyTypeFilter, string categoryFilter, BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        IBlockedUserReport GetBlockedUserReport(BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage);
        
        
        //Search
        bool UserSearchResultsFound(string siteFilter, string categoryFilter,
            DateTime dtFrom, DateTime dtTo);
        
        /// <summary>
        /// Search checks report only whether any row matches, so a page can decide before loading a
        /// report.
        /// </summary>
        bool SiteSearchResultsFound(string userFilter, string categoryFilter, 
            DateTime dtFrom, DateTime dtTo);
        
        bool DomainSearchResultsFound(string userFilter, string siteFilter, string categoryFilter,
            DateTime dtFrom, DateTime dtTo);

        bool CategorySearchResultsFound(string userFilter, string siteFilter,
            DateTime dtFrom, DateTime dtTo);

        /// <summary>
        /// Returns a table of users for a drop-down list.
        /// </summary>
        DataTable GetUsersForDDL();
        IDashboard GetDashboard();
    }

    /// <summary>
    /// Supplies the header line matching the rows of ICsvObj.
    /// </summary>
    public interface ICsv
    {
        string GetCsvColumns();
    }

    /// <summary>
    /// One data row; its column order must match the GetCsvColumns header.
    /// </summary>
    public interface ICsvObj
    {
        string GetCsvRow();
    }

    /// <summary>
    /// Dashboard made of grids and charts; each part is filled by its Get method before its list is
    /// read.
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
        /// The lists choose which history and action charts to load; the parameterless overload has
        /// no selection.
        /// </summary>
        void GetDashboard(List<HistoryChart> historyList, List<ActionChart> actionList);
        void GetDashboard();
    }

    public interface ILatestBlockedThreatsGrid
    {
        void GetLatestBlockedThreatsGrid();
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
        /// Today's totals as a bare array; the meaning of each index is set by the implementation.
        /// </summary>
        long[] StatsSums { get; }
    }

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

    /// <summary>
    /// Note the list is named BlockedUserList though it holds activity log rows.
    /// </summary>
    public interface IBlockedActivityLog
    {
        List<BlockedActivityLogRow> BlockedUserList { get; }
        int TotalPages { get; }
    }

    /// <summary>
    /// Search variant that also takes nonRefOnly, unlike the IDBCore search methods.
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
    /// <summary>
    /// Each value is passed to the report methods; values are fixed numbers, so reordering would
    /// change stored or transmitted meanings.
    /// </summary>
    public enum SortOn
    {
        Name_Asc = 0,     Name_Dsc = 1,      Time_Asc = 2,       Time_Dsc = 3,       Download_Asc = 4,   
        Download_Dsc = 5, Upload_Asc = 6,    Upload_Dsc = 7,     Hits_Asc = 8,       Hits_Dsc = 9, 
        NumOfSites_Asc = 10, NumOfSites_Dsc = 11, NumOfUsers_Asc = 12, NumOfUsers_Dsc = 13
    }

    /// <summary>
    /// Sort keys for blocked reports, numbered independently from SortOn.
    /// </summary>
    public enum BlockedSortOn
    {
        Name_Asc = 0, Name_Dsc = 1, NumOfUsers_Asc = 2, NumOfUsers_Dsc = 3,
        NumOfSites_Asc = 4, NumOfSites_Dsc = 5, NumOfPolicies_Asc = 6, NumOfPolicies_Dsc = 7, NumOfBreaches_Asc = 8,
        NumOfBreaches_Dsc = 9, PolicyType_Asc = 10, PolicyType_Dsc = 11,
        BlockedOn_Asc = 12, BlockedOn_Dsc = 13, Policy_Asc = 14, Policy_Dsc = 15, Url_Asc = 16, Url_Dsc = 17
    }

    /// <summary>
    /// Starts at 1, so 0 is not a valid chart.
    /// </summary>
    public enum HistoryChart
    {
        TopCategoriesByHitsChart = 1, BandwidthHitsUsageTrendsChart, TodayBandwidthHitsChart, TopCategoriesByBandwidthChart
    }

    /// <summary>
    /// Starts at 1, like HistoryChart.
    /// </summary>
    public enum ActionChart
    {
        TopBlockedCategoriesChart = 1, LatestBlockedThreatsGrid, LatestBlockedRequestsGrid
    }
    #endregion
}
