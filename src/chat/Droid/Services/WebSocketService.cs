/*
 * Wraps a WebSocket4Net client behind IWebSocketService and re-raises its Opened, Closed, Error
 * and MessageReceived events as the service's own events, with a StateChanged event after open,
 * close and error. StartConnection must run first to create the socket, which is swapped for a new
 * one only when the URI changes. Open, StartOpen, the Send methods, Close and CloseAsync then act
 * on the current socket. The socket reference, the server URI and the deactivation flag are shared
 * across threads and guarded by one reader/writer lock. Three ManualResetEvents let Open,
 * CloseAsync and StartConnection block until credentials are sent, the socket closes, or
 * Deactivate finishes.
 */
using System;
using System.Threading;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Chat.Core.Helpers;
using Chat.Core.Services;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Platform;
using WebSocket4Net;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;
using MessageReceivedEventArgs = Chat.Core.Model.MessageReceivedEventArgs;
using WebSocketState = Chat.Core.Model.WebSocketState;
using WebSocketStateChangedArgs = Chat.Core.Model.WebSocketStateChangedArgs;

namespace Chat.Droid.Services
{
   /// <summary>
   /// Each public operation copies the socket reference under the lock and then works on that copy
   /// outside it, so a slow network call never holds the lock. Every public method except
   /// StartConnection and Deactivate catches and logs its exceptions instead of throwing.
   /// </summary>
   public class WebSocketService : IWebSocketService
   {
      #region IWebSocketService implementation

      public event EventHandler Opened;

      public event EventHandler Closed;

      public event EventHandler<Core.Model.ErrorEventArgs> Error;

      public event EventHandler<MessageReceivedEventArgs> MessageReceived;

      public event EventHandler<WebSocketStateChangedArgs> StateChanged;

      /// <summary>
      /// The library state is cast to the core enum by numeric value, so the two enums' members
      /// must stay in the same order.
      /// </summary>
      public WebSocketState WebSocketState
      {
         get
         {
            // While a deactivation is running, or before any socket exists, this reports Closed
            // whatever the underlying socket says.
            if (!IsActive)
            {
               return WebSocketState.Closed;
            }
            return (Core.Model.WebSocketState) _websocket.State;
         }
      }

      public bool IsActive
      {
         get
         {
            return (!_deactivateInProgress) && _websocket != null;
         }
      }

      /// <summary>
      /// Reuses the existing socket when the URI is the same; otherwise it discards the old socket
      /// and builds a new one. It does not open the connection.
      /// </summary>
      public void StartConnection(string uri)
      {
         Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "StartConnection to '{0}'", uri);

         bool waitForClose;
         // The flag is only read under the lock, and the wait happens outside it, because
         // Deactivate needs this same lock to finish and signal the event.
         using (new WriteLock(_lockObject, "StartConnection"))
         {
            waitForClose = _deactivateInProgress;
         }

         if (waitForClose)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "StartConnection waiting for Deactivating socket to {0}", _currentServer);
            _deactivateEvent.WaitOne();
         }

         using (new WriteLock(_lockObject, "StartConnection"))
         {
            // A non-null socket with a different URI is torn down here, so a later call with the
            // same URI reuses the socket.
            if (_websocket != null && _currentServer != uri)
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "StartConnection had a previous socket to a different server, cleaning");

               // Handlers are detached before Close so the old socket's Closed event cannot reach
               // subscribers or set _closeEvent for the new connection.
               _websocket.Opened -= WebSocketServiceOpened;
               _websocket.Closed -= WebSocketServiceClosed;
               _websocket.Error -= WebSocketServiceError;
               _websocket.MessageReceived -= WebSocketServiceMessageReceived;

               if (_websocket.State == global::WebSocket4Net.WebSocketState.Open)
               {
                  _websocket.Close();
               }

               _websocket = null;
               _currentServer = string.Empty;
            }

            if (_websocket == null)
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "StartConnection creating new socket to '{0}'", uri);

               _currentServer = uri;
               // Automatic pings are sent at an interval of 15, as set on the library's
               // AutoSendPingInterval property.
               _websocket = new WebSocket(uri)
               {
                  AutoSendPingInterval = 15
               };

               _websocket.Opened += WebSocketServiceOpened;
               _websocket.Closed += WebSocketServiceClosed;
               _websocket.Error += WebSocketServiceError;
               _websocket.MessageReceived += WebSocketServiceMessageReceived;
            }
            else
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "StartConnection reusing same socket to '{0}'", uri);
            }
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "StartConnection reseting signals");

            // Clearing both signals makes a later Open or CloseAsync wait for events on this
            // connection rather than on leftovers from an earlier one.
            _closeEvent.Reset();
            _openedEvent.Reset();
         }
      }

      /// <summary>
      /// The first caller sets the flag and does the teardown. Any caller that arrives while that
      /// is running just blocks until the first one signals _deactivateEvent.
      /// </summary>
      public void Deactivate()
      {
         var cleaned = false;
         using (new WriteLock(_lockObject, "Deactivate"))
         {
            if (_deactivateInProgress)
            {
               cleaned = true;
            }
            else
            {
               _deactivateInProgress = true;
               _deactivateEvent.Reset();
            }
         }
         if (cleaned)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "Waiting for Deactivating socket to {0}", _currentServer);
            _deactivateEvent.WaitOne();
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "Done waiting for Deactivating socket to {0}", _currentServer);
         }
         else
         {
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "Deactivating socket to {0}", _currentServer);
            // The flag was set under a separate lock acquisition, so IsActive already reports
            // false while the teardown below runs.
            using (new WriteLock(_lockObject, "Deactivate"))
            {
               try
               {
                  if (_websocket == null)
                  {
                     // Returning here still runs the finally block, so the flag is cleared and
                     // waiters are released even when there was no socket.
                     return;
                  }

                  // Handlers are removed first so closing the socket does not raise Closed or
                  // StateChanged to subscribers.
                  _websocket.Opened -= WebSocketServiceOpened;
                  _websocket.Closed -= WebSocketServiceClosed;
                  _websocket.Error -= WebSocketServiceError;
                  _websocket.MessageReceived -= WebSocketServiceMessageReceived;

                  if (_websocket.State == global::WebSocket4Net.WebSocketState.Open)
                  {
                     _websocket.Close();
                  }

                  _websocket = null;
               }
               catch (Exception ex)
               {
                  Mvx.TaggedTrace(MvxTraceLevel.Error, "[WS]", "Deactivate: ERROR - error '{0}'", ex);
               }
               finally
               {
                  // This runs on success, on the null socket and on an exception alike, so
                  // StartConnection and other Deactivate callers are never left waiting on this
                  // event.
                  _deactivateInProgress = false;
                  _deactivateEvent.Set();
               }
            }
         }
      }

      /// <summary>
      /// Blocking open: after the library's Open call returns, this waits up to 5000 ms for
      /// _openedEvent. That event is set only by SendCredentials, not by the Opened callback. The
      /// wait result is discarded, so the method returns after a timeout, a close, or an error just
      /// as it does on success.
      /// </summary>
      public void Open()
      {
         try
         {
            WebSocket webSocket;
            using (new ReadLock(_lockObject, "Open"))
            {
               webSocket = _websocket;
            }
            if (webSocket != null)
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "Open: State:{0}", WebSocketState);
               webSocket.Open();
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "Open returned, waiting: State:{0}", WebSocketState);
               _openedEvent.WaitOne(5000);
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "Open returning: State:{0}", WebSocketState);
            }
            else
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "Open skipped, no socket");
            }
         }
         catch (Exception ex)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Error, "[WS]", "Open: ERROR - State is {0}, error '{1}'", WebSocketState, ex);
         }
      }

      /// <summary>
      /// Same as Open, but returns right after the library call without waiting for credentials to
      /// be sent.
      /// </summary>
      public void StartOpen()
      {
         try
         {
            WebSocket webSocket;
            using (new ReadLock(_lockObject, "StartOpen"))
            {
               webSocket = _websocket;
            }
            if (webSocket != null)
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "StartOpen: State:{0}", WebSocketState);
               webSocket.Open();
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "StartOpen returned: State:{0}", WebSocketState);
            }
            else
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "StartOpen skipped, no socket");
            }
         }
         catch (Exception ex)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Error, "[WS]", "StartOpen: ERROR - State is {0}, error '{1}'", WebSocketState, ex);
         }
      }

      /// <summary>
      /// Sends the credential payload and then sets _openedEvent, which releases any thread blocked
      /// in Open.
      /// </summary>
      public void SendCredentials(string jsData)
      {
         try
         {
            WebSocket webSocket;
            using (new ReadLock(_lockObject, "SendCredentials"))
            {
               webSocket = _websocket;
            }
            if (webSocket != null)
            {
               // The assertion expects the connection to be open already, for example when this is
               // called from an Opened handler.
               DebugEx.Assert(WebSocketState == WebSocketState.Open);
               _websocket.Send(jsData);
               _openedEvent.Set();

               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "SendCredentials: returning, State:{0}", WebSocketState);
            }
            else
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "SendCredentials skipped, no socket");
            }
         }
         catch (Exception ex)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Error, "[WS]", "SendCredentials: ERROR - State is {0}, error '{1}'", WebSocketState, ex);
         }
      }

      /// <summary>
      /// Calls Send on the snapshot socket and returns nothing to await; a failure is only logged.
      /// </summary>
      public void SendAsync(String message)
      {
         try {
            WebSocket webSocket;
            using (new ReadLock(_lockObject, "SendAsync"))
            {
               webSocket = _websocket;
            }
            if (webSocket != null)
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "SendAsync: State:{0}, message: '{1}'", WebSocketState, message);
               webSocket.Send(message);
            }
            else
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "SendAsync skipped, no socket");
            }
         }
         catch (Exception ex)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Error, "[WS]", "SendAsync: ERROR - State is {0}, error '{1}'", WebSocketState, ex);
         }
      }

      /// <summary>
      /// Asks the socket to close and returns without waiting for the Closed callback.
      /// </summary>
      public void Close()
      {
         try
         {
            WebSocket webSocket;
            using (new ReadLock(_lockObject, "Close"))
            {
               webSocket = _websocket;
            }
            if (webSocket != null)
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "Close: calling Close, State is {0}", WebSocketState);
               webSocket.Close();
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "Close: Close returned, State is {0}", WebSocketState);
            }
            else
            {
               Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "Close skipped, no socket");
            }
         }
         catch (Exception ex)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Error, "[WS]", "Close: ERROR - State is {0}, error '{1}'", WebSocketState, ex);
         }
      }

      /// <summary>
      /// Runs on a thread-pool task. The result is the wait result when an open socket was closed,
      /// true when the socket was not open, and false when there is no socket or an exception
      /// occurred. For example, if the Closed callback fires 300 ms after Close, the wait returns
      /// true; if it never fires, the task completes false after 5000 ms.
      /// </summary>
      public Task<bool> CloseAsync()
      {
         Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "CloseAsync will start: State is {0}", WebSocketState);
         return Task.Run(
            () =>
            {
               try
               {
                  WebSocket webSocket;
                  using (new ReadLock(_lockObject, "CloseAsync"))
                  {
                     webSocket = _websocket;
                  }
                  if (webSocket != null)
                  {
                     Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "CloseAsync running: State is {0}", WebSocketState);
                     // Resetting before Close ensures the wait below is satisfied only by the
                     // Closed callback caused by this call.
                     _closeEvent.Reset();
                     if (webSocket.State == global::WebSocket4Net.WebSocketState.Open)
                     {
                        Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "CloseAsync calling Close: State is {0}", WebSocketState);
                        webSocket.Close();
                        Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "CloseAsync returned from Close, will wait: State is {0}", WebSocketState);
                        var retValue = _closeEvent.WaitOne(5000);
                        Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "CloseAsync returned fom wait, retValue is {0}: State is {1}", retValue, WebSocketState);
                        return retValue;
                     }
                     else
                     {
                        Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "CloseAsync returning as socket is NOT open: State is {0}", WebSocketState);
                        return true;
                     }
                  }
               }
               catch (Exception ex)
               {
                  Mvx.TaggedTrace(MvxTraceLevel.Error, "[WS]", "CloseAsync: ERROR - State is {0}, error '{1}'", WebSocketState, ex);
               }
               return false;
            });
      }

      #endregion

      #region Private Implementation

      /// <summary>
      /// Guards _websocket, _currentServer and _deactivateInProgress; writers are StartConnection
      /// and Deactivate, and the other members only read under it.
      /// </summary>
      private readonly ReaderWriterLockSlimEx _lockObject = Locks.GetLockInstance();

      /// <summary>
      /// Set by SendCredentials; reset by StartConnection, by the Closed callback and by the Error
      /// callback, so Open waits only on credentials sent over the live connection.
      /// </summary>
      private readonly ManualResetEvent _openedEvent = new ManualResetEvent(false);

      /// <summary>
      /// Set at the end of the Closed callback; reset in StartConnection and CloseAsync before a
      /// close is awaited.
      /// </summary>
      private readonly ManualResetEvent _closeEvent = new ManualResetEvent(false);

      /// <summary>
      /// Starts unsignaled and is waited on only while _deactivateInProgress is true; Deactivate
      /// resets it on entry and sets it in its finally block.
      /// </summary>
      private readonly ManualResetEvent _deactivateEvent = new ManualResetEvent(false);

      private WebSocket _websocket;

      /// <summary>
      /// The URI the current socket was created for; StartConnection compares it against the
      /// requested URI to decide whether to reuse the socket.
      /// </summary>
      private string _currentServer;

      private bool _deactivateInProgress;

      /// <summary>
      /// Each callback copies the event delegate into a local before the null check so a concurrent
      /// unsubscribe cannot null it between the check and the call.
      /// </summary>
      private void WebSocketServiceOpened(object sender, EventArgs e)
      {
         Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceOpened: State is {0}", WebSocketState);
         var handler = Opened;
         if (handler != null)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceOpened: calling handler, State is {0}", WebSocketState);
            handler(this, e);
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceOpened: returned from handler, State is {0}", WebSocketState);
         }
         var stateHandler = StateChanged;
         if (stateHandler != null)
         {
            // The reported state comes from WebSocketState, so it reads Closed if a deactivation
            // is under way.
            stateHandler(this, new WebSocketStateChangedArgs(WebSocketState));
         }
      }

      private void WebSocketServiceClosed(object sender, EventArgs e)
      {
         Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceClosed: State is {0}", WebSocketState);

         // A closed connection can no longer satisfy Open's wait, so the credentials signal is
         // cleared.
         _openedEvent.Reset();

         var handler = Closed;
         if (handler != null)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceClosed: calling handler, State is {0}", WebSocketState);
            handler(this, e);
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceClosed: returned from handler, State is {0}", WebSocketState);
         }

         var stateHandler = StateChanged;
         if (stateHandler != null)
         {
            stateHandler(this, new WebSocketStateChangedArgs(WebSocketState));
         }

         // Signalled last, so a thread in CloseAsync resumes only after Closed and StateChanged
         // subscribers have returned.
         _closeEvent.Set();
      }

      private void WebSocketServiceMessageReceived(object sender, WebSocket4Net.MessageReceivedEventArgs e)
      {
         Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceMessageReceived: State is {0}", WebSocketState);
         var handler = MessageReceived;
         if (handler != null)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceMessageReceived: calling handler, State is {0}", WebSocketState);
            // Only the text message is passed on; the library's other event data is not forwarded.
            handler(this, new MessageReceivedEventArgs(e.Message));
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceMessageReceived: returned from handler, State is {0}", WebSocketState);
         }
      }

      private void WebSocketServiceError(object sender, ErrorEventArgs e)
      {
         Mvx.TaggedTrace(MvxTraceLevel.Error, "[WS]", "WebSocketServiceError: State is {0}, error is '{1}'", WebSocketState, e.Exception);

         // An error also invalidates the credentials signal, so a following Open waits again
         // instead of returning at once.
         _openedEvent.Reset();

         var handler = Error;
         if (handler != null)
         {
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceError: calling handler, State is {0}", WebSocketState);
            // The library exception is wrapped in the core ErrorEventArgs so subscribers do not
            // depend on SuperSocket types.
            handler(this, new Core.Model.ErrorEventArgs(e.Exception));
            Mvx.TaggedTrace(MvxTraceLevel.Diagnostic, "[WS]", "WebSocketServiceError: returned from handler, State is {0}", WebSocketState);
         }
         var stateHandler = StateChanged;
         if (stateHandler != null)
         {
            stateHandler(this, new WebSocketStateChangedArgs(WebSocketState));
         }
      }

        #endregion
    }

    /// <summary>
    /// Turns every broadcast it is given into a NetworkChanges event; the intent's contents are not
    /// inspected.
    /// </summary>
    public class NetworkBroadcastReceiver : BroadcastReceiver
    {
        public event EventHandler NetworkChanges;

        public NetworkBroadcastReceiver() { }

        public override void OnReceive(Context context, Intent intent)
        {
            // The event is read twice without a local copy, so handlers must not be removed from
            // another thread while a broadcast is being delivered.
            if (NetworkChanges != null)
                NetworkChanges(this, EventArgs.Empty);
        }
   }
}
