/*
 * Lists the sAMAccountName logon names of person user objects in the forest, found through the
 * global catalog and sorted ascending. All the work happens during construction. The ADDisabled
 * flag from the DomainObject base can short-circuit to an empty list. Otherwise the global catalog
 * root path goes either to a prefix search on name or to a search for every person. UserList
 * returns the list built then.
 */
using System;
using System.Linq;
using System.DirectoryServices;
using System.Collections;

namespace LANDETRO.WebMonitor.ActiveDirectory
{
    public class ADUserList : DomainObject
    {

        private ArrayList adUsers;

        public ArrayList UserList
        {
            get
            {
                return adUsers;
            }
        }


        public ADUserList(string filter)
        {
            string Disabled = GetADDisabledFlag();

            // Only "0" allows the directory search, and any other flag value gives an empty
            // UserList.
            if (Disabled == "0")
            {
                DirectoryEntry quickFindRoot = GetGCRoot();

                // search the child domains within the forest root
                if (filter.Trim() != "")
                {
                    adUsers = GetFilteredADDomainUsers(quickFindRoot.Path, filter);
                }
                else
                {
                        adUsers = GetAllADDomainUsers(quickFindRoot.Path);
                }

            }
            else
            {
                adUsers = new ArrayList();
            }

        }

        private ArrayList GetFilteredADDomainUsers(string domainPath, string filter)
        {
            ArrayList userlist = new ArrayList();

            DirectoryEntry de = new DirectoryEntry(domainPath);

            DirectorySearcher searcher = new DirectorySearcher(de);
            // Unlike the email search, this one matches on the name attribute only, not ambiguous
            // name resolution. The escaped filter plus '*' gives a prefix match, so "jo" finds
            // names beginning with jo.
            searcher.Filter = "(&(objectClass=user)(objectCategory=person)(name=" + EscapeLdapFilterValue(filter) + "*))";
            // Paging returns results past the server's size limit in pages of 1000.
            searcher.PageSize = 1000;
            searcher.Sort.Direction = SortDirection.Ascending;
            searcher.Sort.PropertyName = "sAMAccountName";

            searcher.PropertiesToLoad.Add("sAMAccountName");

            SearchResult sr;
            SearchResultCollection results = searcher.FindAll();
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    sr = results[i];
                    // Objects with no sAMAccountName are left out, and the first value is taken as
                    // a string.
                    if ((sr.Properties.Contains("sAMAccountName")))
                    {
                        userlist.Add((string)sr.Properties["sAMAccountName"][0]);
                    }
                }
                results.Dispose();
            }
            searcher.Dispose();
            de.Dispose();
            return userlist;
        }

        private ArrayList GetAllADDomainUsers(string domainPath)  
        {
            ArrayList userList = new ArrayList();

            DirectoryEntry de = new DirectoryEntry(domainPath);

            DirectorySearcher searcher = new DirectorySearcher(de);
            // No name clause here, so every person user object in the catalog is returned.
            searcher.Filter = "(&(objectClass=user)(objectCategory=person))";
            searcher.PageSize = 1000;
            searcher.Sort.Direction = SortDirection.Ascending;
            searcher.Sort.PropertyName = "sAMAccountName";

            searcher.PropertiesToLoad.Add("sAMAccountName");

            SearchResult sr;
            SearchResultCollection results = searcher.FindAll();

            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    sr = results[i];
                    if ((sr.Properties.Contains("sAMAccountName")))
                    {
                        userList.Add((string)sr.Properties["sAMAccountName"][0]);
                    }
                }
                results.Dispose();
            }
            searcher.Dispose();
            de.Dispose();

            return userList;
        }    

    }
}
