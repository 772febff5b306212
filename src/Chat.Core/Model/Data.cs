using System;

namespace Chat.Core.Model
{
    /// <summary>A person of the phone's address book.</summary>
    public class ContactData
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string[] emails { get; set; }
        public string[] phones { get; set; }
    }

    public class ConnectionChangedEventArgs : EventArgs
    {
        public ConnectionChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; }
    }

    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }
    }

    public class MessageReceivedEventArgs : EventArgs
    {
        public MessageReceivedEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public class WebSocketStateChangedArgs : EventArgs
    {
        public WebSocketStateChangedArgs(WebSocketState state)
        {
            State = state;
        }

        public WebSocketState State { get; }
    }

    /// <summary>The signed-in user's profile as the settings keep it.</summary>
    public class UserProfile
    {
        /// <summary>Whether the organisation lets the user pick pictures from the library.</summary>
        public bool PhotoAccessAllowed { get; set; } = true;

        /// <summary>The calling code national phone numbers get, digits only (e.g. "1").</summary>
        public string CountryCode { get; set; }
    }

    /// <summary>The settings of the environment the app uses.</summary>
    public class AppSettings
    {
        public string EnvironmentId { get; set; }
    }

    /// <summary>What the server answers to a log upload: the name it keeps the log under.</summary>
    public class UploadLogResult
    {
        public string name { get; set; }
    }

    /// <summary>A quick-registration link's data; the link's authority names the server.</summary>
    public class QuickRegistrationAttempt
    {
        public QuickRegistrationAttempt(string authority)
        {
            Authority = authority;
        }

        public string Authority { get; }
        public string ContactId { get; set; }
        public string OrgId { get; set; }
        public string From { get; set; }
        public string Key { get; set; }
        public string Time { get; set; }
        public string SSOPhrase { get; set; }

        /// <summary>A link names the contact, the organisation, the key and the time.</summary>
        public bool IsMessageValid => !string.IsNullOrEmpty(ContactId) && !string.IsNullOrEmpty(OrgId)
            && !string.IsNullOrEmpty(Key) && !string.IsNullOrEmpty(Time);
    }

    /// <summary>The text typed in the recipients field, to look up as a contact.</summary>
    public class SearchTokenRequest : EventArgs
    {
        public SearchTokenRequest(string token, bool isPartial)
        {
            Token = token;
            IsPartial = isPartial;
        }

        public string Token { get; }

        /// <summary>False when the text was ended (a space, Done, focus left).</summary>
        public bool IsPartial { get; }
    }
}
