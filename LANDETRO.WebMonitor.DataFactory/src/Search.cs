/*
 * Answers whether access-history searches would return anything, for four views: users, sites,
 * domains and categories. Each method starts from ACCESS joined to its base table, with an
 * inclusive date range. Each non-blank filter adds a table and an AND clause, plus nonRefOnly when
 * it is set. The method then runs a single COUNT query and returns true when the count is above
 * zero. Every call opens and disposes its own connection from the shared connection string and
 * stamps dtLastUse in its finally block. Renewal reads that stamp, so the remote object stays
 * alive until it has been idle for five minutes. GetUsersForDDL lists all user names.
 */
using System;
using System.Text;
using System.Data;
using LANDETRO.WebMonitor.DataFactory.Base;
using FirebirdSql.Data.FirebirdClient;

namespace LANDETRO.WebMonitor.DataFactory
{
    public class Search: MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, ISearch
    {
        /// <summary>
        /// Shared by every method. Pooling is on, so each open-and-dispose per call reuses pooled
        /// connections, up to 50 at a time.
        /// </summary>
        private const string DBConnectionStr = "User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;";

        /// <summary>
        /// Updated in each method's finally block, so failed calls also count as use when Renewal
        /// checks idle time.
        /// </summary>
        DateTime dtLastUse = DateTime.Now;

        /// <summary>
        /// Counts distinct user names with access rows between dtFrom and dtTo inclusive. Category
        /// and site filters match by substring. Returns true when at least one user matches.
        /// </summary>
        public bool UserSearchResultsFound(string siteFilter, string categoryFilter, DateTime dtFrom, DateTime dtTo
            , bool nonRefOnly)
        {
            int cnt=0;

            using (FbConnection conn = new FbConnection(DBConnectionStr))
            {
                try
                {
            
                    using (FbCommand cmd = new FbCommand("", conn))
                    {
                        DebugHelper.LogInfo("UserSearchResultsFound executing...", "LANDETRO.WebMonitor.DataFactory");

                        // filter holds extra conditions, each starting with " AND ", so they can
                        // be appended after the base WHERE clause in any order. tables grows by
                        // one join table per non-blank filter.
                        string filter = "";
                        string tables = " USERS, ACCESS ";

                        // A null filter throws on Trim. That happens inside the try, so it
                        // surfaces as the generic failure exception below.
                        if (categoryFilter.Trim() != "")
                        {
                            tables += ", CATEGORIES ";
                            filter += " AND CATEGORIES.CATEGORYID=ACCESS.CATEGORYID AND CATEGORIES.CATEGORYNAME LIKE @CATNAME ";

                            // Wrapped in % wildcards for LIKE; for example, "news" becomes
                            // "%news%" and matches any category name containing it.
                            cmd.Parameters.Add("@CATNAME", FbDbType.VarChar).Value = string.Format("%{0}%", categoryFilter);
                        }

                        if (siteFilter.Trim() != "")
                        {
                            tables += ", SITES ";
                            filter += " AND SITES.SITEID=ACCESS.SITEID AND SITES.SITE LIKE @SNAME ";
                            cmd.Parameters.Add("@SNAME", FbDbType.VarChar).Value = string.Format("%{0}%", siteFilter);

                        }
                        if (nonRefOnly)
                        {
                            filter += " AND ACCESS.NONREFERRAL=1 ";
                        }

                        System.Text.StringBuilder command = new System.Text.StringBuilder();
                        command.Append("SELECT COUNT(DISTINCT USERS.USERNAME) ");
                        // With a category filter only, the FROM list becomes " USERS, ACCESS ,
                        // CATEGORIES ", and the join condition for CATEGORIES comes from filter.
                        command.Append(string.Format("FROM {0} WHERE USERS.USERID = ACCESS.USERID AND ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ", tables));

                        // Both bounds are sent as DATE values and compared with >= and <=, so both
                        // end days are included.
                        cmd.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = dtFrom;
                        cmd.Parameters.Add("@ACCESSDATETO", FbDbType.Date).Value = dtTo;

                        command.Append(filter);

                        // The connection must be open before ExecuteScalar; the parameters and
                        // command text can be set in either order before that.
                        conn.Open();
                        cmd.CommandText = command.ToString();

                        // COUNT always yields a single row, so ExecuteScalar returns a number even
                        // when nothing matches (0).
                        cnt =  Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    DebugHelper.LogInfo("UserSearchResultsFound Done...", "LANDETRO.WebMonitor.DataFactory");
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                    // The original exception is only logged; callers see just this message, with
                    // no inner exception.
                    throw new Exception("UserSearchResultsFound Failed...");
                }
                finally
                {
                    // Runs on both success and failure, so the connection is released and
                    // dtLastUse is updated either way.
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                    dtLastUse = DateTime.Now;
                }
            }

            // Only reached after a successful query, because every failure rethrows above.
            if (cnt > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Counts distinct SITES.SITE values. The user filter is an exact USERNAME match, but the
        /// category filter is a LIKE substring match.
        /// </summary>
        public bool SiteSearchResultsFound(string userFilter, string categoryFilter, DateTime dtFrom, 
            DateTime dtTo, bool nonRefOnly)
        {
            int cnt = 0;
          

            using (FbConnection conn = new FbConnection(DBConnectionStr))
            {
                try
                {
           

                    using (FbCommand cmd = new FbCommand("", conn))
                    {
                        DebugHelper.LogInfo("SiteSearchResultsFound executing...", "LANDETRO.WebMonitor.DataFactory");

                        string filter = "";
                        string tables = " SITES, ACCESS ";

                        if (categoryFilter.Trim() != "")
                        {
                            tables += ", CATEGORIES ";
                            filter += " AND CATEGORIES.CATEGORYID=ACCESS.CATEGORYID AND CATEGORIES.CATEGORYNAME LIKE @CATNAME ";

                            cmd.Parameters.Add("@CATNAME", FbDbType.VarChar).Value = string.Format("%{0}%", categoryFilter);
                        }

                        if (userFilter.Trim() != "")
                        {
                            tables += ", USERS ";
                            // Compared with = and no wildcards, so the user name must match
                            // exactly, including case as the database compares it.
                            filter += " AND USERS.USERID=ACCESS.USERID AND USERS.USERNAME=@UNAME ";
                            cmd.Parameters.Add("@UNAME", FbDbType.VarChar).Value = userFilter;

                        }

                        if (nonRefOnly)
                        {
                            filter += " AND ACCESS.NONREFERRAL=1 ";
                        }

                        System.Text.StringBuilder command = new System.Text.StringBuilder();
                        // DISTINCT means many accesses to one site count once; only the zero or
                        // non-zero result matters to the caller.
                        command.Append("SELECT COUNT(DISTINCT SITES.SITE) ");
                        command.Append(string.Format("FROM {0} WHERE SITES.SITEID = ACCESS.SITEID AND ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ", tables));

                        cmd.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = dtFrom;
                        cmd.Parameters.Add("@ACCESSDATETO", FbDbType.Date).Value = dtTo;

                        command.Append(filter);


                        conn.Open();
                        cmd.CommandText = command.ToString();

                        cnt = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    DebugHelper.LogInfo("SiteSearchResultsFound Done...", "LANDETRO.WebMonitor.DataFactory");
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                    throw new Exception("SiteSearchResultsFound Failed...");
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                    dtLastUse = DateTime.Now;
                }
            }

            if (cnt > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Counts distinct domains. The site filter compares SITES.DOMAINNAME exactly.
        /// </summary>
        public bool DomainSearchResultsFound(string userFilter, string siteFilter,string categoryFilter, DateTime dtFrom,
            DateTime dtTo, bool nonRefOnly)
        {
            int cnt = 0;

            
            using (FbConnection conn = new FbConnection(DBConnectionStr))
            {
                try
                {
               

                    using (FbCommand cmd = new FbCommand("", conn))
                    {
                        DebugHelper.LogInfo("DomainSearchResultsFound executing...", "LANDETRO.WebMonitor.DataFactory");
                        string filter = "";
                        string tables = " SITES, ACCESS ";

                        // SITES is already in the base table list, so this filter adds only its
                        // conditions and no table.
                        if (siteFilter.Trim() != "")
                        {
                            filter += " AND SITES.SITEID=ACCESS.SITEID AND SITES.DOMAINNAME=@DOMNAME ";
                            cmd.Parameters.Add("@DOMNAME", FbDbType.VarChar).Value = siteFilter;

                        }

                        if (categoryFilter.Trim() != "")
                        {
                            tables += ", CATEGORIES ";
                            filter += " AND CATEGORIES.CATEGORYID=ACCESS.CATEGORYID AND CATEGORIES.CATEGORYNAME LIKE @CATNAME ";

                            cmd.Parameters.Add("@CATNAME", FbDbType.VarChar).Value = string.Format("%{0}%", categoryFilter);
                        }

                        if (userFilter.Trim() != "")
                        {
                            tables += ", USERS ";
                            filter += " AND USERS.USERID=ACCESS.USERID AND USERS.USERNAME=@UNAME ";
                            cmd.Parameters.Add("@UNAME", FbDbType.VarChar).Value = userFilter;

                        }

                        if (nonRefOnly)
                        {
                            filter += " AND ACCESS.NONREFERRAL=1 ";
                        }

                        System.Text.StringBuilder command = new System.Text.StringBuilder();
                        // The count is of distinct domain names, so several sites in one domain
                        // count once.
                        command.Append("SELECT COUNT(DISTINCT SITES.DOMAINNAME) ");
                        command.Append(string.Format("FROM {0} WHERE SITES.SITEID = ACCESS.SITEID AND ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ", tables));

                        cmd.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = dtFrom;
                        cmd.Parameters.Add("@ACCESSDATETO", FbDbType.Date).Value = dtTo;

                        command.Append(filter);


                        conn.Open();
                        cmd.CommandText = command.ToString();
                        cnt = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    DebugHelper.LogInfo("DomainSearchResultsFound Done...", "LANDETRO.WebMonitor.DataFactory");
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                    throw new Exception("DomainSearchResultsFound Failed...");
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                    dtLastUse = DateTime.Now;
                }
            }

            if (cnt > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the other searches, the category filter is absent here. The site filter is a
        /// substring match and the user filter is an exact match.
        /// </summary>
        public bool CategorySearchResultsFound(string userFilter, string siteFilter, 
            DateTime dtFrom, DateTime dtTo, bool nonRefOnly)
        {
            int cnt = 0;


            using (FbConnection conn = new FbConnection(DBConnectionStr))
            {
                try
                {

                    using (FbCommand cmd = new FbCommand("", conn))
                    {
                        DebugHelper.LogInfo("CategorySearchResultsFound executing...", "LANDETRO.WebMonitor.DataFactory");

                        string filter = "";
                        string tables = " CATEGORIES, ACCESS ";

                        if (userFilter.Trim() != "")
                        {
                            tables += ", USERS ";
                            filter += " AND USERS.USERID=ACCESS.USERID AND USERS.USERNAME=@UNAME ";
                            cmd.Parameters.Add("@UNAME", FbDbType.VarChar).Value = userFilter;

                        }

                        if (siteFilter.Trim() != "")
                        {
                            tables += ", SITES ";
                            filter += " AND SITES.SITEID=ACCESS.SITEID AND SITES.SITE LIKE @SNAME ";
                            cmd.Parameters.Add("@SNAME", FbDbType.VarChar).Value = string.Format("%{0}%", siteFilter);

                        }

                        if (nonRefOnly)
                        {
                            filter += " AND ACCESS.NONREFERRAL=1 ";
                        }

                        System.Text.StringBuilder command = new System.Text.StringBuilder();
                        // Counts every matching access row, not distinct categories; because only
                        // count > 0 is checked, the true or false result is the same.
                        command.Append("SELECT COUNT(CATEGORIES.CATEGORYNAME) ");
                        command.Append(string.Format("FROM {0} WHERE CATEGORIES.CATEGORYID = ACCESS.CATEGORYID AND ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ", tables));

                        cmd.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = dtFrom;
                        cmd.Parameters.Add("@ACCESSDATETO", FbDbType.Date).Value = dtTo;

                        command.Append(filter);

                        conn.Open();
                        cmd.CommandText = command.ToString();

                        cnt = Convert.ToInt32(cmd.ExecuteScalar());
                    }
                    DebugHelper.LogInfo("CategorySearchResultsFound Done...", "LANDETRO.WebMonitor.DataFactory");
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                    throw new Exception("CategorySearchResultsFound Failed...");
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                    dtLastUse = DateTime.Now;
                }
            }

            if (cnt > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        // override way how the sponsor work
        public override object InitializeLifetimeService()
        {
            // Same setup as the other remoting classes here: a 30-second lease that is extended on
            // each call, with this object registered as its own sponsor.
            System.Runtime.Remoting.Lifetime.ILease lease =
                   (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                //default 5 mins
                lease.InitialLeaseTime = TimeSpan.FromSeconds(30);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(30);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
                lease.Register(this);
            }
            return lease;
        }


        // support for dynamic change of lifetime.
        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
        {
            TimeSpan r;
            TimeSpan intercal = DateTime.Now - dtLastUse;
            // The lease is extended by 180 seconds while the last call was at most 5 minutes ago.
            // For example, after 7 minutes idle, TimeSpan.Zero stops renewal.
            if (intercal.TotalMinutes > 5)
                r = TimeSpan.Zero;
            else
                r = TimeSpan.FromSeconds(180);
            return r;
        }

        /// <summary>
        /// Returns a one-column table ("name") with every USERNAME in the USERS table, in whatever
        /// order the database returns them.
        /// </summary>
        public DataTable GetUsersForDDL()
        {
            
            DataTable dtResult = new DataTable();

            using (FbConnection conn = new FbConnection(DBConnectionStr))
            {
                try
                {
                    

                    dtResult.Columns.Add("name");

                    using (FbCommand cmd = new FbCommand(@"SELECT USERNAME FROM USERS;", conn))
                    {
                        conn.Open();

                        using (FbDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                DataRow dr = dtResult.NewRow();
                                // The value is copied as returned by the reader, so a NULL
                                // username arrives as DBNull in the row.
                                dr["name"] = rdr["USERNAME"];
                                dtResult.Rows.Add(dr);
                            }
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed, so a failure returns the table with
                    // whatever rows were read before it, possibly none.
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                }
                finally
                {
                    if (conn.State == ConnectionState.Open)
                    {
                        conn.Close();
                    }
                    conn.Dispose();
                    dtLastUse = DateTime.Now;
                }
            }
            return dtResult;
        }
    }
}
