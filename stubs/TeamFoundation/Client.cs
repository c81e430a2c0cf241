// Stand-in for the Team Foundation server client: the server object and its factory, as far as
// TFServerConnection uses them. Nothing here reaches a network.
using System;
using System.Collections.Generic;
using System.Net;
using Microsoft.TeamFoundation.VersionControl.Client;

namespace Microsoft.TeamFoundation.Client
{
    public class TeamFoundationServer
    {
        private VersionControlServer versionControl;

        public TeamFoundationServer(string url)
            : this(url, null)
        {
        }

        public TeamFoundationServer(string url, ICredentials credentials)
        {
            versionControl = new VersionControlServer();
        }

        /// <summary>
        /// The one service the stand-in has is version control; any other type gives null.
        /// </summary>
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(VersionControlServer) ? versionControl : null;
        }
    }

    /// <summary>
    /// Hands out one server object per address.
    /// </summary>
    public static class TeamFoundationServerFactory
    {
        private static Dictionary<string, TeamFoundationServer> servers = new Dictionary<string, TeamFoundationServer>();

        public static TeamFoundationServer GetServer(string url)
        {
            lock (servers)
            {
                TeamFoundationServer server;
                if (!servers.TryGetValue(url ?? string.Empty, out server))
                    servers[url ?? string.Empty] = server = new TeamFoundationServer(url);
                return server;
            }
        }
    }
}
