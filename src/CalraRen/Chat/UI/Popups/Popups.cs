using System.Threading.Tasks;

namespace CalraRen.Chat.UI.Popups
{
    /// <summary>
    /// The popup that asks the user to invite friends.
    /// </summary>
    public interface IInviteFriends
    {
        void UserAccepted();
    }

    public enum TermsPrivacyScreen
    {
        PrivacyPolicy = 1
    }

    public enum TermsPrivacyScreenAccent
    {
        ChatScreen
    }

    public enum InviteResponse
    {
        Yes,
        Response_Decline
    }

    /// <summary>
    /// An organisation's invitation to join it.
    /// </summary>
    public interface IEnterpriseInvite
    {
        string CompanyName { get; }
        string VerificationCode { set; }
        Task Respond(InviteResponse response);
        void RequestNewInvitation();
    }

    /// <summary>
    /// The server's prompt to invite friends; accepting it is tracked.
    /// </summary>
    public class InviteFriendsVM : IInviteFriends
    {
        public void UserAccepted()
        {
            (ChatApp.Instance.Platform as IAnalytics)?.TrackEvent("InviteFriendsAccepted", null);
        }
    }

    /// <summary>
    /// An organisation's invitation, joined with the code the server e-mails for it.
    /// </summary>
    public class EnterpriseInviteVM : IEnterpriseInvite
    {
        private readonly string domain;

        public EnterpriseInviteVM(string domain, string companyName)
        {
            this.domain = domain;
            CompanyName = companyName;
        }

        public string CompanyName { get; }
        public string VerificationCode { private get; set; }

        public Task Respond(InviteResponse response)
        {
            return Command("respondEnterpriseInvite", response == InviteResponse.Yes ? "yes" : "no");
        }

        /// <summary>
        /// A new code by e-mail.
        /// </summary>
        public void RequestNewInvitation()
        {
            Command("requestEnterpriseInvite", null);
        }

        private Task Command(string name, string response)
        {
            return ChatApp.Instance.EvdavanApp.Command(name, new
            {
                authorization = ChatApp.Instance.AccountManager.CurrentAccount.Authorization,
                domain,
                code = VerificationCode,
                response
            });
        }
    }
}
