/*
 * Starts screens from a conversation, from either an Activity context or a support Fragment.
 * AddParticipants opens the search screen for a result. NavigateToDetail opens group details for a
 * result when the conversation has more than one participant, and otherwise opens the sole active
 * participant's profile. The request codes below tell the caller's result handler which request
 * came back.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Support.V4.App;
using chat.Droid.App.Common.SharedScreens;
using chat.Droid.App.Conversation;
using chat.Droid.Framework;
using CalraRen.Chat.UI.Chat;
using Fragment = Android.Support.V4.App.Fragment;

namespace chat.Droid.App.Common.Helpers
{
    // This assumes that the module referencing this class will implement its own
    // Activity result listener to handle the requested action
    public static class ConversationsHelper
    {
        public const string NewParticipants = "newParticipants";

        /// <summary>
        /// Request codes passed to StartActivityForResult and returned unchanged to the caller's
        /// OnActivityResult.
        /// </summary>
        public const int AddParticipant = 10;
        public const int LeaveRequestedFromGroupList = 131;

        public static void AddParticipants(bool includeFriendsInConvo, Context context, Fragment fragment)
        {
            // Callers pass exactly one of context or fragment. Both set throws here, and with both
            // null the fragment.Activity lookup below throws a NullReferenceException.
            if (context != null && fragment != null)
            {
                throw new Exception("Context and Fragment cannot both exist");
            }
             
            var intent = new Intent(context ?? fragment.Activity, typeof(SearchActivity));
            intent.PutExtra("LaunchedFrom", "ConversationIntent");
            intent.PutExtra("includeFriendsInConvo", includeFriendsInConvo);

            // A non-null context must be an Activity, because only an Activity can start another
            // activity for a result.
            if (context != null)
                ((Activity) context).StartActivityForResult(intent, AddParticipant);
            
            if (fragment != null)
                fragment.StartActivityForResult(intent, AddParticipant);
        }

        public static void NavigateToDetail(IConversation conversationVm, Context context, Fragment fragment)
        {
            if (context != null && fragment != null)
            {
                throw new Exception("Context and Fragment cannot both exist");
            }
            // Example: a conversation with three participants in AllParticipants goes to group
            // details; one with one participant falls through to the profile path.
            if (conversationVm.Conversation.AllParticipants.Count > 1)
            {
                var intent = ChatGroupDetailsActivity.NewIntent(context ?? fragment.Activity, conversationVm);
                if (context != null)
                    ((Activity) context).StartActivityForResult(intent, LeaveRequestedFromGroupList);
                
                if (fragment != null)
                    fragment.StartActivityForResult(intent, LeaveRequestedFromGroupList);
                return;
            }

            // An empty active list or a contact the view model cannot find ends the call with
            // nothing opened.
            if (conversationVm.Conversation.ActiveParticipants.IsEmpty())
                return;

            var contactId = conversationVm.Conversation.ActiveParticipants[0];
            var contact = conversationVm.LookupContact(contactId);

            if (contact == null)
                return;
            var xContext = context ?? fragment.Activity;
            var viewProfile = ApplicationUtilities.ViewProfile(xContext, conversationVm.Conversation.Id, contact);
            // The profile is started without a request code, so no result comes back to the
            // caller.
            xContext.StartActivity(viewProfile);
        }
    }
}
