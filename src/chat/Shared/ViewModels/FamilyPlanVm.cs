using System;
using System.Collections.Generic;
using System.Reactive;
using System.Threading.Tasks;
using CalraRen.Chat;
using CalraRen.Chat.Model;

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

        public FamilyPlanVm(IPopups popups)
        {
            this.popups = popups;
        }

        /// <summary>
        /// The email to invite or remove next.
        /// </summary>
        public string Email { get; set; }

        public bool CanInvite => throw new NotImplementedException();
        public int NumInvitesAvailable => throw new NotImplementedException();
        public string InvitesAvailableString => throw new NotImplementedException();
        public IList<FamilyMember> FamilyMembers => throw new NotImplementedException();
        public IObservable<Unit> WhenFamilyMembersUpdated => throw new NotImplementedException();
        public IObservable<bool> WhenInviting => throw new NotImplementedException();

        public Task Invite()
        {
            throw new NotImplementedException();
        }

        public void Delete(FamilyMember member)
        {
            throw new NotImplementedException();
        }
    }
}
