/*
 * Binds the family plan's member list to rows of a RecyclerView, reading name, status and avatar
 * straight from the activity's FamilyPlanVm on each bind rather than keeping a copy. Avatars come
 * from the shared image cache and are tied to the avatar view's hash code, so a late result cannot
 * overwrite a newer bind. A row's revoke action goes back through the view model's Delete. When a
 * row is recycled, its avatar bitmap is released.
 */
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Java.Lang;
using chat.Droid.App.Common.Holders;
using chat.Droid.Framework;
using chat.Shared.ViewModels;
using CalraRen.Chat;
using CalraRen.Chat.Model;
using CalraRen.Chat.Utils;
using SkiaSharp;
using SkiaSharp.Views.Android;

namespace chat.Droid.App.FamilyPlanInvites.Adapters
{
    public class FamilyPlanInvitesAdapter : RecyclerView.Adapter
    {
        readonly ImageCache<SKBitmap> imageCache = ChatApp.Instance.Platform.ImageCache;
        readonly TaskGuard taskGuard = new TaskGuard();

        public FamilyPlanInvitesAdapter(FamilyPlanInviteActivity familyPlanInviteActivity)
        {
            this.familyPlanInviteActivity = familyPlanInviteActivity;
        }

        /// <summary>
        /// The count is read live from the view model, so the activity must call
        /// NotifyDataSetChanged whenever FamilyMembers changes or positions go stale.
        /// </summary>
        public override int ItemCount => familyPlanInviteActivity.FamilyPlanVm.FamilyMembers.Count;

        FamilyPlanInviteActivity familyPlanInviteActivity;
        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            if (holder is InvitedContactViewHolder vh)
            {
                var item = familyPlanInviteActivity.FamilyPlanVm.FamilyMembers[position];
                vh.ContactName.Text = item.DisplayName;
                vh.ContactStatusMessage.Text = item.StatusString;
                // Every view is reset on each bind because holders are reused: the accept marker
                // stays hidden and the more icon is shown again before the admin check hides it.
                vh.ContactAcceptedInvite.Visibility = ViewStates.Gone;
                vh.IvMore.Visibility = ViewStates.Visible;
                if (item.IsAdmin)
                {
                    vh.IvMore.Visibility = ViewStates.Gone;
                }

                // Avatars load asynchronously; the guard drops a late result for an earlier bind
                // of this holder.
                taskGuard.LockPasscode(vh.ContactAvatar.GetHashCode());
                imageCache.LoadUserPicTask(item.AvatarInfo, UserpicTransform.Medium).TaskGuard(taskGuard, vh.ContactAvatar.GetHashCode()).Consumer(x => vh.ContactAvatar.SetImageBitmap(x.ToBitmap()));
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            var holder = new InvitedContactViewHolder(LayoutInflater.From(parent.Context).
                                                      Inflate(Resource.Layout.row_invitedcontact, parent, false), null,
                                                      Revoke);
            var ctx = parent.Context;
            // Mutate gives this row its own drawable state, so later changes to it do not spread
            // to other users of the same resource.
            holder.IvMore.Background = ContextCompat.GetDrawable(ctx, Resource.Drawable.icon_chevron).Mutate();
            holder.VDivider.Visibility = ViewStates.Visible;
            return holder;
        }

        public override void OnViewRecycled(Java.Lang.Object holder)
        {
            if (holder is InvitedContactViewHolder vh)
            {
                (vh?.ContactAvatar?.Drawable as BitmapDrawable)?.Bitmap?.Recycle();
                (vh?.ContactAvatar?.Drawable as BitmapDrawable)?.Bitmap?.Dispose();
                vh.ContactAvatar.SetImageBitmap(null);
            }

            base.OnViewRecycled(holder);
        }

        /// <summary>
        /// The clicked row is matched back to a member by its shown name, and the first member with
        /// that name is used. If none matches, null is passed to Delete.
        /// </summary>
        private void Revoke(InvitedContactViewHolder.InvitedContactClickEventArgs args)
        {
            var name = ((InvitedContactViewHolder) args.ViewHolder).ContactName.Text;
            var item = familyPlanInviteActivity.FamilyPlanVm.FamilyMembers.FirstOrDefault(x => x.DisplayName == name);
            familyPlanInviteActivity.FamilyPlanVm.Email = name;
            familyPlanInviteActivity.FamilyPlanVm.Delete(item);
        }
    }
}
