/*
 * Collects the common names of group objects across the forest through the global catalog,
 * optionally limited to names that start with a given text. The constructor checks the ADDisabled
 * registry flag from the DomainObject base and resolves the global catalog root. It then passes
 * the root's path to either the filtered or the unfiltered search. Both searches sort on cn, load
 * only that attribute and return a plain ArrayList, which GroupList exposes as is.
 */
using System;
using System.Linq;
using System.DirectoryServices;
using System.Collections;

namespace LANDETRO.WebMonitor.ActiveDirectory
{
    public class ADGroupList : DomainObject
    {

        private ArrayList adGroups;

        public ArrayList GroupList
        {
            get
            {
                return adGroups;
            }
        }


        public ADGroupList(string filter)
        {
            string Disabled = GetADDisabledFlag();

            // Any flag value other than "0" yields an empty list.
            if (Disabled == "0")
            {
                DirectoryEntry quickFindRoot = GetGCRoot();

                // search the child domains within the forest root
                if (filter.Trim() != "")
                {
                    adGroups = GetFilteredADDomainGroups(quickFindRoot.Path, filter);
                }
                else
                {
                        adGroups = GetAllADDomainGroups(quickFindRoot.Path);
                }

            }
            else
            {
                adGroups = new ArrayList();
            }

        }

        private ArrayList GetFilteredADDomainGroups(string domainpath, string filter)
        {
            ArrayList grouplist = new ArrayList();

            DirectoryEntry de = new DirectoryEntry(domainpath);

            DirectorySearcher searcher = new DirectorySearcher(de);
            // Matching uses the name attribute, while sorting and output use cn. Escaping keeps
            // filter characters literal, so the input "Sales(" becomes "(name=Sales\28*)".
            searcher.Filter = "(&(objectClass=group)(objectCategory=group)(name=" + EscapeLdapFilterValue(filter) + "*))";
            // Paging lets results beyond the server's per-query size limit be returned.
            searcher.PageSize = 1000;
            searcher.Sort.Direction = SortDirection.Ascending;
            searcher.Sort.PropertyName = "cn";

            searcher.PropertiesToLoad.Add("cn");

            SearchResult sr;
            SearchResultCollection results = searcher.FindAll();
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    sr = results[i];
                    // Groups lacking a cn value are skipped, and the first value is cast to
                    // string.
                    if ((sr.Properties.Contains("cn")))
                    {
                        grouplist.Add((string)sr.Properties["cn"][0]);
                    }
                }
                results.Dispose();
            }
            // The entry created from the path is disposed here. It is a separate object from the
            // catalog root the constructor obtained.
            searcher.Dispose();
            de.Dispose();

            return grouplist;
        }

        private ArrayList GetAllADDomainGroups(string domainpath)
        {
            ArrayList grouplist = new ArrayList();

            DirectoryEntry de = new DirectoryEntry(domainpath);

            DirectorySearcher searcher = new DirectorySearcher(de);
            searcher.Filter = "(&(objectClass=group)(objectCategory=group))";
            searcher.PageSize = 1000;
            searcher.Sort.Direction = SortDirection.Ascending;
            searcher.Sort.PropertyName = "cn";

            searcher.PropertiesToLoad.Add("cn");

            SearchResult sr;
            SearchResultCollection results = searcher.FindAll();
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    sr = results[i];
                    if ((sr.Properties.Contains("cn")))
                    {
                        grouplist.Add((string)sr.Properties["cn"][0]);
                    }
                }
                results.Dispose();
            }
            searcher.Dispose();
            de.Dispose();

            return grouplist;
        }



    }
}
