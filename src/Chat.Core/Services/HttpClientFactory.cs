using System;
using System.Net.Http;
using Chat.Core.Helpers;
using Chat.Core.Interfaces;
using Cirrious.CrossCore;

namespace Chat.Core.Services
{
    /// <summary>
    /// Makes the app's HTTP clients: through the given handler, else the platform's
    /// (IHttpMessageHandlerHelper), with the server's address as their base.
    /// </summary>
    public class HttpClientFactory
    {
        public static HttpClientFactory Instance { get; } = new HttpClientFactory();

        public HttpClient GetHttpClient(HttpMessageHandler handler = null)
        {
            IHttpMessageHandlerHelper helper;
            if (handler == null && Mvx.TryResolve(out helper))
                handler = helper.CreateHttpMessageHandler();

            var client = handler == null ? new HttpClient() : new HttpClient(handler);
            var server = Environments.ServerUrl;
            if (server != null)
                client.BaseAddress = new Uri(server.TrimEnd('/') + "/");
            return client;
        }
    }
}
