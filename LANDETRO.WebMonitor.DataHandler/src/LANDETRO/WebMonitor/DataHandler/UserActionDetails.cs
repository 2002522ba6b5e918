/*
 * Loads one user's access events from a SQLite database file into a DataSet, newest first, and
 * adds a formatted clock time to each row. The constructor fixes the path and user, and
 * PopulateUserActionDetails then fills the DataSet that UserHistoryDataSet exposes, so callers
 * must run it before reading that property. For rows with a positive webgrade it runs a second
 * lookup on the same connection and appends the event's category to the description. SQLite errors
 * trigger a delayed, recursive retry bounded by a per-instance counter, while other errors are
 * only logged.
 */
using System;
using System.Data;
using System.Data.SQLite;

using LANDETRO.WebMonitor.Common;
using System.IO;
using System.Threading;


namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Class to populate actions of a user.
    /// </summary>
    public class UserActionDetails
    {
        //Member variables..
        private DataSet ds;
        private string dbPath = string.Empty;
        private string user;
        /// <summary>
        /// Counts SQLite failures across every call on this instance and is never reset, so at most
        /// ten retries happen over the object's whole life.
        /// </summary>
        private int errorCount = 0;


        /// <summary>
        /// Property to get the database path.
        /// </summary>
        public string DatabasePath
        {
            get
            {
                return dbPath;
            }
        }

        /// <summary>
        /// Property to get the DataSet containing the Web sites attributed to the user.
        /// </summary>
        public DataSet UserHistoryDataSet
        {
            get
            {
                return ds;
            }
        }


        public System.String User
        {
            get
            {
                return user;
            }
            set
            {
                user = value;
            }
        }

       
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="p_sDatabasePath"></param>
        /// <param name="user"></param>
       public UserActionDetails(string p_sDatabasePath, string user)
        {
            ds = new DataSet();
            // Trimmed so stray whitespace around the path does not make File.Exists miss the
            // database file.
            this.dbPath = p_sDatabasePath.Trim();
            this.User = user;
        }



       
       
       /// <summary>
       /// Populate the data set of websites for a user.
       /// </summary>
       public void PopulateUserActionDetails()
       {
           try
           {
               // A missing file only logs a warning and leaves the DataSet as it was.
               if (File.Exists(dbPath))
               {
               string mySQL = "Select timeinday, description, url, ip, webgrade From access_event Where user=@User Order by timeinday DESC";


               SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");

               SQLiteDataAdapter dA = new SQLiteDataAdapter(mySQL, conn);


               SQLiteParameter p1 = new SQLiteParameter("User");
               p1.Value = this.User;
               dA.SelectCommand.Parameters.Add(p1);
               
               
               
               string category = string.Empty;
               
               // Fill opens and closes the still-closed connection on its own and creates
               // Tables[0], so the extra time column can only be added after it.
               dA.Fill(ds);
               ds.Tables[0].Columns.Add("time");
               // Opened explicitly because the per-row category commands below run directly on
               // this connection, unlike the adapter.
               conn.Open();
               foreach (DataRow dr in ds.Tables[0].Rows)
               {
                   //time
                   string time = dr["timeinday"].ToString();
                   // timeinday is read as a number laid out as two digits each for hours, minutes
                   // and seconds, so leading zeros are lost; padding to six digits restores them,
                   // e.g. 93005 becomes 093005 and is shown as 09:30:05.
                   while (time.Length < 6)
                   {
                       time = "0" + time;
                   }
                   string strTime = string.Empty;
                   strTime = time.Substring(0, 2) + ":";
                   strTime += time.Substring(2, 2) + ":";
                   strTime += time.Substring(4, 2);
                   dr["time"] = strTime;
                   // Only rows with a positive webgrade get a category; the lookup keys on user
                   // and timeinday, and ExecuteScalar takes the category of the first matching row
                   // if several share that time.
                   if (Convert.ToInt32(dr["webgrade"]) > 0)
                   {
                       mySQL = "Select category from access_event where user=@User and timeinday=@Time";
                       using (SQLiteCommand cmd = new SQLiteCommand(mySQL, conn))
                       {
                           p1 = new SQLiteParameter("User");
                           p1.Value = this.User;
                           cmd.Parameters.Add(p1);

                           SQLiteParameter p2 = new SQLiteParameter("Time");
                           p2.Value = dr["timeinday"];
                           cmd.Parameters.Add(p2);
                           
                           category = (string)cmd.ExecuteScalar();

                           
                       }
                           // Appends to the description already in the row, giving "description -
                           // category".
                           dr["description"] += " - " + category;
                   }
               }
               conn.Close();

               }
               else
               {
                   DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
               }
           }
           catch (SQLiteException exc)
           {
               // Logs, waits 100 ms, clears the DataSet (its tables and the added time column) and
               // reruns this method from the start; once ten failures have been counted, the
               // exception is dropped without logging.
               if (errorCount < 10)
               {
                   DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
                   errorCount++;
                   Thread.Sleep(100);
                   ds.Reset();
                   PopulateUserActionDetails();
               }
               else
               {

               }
             
              
           }
           catch (Exception ex)
           {

               DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
           }


       }



       

      



    }
}
