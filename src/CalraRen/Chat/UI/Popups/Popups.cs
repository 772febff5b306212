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
}
