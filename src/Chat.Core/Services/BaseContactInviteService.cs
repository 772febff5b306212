using System.Collections.Generic;
using Chat.Core.Interfaces;
using Chat.Core.Model;
using Cirrious.CrossCore;

namespace Chat.Core.Services
{
    /// <summary>
    /// Invites a contact who has no account: the platform offers the ways the contact can be
    /// reached, and the chosen one composes the invitation in the mail or messages app.
    /// </summary>
    public abstract class BaseContactInviteService
    {
        const string Subject = "Join me on HipaaBridge";

        public abstract void Invite(Contact contact);

        protected void OnInviteContactByEmail(string name, List<string> emails, bool outlook = false)
        {
            var email = Mvx.Resolve<IComposeEmailService>();
            if (outlook)
                email.ComposeOutlookEmail(Subject, Body(name), emails.ToArray());
            else
                email.ComposeEmail(Subject, Body(name), emails.ToArray());
        }

        protected void OnInviteContactByText(string name, List<string> phones)
        {
            Mvx.Resolve<IComposeSmsService>().ComposeSms(Body(name), phones.ToArray());
        }

        static string Body(string name)
        {
            return $"Hi {name}, I'd like to message you securely on HipaaBridge. Install the app and sign up with this address to start.";
        }
    }
}
