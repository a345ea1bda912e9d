/*
 * Plain data holders with no logic or validation: an event description, an event query that groups
 * QueryType entries in a list, and the query type itself.
 */
using System;
using System.Collections.Generic;

namespace welreTix.netcore.Listener.EventLogDiscovery
{
    public class EventDiscription
    {
        public String Name { get; set; }
        public String LogDescription { get; set; }
        public String CodeDiscription { get; set; }
        public String ProviderName { get; set; }
    }

    public class QueryEvent
    {
        public string EventScriptName { get; set; }

        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<QueryType> QueryTypes { get; set; }

        public int MaxTime { get; set; }

        public string Path { get; set; }
       
        public string EvString { get; set; }
    
        public string AllowedDomains { get; set; }
        
        public string AllowedNonDomains { get; set; }

    }

    public class QueryType
    {
        public int SecurityId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }


    }
}
