using System;
using System.Collections.Generic;
using System.Data.SQLite;
using LANDETRO.WebMonitor.Common;
using System.Collections;

using System.Data;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Runtime.Remoting;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Searches browsing history in a SQLite database by site, user or category, and supplies the
    /// user list from the local data service.
    /// </summary>
    public class Search
    {
        
        private string searchFilter;
        private string searchStringURL;
        private string searchStringUser;
        private string searchStringCategory;

        /// <summary>
        /// The path to the DB
        /// </summary>
        private string dbPath;
        public string DBPath
        {
            get { return dbPath; }
            set { dbPath = value; }
        }

        /// <summary>
        /// The filter as configured in web monitor, we'll search only what's in the filter
        /// </summary>
        public string SearchFilter
        {
            get { return searchFilter; }
            set { searchFilter = value; }
        }

        /// <summary>
        /// Get/Set the URL part of the search string
        /// </summary>
        public string SearchStringURL
        {
            get { return searchStringURL; }
            set { searchStringURL = value; }
        }

        /// <summary>
        /// Get/Set the User part of the search string
        /// </summary>
        public string SearchStringUser
        {
            get { return searchStringUser; }
            set { searchStringUser = value; }
        }

        /// <summary>
        /// Get/Set the Category location of the search string
        /// </summary>
        public string SearchStringCategory
        {
            get { return searchStringCategory; }
            set { searchStringCategory = value; }
        }



        /// <summary>
        /// Creates an instance of the object using a single search string, for example
        /// a site name, as this will be used to build the
        /// WHERE filter.
        /// </summary>
        /// <param name="sStringURL">URL part of the string</param>
        public Search(string sStringURL, string sStringUser, string sStringCategory, string dbPath)
        {
            this.SearchStringURL = sStringURL;
            this.SearchStringUser = sStringUser;
            this.SearchStringCategory = sStringCategory;

            this.DBPath = dbPath;
        }

        public Search(string dbPath)
        {
            this.DBPath = dbPath;
        }

        /// <summary>
        /// Creates an instance of the object without having to give details about the search straight away
        /// </summary>
        public Search()
        {
            // no need to do anything here
        }


        /// <summary>
        /// Takes an incomplete string and is trying to find the closest match. It is used in the Search ASP 
        /// control to display matches whilst the user is typring
        /// </summary>
        /// <returns>
        /// Returns a list with all the possible URL matches
        /// </returns>
        public List<string> SearchURLHistory()
        {
            List<string> urls = new List<string>();

            try
            {
                String sSqlCmd = "SELECT DISTINCT sites.name FROM sites WHERE name like @Site";


                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    SQLiteCommand cmd = new SQLiteCommand(sSqlCmd, conn);

                    SQLiteParameter param = new SQLiteParameter("Site");                    
                    if (searchStringURL.Contains("http://"))                    
                        searchStringURL = searchStringURL.Replace("http://", "");                    
                    // Wrapped in % so the term can match anywhere in the site name.
                    param.Value = "%" + SearchStringURL + "%";                    
                    cmd.Parameters.Add(param);

                    conn.Open();
                    SQLiteDataReader dr = cmd.ExecuteReader();

                    // Reads at most 899 names, since i starts at 1 and stops before 900.
                    for (int i = 1; dr.Read() && i < 900; i++)
                        urls.Add(dr["name"].ToString());
                    


                    conn.Close();
                }


            }
            catch
            {
                // no connection or no results, its not important really
                urls = null;
            }

            return urls;
        }//end of search


        /// <summary>
        /// Searches the access table but only for the users
        /// </summary>
        /// <returns>A bool stating if a match was found or/nor not</returns>
        public bool SearchUserHistory()
        {
            bool foundMatch = false;
            try
            {
                // Exact, case-sensitive name comparison, unlike the LIKE used for sites and
                // categories.
                string sSqlCmd = "SELECT COUNT(users.name) FROM users WHERE name = @User";

                using (SQLiteConnection openConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    SQLiteCommand Cmd = new SQLiteCommand(sSqlCmd, openConnection);

                    SQLiteParameter sqliteParameter = new SQLiteParameter("User");
                    sqliteParameter.Value = SearchStringUser;
                    Cmd.Parameters.Add(sqliteParameter);

                    openConnection.Open();
                    int count = Convert.ToInt32(Cmd.ExecuteScalar());
                    if (count > 0)
                        foundMatch = true;

                    openConnection.Close();
                }


            }
            catch
            {
                // no connection or no results, its not important really
                foundMatch = false;
            }
            return foundMatch;
        }//end of search





        /// <summary>
        /// Returns true if a given category is found
        /// </summary>
        /// <returns></returns>
        public bool SearchCategoryHistory()
        {
            bool foundMatch = false;

            try
            {
                // True when any site's siteinfo contains the category text.
                string sSqlCmd = "SELECT COUNT(sites.siteinfo) FROM sites WHERE siteinfo LIKE @Category";

                using (SQLiteConnection openConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    SQLiteCommand Cmd = new SQLiteCommand(sSqlCmd, openConnection);

                    SQLiteParameter sqliteParameter = new SQLiteParameter("Category");
                    sqliteParameter.Value = "%" + SearchStringCategory + "%";
                    Cmd.Parameters.Add(sqliteParameter);

                    openConnection.Open();
                    int count = Convert.ToInt32(Cmd.ExecuteScalar());
                    if (count > 0)
                        foundMatch = true;

                    openConnection.Close();
                }


            }
            catch
            {
                // no connection or no results, its not important really
                foundMatch = false;
            }
            return foundMatch;
        }


        /// <summary>
        /// Searches a specific user in combination with the access table
        /// </summary>
        /// <returns></returns>
        public string SearchURLUserHistory()
        {
            string urls = "";
            try
            {
                // Joins access to users and sites through their rowids.
                string sSqlCmd = "select distinct s.name from sites s, access a, users u where a.userrowid = u.rowid " +
                " and a.siterowid = s.rowid and u.name = @User and s.name LIKE @Site";

                using (SQLiteConnection openConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    SQLiteCommand Cmd = new SQLiteCommand(sSqlCmd, openConnection);

                    SQLiteParameter sqliteParameter = new SQLiteParameter("User");
                    sqliteParameter.Value = SearchStringUser;
                    Cmd.Parameters.Add(sqliteParameter);


                    if (searchStringURL.Contains("http://"))                    
                        searchStringURL = searchStringURL.Replace("http://", "");                    
                    sqliteParameter = new SQLiteParameter("Site");
                    sqliteParameter.Value = "%" + SearchStringURL + "%";
                    Cmd.Parameters.Add(sqliteParameter);


                    openConnection.Open();
                    SQLiteDataReader dataReaded = Cmd.ExecuteReader();

                    while (dataReaded.Read())
                    {
                        urls = urls + dataReaded[0] + "|";
                    }

                    openConnection.Close();
                }


            }
            catch
            {
                // no connection, lets not worry about it for now
                urls = "";
            }
            return urls;
        }//end of search


        
        /// <summary>
        /// Searches a specific user in combination with category
        /// </summary>
        /// <returns>Sites, separated by |</returns>
        public string SearchCategoryUserHistory()
        {
            string urls = "";
            try
            {
                string sSqlCmd = "select distinct s.name from sites s, access a, users u where a.userrowid = u.rowid " +
                " and a.siterowid = s.rowid and u.name = @User and s.siteinfo LIKE @Category";

                using (SQLiteConnection openConnection = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    SQLiteCommand Cmd = new SQLiteCommand(sSqlCmd, openConnection);

                    SQLiteParameter sqliteParameter = new SQLiteParameter("User");
                    sqliteParameter.Value = SearchStringUser;
                    Cmd.Parameters.Add(sqliteParameter);


                    sqliteParameter = new SQLiteParameter("Category");
                    sqliteParameter.Value = "%" + SearchStringCategory + "%";
                    Cmd.Parameters.Add(sqliteParameter);


                    openConnection.Open();
                    SQLiteDataReader dataReaded = Cmd.ExecuteReader();

                    while (dataReaded.Read())
                    {
                        urls = urls + dataReaded[0] + "|";
                    }

                    openConnection.Close();
                }


            }
            catch
            {
                // no connection, lets not worry about it for now
                urls = "";
            }
            return urls;
        }//end of search


        /// <summary>
        /// Static, so the cached list and its load time are shared by every Search instance in the
        /// process.
        /// </summary>
        private static DataTable _userList;
        private static DateTime _userListCreation;
        /// <summary>
        /// Gets the complete user list
        /// </summary>
        /// <returns></returns>
        public ArrayList GetUserList(string filter)
        {
            ArrayList alUsers = new ArrayList();

            DateTime now = DateTime.Now;

            //check the users every 6 hours
            if (now.Subtract(_userListCreation).TotalHours > 6)
                _userList = null;
            if (_userList == null)
            {
                //use the remoting service
                IpcClientChannel oClientChannel = new IpcClientChannel();

                // The channel is registered only for this fetch and unregistered in finally even
                // if the remote call throws.
                ChannelHelper.RegisterChannel(oClientChannel);

                try
                {
                    IDBCore oRemoteObject = (IDBCore)Activator.GetObject(typeof(IDBCore), "ipc://WMonDataService/DBCore");

                    // Now, we can call our methods in our web service
                    _userList = oRemoteObject.GetUsersForDDL();
                    _userListCreation = now;
                }
                finally
                {
                    ChannelHelper.UnregisterChannel(oClientChannel);
                }
            }

            // now, if the filter is null or empty string, return all Users else only the required ones
            string safeFilter = filter == null ? "" : filter.Replace("'", "''");
            foreach (DataRow drow in _userList.Select("name Like '%" + safeFilter + "%'"))
                alUsers.Add(drow["name"]);

            // we need to reset the user list every time as this class is instantiated every time the search is done so it defies
            // the purpose of having global static objects.
            if (_userList.Rows.Count == 0)
                _userList = null;

            return alUsers;
        }//end of getUserList

    } // end of Class
}
