/*
 * Base class giving the directory list classes three helpers: locating the forest's global
 * catalog, reading an on/off switch from the local machine registry, and escaping text for LDAP
 * filters. It holds no state, so the helpers can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.Collections;
using Microsoft.Win32;

namespace LANDETRO.WebMonitor.ActiveDirectory
{
    public class DomainObject
    {
        public DomainObject()
        {

        }


        protected DirectoryEntry GetGCRoot()
		{
			string gcpath = "GC:";
			// The first child of the GC: namespace is taken as the catalog root. Only the
			// enumerated parent is disposed here, and the returned entry belongs to the caller.
			DirectoryEntry rootEntry = new DirectoryEntry(gcpath);
			IEnumerator rootEntryChildrenEnumerator = rootEntry.Children.GetEnumerator();
			rootEntryChildrenEnumerator.MoveNext();
			DirectoryEntry generalCatalog = (DirectoryEntry)rootEntryChildrenEnumerator.Current;
			rootEntry.Dispose();
			return generalCatalog;
		}


        protected string GetADDisabledFlag()
        {

            // Defaults to "0", meaning searches are enabled. A missing key, an empty value or any
            // exception while reading all end in "0".
            string Disabled = "0";

            try
            {
                RegistryKey LandetroKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDETRO\\WebMonitor");

                if (LandetroKey != null)
                {
                    // Convert.ToString turns an absent value (null) into an empty string, which
                    // the next check maps back to "0".
                    Disabled = Convert.ToString(LandetroKey.GetValue("ADDisabled"));
                }

                if (Disabled == string.Empty)
                {
                    Disabled = "0";
                }

                LandetroKey.Close();
            }
            catch (Exception)
            {
                Disabled = "0";
            }

            return Disabled;
        }


        /// <summary>
        /// Replaces characters that are special in RFC 4515 filter values with a backslash and two
        /// hex digits. For example, "a*b" becomes "a\2ab" and matches a literal asterisk, leaving
        /// the caller's trailing '*' as the only wildcard.
        /// </summary>
        protected string EscapeLdapFilterValue(string value)
        {
            StringBuilder escaped = new StringBuilder();

            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\':
                        escaped.Append("\\5c");
                        break;
                    case '*':
                        escaped.Append("\\2a");
                        break;
                    case '(':
                        escaped.Append("\\28");
                        break;
                    case ')':
                        escaped.Append("\\29");
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }

            return escaped.ToString();
        }

    }
}
