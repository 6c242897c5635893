using System;
using System.Collections;
using selsaro.VariousTech.securityAndCreditIdentity;

namespace selsaro.SiteStore.logon.component.AuthenticationLib
{
    #region EnumServers
    public class EnumServers
    {
        /// <summary>
        /// The app servers of the AppServers setting (comma separated), each under its own name.
        /// </summary>
        public static SortedList GetAppServers()
        {
            SortedList servers = new SortedList(StringComparer.OrdinalIgnoreCase);
            foreach (string server in U8SystemInfo.Setting("AppServers").Split(','))
            {
                if (server.Trim().Length != 0)
                    servers[server.Trim()] = server.Trim();
            }
            return servers;
        }
    }
    #endregion
}
