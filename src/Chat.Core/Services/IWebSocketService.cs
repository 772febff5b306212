using System;
using System.Threading.Tasks;
using Chat.Core.Model;

namespace Chat.Core.Services
{
    /// <summary>The live link to the server that its events come over.</summary>
    public interface IWebSocketService
    {
        event EventHandler Opened;
        event EventHandler Closed;
        event EventHandler<ErrorEventArgs> Error;
        event EventHandler<MessageReceivedEventArgs> MessageReceived;
        event EventHandler<WebSocketStateChangedArgs> StateChanged;

        WebSocketState WebSocketState { get; }
        bool IsActive { get; }

        void StartConnection(string uri);
        void Deactivate();

        /// <summary>Opens and waits (at most 5 s) until the credentials are sent.</summary>
        void Open();

        /// <summary>Opens without waiting.</summary>
        void StartOpen();

        void SendCredentials(string jsData);
        void SendAsync(string message);
        void Close();

        /// <summary>True once closed (within 5 s) or when the link was not open.</summary>
        Task<bool> CloseAsync();
    }
}
