/*
 * Shows the user's family plan and lets its head invite or remove members by email. Every server
 * call goes through Run, which sends a named command with the account's authorization, rebuilds
 * the whole member list and the invite count from the answer, and then signals
 * WhenFamilyMembersUpdated. The constructor starts the first listing without waiting for it, so
 * until that answer arrives the list is empty and the count comes from the licence. Invite and
 * Delete take the same path with other commands, and their failures show as a popup instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using Newtonsoft.Json.Linq;

namespace chat.Shared.ViewModels
{
    /// <summary>
    /// A member of the user's family plan, or someone invited to it.
    /// </summary>
    public class FamilyMember
    {
        public string DisplayName { get; set; }
        public string StatusString { get; set; }
        public bool IsAdmin { get; set; }
        public AvatarInfo AvatarInfo { get; set; }
    }

    /// <summary>
    /// The family plan's members and the invitations its head can still send.
    /// </summary>
    public class FamilyPlanVm
    {
        private readonly IPopups popups;

        private readonly Subject<Unit> whenFamilyMembersUpdated = new Subject<Unit>();
        private readonly BehaviorSubject<bool> whenInviting = new BehaviorSubject<bool>(false);

        public FamilyPlanVm(IPopups popups)
        {
            this.popups = popups;
            // A missing or non-numeric licence value leaves the count at 0, so CanInvite stays
            // false until the server's answer sets it.
            int.TryParse(ChatApp.Instance.LicenseManager.License?.AvailableInvites, out var available);
            NumInvitesAvailable = available;
            Run("familyMembers", new {});
        }

        /// <summary>
        /// The email to invite or remove next.
        /// </summary>
        public string Email { get; set; }

        /// <summary>
        /// Needs a free invite and an email that, once trimmed, is longer than two characters and
        /// contains an @; for example " a@b " passes as "a@b". A null Email fails the length test.
        /// </summary>
        public bool CanInvite => NumInvitesAvailable > 0 && Email?.Trim().Length > 2 && Email.Contains("@");
        public int NumInvitesAvailable { get; private set; }
        public string InvitesAvailableString => NumInvitesAvailable.ToString();

        /// <summary>
        /// The user, who heads the plan, then the emails invited to it.
        /// </summary>
        public IList<FamilyMember> FamilyMembers { get; private set; } = new List<FamilyMember>();
        public IObservable<Unit> WhenFamilyMembersUpdated => whenFamilyMembersUpdated;
        public IObservable<bool> WhenInviting => whenInviting;

        public async Task Invite()
        {
            if (!CanInvite)
            {
                return;
            }
            // Run reports its own errors, so WhenInviting returns to false after a failed invite
            // as well as after a sent one.
            whenInviting.OnNext(true);
            await Run("familyInvite", new {email = Email.Trim()});
            whenInviting.OnNext(false);
        }

        public void Delete(FamilyMember member)
        {
            // The plan's head is the only admin, and this check keeps them from being removed. For
            // everyone else DisplayName is the invited email, which is why it is sent as the
            // address.
            if (member != null && !member.IsAdmin)
            {
                ChatApp.Instance.Platform.Dialogs.ConfirmationDialog("ChatRemoveFromFamilyPlan".Tr("Remove from family plan?"), member.DisplayName,
                        "No".Tr("No"), "Yes".Tr("Yes"))
                    .Subscribe(_ => Run("familyRemove", new {email = member.DisplayName}));
            }
        }

        /// <summary>
        /// Runs the family command and shows the members and invitations left that the server answers.
        /// </summary>
        private async Task Run(string command, object input)
        {
            try
            {
                var body = JObject.FromObject(input);
                // The command's own fields come from the anonymous object, and every call gets the
                // account's authorization added to them.
                body["authorization"] = ChatApp.Instance.AccountManager.CurrentAccount.Authorization;
                var answer = await ChatApp.Instance.EvdavanApp.Command(command, body);
                var account = ChatApp.Instance.AccountManager.CurrentAccount;
                var members = new List<FamilyMember>
                {
                    new FamilyMember
                    {
                        DisplayName = ChatApp.Instance.Sync.Storage.Profile?.Name ?? account.Email, StatusString = "family_member_status_joined".Tr("Joined"),
                        IsAdmin = true, AvatarInfo = new AvatarInfo {Initials = account.Email.Substring(0, 1).ToUpperInvariant()}
                    }
                };
                // Each entry of the answer's members array becomes a pending invitation, and its
                // initial is the first letter of the email in upper case.
                members.AddRange(answer["members"].Select(x => new FamilyMember
                {
                    DisplayName = x.Value<string>("email"), StatusString = "ChatPendingInvitation".Tr("Pending invitation"),
                    AvatarInfo = new AvatarInfo {Initials = x.Value<string>("email").Substring(0, 1).ToUpperInvariant()}
                }));
                FamilyMembers = members;
                // The server's count replaces the one read from the licence in the constructor.
                NumInvitesAvailable = answer.Value<int>("available");
                whenFamilyMembersUpdated.OnNext(Unit.Default);
                // Only invites and removals refresh the licence; the first listing does not.
                if (command != "familyMembers")
                {
                    ChatApp.Instance.LicenseManager.RefreshEvdavanLicense();
                }
            }
            catch (Exception e)
            {
                popups.ShowPopup("fp_invites".Tr("Family Plan Invites"), e.Message, null, "OK".Tr("OK"), null, false).Subscribe();
            }
        }
    }
}
