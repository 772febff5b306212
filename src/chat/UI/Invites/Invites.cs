using System;
using System.Reactive.Linq;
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

        private InvitesVM(ChatApp chatApp, Invite[] invites)
        {
            this.chatApp = chatApp;
            Invites = invites ?? new Invite[0];
        }

        public Invite[] Invites { get; }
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
                return FromInvites(chatApp, answer["received"].ToObject<Invite[]>());
            });
        }
    }
}
