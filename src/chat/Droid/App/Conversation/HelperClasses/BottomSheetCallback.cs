/*
 * Adjusts the conversation screen as the attachment bottom sheet settles into hidden, collapsed or
 * expanded. On each state change it resizes the message list's bottom padding and the message
 * toolbar's bottom margin, and it updates the activity's attachments title and the picker's
 * padding. On hide it also swaps back to the collapsed message toolbars and clears the
 * sticker-sent flag. The context must be a ConversationActivity, because every branch casts to it.
 */
using Android.Content;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using chat.Droid.Framework;

namespace chat.Droid.App.Conversation.HelperClasses
{
    class BottomSheetCallback : BottomSheetBehavior.BottomSheetCallback
    {
        private readonly Context context;
        private readonly RecyclerView rvConversations;
        private readonly RelativeLayout rlToolbarsMessage;

        public BottomSheetCallback(Context context, RecyclerView rvConversations, RelativeLayout rlToolbarsMessage)
        {
            this.context = context;
            this.rvConversations = rvConversations;
            this.rlToolbarsMessage = rlToolbarsMessage;
        }

        /// <summary>
        /// Slide progress is not tracked; only settled states matter.
        /// </summary>
        public override void OnSlide(View bottomSheet, float slideOffset)
        {
        }

        public override void OnStateChanged(View bottomSheet, int newState)
        {
            // The params object is edited in place and assigned back at the end so the margin
            // change takes effect. Other states, such as dragging or settling, pass through
            // unchanged.
            var layoutParams = (CoordinatorLayout.LayoutParams)rlToolbarsMessage.LayoutParameters;
            switch (newState)
            {
                case BottomSheetBehavior.StateHidden:
                    // The list padding stays 55dp larger than the toolbar's margin: 110 over 55
                    // when hidden, 255 over 200 when collapsed.
                    rvConversations.SetPadding(0, 0, 0, ApplicationUtilities.ConvertDpToPixels(110));
                    layoutParams.BottomMargin = ApplicationUtilities.ConvertDpToPixels(55);
                    ((ConversationActivity) context).SetAttachmentsTitleToolbar(BottomSheetBehavior.StateHidden,
                        ConversationActivity.CurrentType);
                    ((ConversationActivity) context).CloseAttachmentsToolbar();

                    ((ConversationActivity) context).RlConversationAttachmentPicker.SetPadding(0, 0, 0,
                        ApplicationUtilities.ConvertDpToPixels(55));

                    rlToolbarsMessage.FindViewById(Resource.Id.included_expand_message_toolbars)
                        .Visibility = ViewStates.Visible;
                    rlToolbarsMessage.FindViewById(Resource.Id.rl_toolbars_message).Visibility = ViewStates.Gone;

                    // Clearing the flag lets the next sticker or GIF tap send again, because
                    // AttachmentItemClickListener skips sending while the flag is set.
                    if (((ConversationActivity) context).IsStickerSent)
                        ((ConversationActivity) context).IsStickerSent = false;
                    break;
                case BottomSheetBehavior.StateCollapsed:
                    rvConversations.SetPadding(0, 0, 0, ApplicationUtilities.ConvertDpToPixels(255));
                    layoutParams.BottomMargin = ApplicationUtilities.ConvertDpToPixels(200);
                    ((ConversationActivity) context).SetAttachmentsTitleToolbar(BottomSheetBehavior.StateCollapsed,
                        ConversationActivity.CurrentType);
                    ((ConversationActivity) context).RlConversationAttachmentPicker.SetPadding(0, 0, 0,
                        ApplicationUtilities.ConvertDpToPixels(55));
                    break;
                case BottomSheetBehavior.StateExpanded:
                    ((ConversationActivity) context).SetAttachmentsTitleToolbar(BottomSheetBehavior.StateExpanded,
                        ConversationActivity.CurrentType);
                    // When expanded, the picker's top padding equals the theme's action bar
                    // height. If the attribute does not resolve, the padding stays 0.
                    int finalHeight = 0;
                    var outValue = new TypedValue();
                    if (context.Theme.ResolveAttribute(global::Android.Resource.Attribute.ActionBarSize, outValue, true))
                        finalHeight = TypedValue.ComplexToDimensionPixelSize(outValue.Data, context.Resources.DisplayMetrics);
                    ((ConversationActivity) context).RlConversationAttachmentPicker.SetPadding(0, finalHeight, 0,
                        ApplicationUtilities.ConvertDpToPixels(55));
                    break;
            }

            rlToolbarsMessage.LayoutParameters = layoutParams;
        }
    }
}
