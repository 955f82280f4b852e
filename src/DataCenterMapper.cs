/*
 * Maps a SQL server name to a configured DataCenter. The static constructor loads the
 * DataCenterMapping section into a case-insensitive dictionary keyed by each entry's dns prefix.
 * GetDatacenterFromServerName resolves the name through DNS, takes a key from the canonical host
 * name and looks it up. A DNS failure, an unmatched host name or an unknown key each end in an
 * ArgumentException carrying the same message, so callers only need one error path.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Text.RegularExpressions;

namespace DacIEServiceCli
{
    class DataCenterMapper
    {
        /// <summary>
        /// Group 1 captures the two letters right after "data."; the rest must be letters, digits
        /// or hyphens before the fixed suffix. For example, "data.ab1-x.database.windows.net"
        /// yields key "ab".
        /// </summary>
        internal const string Pattern = @"data\.([A-Za-z]{2})([A-Za-z0-9\-]+)\.database\.windows\.net";

        internal static readonly Regex Regex;

        /// <summary>
        /// Runs once, before first use of the class. If it throws, the runtime rethrows a
        /// TypeInitializationException wrapping that error on this and any later use of the class
        /// in the process.
        /// </summary>
        static DataCenterMapper()
        {
            Regex = new Regex(Pattern, RegexOptions.Compiled);

            DatacenterMap = new Dictionary<string, DataCenter>(StringComparer.InvariantCultureIgnoreCase);

            var section = (DataCenterMappingSection)ConfigurationManager.GetSection("DataCenterMapping");
            
            if (section == null)
            {
                throw new ArgumentException("Cannot load DataCenterMapping.  Ensure the .config file is in same directory with the executable.");
            }

            var items = section.DataCenterItems;
            // Dictionary.Add throws if two entries share a prefix once case is ignored.
            foreach (DataCenter dataCenter in items)
            {
                // dns is already case invariant here.
                DatacenterMap.Add(dataCenter.DNSPrefix, dataCenter);
            }

        }

        private static readonly Dictionary<string, DataCenter> DatacenterMap;

        public static DataCenter GetDatacenterFromServerName(string serverName)
        {
            // Matching uses the host name returned by DNS, not the name typed, so an alias that
            // resolves to a canonical data host still maps.
            var hostEntry = GetHostEntry(serverName);
            
            const int dataCenterGroup = 1;

            string dns = hostEntry.HostName;

            // Host names with this suffix use the whole host name as the lookup key; all others
            // must match the pattern and use only its two-letter group.
            if (!hostEntry.HostName.EndsWith("INT.SERVICE.EXAMPLE", StringComparison.InvariantCultureIgnoreCase))
            {
                // The pattern is unanchored, so a match anywhere inside the host name counts.
                var match = Regex.Match(hostEntry.HostName);

                if (!match.Success)
                {
                    throw new ArgumentException(string.Format("Unable to detect data center for the server name {0}", serverName));
                }

                dns = match.Groups[dataCenterGroup].Value;
            }

            DataCenter dataCenter;
            if (!DatacenterMap.TryGetValue(dns.ToUpperInvariant(), out dataCenter))
            {
                throw new ArgumentException(string.Format("Unable to detect data center for the server name {0}", serverName));
            }

            return dataCenter;
        }

        /// <summary>
        /// Any DNS failure is rethrown as ArgumentException with the original kept as
        /// InnerException, which RunProgram prints below the main message.
        /// </summary>
        private static IPHostEntry GetHostEntry(string serverName)
        {
            try
            {
                return Dns.GetHostEntry(serverName);
            }
            catch (Exception ex)
            {
                throw new ArgumentException(string.Format("Unable to detect data center for the server name {0}", serverName), ex);
            }
        }
    }
}
