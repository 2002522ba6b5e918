/*
 * Reads per-site traffic rows from the sites table of a SQLite database and shapes them into
 * DataTables for a statistics view and for CSV export. The constructor fixes the database path,
 * sort order, page and referral filter, reads the page size from configuration, and counts rows to
 * set TotalPages, so the database is touched once before any populate method runs. The two grouped
 * methods fold host names into wildcard domain groups in memory and sort with a DataView; the
 * stats-view one also slices out one page. The other list methods page in SQL with limit and
 * offset and can decode daily usage blobs into ChartValuesList and add user and file-type
 * summaries from the users and access tables. SQLite errors are logged and retried by recursion
 * after a 100 ms pause, with per-instance counters capping retries at ten; other exceptions are
 * logged and swallowed.
 */
using System;
using System.Data;
using System.Collections;
using System.Runtime.Remoting;
using System.IO;
using System.Threading;
using System.Data.SQLite;
using System.Collections.Generic;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// An instance is set up once for one query, and its results pile up in ds and chartValuesList
    /// without being cleared. Calling several populate methods on one instance leaves all of their
    /// output in the same DataSet.
    /// </summary>
    public class URLHistory
    {
        /// <summary>
        /// Replaced in the constructor by GetHistoryPageSize, which only returns positive values,
        /// so the divisions in GetTotalPages and the paging offsets never divide by zero.
        /// </summary>
        private int recordsPerPage = 500;
        /// <summary>
        /// Each query method maps this to an order by clause or a DataView sort string. A value
        /// that a method's switch does not list leaves that result in the order it was read: by
        /// name for the grouped and CSV queries, and unspecified for the others.
        /// </summary>
        private URLHistorySort.SortOn sortField;
        /// <summary>
        /// Trimmed path used by every query method except IsNewDBFormat, which takes its own path
        /// argument.
        /// </summary>
        private string dbPath = string.Empty;
        /// <summary>
        /// Keyed by rowid as a string, and each value is a 288-element uint array decoded from the
        /// dailyusage blob. The keys are compared as strings, so "10" sorts before "9".
        /// </summary>
        private SortedList chartValuesList;
        /// <summary>
        /// Receives every result table; the grouped methods add a new table on each call, and the
        /// SQL-paged methods fill through the adapter into the DataSet.
        /// </summary>
        private DataSet ds;
        /// <summary>
        /// One-based: the offset is recordsPerPage * (pageNumber - 1), so page 1 starts at row 0
        /// and page 3 with 500 per page starts at row 1000.
        /// </summary>
        private int pageNumber = 1;
        /// <summary>
        /// Retry counter shared by all five methods that fill ds or return the details table. It is
        /// only ever incremented, so together they get at most ten SQLite retries over the
        /// instance's life.
        /// </summary>
        private int errorCount = 0;
        /// <summary>
        /// Separate retry counter for GetTypes, so failures there do not use up the retries of the
        /// calling populate method.
        /// </summary>
        private int errorCount2 = 0;
        /// <summary>
        /// Separate retry counter for GetUsers.
        /// </summary>
        private int errorCount3 = 0;
        /// <summary>
        /// Separate retry counter for GetRecordCount, which runs inside the constructor.
        /// </summary>
        private int errorCount4 = 0;
        /// <summary>
        /// Set in the constructor from the raw sites row count, then overwritten by
        /// PopulateURLHistoryGrouped with a value based on the number of groups.
        /// </summary>
        private int totalPages;
        /// <summary>
        /// When true, the count, both grouped queries and both NonRef queries add "where
        /// nonreferral &gt; 0". PopulateURLHistory and PopulateURLHistoryWithFileTypes ignore it.
        /// </summary>
        private bool nonReferralsOnly;
        /// <summary>
        /// Gates decoding of the dailyusage blob into chartValuesList in the three SQL-paged list
        /// methods.
        /// </summary>
        private bool showCharts = true;

        /// <summary>
        /// Changing this after construction affects later queries but not TotalPages, which was
        /// counted with the filter value given to the constructor.
        /// </summary>
        public bool NonRefferalsOnly
        {
            get
            {
                return this.nonReferralsOnly;
            }
            set
            {
                this.nonReferralsOnly = value;
            }
        }

        /// <summary>
        /// When false, the dailyusage column is not read, so a null or short blob cannot fail the
        /// row loop.
        /// </summary>
        public bool ShowCharts
        {
            get
            {
                return this.showCharts;
            }
            set
            {
                this.showCharts = value;
            }
        }

        /// <summary>
        /// Read-only because the sort is fixed when the object is built.
        /// </summary>
        public URLHistorySort.SortOn SortField
        {
            get
            {
                return this.sortField;
            }
        }

        public string DatabasePath
        {
            get
            {
                return this.dbPath;
            }
        }

        /// <summary>
        /// Filled only by the three SQL-paged methods, and only while ShowCharts is true.
        /// </summary>
        public SortedList ChartValuesList
        {
            get
            {
                return this.chartValuesList;
            }
        }

        /// <summary>
        /// Exposes the shared DataSet the populate methods write into; callers read their table
        /// from here after the call returns.
        /// </summary>
        public DataSet URLHistoryDataSet
        {
            get
            {
                return this.ds;
            }
        }

        /// <summary>
        /// Read by the paging methods at call time, so it can be changed between calls. No range
        /// check is made here.
        /// </summary>
        public int PageNumber
        {
            get
            {
                return this.pageNumber;
            }
            set
            {
                this.pageNumber = value;
            }
        }

        /// <summary>
        /// Whichever value was last computed: by the constructor from raw rows, or by
        /// PopulateURLHistoryGrouped from groups.
        /// </summary>
        public int TotalPages
        {
            get
            {
                return this.totalPages;
            }
        }

        //this function is getting called from the stats viewer and csv export
        public URLHistory(string p_sDatabasePath,
                URLHistorySort.SortOn p_SortField,
                int p_iPageNumber,
                bool showCharts, 
                bool nonReferralsOnly,
                string configPath)
        {
            // GetTotalPages on the last line reads recordsPerPage and nonReferralsOnly, so both
            // must be assigned first. Moving it earlier would count with the 500 default and the
            // filter off.
            this.chartValuesList = new SortedList();
            this.ds = new DataSet();
            // A null path throws NullReferenceException here, before any database access.
            this.dbPath = p_sDatabasePath.Trim();
            this.sortField = p_SortField;
            this.pageNumber = p_iPageNumber;
            this.showCharts = showCharts;
            // This replaces the field initializer, so configuration decides the page size for
            // every method.
            this.recordsPerPage = this.GetHistoryPageSize(configPath);
            this.nonReferralsOnly = nonReferralsOnly;
            // Opens the database to count rows, so building an object already needs a readable
            // file; a missing file only logs a warning and gives 0 rows.
            this.totalPages = this.GetTotalPages();
        }

        /// <summary>
        /// Returns a positive page size from the Stats_Results_Per_Page option in the Config
        /// section, falling back to 500. For example, "250" gives 250, while "abc" or "0" give 500.
        /// </summary>
        private int GetHistoryPageSize(string configPath)
        {
            int pageSize = 500;
            try
            {
                // Any exception from reading the settings, such as a missing or unreadable config
                // file, is swallowed by the empty catch below, and pageSize keeps its starting
                // value of 500.
                ConfigSettings cs = new ConfigSettings(configPath, "Config", "Stats_Results_Per_Page");

                string result = cs.GetOptionValue("500");

                // TryParse sets pageSize to 0 on failure, so both failed parses and non-positive
                // values are reset to 500 here.
                if (!Int32.TryParse(result, out pageSize) || pageSize <= 0)
                {
                    pageSize = 500;
                }
            }
            catch {
            }

            return pageSize;
        }
    
        // this is for CSV export
        public void PopulateURLHistroyGroupedForCSV()
        {
            // Builds a CSV table with one row per wildcard domain group, holding the summed
            // downloaded bytes, uploaded bytes and hits. It is sorted by sortField but not paged,
            // and is added to ds.
            try
            {
                if (File.Exists(this.dbPath) == true)
                {

                    // Rows come back ordered by name, so groups appear in the table in order of
                    // their first member's name before the sort step.
                    string query = "select rowid, name, bytesin, bytesout, hits, siteinfo as sitecategory from sites ";

                    if (this.nonReferralsOnly)
                    {
                        query += "where nonreferral > 0 ";
                    }

                    query += "order by name asc";

                    // The connection is not opened here; the adapter's Fill opens it and closes it
                    // again when it finds it closed.
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteDataAdapter da = new SQLiteDataAdapter(query, conn);
                    DataTable dt = new DataTable();

                    da.Fill(dt);

                    //this would be the table where results will be store...

                    DataTable tempDt = new DataTable();
                    // Unique plus the primary key below lets Rows.Find look up a group row by its
                    // wildcard name.
                    DataColumn dc = new DataColumn("Site");

                    dc.Unique = true;
                    tempDt.Columns.Add(dc);

                    // The totals are typed Int64, so the sums below stay numeric and sort by value
                    // rather than as text.
                    tempDt.Columns.Add("BytesDownloaded", typeof(System.Int64));
                    tempDt.Columns.Add("BytesUploaded", typeof(System.Int64));
                    tempDt.Columns.Add("Hits", typeof(System.Int64));

                    DataColumn[] dcPrimaryKeys = new DataColumn[1];
                    dcPrimaryKeys[0] = dc;

                    //assigning the "Site" column as the primary key...
                    tempDt.PrimaryKey = dcPrimaryKeys;

                    // name, fld and z are reused on every pass, and z also serves as the throwaway
                    // out target of the digit test.
                    string name = "";
                    string fld = "";
                    int z = 0;
                    DataRow dr;
                    //until here
                    
                    //now we add the rows to this table, but with appropriate site name...
                    Hashtable siteNames = new Hashtable();
                   
                    // Each raw row either starts a new group row or is added into an existing one.
                    foreach (DataRow ddr in dt.Rows)
                    {
                        // A null name gives an empty string through DBNull.ToString, so the empty
                        // check below also skips null names.
                        name = ddr["name"].ToString();

                        //skip empty names and names ending in a digit
                        if ((name.Trim().Equals("")) ||
                            (int.TryParse(name.Substring(name.Length - 1), out z) == true))
                        {
                            continue;
                        }

                        //if we reach here its a legit site...process it....
                        try
                        {
                            //position of the last dot
                            z = name.LastIndexOf('.');

                            //the name has at least one dot
                            if (z >= 0)
                            {
                                //from the website name, strip the top level domain, i.e. 0.images.live-as2-3.kaffeine.ch -> 0.images.live-as2-3.kaffeine
                                fld = name.Substring(0, z); //fld = 0.images.live-as2-3.kaffeine

                                // fld is a prefix of name, so this index into fld is also the
                                // index of the same dot in name, and the Substring calls below
                                // rely on that.
                                z = fld.LastIndexOf('.');

                                //reads the string which starts at the last "." i.e. fld = .kaffeine
                                if (z >= 0)
                                {
                                    // fld is now the second-to-last label with its dot, such as
                                    // ".kaffeine" or ".co". The list below decides whether that
                                    // label is taken as part of a two-part ending.
                                    fld = fld.Substring(z);
                                    if (!(fld.EndsWith(".com")) &&
                                        !(fld.EndsWith(".co")) &&
                                        !(fld.EndsWith(".org")) &&
                                        !(fld.EndsWith(".edu")) &&
                                        !(fld.EndsWith(".jobs")) &&
                                        !(fld.EndsWith(".biz")) &&
                                        !(fld.EndsWith(".net")))
                                    {
                                        //read the name of the site, beginning from wherever the last identifier was found and make the group for the root folder...
                                        //example, in the above case, we have .kaffeine.ch, starting from the "."
                                        //adding the "*" we get - *.kaffeine.ch  

                                        //we need to specify here that the CSV export is on the basis of *.kaffeine.ch 
                                        //but not the parent folder of kaffeine.ch
                                        //i.e these results : http://www.dailymotion.com/swf/x2p5mm&rel=0&eurl=http://boards.kaffeine.ch/viewtopic.php?p=13682
                                        //are part of "http://boards.kaffeine.ch/viewtopic.php?p=13682" and won't occur in "http://kaffeine.ch/"
                                        name = "*" + name.Substring(z);
                                    }
                                    else if (name.IndexOf('.') == z)
                                    {
                                        //if the result was >0 for detecting the mid domain of the site, e.g. like ".com", we'll mask it with
                                        //1 extra dot
                                        name = "*." + name;
                                    }
                                    else
                                    {
                                        fld = name.Substring(0, z);
                                        z = fld.LastIndexOf('.');

                                        //read the complete root domain structure including the mid domain, e.g. like ".co.uk"
                                        name = "*" + name.Substring(z);
                                    }
                                }
                                else
                                {
                                    //the final and simplest case, the site name had just one dot (e.g. example.com) 
                                    name = "*." + name;
                                }
                            }
                        }
                        catch { }

                        // siteNames mirrors the primary key of tempDt, so a hit here means
                        // Rows.Find returns that group's row.
                        if (siteNames.ContainsKey(name) == true)
                        {
                            //tempDt.Rows.Find(name) contains keys for the common sites, whereas DtRow contains just one row with
                            //the sum of values of that rows having common sites....
                            DataRow DtRow = tempDt.Rows.Find(name);
                            // Convert.ToInt64 throws on a null column value. The general catch
                            // then logs it, and no table is added to ds for this call.
                            tempDt.Rows.Find(name)["BytesDownloaded"] = Convert.ToInt64(DtRow["BytesDownloaded"]) + Convert.ToInt64(ddr["bytesin"]);
                            tempDt.Rows.Find(name)["BytesUploaded"] = Convert.ToInt64(DtRow["BytesUploaded"]) + Convert.ToInt64(ddr["bytesout"]);
                            tempDt.Rows.Find(name)["Hits"] = Convert.ToInt64(DtRow["Hits"]) + Convert.ToInt64(ddr["hits"]);
                                
                        }
                        else
                        {
                            //if we reach here, it means the host name was not found in the custom column hash
                            //i.e. this is a unique URL, do just add this to our return datarow.
                            siteNames.Add(name, "");
                            
                            //create a temp row
                            dr = tempDt.NewRow();
                            
                            //populating the values to the new row
                            dr["Site"] = name;
                            // The first member's values start the group totals; later members are
                            // added to them above.
                            dr["BytesDownloaded"] = ddr["bytesin"];
                            dr["BytesUploaded"] = ddr["bytesout"];
                            dr["Hits"] = ddr["hits"];

                            //adding it to the datatable...
                            tempDt.Rows.Add(dr);
                        }

                    }

                    #region Sort Mechanism
																			
                    // Get the default dataview for the table												
                    DataView dataview = tempDt.DefaultView;							
																			
                    // Based on the enum value sort accordingly						
                    switch (sortField)												
                    {												
                        // The sort strings use this table's own column names, which differ from
                        // the stats-view table's names.
                        case URLHistorySort.SortOn.Usage_Desc:		
                            dataview.Sort = "BytesDownloaded DESC";					
                            break;													
                        case URLHistorySort.SortOn.Usage_Asc:		
                            dataview.Sort = "BytesDownloaded ASC";	
                            break;													
                        case URLHistorySort.SortOn.Site_Desc:		
                            dataview.Sort = "Site DESC";		
                            break;													
                        case URLHistorySort.SortOn.Site_Asc:		
                            dataview.Sort = "Site ASC";		
                            break;
                        case URLHistorySort.SortOn.Hits_Desc:
                            dataview.Sort = "Hits DESC";
                            break;
                        case URLHistorySort.SortOn.Hits_Asc:
                            dataview.Sort = "Hits ASC";
                            break;
                    }	
                    #endregion

                    //Get the sorted table
                    tempDt = dataview.ToTable();										
                    
                    // Each call adds another table, so a second call on the same instance leaves
                    // two grouped tables in ds.
                    this.ds.Tables.Add(tempDt);
                }
                else
                {
                    // With no database file, ds gets no table and the caller sees whatever it held
                    // before.
                    DebugHelper.LogWarning("Database not found!",
                                                "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException x)
            {
                // The retry reruns the whole method from the query onward, because nothing has
                // been added to ds when Fill or the loop throws.
                if (this.errorCount < 10)
                {
                    DebugHelper.LogError(x, "LANDETRO.WebMonitor.DataHandler");
                    this.errorCount++;
                    Thread.Sleep(100);

                    // The recursive call uses the same errorCount, which ends the recursion after
                    // at most ten SQLite failures for this instance.
                    this.PopulateURLHistroyGroupedForCSV();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any other error, such as a bad number format, is logged and the method returns
                // with no grouped table added.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }
        
        }

        //this is for the statviewer
        public void PopulateURLHistoryGrouped()
        {
            // Groups sites by the same wildcard rule as the CSV method, keeping the member host
            // names and merged categories for each group. It recomputes totalPages from the group
            // count, sorts, and adds just the rows of pageNumber to ds as a text-only table.
            try
            {
                if (File.Exists(this.dbPath) == true)
                {

                    // Same query as the CSV variant, and it also returns rowid and sitecategory,
                    // which the group rows carry.
                    string query = "select rowid, name, bytesin, bytesout, hits, siteinfo as sitecategory from sites ";

                    if (this.nonReferralsOnly)
                    {
                        query += "where nonreferral > 0 ";
                    }

                    query += "order by name asc";

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteDataAdapter da = new SQLiteDataAdapter(query, conn);
                    DataTable dt = new DataTable();

                    da.Fill(dt);

                    //this would be the table where results will be store...

                    DataTable tempDt = new DataTable();
                    // The primary key on the wildcard group name lets the merge step find a group
                    // with Rows.Find.
                    DataColumn dc = new DataColumn("name");

                    dc.Unique = true;
                    tempDt.Columns.Add(dc);

                    tempDt.Columns.Add("bytesin", typeof(System.Int64));
                    tempDt.Columns.Add("bytesout", typeof(System.Int64));
                    // "sites" collects the original host names of a group joined by "|", in the
                    // form that PopulateURLBWHistoryDetailsTable splits to fetch the member rows.
                    tempDt.Columns.Add("sites");
                    // Left empty here and filled with formatted byte text only for the rows copied
                    // into the page table.
                    tempDt.Columns.Add("sitebytesin");
                    tempDt.Columns.Add("sitecategory");
                    // Holds the rowid of the group's first member only; the other members' rowids
                    // are not kept.
                    tempDt.Columns.Add("rowid");
                    tempDt.Columns.Add("hits", typeof(System.Int64));


                    DataColumn[] dcPrimaryKeys = new DataColumn[1];
                    dcPrimaryKeys[0] = dc;

                    //assigning the "name" column as the primary key...
                    tempDt.PrimaryKey = dcPrimaryKeys;

                    // These working variables are reused for each row; z also takes the out value
                    // of the digit test.
                    string name = "";
                    string fld = "";
                    int z = 0;
                    DataRow dr;
                    //until here
                    
                    //now we add the rows to this table, but with appropriate site name...
                    Hashtable siteNames = new Hashtable();
                   
                    foreach (DataRow ddr in dt.Rows)
                    {
                        // A null name gives an empty string and is skipped by the test below, as
                        // in the CSV method.
                        name = ddr["name"].ToString();

                        //skip empty names and names ending in a digit
                        if ((name.Trim().Equals("")) ||
                            (int.TryParse(name.Substring(name.Length - 1), out z) == true))
                        {
                            continue;
                        }

                        //if we reach here its a legit site...process it....
                        try
                        {
                            //position of the last dot
                            z = name.LastIndexOf('.');

                            //the name has at least one dot
                            if (z >= 0)
                            {
                                //from the website name, strip the top level domain, i.e. 0.images.live-as2-3.kaffeine.ch -> 0.images.live-as2-3.kaffeine
                                fld = name.Substring(0, z); //fld = 0.images.live-as2-3.kaffeine

                                // Because fld is a prefix of name, this index is valid in name for
                                // the Substring calls below.
                                z = fld.LastIndexOf('.');

                                //reads the string which starts at the last "." i.e. fld = .kaffeine
                                if (z >= 0)
                                {
                                    fld = fld.Substring(z);
                                    if (!(fld.EndsWith(".com")) &&
                                        !(fld.EndsWith(".co")) &&
                                        !(fld.EndsWith(".org")) &&
                                        !(fld.EndsWith(".edu")) &&
                                        !(fld.EndsWith(".jobs")) &&
                                        !(fld.EndsWith(".biz")) &&
                                        !(fld.EndsWith(".net")))
                                    {
                                        //read the name of the site, beginning from wherever the last identifier was found and make the group for the root folder...
                                        //example, in the above case, we have .kaffeine.ch, starting from the "."
                                        //adding the "*" we get - *.kaffeine.ch  

                                        //we need to specify here that the grouping is on the basis of *.kaffeine.ch 
                                        //but not the parent folder of kaffeine.ch
                                        //i.e these results : http://www.dailymotion.com/swf/x2p5mm&rel=0&eurl=http://boards.kaffeine.ch/viewtopic.php?p=13682
                                        //are part of "http://boards.kaffeine.ch/viewtopic.php?p=13682" and won't occur in "http://kaffeine.ch/"
                                        name = "*" + name.Substring(z);
                                    }
                                    else if (name.IndexOf('.') == z)
                                    {
                                        //if the result was >0 for detecting the mid domain of the site, e.g. like ".com", we'll mask it with
                                        //1 extra dot
                                        name = "*." + name;
                                    }
                                    else
                                    {
                                        // Moves back one more label, so a listed second-level
                                        // label such as ".co" stays inside the group key.
                                        fld = name.Substring(0, z);
                                        z = fld.LastIndexOf('.');

                                        //read the complete root domain structure including the mid domain, e.g. like ".co.uk"
                                        name = "*" + name.Substring(z);
                                    }
                                }
                                else
                                {
                                    //the final and simplest case, the site name had just one dot (e.g. example.com) 
                                    name = "*." + name;
                                }
                            }
                        }
                        catch { }

                        // Merges this row into its group: it appends the host name, adds up the
                        // totals and extends the category list.
                        if (siteNames.ContainsKey(name) == true)
                        {
                            //tempDt.Rows.Find(name) contains keys for the common sites, whereas DtRow contains just one row with
                            //the sum of values of that rows having common sites....
                            DataRow DtRow = tempDt.Rows.Find(name);
                            tempDt.Rows.Find(name)["sites"] = tempDt.Rows.Find(name)["sites"]
                                                                + "|" +  ddr["name"].ToString();
                            tempDt.Rows.Find(name)["bytesin"] = Convert.ToInt64(DtRow["bytesin"]) + Convert.ToInt64(ddr["bytesin"]);
                            tempDt.Rows.Find(name)["bytesout"] = Convert.ToInt64(DtRow["bytesout"]) + Convert.ToInt64(ddr["bytesout"]);
                            tempDt.Rows.Find(name)["hits"] = Convert.ToInt64(DtRow["hits"]) + Convert.ToInt64(ddr["hits"]);
                            

                            // Each comma-separated category is appended unless the group's text
                            // already contains it. For example, "News" merged with "News,Sport"
                            // becomes "News, Sport". The test is a substring match, so "New"
                            // counts as already present in "News".
                            string[] categories = ddr["sitecategory"].ToString().Split(',');

                            for (int x = 0; x < categories.Length; x++)
                            {
                                if (!DtRow["sitecategory"].ToString().Contains(categories[x]))
                                {
                                    tempDt.Rows.Find(name)["sitecategory"] = tempDt.Rows.Find(name)["sitecategory"]
                                                                            + ", " + categories[x];
                                }
                            }

                        }
                        else
                        {

                            //if we reach here, it means the host name was not found in the custom column hash
                            //i.e. this is a unique URL, do just add this to our return datarow.
                            siteNames.Add(name, "");
                            
                            //create a temp row
                            dr = tempDt.NewRow();
                            
                            //populating the values to the new row
                            dr["name"] = name;
                            dr["bytesin"] = ddr["bytesin"];
                            dr["bytesout"] = ddr["bytesout"];
                            dr["sites"] = ddr["name"];
                            // A new group takes its key, rowid, totals and categories from this
                            // first member.
                            dr["rowid"] = ddr["rowid"];
                            dr["hits"] = ddr["hits"];
                            dr["sitecategory"] = ddr["sitecategory"];

                            //adding it to the datatable...
                            tempDt.Rows.Add(dr);
                        }

                    } // end-> foreach loop....

                    //this has to be the last step, after we get hold of the return object - DataRow
                    #region Paging
                    double pages = tempDt.Rows.Count / this.recordsPerPage;

                    int pageCount = (int)Math.Ceiling(pages);                                        
                    this.totalPages = pageCount + 1;

                    long byteTotal = 0;
                    long byteTotalOut = 0;
                    
                    //now we have group the master datatable for page no and results per page...                
                    int i = recordsPerPage;
                    // j is the first row index of the requested page; page 3 at 500 per page
                    // starts at 1000.
                    int j = recordsPerPage * (this.pageNumber - 1);

                    // Clamps the count to what remains. With 1200 groups on page 3, i becomes 200.
                    // A page past the end makes i zero or negative, so the copy loop does not run
                    // and an empty page table is added.
                    if (recordsPerPage > (tempDt.Rows.Count - j))
                    {
                        i = (tempDt.Rows.Count - j);
                    }

                    //here create a temp datatable which has the specific number of results we need to display on a page
                    DataTable tempDt2 = new DataTable();
                    tempDt2.Columns.Add("name");
                    tempDt2.Columns.Add("bytesin");
                    tempDt2.Columns.Add("bytesout");
                    tempDt2.Columns.Add("sites");
                    tempDt2.Columns.Add("sitebytesin");
                    tempDt2.Columns.Add("rowid");
                    tempDt2.Columns.Add("hits");
                    tempDt2.Columns.Add("sitecategory");

                    #region Sort Mechanism
																			
                    // Get the default dataview for the table												
                    DataView dataview = tempDt.DefaultView;							
																			
                    // Based on the enum value sort accordingly						
                    switch (sortField)												
                    {												
                        case URLHistorySort.SortOn.Usage_Desc:		
                            dataview.Sort = "bytesin DESC";					
                            break;													
                        case URLHistorySort.SortOn.Usage_Asc:		
                            dataview.Sort = "bytesin ASC";	
                            break;													
                        case URLHistorySort.SortOn.Site_Desc:		
                            dataview.Sort = "name DESC";		
                            break;													
                        case URLHistorySort.SortOn.Site_Asc:		
                            dataview.Sort = "name ASC";		
                            break;
                        case URLHistorySort.SortOn.Hits_Desc:
                            dataview.Sort = "hits DESC";
                            break;
                        case URLHistorySort.SortOn.Hits_Asc:
                            dataview.Sort = "hits ASC";
                            break;
                        case URLHistorySort.SortOn.SiteCategory_Desc:
                            dataview.Sort = "sitecategory DESC";
                            break;
                        case URLHistorySort.SortOn.SiteCategory_Asc:
                            dataview.Sort = "sitecategory ASC";
                            break;
                            
                    }	
                    #endregion

                    //Get the sorted table
                    tempDt = dataview.ToTable();										

                    

                    // Copies i consecutive sorted rows starting at j into the page table.
                    for (int k = 0; k < i; k++)
                    {
                        //create the data row which will hold the final results which need to be returned....
                        dr = tempDt2.NewRow();

                        //populating the values to the new row
                        dr["name"] = tempDt.Rows[j]["name"];
                        dr["bytesin"] = tempDt.Rows[j]["bytesin"];
                        dr["bytesout"] = tempDt.Rows[j]["bytesout"];
                        dr["sites"] = tempDt.Rows[j]["sites"];
                        dr["rowid"] = tempDt.Rows[j]["rowid"];
                        dr["sitecategory"] = tempDt.Rows[j]["sitecategory"];
                        dr["hits"] = tempDt.Rows[j]["hits"];

                        //adding it to the datatable...
                        tempDt2.Rows.Add(dr);

                        // The values just copied are read back from the page table's text columns
                        // and parsed as Int64 for formatting.
                        byteTotal = Convert.ToInt64(tempDt2.Rows[k]["bytesin"]);
                        byteTotalOut = Convert.ToInt64(tempDt2.Rows[k]["bytesout"]);
                        if (byteTotalOut == 0)
                        {
                            tempDt2.Rows[k]["sitebytesin"] = Formatters.GetFormattedBytes(byteTotal);
                        }
                        else
                        {
                            tempDt2.Rows[k]["sitebytesin"] = Formatters.GetFormattedBytes(byteTotal) + " / " + Formatters.GetFormattedBytes(byteTotalOut); 
                        }

                        // j advances through the sorted table while k indexes the page table from
                        // 0.
                        j++;
                    }

                    //then add the temp table into the final ds table...
                    this.ds.Tables.Add(tempDt2);
                    #endregion
                }
                else
                {
                    // With no database file, totalPages keeps the constructor's value and ds gets
                    // no table.
                    DebugHelper.LogWarning("Database not found!",
                                                "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException x)
            {
                // A retry reruns the whole method, and nothing has been added to ds when the
                // failure happens.
                if (this.errorCount < 10)
                {
                    DebugHelper.LogError(x, "LANDETRO.WebMonitor.DataHandler");
                    this.errorCount++;
                    Thread.Sleep(100);

                    this.PopulateURLHistoryGrouped();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any other exception, such as a null total or a failed parse, is logged and ends
                // the method without adding the page table.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        //this overload is called by the csv exporter
        public void NewPopulateURLHistoryNonRefForCSV()
        {
            // Fills ds with one row per site and no grouping or paging, always ordered by name
            // whatever sortField holds. The aliases give the same column names as the grouped CSV
            // table, though in a different order.
            try
            {
                if (File.Exists(this.dbPath) == true)
                {
                    // The aliases rename the columns at query time, so no copying into a second
                    // table is needed.
                    string query = "select name as Site, hits as Hits, bytesin as BytesDownloaded, bytesout as BytesUploaded from sites ";

                    if (this.nonReferralsOnly)
                    {
                        query += "where nonreferral > 0 ";
                    }

                    // sortField is not consulted here, so name ascending is the only order this
                    // export produces.
                    string orderBy = "order by name asc";

                    query += orderBy;

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteDataAdapter da = new SQLiteDataAdapter(query, conn);

                    // The adapter writes straight into the shared DataSet, so repeated calls add
                    // rows to the same filled table.
                    da.Fill(this.ds);

                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!",
                                                "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException x)
            {
                // The shared errorCount limits retries, as in the other populate methods.
                if (this.errorCount < 10)
                {
                    DebugHelper.LogError(x, "LANDETRO.WebMonitor.DataHandler");
                    this.errorCount++;
                    Thread.Sleep(100);

                    // A failure at Fill leaves ds without this call's rows, so the rerun does not
                    // duplicate them.
                    this.NewPopulateURLHistoryNonRefForCSV();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and the method returns with whatever ds already
                // holds.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        public void NewPopulateURLHistoryNonRef()
        {
            // Loads one SQL-side page of sites, honouring the referral filter, into ds. It then
            // decodes chart data if requested and formats the byte totals for display.
            try
            {
                if (File.Exists(this.dbPath) == true)
                {
                    // The '' columns are placeholders so the DataTable has them to write into;
                    // this method fills only sitebytesin, leaving sitesurftime and usersorip
                    // empty.
                    string query = "select rowid, name, hits, bytesin, bytesout, '' as sitebytesin, surftime, '' as sitesurftime, "
                                    + "'' as usersorip, dailyusage, siteinfo as sitecategory from sites ";

                    if (this.nonReferralsOnly)
                    {
                        query += "where nonreferral > 0 ";
                    }

                    string orderBy = String.Empty;
                    // SurfTime sort values are not listed here, so they leave the query without an
                    // order by clause.
                    switch (this.sortField)
                    {
                        case URLHistorySort.SortOn.Usage_Asc:
                            orderBy = "order by bytesin asc";
                            break;
                        case URLHistorySort.SortOn.Usage_Desc:
                            orderBy = "order by bytesin desc";
                            break;
                        case URLHistorySort.SortOn.Hits_Asc:
                            orderBy = "order by hits asc";
                            break;
                        case URLHistorySort.SortOn.Hits_Desc:
                            orderBy = "order by hits desc";
                            break;
                        case URLHistorySort.SortOn.Site_Asc:
                            orderBy = "order by name asc";
                            break;
                        case URLHistorySort.SortOn.Site_Desc:
                            orderBy = "order by name desc";
                            break;
                        case URLHistorySort.SortOn.SiteCategory_Asc:
                            orderBy = "order by siteinfo asc";
                            break;
                        case URLHistorySort.SortOn.SiteCategory_Desc:
                            orderBy = "order by siteinfo desc";
                            break;
                    }

                    query += orderBy;

                    // With 500 per page and page 3 this appends " limit 500 offset 1000".
                    query += " limit " + this.recordsPerPage + " offset " + (this.recordsPerPage * (this.pageNumber - 1));

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");

                    SQLiteDataAdapter da = new SQLiteDataAdapter(query, conn);

                    da.Fill(this.ds);

                    // The loop assumes the filled table is Tables[0], which holds when ds was
                    // empty before this call.
                    foreach (DataRow dr in this.ds.Tables[0].Rows)
                    {                                                
                        //Get the daily usage data
                        if (showCharts)
                        {
                            // A null dailyusage fails this cast with InvalidCastException; the
                            // general catch logs it and the remaining rows keep their empty
                            // placeholders.
                            byte[] dailyUsageData = (byte[])dr["dailyusage"];

                            Stream str = new MemoryStream(dailyUsageData);
                            BinaryReader brdr = new BinaryReader(str);

                            // Reads exactly 288 unsigned 32-bit values with BinaryReader's
                            // little-endian format, so the blob needs at least 1152 bytes. A
                            // shorter blob throws EndOfStreamException, and extra bytes are
                            // ignored.
                            uint[] val = new uint[288];
                            for (int x = 0; x <= 287; x++)
                            {
                                val[x] = brdr.ReadUInt32();
                            }

                            // SortedList.Add throws on a repeated key, so loading the same rows
                            // twice on one instance fails at the first repeated rowid.
                            this.chartValuesList.Add(dr["rowid"].ToString(), val);
                        }

                        int siteRowId = 0;
                        
                        // The parsed rowid is not passed on in this method.
                        int.TryParse(dr["rowid"].ToString(), out siteRowId);

                       //Formatting the bytes display
                        long byteTotal = Convert.ToInt64(dr["bytesin"]);
                        long byteTotalOut = Convert.ToInt64(dr["bytesout"]);
                        // With no upload bytes only the download total is shown; otherwise the
                        // text has the form "download / upload" built by
                        // Formatters.GetFormattedBytes.
                        if (byteTotalOut == 0)
                        {
                            dr["sitebytesin"] = Formatters.GetFormattedBytes(byteTotal);
                        }
                        else
                        {
                            dr["sitebytesin"] = Formatters.GetFormattedBytes(byteTotal) + " / " + Formatters.GetFormattedBytes(byteTotalOut); 
                        }
                    }
                    // Close is called on a connection that Fill has already closed, which ADO.NET
                    // treats as harmless.
                    conn.Close();
                }
                else
                {
                    // With no database file, nothing is filled and ds is left as it was.
                    DebugHelper.LogWarning("Database not found!",
                                                "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException x)
            {
                // The retry shares errorCount with the other populate methods.
                if (this.errorCount < 10)
                {
                    DebugHelper.LogError(x, "LANDETRO.WebMonitor.DataHandler");
                    this.errorCount++;
                    Thread.Sleep(100);

                    // A failure inside the row loop comes after Fill, so a retry fills the same
                    // table again on top of the rows already loaded.
                    this.NewPopulateURLHistoryNonRef();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions, such as a short blob, are logged and the method returns early.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /* this method returns bandwidth usage break down as a table*/
        public DataTable PopulateURLBWHistoryDetailsTable(string siteName)
        {
            // Returns the sites rows whose name equals the given name or any of its "|"-separated
            // parts, with formatted byte text. This matches the sites column built by
            // PopulateURLHistoryGrouped, so one group can be expanded into its members.
            DataTable dt = new DataTable();
            try
            {
                if (File.Exists(this.dbPath) == true)
                {
                    string query = "select rowid, name, hits, bytesin, bytesout, '' as sitebytesin, dailyusage, siteinfo as sitecategory from sites where (";

                    List<SQLiteParameter> parameters = new List<SQLiteParameter>();

                    SQLiteParameter parameter;

                    // Each part of the name is bound as its own parameter, so host names with
                    // quotes cannot change the query text.
                    if (siteName.Contains("|"))
                    {
                        string[] name = siteName.Split('|');
                        for (int i = 0; i < name.Length; i++)
                        {
                            // For "a.com|b.com" the clause becomes "where ( name = @Site0  or
                            // name = @Site1 ) ", and on the last part the closing parenthesis is
                            // added.
                            query += " name = @Site" + i + " ";
                            parameter = new SQLiteParameter("Site" + i);
                            parameter.Value = name[i];
                            parameters.Add(parameter);

                            if (i != (name.Length - 1))
                            {
                                query += " or ";
                            }
                            else
                            {
                                query += ") ";
                            }
                        }
                    }
                    else
                    {         
                        // A single name needs only one parameter and closes the parenthesis opened
                        // in the base query.
                        query += " name = @Site)";
                        parameter = new SQLiteParameter("Site");
                        parameter.Value = siteName;
                        parameters.Add(parameter);
                    }

                    string orderBy = String.Empty;
                    // The same sort mapping as the SQL-paged list methods; no limit or offset is
                    // added, so every matching row is returned.
                    switch (this.sortField)
                    {
                        case URLHistorySort.SortOn.Usage_Asc:
                            orderBy = "order by bytesin asc";
                            break;
                        case URLHistorySort.SortOn.Usage_Desc:
                            orderBy = "order by bytesin desc";
                            break;
                        case URLHistorySort.SortOn.Hits_Asc:
                            orderBy = "order by hits asc";
                            break;
                        case URLHistorySort.SortOn.Hits_Desc:
                            orderBy = "order by hits desc";
                            break;
                        case URLHistorySort.SortOn.Site_Asc:
                            orderBy = "order by name asc";
                            break;
                        case URLHistorySort.SortOn.Site_Desc:
                            orderBy = "order by name desc";
                            break;
                        case URLHistorySort.SortOn.SiteCategory_Asc:
                            orderBy = "order by siteinfo asc";
                            break;
                        case URLHistorySort.SortOn.SiteCategory_Desc:
                            orderBy = "order by siteinfo desc";
                            break;
                    }

                    query += orderBy;

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");

                    SQLiteDataAdapter da = new SQLiteDataAdapter(query, conn);

                    // The parameters are attached to the adapter's select command after it is
                    // created from the query text, so they must exist before Fill runs.
                    foreach (SQLiteParameter parame in parameters)
                    {
                        da.SelectCommand.Parameters.Add(parame);
                    }

                    // Fills a local table rather than ds, so this method leaves the shared DataSet
                    // untouched.
                    da.Fill(dt);

                    foreach (DataRow dr in dt.Rows)
                    {                                                
                        // The parsed rowid is not used further in this loop.
                        int siteRowId = 0;
                        
                        int.TryParse(dr["rowid"].ToString(), out siteRowId);

                       //Formatting the bytes display
                        long byteTotal = Convert.ToInt64(dr["bytesin"]);
                        long byteTotalOut = Convert.ToInt64(dr["bytesout"]);
                        // Same display rule as the list methods: the upload total is appended only
                        // when it is non-zero.
                        if (byteTotalOut == 0)
                        {
                            dr["sitebytesin"] = Formatters.GetFormattedBytes(byteTotal);
                        }
                        else
                        {
                            dr["sitebytesin"] = Formatters.GetFormattedBytes(byteTotal) + " / " + Formatters.GetFormattedBytes(byteTotalOut); 
                        }
                    }
                    conn.Close();
                }
                else
                {
                    // With no database file, an empty table with no columns is returned.
                    DebugHelper.LogWarning("Database not found!",
                                                "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException x)
            {
                if (this.errorCount < 10)
                {
                    DebugHelper.LogError(x, "LANDETRO.WebMonitor.DataHandler");
                    this.errorCount++;
                    Thread.Sleep(100);

                    // The retry builds a fresh table and returns it in place of the partly filled
                    // one; it uses the shared errorCount.
                    dt = this.PopulateURLBWHistoryDetailsTable(siteName);
                }
                else
                {
                    // Once the shared retries are used up, the table built so far is returned,
                    // which may be empty.
                    return dt;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and the partly processed table is still returned
                // below.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }

            return dt;
        }

        public void PopulateURLHistoryWithFileTypes()
        {
            // Loads one SQL-side page of all sites into ds, ignoring the referral filter, with the
            // raw payloadtypes column as filetypes. It also decodes chart data, adds a user
            // summary per row, and formats bytes and surf time.
            try
            {
                if (File.Exists(this.dbPath) == true)
                {
                    // filetypes here is the stored payloadtypes value as is; no GetTypes summary
                    // is built in this method.
                    string query = "select rowid, name, hits, bytesin, bytesout, '' as sitebytesin, surftime, '' as sitesurftime, '' as usersorip, "
                                    + "dailyusage, siteinfo as sitecategory, payloadtypes as filetypes from sites ";
                    string orderBy = String.Empty;
                    // This mapping also covers SurfTime sorting, which the NonRef method does not.
                    switch (this.sortField)
                    {
                        case URLHistorySort.SortOn.Usage_Asc:
                            orderBy = "order by bytesin asc";
                            break;
                        case URLHistorySort.SortOn.Usage_Desc:
                            orderBy = "order by bytesin desc";
                            break;
                        case URLHistorySort.SortOn.SurfTime_Asc:
                            orderBy = "order by surftime asc";
                            break;
                        case URLHistorySort.SortOn.SurfTime_Desc:
                            orderBy = "order by surftime desc";
                            break;
                        case URLHistorySort.SortOn.Hits_Asc:
                            orderBy = "order by hits asc";
                            break;
                        case URLHistorySort.SortOn.Hits_Desc:
                            orderBy = "order by hits desc";
                            break;
                        case URLHistorySort.SortOn.Site_Asc:
                            orderBy = "order by name asc";
                            break;
                        case URLHistorySort.SortOn.Site_Desc:
                            orderBy = "order by name desc";
                            break;
                        case URLHistorySort.SortOn.SiteCategory_Asc:
                            orderBy = "order by siteinfo asc";
                            break;
                        case URLHistorySort.SortOn.SiteCategory_Desc:
                            orderBy = "order by siteinfo desc";
                            break;
                    }

                    query += orderBy;
                    // Paging works as in the NonRef method: page 2 at 500 per page appends " limit
                    // 500 offset 500".
                    query += " limit " + this.recordsPerPage + " offset " + (this.recordsPerPage * (this.pageNumber - 1));

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");

                    SQLiteDataAdapter da = new SQLiteDataAdapter(query, conn);

                    // The next loop assumes this result is Tables[0], which holds when ds started
                    // empty.
                    da.Fill(this.ds);

                    //Populate users
                    foreach (DataRow dr in this.ds.Tables[0].Rows)
                    {                                                
                        //Get the daily usage data
                        if (showCharts)
                        {
                            // Chart decoding works as in the NonRef method: a null blob fails the
                            // cast and a blob shorter than 1152 bytes fails the reads.
                            byte[] dailyUsageData = (byte[])dr["dailyusage"];

                            Stream str = new MemoryStream(dailyUsageData);
                            BinaryReader brdr = new BinaryReader(str);

                            uint[] val = new uint[288];
                            for (int x = 0; x <= 287; x++)
                            {
                                val[x] = brdr.ReadUInt32();
                            }

                            // Repeated rowid keys make SortedList.Add throw, so this method should
                            // run once per instance while charts are on.
                            this.chartValuesList.Add(dr["rowid"].ToString(), val);
                        }

                        int siteRowId = 0;
                        
                        // If rowid cannot be parsed, siteRowId stays 0, and GetUsers queries
                        // siterowid 0 on the connection that Fill left closed.
                        int.TryParse(dr["rowid"].ToString(), out siteRowId);
                        
                        //Getting users
                        dr["usersorip"] = GetUsers(siteRowId, conn);

                        //Formatting the bytes display
                        long byteTotal = Convert.ToInt64(dr["bytesin"]);
                        // After the byte text is set, surftime is converted with Convert.ToInt32
                        // for GetFormattedHours; a null surftime throws and ends the loop through
                        // the general catch.
                        long byteTotalOut = Convert.ToInt64(dr["bytesout"]);
                        if (byteTotalOut == 0)
                        {
                            dr["sitebytesin"] = Formatters.GetFormattedBytes(byteTotal);
                        }
                        else
                        {
                            dr["sitebytesin"] = Formatters.GetFormattedBytes(byteTotal) + " / " + Formatters.GetFormattedBytes(byteTotalOut); 
                        }
                        
                        //Formatting the surf time
                        dr["sitesurftime"] = Formatters.GetFormattedHours(Convert.ToInt32(dr["surftime"]));
                    }
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!",
                                                "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException x)
            {
                // The retry shares errorCount with the other populate methods.
                if (this.errorCount < 10)
                {
                    DebugHelper.LogError(x, "LANDETRO.WebMonitor.DataHandler");
                    this.errorCount++;
                    Thread.Sleep(100);

                    // A failure after Fill reruns the whole method, so the same table can be
                    // filled a second time.
                    this.PopulateURLHistoryWithFileTypes();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and the rows processed so far keep their values.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        public void PopulateURLHistory()
        {
            // Like PopulateURLHistoryWithFileTypes, but filetypes is replaced per row by a
            // GetTypes summary, so each row costs two extra queries: 1000 more for a full page of
            // 500.
            try
            {
                if (File.Exists(this.dbPath) == true)
                {
                    // filetypes starts as a '' placeholder and is overwritten with the GetTypes
                    // text in the loop below.
                    string query = "select rowid, name, hits, bytesin, bytesout, '' as sitebytesin, surftime, '' as sitesurftime, "
                                    + "'' as usersorip, dailyusage, '' as filetypes, siteinfo as sitecategory from sites ";
                    string orderBy = String.Empty;
                    switch (this.sortField)
                    {
                        case URLHistorySort.SortOn.Usage_Asc:
                            orderBy = "order by bytesin asc";
                            break;
                        case URLHistorySort.SortOn.Usage_Desc:
                            orderBy = "order by bytesin desc";
                            break;
                        case URLHistorySort.SortOn.SurfTime_Asc:
                            orderBy = "order by surftime asc";
                            break;
                        case URLHistorySort.SortOn.SurfTime_Desc:
                            orderBy = "order by surftime desc";
                            break;
                        case URLHistorySort.SortOn.Hits_Asc:
                            orderBy = "order by hits asc";
                            break;
                        case URLHistorySort.SortOn.Hits_Desc:
                            orderBy = "order by hits desc";
                            break;
                        case URLHistorySort.SortOn.Site_Asc:
                            orderBy = "order by name asc";
                            break;
                        case URLHistorySort.SortOn.Site_Desc:
                            orderBy = "order by name desc";
                            break;
                        case URLHistorySort.SortOn.SiteCategory_Asc:
                            orderBy = "order by siteinfo asc";
                            break;
                        case URLHistorySort.SortOn.SiteCategory_Desc:
                            orderBy = "order by siteinfo desc";
                            break;
                    }

                    query += orderBy;
                    // The offset grows with pageNumber; page 1 gives " limit 500 offset 0" at the
                    // default size.
                    query += " limit " + this.recordsPerPage + " offset " + (this.recordsPerPage * (this.pageNumber - 1));

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");

                    SQLiteDataAdapter da = new SQLiteDataAdapter(query, conn);

                    // The loop below reads Tables[0] on the assumption that ds was empty before
                    // this fill.
                    da.Fill(this.ds);

                    //Populate users and types
                    foreach (DataRow dr in this.ds.Tables[0].Rows)
                    {                                                
                        //Get the daily usage data
                        if (showCharts)
                        {
                            // A null or short blob throws here, as in the other chart decoders,
                            // and ends the row loop.
                            byte[] dailyUsageData = (byte[])dr["dailyusage"];

                            Stream str = new MemoryStream(dailyUsageData);
                            BinaryReader brdr = new BinaryReader(str);

                            uint[] val = new uint[288];
                            for (int x = 0; x <= 287; x++)
                            {
                                val[x] = brdr.ReadUInt32();
                            }

                            // The rowid string key must be unique within chartValuesList for the
                            // whole life of the instance.
                            this.chartValuesList.Add(dr["rowid"].ToString(), val);
                        }

                        int siteRowId = 0;
                        
                        // siteRowId is passed to both helpers, and an unparsable rowid sends 0 to
                        // both.
                        int.TryParse(dr["rowid"].ToString(), out siteRowId);
                        
                        //Getting file types
                        dr["filetypes"] = GetTypes(siteRowId, conn);
                        
                        //Getting users
                        dr["usersorip"] = GetUsers(siteRowId, conn);

                        //Formatting the bytes display
                        long byteTotal = Convert.ToInt64(dr["bytesin"]);
                        long byteTotalOut = Convert.ToInt64(dr["bytesout"]);
                        if (byteTotalOut == 0)
                        {
                            dr["sitebytesin"] = Formatters.GetFormattedBytes(byteTotal);
                        }
                        else
                        {
                            dr["sitebytesin"] = Formatters.GetFormattedBytes(byteTotal) + " / " + Formatters.GetFormattedBytes(byteTotalOut); 
                        }
                        
                        //Formatting the surf time
                        dr["sitesurftime"] = Formatters.GetFormattedHours(Convert.ToInt32(dr["surftime"]));
                    }
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!",
                                                "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException x)
            {
                // The retry shares errorCount with the other populate methods.
                if (this.errorCount < 10)
                {
                    DebugHelper.LogError(x, "LANDETRO.WebMonitor.DataHandler");
                    this.errorCount++;
                    Thread.Sleep(100);

                    // A failure inside GetTypes or GetUsers is handled there and does not come
                    // back here as a SQLiteException.
                    this.PopulateURLHistory();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and the rows processed so far keep their values.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Builds text such as "7 file types - A(10), B(5), C(3), D(2), E(1), ..." from the access
        /// rows of one site, with up to five types in descending order of summed count. It returns
        /// an empty string when there are no rows.
        /// </summary>
        private string GetTypes(int p_iSiteRowID, SQLiteConnection p_Conn)
        {
            string types = string.Empty;
            try
            {

                // siteRowId is an int, so it is concatenated into the SQL as a plain number.
                string query = "select payloadtypein, sum(count) as mycount from access where siterowid = " + p_iSiteRowID
                            + " group by payloadtypein order by mycount desc";

                SQLiteDataAdapter da = new SQLiteDataAdapter(query, p_Conn);

                DataSet ds = new DataSet();

                da.Fill(ds);

                int x = 0;

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (types == string.Empty)
                    {
                        // The header uses the total number of distinct types, even when fewer than
                        // that are listed after it.
                        types = ds.Tables[0].Rows.Count.ToString() + " file types - ";
                    }
                    
                    // FileTypes.GetFileType turns the stored numeric type into its display name,
                    // followed by its summed count in parentheses.
                    types = types + FileTypes.GetFileType(Convert.ToInt32(dr["payloadtypein"])) + "("
                                + Convert.ToString(dr["mycount"]) + "), ";
                    
                    x++;
                    
                    // After the fifth entry, x becomes 5, so "..." is appended and the loop stops.
                    if (x > 4) 
                    {
                        types += "...";
                        break;
                    }
                }

                // Removes the trailing ", " from a list of up to five, so "3 file types - A(10),
                // B(5), C(3), " becomes "3 file types - A(10), B(5), C(3)". A list ending in "..."
                // keeps its final comma.
                types = types.Trim().TrimEnd(',');
            }
            catch (SQLiteException x)
            {
                // A retry starts again from an empty string, so no partial text is carried over;
                // errorCount2 caps it at ten per instance.
                if (this.errorCount2 < 10)
                {
                    DebugHelper.LogError(x, "LANDETRO.WebMonitor.DataHandler");
                    this.errorCount2++;
                    Thread.Sleep(100);

                    types = this.GetTypes(p_iSiteRowID, p_Conn);
                }
                else
                {
                    // When the retries are used up, the text built before the failure is returned.
                    return types;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and whatever text was built is returned.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }

            return types;
        }

        /// <summary>
        /// Builds text such as "7 users - alice, bob, ..." listing up to five user names by
        /// descending number of access rows for one site. It returns an empty string when there are
        /// none.
        /// </summary>
        private string GetUsers(int p_iSiteRowID, SQLiteConnection p_Conn)
        {
            string users = string.Empty;
            try
            {
                // The count is of matching access rows per user name, not of any count column, so
                // it ranks users by how many access entries they have.
                string query = "select u.name as username, count(u.name) as mycount from users u, access a where "
                                + "u.rowid = a.userrowid and a.siterowid = " + p_iSiteRowID
                            + " group by u.name order by mycount desc";

                SQLiteDataAdapter da = new SQLiteDataAdapter(query, p_Conn);

                DataSet ds = new DataSet();

                da.Fill(ds);

                int x = 0;

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    if (users == string.Empty)
                    {
                        // The header number is the total of distinct user names, even when only
                        // five are listed.
                        users = ds.Tables[0].Rows.Count.ToString() + " users - ";
                    }
                    users = users + dr["username"].ToString() + ", ";
                    x++;
                    // After the fifth name, "..." is appended and the loop stops, as in GetTypes.
                    if (x > 4)
                    {
                        users += "...";
                        break;
                    }
                }

                // Trims the trailing ", " of a short list; a list cut off with "..." keeps the
                // comma before it.
                users = users.Trim().TrimEnd(',');            
            }
            catch (SQLiteException x)
            {
                // errorCount3 caps retries at ten per instance, independent of the other counters.
                if (this.errorCount3 < 10)
                {
                    DebugHelper.LogError(x, "LANDETRO.WebMonitor.DataHandler");
                    this.errorCount3++;
                    Thread.Sleep(100);

                    users = this.GetUsers(p_iSiteRowID, p_Conn);
                }
                else
                {
                    // When the retries are used up, the partial text is returned.
                    return users;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and the text built so far is returned.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }

            return users;
        }

        /// <summary>
        /// Turns the raw row count into a page count. 1200 rows at 500 per page give 2 from the
        /// integer division plus 1 for the remainder, so 3; 1000 rows give exactly 2; 0 rows give
        /// 0.
        /// </summary>
        private int GetTotalPages()
        {
            long recordCount = this.GetRecordCount();

            // long divided by int is integer division, so pages is already whole when Ceiling sees
            // it, and the remainder test below adds the partial page.
            double pages = recordCount / this.recordsPerPage;

            int pageCount = (int)Math.Ceiling(pages);

            if ((recordCount % this.recordsPerPage) == 0)
            {
                return pageCount;
            }

            return pageCount + 1;
        }

        /// <summary>
        /// Counts sites rows under the same referral filter as the list queries. It returns 0 when
        /// the file is missing or the count cannot be read.
        /// </summary>
        private long GetRecordCount()
        {
            long recordCount = 0;
            try
            {
                if (File.Exists(this.dbPath) == true)
                {

                    string query = "select count(rowid) as mycount from sites ";

                    if (this.nonReferralsOnly)
                    {
                        query += "where nonreferral > 0 ";
                    }

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(query, conn);

                    // ExecuteScalar needs an open connection, unlike the adapter-based queries, so
                    // it is opened explicitly here.
                    conn.Open();

                    // The (long) unboxing needs the scalar to be a boxed Int64; any other type
                    // throws InvalidCastException, which the general catch logs, and 0 is
                    // returned.
                    recordCount = (long)cmd.ExecuteScalar();                    

                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!",
                                                "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException x)
            {
                // errorCount4 caps the retries; all of them can happen while the constructor is
                // still running.
                if (this.errorCount4 < 10)
                {
                    DebugHelper.LogError(x, "LANDETRO.WebMonitor.DataHandler");
                    this.errorCount4++;
                    Thread.Sleep(100);

                    // A successful retry's count is returned through the normal return below.
                    recordCount = this.GetRecordCount();
                }
                else
                {
                    return recordCount;
                }
            }
            catch (Exception ex)
            {
                // Other exceptions are logged and the count stays 0.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }

            return recordCount;
        }

        /// <summary>
        /// Probes whether the sites table at the given path has a nonreferral column by running a
        /// select on it. It returns true if the command runs and false on any exception.
        /// </summary>
        public bool IsNewDBFormat(string dbPath)
        {
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");

            try
            {
                string query = "select nonreferral from sites";

                SQLiteCommand cmd = new SQLiteCommand(query, conn);

                conn.Open();

                // SQLite rejects a missing column when it prepares the statement, so ExecuteReader
                // throws before any row is read, and that is what sends older schemas to the
                // catch.
                SQLiteDataReader dr = cmd.ExecuteReader();
                conn.Close();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Runs after either return; calling Close on an already closed connection has no
                // effect, so the double close on the success path does no harm.
                conn.Close();
            }
        }

    }
}
