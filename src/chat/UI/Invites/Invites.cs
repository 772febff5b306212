using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Linq;
using CalraRen.Chat;
using CalraRen.Chat.Model;

namespace chat.UI.Invites
{
    /// <summary>
    /// Invitations to connect waiting for an answer.
    /// </summary>
    public interface IInvites
    {
        Invite[] Invites { get; }
        int TotalInvites { get; }
    }

    public class InvitesVM : IInvites
    {
        private readonly ChatApp chatApp;

        private InvitesVM(ChatApp chatApp, Invite[] invites, Invite[] sent = null)
        {
            this.chatApp = chatApp;
            Invites = invites ?? new Invite[0];
            Sent = sent ?? new Invite[0];
        }

        public Invite[] Invites { get; }

        /// <summary>
        /// The user's own invitations that wait for an answer.
        /// </summary>
        public Invite[] Sent { get; }

        public int TotalInvites => Invites.Length;

        public static IInvites FromInvites(ChatApp chatApp, Invite[] invites)
        {
            return new InvitesVM(chatApp, invites);
        }

        /// <summary>
        /// Asks the server for the invitations waiting.
        /// </summary>
        public static IObservable<IInvites> CheckInvites(ChatApp chatApp)
        {
            return Observable.FromAsync(async () =>
            {
                var answer = await chatApp.EvdavanApp.Command("invites",
                    new {authorization = chatApp.AccountManager.CurrentAccount?.Authorization});
                return (IInvites) new InvitesVM(chatApp, answer["received"].ToObject<Invite[]>(), answer["sent"]?.ToObject<Invite[]>());
            });
        }

        /// <summary>
        /// Accepts or declines the invitation; accepting makes the two users contacts of each other
        /// at their next sync.
        /// </summary>
        public static async Task Respond(ChatApp chatApp, Invite invite, bool accept)
        {
            await chatApp.EvdavanApp.Command("respondInvite", new
            {
                authorization = chatApp.AccountManager.CurrentAccount.Authorization,
                userId = invite.UserId,
                response = accept ? "accepted" : "declined"
            });
            await chatApp.Sync.Sync();
        }
    }
}
