using Azure.Identity;
using Microsoft.Graph;
using System;

namespace Graph.API
{
    public class ConnectionSettings
    {
        public string ClientId { get; set; }
        public string TenantId { get; set; }
        public string ClientSecret { get; set; }
        public string CertificateFile { get; set; }
        public string CertificatePassword { get; set; }
        /// <summary>Graph base URL ending in /v1.0 (e.g. a stand-in on this machine); null: Graph's own</summary>
        public string BaseUrl { get; set; }
    }
    public class GraphClient
    {
        public ConnectionSettings connection;
        /// <summary>
        /// The connected Graph Client
        /// </summary>
        public GraphServiceClient graphClient;

        /// <summary>
        /// Creates a new Microsoft Graph Client which can then be used
        /// </summary>
        /// <param name="connectionSettings">ClientID Tenant and Secret to connect with</param>
        public GraphClient(ConnectionSettings connectionSettings)
        {
            connection = connectionSettings ?? throw new ArgumentNullException(nameof(connectionSettings), "Cannot be null");
            if (string.IsNullOrWhiteSpace(connection.ClientId)) throw new ArgumentNullException(nameof(connection.ClientId), "Cannot be null");
            if (string.IsNullOrWhiteSpace(connection.TenantId)) throw new ArgumentNullException(nameof(connection.TenantId), "Cannot be null");
            if (string.IsNullOrWhiteSpace(connection.ClientSecret)) throw new ArgumentNullException(nameof(connection.ClientSecret), "Cannot be null");

            var clientSecretCredential = new ClientSecretCredential(connection.TenantId, connection.ClientId, connection.ClientSecret);
            graphClient = new GraphServiceClient(clientSecretCredential, null, connection.BaseUrl);
        }
    }
}
