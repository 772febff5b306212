/*
 * Renders a chat list of notifications in which each row may hold its own nested list of
 * attachments. NotificationsListDataAdapter maps each Message to a view type and layout and binds
 * it through the MvvmCross base adapter. It then sizes the row's attachment list and attaches
 * click handlers that run commands on the NotificationsViewModel taken from the binding context.
 * AttachmentsListDataAdapter is created for each row that has an attachment list and does the same
 * for each attachment: it picks an audio, image, PDF or generic layout and wires playback, image
 * opening and file opening. Both adapters keep a view holder in each row's Tag and swap click
 * handlers when a row is recycled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cirrious.MvvmCross.Binding.Droid.BindingContext;
using Android.Content;
using Android.Views;
using Cirrious.MvvmCross.Binding.Droid.Views;
using Chat.Core.Model;
using Chat.Core.ViewModels;
using Chat.Core.Interfaces;
using Chat.Core.Resources;
using Android.Widget;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Chat.Droid.Services;

namespace Chat.Droid.Views.DataAdapters
{
    /// <summary>
    /// Picks one of five layouts for each message and wires its click handlers. A view holder kept
    /// in the row's Tag lets a recycled row reuse the views it has already found.
    /// </summary>
    public class NotificationsListDataAdapter : MvxAdapter
    {
        /// <summary>
        /// Keeps the context for the nested attachment adapters and starts an empty cache of
        /// attachment-list heights.
        /// </summary>
        public NotificationsListDataAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
        {
            _context = context;
            AttachmentsHeight = new Dictionary<string, int>();
        }

        /// <summary>
        /// Caches the views found in one row together with the click handlers currently attached to
        /// them, so a recycled row skips FindViewById and can detach the previous message's
        /// handler. It derives from Java.Lang.Object so that it can be stored in View.Tag.
        /// </summary>
        internal class NotificationViewHolder : Java.Lang.Object
        {
            public EventHandler ConfirmationButtonClickHandler;
            public Button ConfirmationButton;
            public RadioGroup PollingListRadioGroup;
            public TextView JoinConferenceTextView;
            public EventHandler JoinConferenceClickHandler;
            public MvxListView AttachmentList;
        }

        /// <summary>
        /// Declaration order fixes each member's integer value, and Android expects view types from
        /// 0 up to ViewTypeCount minus one.
        /// </summary>
        private enum NotificationViewType
        {
            Standard,
            Conference,
            Polling,
            Unknown,
            Date
        };

        /// <summary>
        /// Passed to each AttachmentsListDataAdapter created in HandleNotificationAttachmentsUI.
        /// </summary>
        private Context _context;
        /// <summary>
        /// Heights are in dips; each is converted to pixels before being added to an attachment
        /// list's height.
        /// </summary>
        private const int AttachmentImageHeight = 200;
        private const int AttachmentPdfHeight = 32;
        private const int AttachmentAudioHeight = 35;
        private const int AttachmentUnknownHeight = 32;
        /// <summary>
        /// Attachment list height in pixels, keyed by message Id, so the sum is worked out once per
        /// message and reused each time its row is bound again.
        /// </summary>
        private Dictionary<String, int> AttachmentsHeight;
        /// <summary>
        /// One entry per view type, and ViewTypeCount is the count of this map. Five entries give
        /// view types 0 to 4.
        /// </summary>
        private static readonly Dictionary<int, int> _viewTypeToTemplateMapping =
        new Dictionary<int, int>
        {
            { (int)NotificationViewType.Standard, Resource.Layout.ChatsListItemNotification },
			{ (int)NotificationViewType.Conference, Resource.Layout.ChatsListItemConferenceNotification },
			{ (int)NotificationViewType.Polling, Resource.Layout.ChatsListItemPollingNotification },
			{ (int)NotificationViewType.Unknown, Resource.Layout.ChatsListItemMessages },
			{ (int)NotificationViewType.Date, Resource.Layout.time_and_date_cell },
        };

        /// <summary>
        /// Taken from the layout map, so adding a view type there also raises the count.
        /// </summary>
        public override int ViewTypeCount
        {
            get
            {
                return _viewTypeToTemplateMapping.Count;
            }
        }

        /// <summary>
        /// Tells the list which pool of recycled rows to draw from; the item at position must be a
        /// Message, because its Id is read directly.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var message = GetRawItem(position) as Message;

            return ConvertMessageToViewType(message);
        }

        /// <summary>
        /// Hands the raw item straight to GetBindableView, which replaces templateId with the
        /// layout chosen from the message.
        /// </summary>
        protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            var item = this.GetRawItem(position);

            return this.GetBindableView(convertView, item, templateId);
        }

        /// <summary>
        /// A date row ("--") takes the chat's date layout. IsNotification is checked next, so any other message
        /// that is not a notification maps to Unknown (the plain message layout) whatever its ContentType.
        /// </summary>
        private System.Int32 ConvertMessageToViewType(Message message)
        {
            int viewType = -1;
            if (message.Id == "--")
            {
                viewType = (int)NotificationViewType.Date;
            }
            else if (!message.IsNotification)
            {
                viewType = (int)NotificationViewType.Unknown;
            }
            else if (message.ContentType == ContentType.Standard)
            {
                viewType = (int)NotificationViewType.Standard;
            }
            else if (message.ContentType == ContentType.Polling)
            {
                viewType = (int)NotificationViewType.Polling;
            }
            else if (message.ContentType == ContentType.Conference)
            {
                viewType = (int)NotificationViewType.Conference;
            }
            return viewType;
        }

        protected override View GetBindableView(View convertView, object source, int templateId)
        {
            var message = (Message)source;
            NotificationViewHolder viewHolder = null;
            var convertViewParam = convertView;
            if (convertViewParam != null)
            {
                // A recycled row brings back the holder stored on it at the end of this method,
                // with the views and handlers set for its previous message.
                viewHolder = convertViewParam.Tag as NotificationViewHolder;
            }

            var viewType = ConvertMessageToViewType(message);
            // The templateId passed in is discarded; the layout always follows from the message,
            // the same way GetItemViewType chooses its view type.
            templateId = _viewTypeToTemplateMapping[viewType];

            //Call inflate to parse view resource and bind textview models
            View viewToModify = base.GetBindableView(convertView, source, templateId);

            // A new holder starts with every view field null, so each Handle method looks up its
            // views the first time it runs.
            if (viewHolder == null)
            {
                viewHolder = new NotificationViewHolder();
            }
            // Called for every row; it returns early when the layout has no attachment list.
            HandleNotificationAttachmentsUI(viewToModify, viewHolder, message);

            // A standard notification gets a confirmation handler only when it needs confirmation,
            // while polling and conference notifications always get theirs.
            if (message.NotificationRequiresConfirmation && message.ContentType == ContentType.Standard)
            {
                HandleStandardNotificationUI(viewToModify, viewHolder, message);
            }
            else if (message.ContentType == ContentType.Polling)
            {
                HandlePollingNotificationUI(viewToModify, viewHolder, message);
            }
            else if (message.ContentType == ContentType.Conference)
            {
                HandleConferenceNotificationUI(viewToModify, viewHolder, message);
            }


            // Stored last, so the next time this view is recycled its holder carries the views and
            // handlers that were just set.
            viewToModify.Tag = (Java.Lang.Object)viewHolder;
            return viewToModify;
        }

        private void HandleStandardNotificationUI(View viewToModify, NotificationViewHolder viewHolder, Message message)
        {
            if (viewHolder.ConfirmationButton == null)
            {
                viewHolder.ConfirmationButton = viewToModify.FindViewById<Button>(Resource.Id.confirmNotificationButton);
            }

            // The message is captured at bind time, while the view model is read from the binding
            // context only when the button is clicked.
            EventHandler toReactTo = (sender, e) =>
            {
                var viewModel = (NotificationsViewModel)((IMvxDataConsumer)BindingContext).DataContext;
                if (viewModel.SendConfirmation.CanExecute(null))
                {
                    viewModel.SendConfirmation.Execute(message);
                }
            };
            // The previous handler must be detached first; otherwise a recycled button would also
            // run the command for the message it showed before, and one click would send two
            // confirmations.
            if (viewHolder.ConfirmationButtonClickHandler != null)
            {
                viewHolder.ConfirmationButton.Click -= viewHolder.ConfirmationButtonClickHandler;
            }
            viewHolder.ConfirmationButton.Click += toReactTo;
            viewHolder.ConfirmationButtonClickHandler = toReactTo;
        }

        private void HandlePollingNotificationUI(View viewToModify, NotificationViewHolder viewHolder, Message message)
        {
            if (viewHolder.ConfirmationButton == null)
            {
                viewHolder.ConfirmationButton = viewToModify.FindViewById<Button>(Resource.Id.confirmNotificationButton);
            }
            // The radio group is only looked up and kept here; the chosen option reaches the
            // command through the message's Notification, not through this view.
            if (viewHolder.PollingListRadioGroup == null)
            {
                viewHolder.PollingListRadioGroup = viewToModify.FindViewById<Android.Widget.RadioGroup>(Resource.Id.PollingList);
            }

            EventHandler toReactTo = (sender, e) =>
            {
                // confirmed_option is read when the button is clicked, so the confirmation carries
                // whatever option the message holds at that moment.
                var confirmInfo = new PollingConfirmation(message, message.Notification.confirmed_option);
                var viewModel = (NotificationsViewModel)((IMvxDataConsumer)BindingContext).DataContext;
                if (viewModel.SendPollingConfirmation.CanExecute(null))
                {
                    viewModel.SendPollingConfirmation.Execute(confirmInfo);
                }
            };
            if (viewHolder.ConfirmationButtonClickHandler != null)
            {
                viewHolder.ConfirmationButton.Click -= viewHolder.ConfirmationButtonClickHandler;
            }
            viewHolder.ConfirmationButton.Click += toReactTo;
            viewHolder.ConfirmationButtonClickHandler = toReactTo;
        }

        /// <summary>
        /// Conference rows have two click targets: the confirmation button sends the confirmation,
        /// and the join text starts a conference call for the same message.
        /// </summary>
        private void HandleConferenceNotificationUI(View viewToModify, NotificationViewHolder viewHolder, Message message)
        {
            if (viewHolder.ConfirmationButton == null)
            {
                viewHolder.ConfirmationButton = viewToModify.FindViewById<Button>(Resource.Id.confirmNotificationButton);
            }
            if (viewHolder.JoinConferenceTextView == null)
            {
                viewHolder.JoinConferenceTextView = viewToModify.FindViewById<TextView>(Resource.Id.AcceptConferenceInvitation);
            }

            EventHandler reactor = (sender, e) =>
            {
                var viewModel = (NotificationsViewModel)((IMvxDataConsumer)BindingContext).DataContext;
                if (viewModel.SendConfirmation.CanExecute(null))
                {
                    viewModel.SendConfirmation.Execute(message);
                }
            };

            EventHandler callr = (sender, e) =>
            {
                var viewModel = (NotificationsViewModel)((IMvxDataConsumer)BindingContext).DataContext;
                if (viewModel.CallConference.CanExecute(null))
                {
                    viewModel.CallConference.Execute(message);
                }
            };

            if (viewHolder.ConfirmationButtonClickHandler != null)
            {
                viewHolder.ConfirmationButton.Click -= viewHolder.ConfirmationButtonClickHandler;
            }
            viewHolder.ConfirmationButton.Click += reactor;
            viewHolder.ConfirmationButtonClickHandler = reactor;

            // This uses the same detach-then-attach swap as the button, tracked in its own holder
            // field so that the two handlers are replaced independently.
            if (viewHolder.JoinConferenceClickHandler != null)
            {
                viewHolder.JoinConferenceTextView.Click -= viewHolder.JoinConferenceClickHandler;
            }
            viewHolder.JoinConferenceTextView.Click += callr;
            viewHolder.JoinConferenceClickHandler = callr;
        }

        /// <summary>
        /// Gives the nested attachment list a new adapter and sets its height explicitly to the sum
        /// of the heights of its attachments.
        /// </summary>
        private void HandleNotificationAttachmentsUI(View viewToModify, NotificationViewHolder viewHolder, Message message)
        {
            if (viewHolder.AttachmentList == null)
            {
                viewHolder.AttachmentList = viewToModify.FindViewById<MvxListView>(Resource.Id.notificationAttachmentsList);
            }

            if (viewHolder.AttachmentList == null)
            {
                return;
            }

            // A new adapter is assigned on every bind and replaces the one a recycled row used for
            // its previous message.
            viewHolder.AttachmentList.Adapter = new AttachmentsListDataAdapter(_context, BindingContext);

            int height = 0;
            // A cached height is used as it is, even if the message's attachments have changed
            // since it was stored.
            if (AttachmentsHeight.ContainsKey(message.Id))
            {
                height = AttachmentsHeight[message.Id];
            }
            else
            {
                // Audio files, voice recordings, PDFs and any other files each add 32 dip, and
                // images add 200 dip. For example, two images and one PDF add 200 + 200 + 32 dip,
                // each converted to pixels separately. With no ItemsSource the height stays 0, and
                // that 0 is cached too.
                if (viewHolder.AttachmentList.Adapter.ItemsSource != null)
                {
                    foreach (AttachmentData attach in viewHolder.AttachmentList.Adapter.ItemsSource)
                    {
                        if (attach.IsAudio || attach.IsVoiceRecording || attach.IsPDF)
                        {
                            height += HelperFunctions.TranslateDipToPx(AttachmentPdfHeight);
                        }
                        else if(attach.IsImage)
                        {
                            height += HelperFunctions.TranslateDipToPx(AttachmentImageHeight);
                        }
                        else
                        {
                            height += HelperFunctions.TranslateDipToPx(AttachmentPdfHeight);
                        }
                    }
                }
                AttachmentsHeight[message.Id] = height;
            }

            // LayoutParameters is read, changed and assigned back, and a layout pass is then
            // requested so that the new height takes effect.
            var layoutParams = viewHolder.AttachmentList.LayoutParameters;
            layoutParams.Height = height;
            viewHolder.AttachmentList.LayoutParameters = layoutParams;
            viewHolder.AttachmentList.RequestLayout();
        }

    }

    /// <summary>
    /// Binds the attachments of one notification row; like the outer adapter, it picks a layout
    /// from each item and keeps a view holder in each row's Tag.
    /// </summary>
    public class AttachmentsListDataAdapter : MvxAdapter
    {
        /// <summary>
        /// Holds the views for each kind of attachment and the click handler attached to each, so
        /// rebinding a recycled row replaces a handler instead of adding a second one.
        /// </summary>
        internal class AttachmentViewHolder : Java.Lang.Object
        {
            public Button AudioPlayButton;
            public EventHandler AudioPlayButtonClickHandler;
            public TextView AudioDuration;
            public TextView FileName;
            public EventHandler FileNameClickHandler;
            public Button OpenFileButton;
            public MvxImageView AttachmentImageView;
            public EventHandler AttachmentImageClickHandler;
        }

        /// <summary>
        /// Keyed by AttachmentViewType, so ViewTypeCount is 4 and view types run from 0 to 3.
        /// </summary>
        private static readonly Dictionary<int, int> _viewTypeToTemplateMapping =
            new Dictionary<int, int>
        {
            { (int)AttachmentViewType.Audio, Resource.Layout.ChatsListItemAudioAttachment },
            { (int)AttachmentViewType.Image, Resource.Layout.ChatsListItemImageAttachment },
            { (int)AttachmentViewType.Pdf, Resource.Layout.ChatsListItemPDFAttachment },
            { (int)AttachmentViewType.Unknown, Resource.Layout.ChatsListItemAttachment },
        };

        public AttachmentsListDataAdapter(Context context, IMvxAndroidBindingContext bindingContext) : base(context, bindingContext)
        {
        }

        /// <summary>
        /// Audio and voice recordings are checked first, so an attachment flagged as both audio and
        /// image gets the audio layout; an attachment with no flag gets the generic layout, so this
        /// never returns -1.
        /// </summary>
        private System.Int32 ConvertMessageToViewType(AttachmentData attachment)
        {
            int viewType = -1;
            if (attachment.IsAudio || attachment.IsVoiceRecording)
            {
                viewType = (int)AttachmentViewType.Audio;
            }
            else if (attachment.IsImage)
            {
                viewType = (int)AttachmentViewType.Image;
            }
            else if (attachment.IsPDF)
            {
                viewType = (int)AttachmentViewType.Pdf;
            }
            else
            {
                viewType = (int)AttachmentViewType.Unknown;
            }
            return viewType;
        }

        public override int ViewTypeCount
        {
            get
            {
                return _viewTypeToTemplateMapping.Count;
            }
        }

        /// <summary>
        /// The item must be an AttachmentData, because its flags are read directly.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            var attachment = GetRawItem(position) as AttachmentData;

            return ConvertMessageToViewType(attachment);
        }

        protected override View GetView(int position, View convertView, ViewGroup parent, int templateId)
        {
            var item = this.GetRawItem(position);

            return this.GetBindableView(convertView, item, templateId);
        }

        protected override View GetBindableView(View convertView, object source, int templateId)
        {
            var attachment = (AttachmentData)source;
            AttachmentViewHolder viewHolder = null;

            if (convertView != null)
            {
                viewHolder = convertView.Tag as AttachmentViewHolder;
            }

            var viewType = ConvertMessageToViewType(attachment);
            // The passed templateId is replaced with the layout chosen from the attachment's own
            // flags.
            templateId = _viewTypeToTemplateMapping[viewType];

            View viewToModify = base.GetBindableView(convertView, source, templateId);
            if (viewHolder == null)
            {
                viewHolder = new AttachmentViewHolder();
            }

            // Generic attachments get their layout but no click handler; only image, audio and PDF
            // attachments are wired.
            if (attachment.IsImage)
            {
                HandleImageAttachment(viewToModify, viewHolder, attachment);
            }
            else if (attachment.IsAudio || attachment.IsVoiceRecording)
            {
                HandleAudioAttachment(viewToModify, viewHolder, attachment);
            }
            else if (attachment.IsPDF)
            {
                HandlePdfAttachment(viewToModify, viewHolder, attachment);
            }

            viewToModify.Tag = (Java.Lang.Object)viewHolder;
            return viewToModify;
        }

        private void HandleImageAttachment(View viewToModify, AttachmentViewHolder viewHolder, AttachmentData attachment)
        {
            if (viewHolder.AttachmentImageView == null)
            {
                viewHolder.AttachmentImageView = viewToModify.FindViewById<MvxImageView>(Resource.Id.attachmentImage);
            }
            if (viewHolder.AttachmentImageView == null)
            {
                viewHolder.AttachmentImageView = viewToModify.FindViewById<MvxImageView>(Resource.Id.attachmentImage);
            }
            // The handler is wired only when the layout contains the image view.
            if (viewHolder.AttachmentImageView != null)
            {
                EventHandler openImageHandler = (sender, e) =>
                {
                    // A click before the Url is set does nothing; ShowImage receives the whole
                    // attachment, not just its Url.
                    if (attachment.Url != null)
                    {
                        var viewModel = (NotificationsViewModel)((IMvxDataConsumer)BindingContext).DataContext;
                        if (viewModel.ShowImage.CanExecute(null))
                        {
                            viewModel.ShowImage.Execute(attachment);
                        }
                    }
                };
                if (viewHolder.AttachmentImageClickHandler != null)
                {
                    viewHolder.AttachmentImageView.Click -= viewHolder.AttachmentImageClickHandler;
                }
                viewHolder.AttachmentImageView.Click += openImageHandler;
                viewHolder.AttachmentImageClickHandler = openImageHandler;
            }
        }

        /// <summary>
        /// Wires the play button and fills in the duration label, first waiting for the Url when it
        /// has not loaded yet.
        /// </summary>
        private void HandleAudioAttachment(View viewToModify, AttachmentViewHolder viewHolder, AttachmentData attachment)
        {
            if (viewHolder.AudioPlayButton == null)
            {
                viewHolder.AudioPlayButton = viewToModify.FindViewById<Button>(Resource.Id.playAudioButton);
            }
            if (viewHolder.AudioDuration == null)
            {
                viewHolder.AudioDuration = viewToModify.FindViewById<TextView>(Resource.Id.audioLength);
            }
            if (viewHolder.AudioPlayButton != null)
            {
                EventHandler playButtonPress = (sender, e) =>
                {
                    // An attachment marked invalid, which UpdateAudioDuration does when no
                    // duration could be read, shows an error dialog instead of playing.
                    if (attachment.IsInvalid)
                    {
                        var dialogService = Mvx.Resolve<IDialogService>();
                        dialogService.Show(LocalizedResources.Attachments_Audio_FailedToPlay, "Error");
                        return;
                    }
                    if (attachment.Url != null)
                    {
                        // The shared player receives this row's button and duration label so that
                        // it can update them during playback.
                        CellAudioPlayer.Instance.PlayAudioAttachment(new AudioUIComponents(viewHolder.AudioPlayButton, viewHolder.AudioDuration), attachment.Url);
                    }
                };
                if(viewHolder.AudioPlayButtonClickHandler != null)
                {
                    viewHolder.AudioPlayButton.Click -= viewHolder.AudioPlayButtonClickHandler;
                }
                viewHolder.AudioPlayButton.Click += playButtonPress;
                viewHolder.AudioPlayButtonClickHandler = playButtonPress;


                // Without a Url the duration cannot be read yet, so the row listens for the Url
                // property to change.
                if (attachment.Url == null)
                {
                    // Declared before it is assigned so that the lambda can refer to itself and
                    // unsubscribe once the Url arrives, which limits the duration update to a
                    // single run.
                    PropertyChangedEventHandler urlLoaded = null;
                    urlLoaded =  (sender, e) =>
                    {
                        if (e.PropertyName == "Url" && attachment.Url != null)
                        {
                            attachment.PropertyChanged -= urlLoaded;
                            UpdateAudioDuration(viewHolder, attachment.Url, attachment);
                        }
                    };
                    attachment.PropertyChanged += urlLoaded;
                }
                else
                {
                    UpdateAudioDuration(viewHolder, attachment.Url, attachment);
                }
            }
        }

        /// <summary>
        /// Shows the total length of an audio file in the row's duration label. While the shared
        /// player is playing, it updates its own associated cell instead. Otherwise
        /// GetAudioDuration returns a duration at once and also takes a callback that receives an
        /// updated duration. Both paths write the label on the UI thread, with "0:00" used for a
        /// null value.
        /// </summary>
        private void UpdateAudioDuration(AttachmentViewHolder holder, string audioPath, AttachmentData attachment)
        {
            var player = CellAudioPlayer.Instance;
            if (player == null || holder == null)
            {
                return;
            }
            if (player.IsPlaying)
            {
                player.UpdateAssociatedCellTime();
            }
            else
            {
                string duration = player.GetAudioDuration(audioPath, (durationUpdated) =>
                {
                    if (holder.AudioDuration != null)
                    {
                        // The label is written only through the current activity's UI thread; with
                        // no current activity the update is dropped.
                        var current = ActivityContext.Current;
                        global::Android.Widget.TextView audioTime = holder.AudioDuration;
                        if (current != null && audioTime != null)
                        {
                            current.RunOnUiThread(() =>
                            {
                                System.Console.WriteLine("Updating Total Duration2 to {0}", durationUpdated);
                                audioTime.Text = durationUpdated ?? "0:00";
                            });
                        }
                    }
                });
                var activity = ActivityContext.Current;
                var audioTextView = holder.AudioDuration;
                if (activity != null && audioTextView != null)
                {
                    activity.RunOnUiThread(() =>
                    {
                        System.Console.WriteLine("Updating Total Duration1 to {0}", duration);
                        audioTextView.Text = duration ?? "0:00";
                    });
                }
                // A null duration from the immediate call marks the attachment invalid, which
                // turns later presses of play into the error dialog.
                if (duration == null)
                {
                    attachment.MarkAttachAsInvalid();
                }
            }
        }

        /// <summary>
        /// The file name label is the click target, and a click does nothing until the attachment
        /// has a Url.
        /// </summary>
        private void HandlePdfAttachment(View viewToModify, AttachmentViewHolder viewHolder, AttachmentData attachment)
        {
            if (viewHolder.FileName == null)
            {
                viewHolder.FileName = viewToModify.FindViewById<TextView>(Resource.Id.attachmentNameTextView);
            }
            if (viewHolder.FileName != null)
            {
                EventHandler openFileHandler = (sender, e) =>
                {
                    if (attachment.Url != null)
                    {
                        var viewModel = (NotificationsViewModel)((IMvxDataConsumer)BindingContext).DataContext;
                        if (viewModel.ShowFile.CanExecute(null))
                        {
                            viewModel.ShowFile.Execute(attachment);
                        }
                    }
                };
                if (viewHolder.FileNameClickHandler != null)
                {
                    viewHolder.FileName.Click -= viewHolder.FileNameClickHandler;
                }
                viewHolder.FileName.Click += openFileHandler;
                viewHolder.FileNameClickHandler = openFileHandler;
            }
        }

        /// <summary>
        /// Declaration order fixes each member's value, and with it the view type number of each
        /// layout.
        /// </summary>
        private enum AttachmentViewType
        {
            Audio,
            Image,
            Pdf,
            Unknown
        };

    }
}
