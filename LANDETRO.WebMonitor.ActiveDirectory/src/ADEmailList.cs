/*
 * Builds a sorted list of mail addresses for person user objects found through the forest's global
 * catalog, optionally limited by text typed by the user. The constructor reads the ADDisabled
 * registry flag from the DomainObject base, then finds the global catalog root. It passes that
 * root's path to one of two search methods, which differ only in their LDAP filter. The list is
 * fixed at construction and EmailList returns it unchanged.
 */
using System;
using System.Linq;
using System.DirectoryServices;
using System.Collections;

namespace LANDETRO.WebMonitor.ActiveDirectory
{
    public class ADEmailList : DomainObject
    {

        /// <summary>
        /// Holds the addresses as strings. Every constructor branch assigns it.
        /// </summary>
        private ArrayList adEmails;

        public ArrayList EmailList
        {
            get
            {
                return adEmails;
            }
        }


        public ADEmailList(string filter)
        {
            string Disabled = GetADDisabledFlag();

            // Only the exact string "0" enables the search. Any other stored value, such as "1",
            // leaves the list empty without contacting the directory.
            if (Disabled == "0")
            {
                DirectoryEntry quickFindRoot = GetGCRoot();

                // search the child domains within the forest root
                if (filter.Trim() != "")
                {
                    adEmails = GetFilteredADDomainEmails(quickFindRoot.Path, filter);
                }
                else
                {
                        // Reached when the filter is empty or only spaces, so every person with an
                        // address is returned.
                        adEmails = GetAllADDomainEmails(quickFindRoot.Path);
                }

            }
            else
            {
                adEmails = new ArrayList();
            }

        }

        private ArrayList GetFilteredADDomainEmails(string domainpath, string filter)
        {
            ArrayList emaillist = new ArrayList();

            DirectoryEntry de = new DirectoryEntry(domainpath);

            DirectorySearcher searcher = new DirectorySearcher(de);
            // anr runs Active Directory ambiguous name resolution over several naming attributes.
            // The escaped text plus a trailing '*' makes a prefix match, so "smi" finds entries
            // whose names start with smi.
            searcher.Filter = "(&(objectClass=user)(objectCategory=person)(anr=" + EscapeLdapFilterValue(filter) + "*))";
            // A nonzero page size makes the searcher page through results, so more entries than
            // the server's per-query limit still come back.
            searcher.PageSize = 1000;
            searcher.Sort.Direction = SortDirection.Ascending;
            searcher.Sort.PropertyName = "mail";

            searcher.PropertiesToLoad.Add("mail");

            SearchResult sr;
            SearchResultCollection results = searcher.FindAll();
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    sr = results[i];
                    // Users without a mail value are skipped, and only the first value of the
                    // attribute is kept.
                    if ((sr.Properties.Contains("mail")))
                    {
                        emaillist.Add((string)sr.Properties["mail"][0]);
                    }
                }
                results.Dispose();
            }
            searcher.Dispose();
            de.Dispose();

            return emaillist;
        }

        private ArrayList GetAllADDomainEmails(string domainpath)
        {
            ArrayList emaillist = new ArrayList();

            DirectoryEntry de = new DirectoryEntry(domainpath);

            DirectorySearcher searcher = new DirectorySearcher(de);
            // Same search as the filtered one but without the anr clause, so it matches every
            // person user object.
            searcher.Filter = "(&(objectClass=user)(objectCategory=person))";
            searcher.PageSize = 1000;
            searcher.Sort.Direction = SortDirection.Ascending;
            searcher.Sort.PropertyName = "mail";

            searcher.PropertiesToLoad.Add("mail");

            SearchResult sr;
            SearchResultCollection results = searcher.FindAll();
            if (results != null)
            {
                for (int i = 0; i < results.Count; i++)
                {
                    sr = results[i];
                    if ((sr.Properties.Contains("mail")))
                    {
                        emaillist.Add((string)sr.Properties["mail"][0]);
                    }
                }
                results.Dispose();
            }
            searcher.Dispose();
            de.Dispose();

            return emaillist;
        }



    }
}
