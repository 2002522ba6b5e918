/*
 * Reads names from the browsing-policy SQLite database and talks to the web-based users pipe
 * server about per-user counts under a rule. GetPolicyNames and GetUsersAndIps each open a fresh
 * connection to DBPath, so DBPath must be set before either is called. FindUsers and SetUserCount
 * build a WBUsersRequest, open a new pipe client and route replies to client_MessageReceived,
 * which appends each reply with status "OK" to ResponseList. ResponseList is shared by both pipe
 * calls and is not cleared here, so it keeps growing across calls until the caller replaces or
 * empties it.
 */
using System.Collections.Generic;
using System;
using System.Data.SQLite;

using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    public class WebBrowsingSearch
    {
        /// <summary>
        /// Pipe name passed to every Client this class creates.
        /// </summary>
        const string WB_USERS_PIPE_NAME = "webmon_webbasedusers";
        /// <summary>
        /// Sent as dwVersion in every request.
        /// </summary>
        const uint CLINT_VERSION = 1001;

        private List<WBUsersResponseObj>  responseList = new List<WBUsersResponseObj>();

        public List<WBUsersResponseObj> ResponseList
        {
            get { return responseList; }
            set { responseList = value; }
        }


        private string dbPath;

        public string DBPath
        {
            get { return dbPath; }
            set { dbPath = value; }
        }

        /// <summary>
        /// Stores the database file path used to build each SQLite connection string.
        /// </summary>
        public WebBrowsingSearch(string dbpath)
        {
            DBPath = dbpath;
        }

        /// <summary>
        /// Leaves DBPath unset; set DBPath before calling either query method.
        /// </summary>
        public WebBrowsingSearch()
        {
        }

        /// <summary>
        /// this one is to get all the policies names only   
        /// </summary>
        /// <returns>list of rules names only</returns>
        public List<string> GetPolicyNames()
        {
            List<string> sReturnList = new List<string>();

            // Any exception, such as a missing database file or table, is swallowed and the names
            // read so far are returned, so an empty list can mean either no rows or a failure.
            try
            {

                string lstrSQLquery = "SELECT " + "[name]"
                            + " FROM tb_BrowsingPolicies;";

                using (SQLiteConnection dbConn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    SQLiteCommand dbCmd = new SQLiteCommand(lstrSQLquery, dbConn);

                    dbConn.Open();

                    SQLiteDataReader dbReader = dbCmd.ExecuteReader();

                    while (dbReader.Read())
                    {
                        sReturnList.Add(dbReader["name"].ToString());
                    }

                    dbConn.Close();
                }

            }
            catch
            {

            }

            return sReturnList;
        }

        /// <summary>
        /// this one will query towards the 'tb_BrowsingPoliciesUsers' table within the
        /// database and return the names it holds
        /// </summary>
        /// <returns></returns>
        public List<string> GetUsersAndIps()
        {
            List<string> sReturnList = new List<string>();

            // Same query pattern as GetPolicyNames, against tb_BrowsingPoliciesUsers, but a
            // failure is logged before the partial list is returned.
            try
            {

                string lstrSQLquery = "SELECT " + "[name]"
                            + " FROM tb_BrowsingPoliciesUsers;";

                using (SQLiteConnection dbConn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    SQLiteCommand dbCmd = new SQLiteCommand(lstrSQLquery, dbConn);

                    dbConn.Open();

                    SQLiteDataReader dbReader = dbCmd.ExecuteReader();

                    while (dbReader.Read())
                    {
                        sReturnList.Add(dbReader["name"].ToString());
                    }

                    dbConn.Close();
                }
            }
            catch(Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }

            return sReturnList;
        }

        /// <summary>
        /// This function Request Back / gets all the require info about the specified
        /// user
        /// </summary>
        /// <param name="sRule"></param>
        /// <param name="sUser"></param>
        public void FindUsers(string sRule, string sUser)
        {
            WBUsersRequest request;

            request = new WBUsersRequest();
            // A find request leaves imNewCount at its default of 0.
            request.dwVersion = CLINT_VERSION;
            request.eRequestType = WBUsersRequest.REQUEST_TYPE.REQUEST_FIND;
            request.szUser = sUser;
            request.szRule = sRule;


            try
            {
                // A new client is created for each call and wired to client_MessageReceived, so
                // any reply is appended to ResponseList instead of being returned.
                Client<WBUsersRequest, WBUsersResponse> client = new Client<WBUsersRequest, WBUsersResponse>(WB_USERS_PIPE_NAME);
                client.MessageReceived += new Client<WBUsersRequest, WBUsersResponse>.MessageReceivedHandler(client_MessageReceived);
                client.ConnectToServer();
                client.SendRequestAndGetResponse(request, null);
            }

            catch (NamedPipeIOException ioe)
            {
                // Only this exception type is caught; any other exception from the client reaches
                // the caller.
                DebugHelper.LogError(ioe, "LANDETRO.WebMonitor.DataHandler");
            }
        }


        /// <summary>
        /// Resets the download count of a specified user, enabling it to start counting again 
        /// from 0 towards the quota it's required to download
        /// </summary>
        /// <param name="sRule"></param>
        /// <param name="sUser"></param>
        public void SetUserCount(string sRule, string sUser)
        {
            WBUsersRequest request;

            request = new WBUsersRequest();
            request.dwVersion = CLINT_VERSION;
            request.eRequestType = WBUsersRequest.REQUEST_TYPE.REQUEST_SET;
            request.szUser = sUser;
            request.szRule = sRule;
            // The count is always set to zero; no parameter allows another value.
            request.imNewCount = 0; //reset the download count


            try
            {
                Client<WBUsersRequest, WBUsersResponse> client = new Client<WBUsersRequest, WBUsersResponse>(WB_USERS_PIPE_NAME);
                client.MessageReceived += new Client<WBUsersRequest, WBUsersResponse>.MessageReceivedHandler(client_MessageReceived);
                client.ConnectToServer();
                client.SendRequestAndGetResponse(request, null);
            }

            catch (NamedPipeIOException ioe)
            {
                DebugHelper.LogError(ioe, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// handles the response received from the pipe server; successful answers
        /// are added to the response list
        /// </summary>
        /// <param name="Response"></param>
        /// <param name="Context"></param>
        public void client_MessageReceived(WBUsersResponse Response, object Context)
        {         
            // Only status "OK" adds an entry; "NOT FOUND", "ERROR" and any other status leave
            // ResponseList unchanged, so callers cannot tell those apart from no reply.
            switch(Response.szStatus)
            {
                case "OK": ResponseList.Add(new WBUsersResponseObj(ref Response));
                    break;
                case "NOT FOUND":
                    break;
                case "ERROR":
                    break;
                default:
                    break;
            }
        }
    }
}
