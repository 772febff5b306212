// Stands in for the aapt-generated Resource.designer.cs of the other version (Taltazo, package com.fentalor.taltazo.android.v3):
// one constant per file and value under Resources/, per id its code and layouts use, and MvvmCross's binding attributes.
// Values follow aapt's scheme 0x7fTTEEEE. Types (TT): attr 01, anim 02, drawable 03, layout 04, menu 05, xml 06, raw 07,
// array 08, color 09, id 0a, string 0b, dimen 0c. Entries (EEEE) in ordinal order of name within a type, from 0, except
// where the code writes the number itself: raw 0..5, 7 and 8 (DroidSoundService's sounds; 6 is left unused so the default
// sound stays 2131165191) and dimen 0x73/0x74 (MvxAndroidLocalFileImageLoaderCustom's thumbnail size; 0..0x72 unused).
#pragma warning disable 1591

namespace Chat.Droid
{
    public partial class Resource
    {
        public partial class Animation
        {
            public const int Blink = 2130837504;
            public const int progress_indeterminate_anim = 2130837505;
            public const int right_to_left = 2130837506;
            public const int rotation = 2130837507;
        }

        public partial class Array
        {
            public const int timeframeChoices = 2131230720;
        }

        public partial class Attribute
        {
            public const int MvxBind = 2130771968;
            public const int MvxDropDownItemTemplate = 2130771969;
            public const int MvxGroupItemTemplate = 2130771970;
            public const int MvxItemTemplate = 2130771971;
            public const int MvxLang = 2130771972;
            public const int MvxSource = 2130771973;
            public const int MvxTemplate = 2130771974;
        }

        public partial class Color
        {
            public const int gray = 2131296256;
        }

        public partial class Dimension
        {
            public const int max_image_thumbnail_horizontal = 2131492979;
            public const int max_image_thumbnail_vertical = 2131492980;
        }

        public partial class Drawable
        {
            public const int autocomplete_choice = 2130903040;
            public const int autocomplete_choice_h = 2130903041;
            public const int ic_notification = 2130903042;
            public const int ic_stat_notification = 2130903043;
            public const int pause_play_blue = 2130903044;
            public const int pause_play_white = 2130903045;
            public const int play_blue = 2130903046;
            public const int play_white = 2130903047;
        }

        public partial class Id
        {
            public const int AcceptConferenceInvitation = 2131361792;
            public const int AuthView = 2131361793;
            public const int AuthViewActivityIndicator = 2131361794;
            public const int BackButton = 2131361795;
            public const int CancelButton = 2131361796;
            public const int CheckBoxTerm = 2131361797;
            public const int ForgotEmailText = 2131361798;
            public const int ForgotPasswordLink = 2131361799;
            public const int LoadingIndicatorView = 2131361800;
            public const int LoginButton = 2131361801;
            public const int LoginPasswordText = 2131361802;
            public const int Messages_List = 2131361803;
            public const int Messages_Title = 2131361804;
            public const int MvxBindingTagUnique = 2131361805;
            public const int OkButton = 2131361806;
            public const int PollingList = 2131361807;
            public const int RegConfirmPasswordText = 2131361808;
            public const int RegContent = 2131361809;
            public const int RegEmailText = 2131361810;
            public const int RegFirstNameText = 2131361811;
            public const int RegLastNameText = 2131361812;
            public const int RegPasswordText = 2131361813;
            public const int RegTermsLink = 2131361814;
            public const int RegisterButton = 2131361815;
            public const int RegistrationLink = 2131361816;
            public const int ResetPasswordButton = 2131361817;
            public const int SsoButton = 2131361818;
            public const int ThreadAvatar = 2131361819;
            public const int ThreadLastMessage = 2131361820;
            public const int ThreadTime = 2131361821;
            public const int ThreadTitle = 2131361822;
            public const int ThreadUnreadCount = 2131361823;
            public const int ThreadsAwayButton = 2131361824;
            public const int ThreadsDirectoryButton = 2131361825;
            public const int ThreadsHelpButton = 2131361826;
            public const int ThreadsNewChatButton = 2131361827;
            public const int ThreadsPasscodeButton = 2131361828;
            public const int ThreadsProfileButton = 2131361829;
            public const int UserEmailText = 2131361830;
            public const int VideoView = 2131361831;
            public const int actionBarBackIcon = 2131361832;
            public const int attachmentImage = 2131361833;
            public const int attachmentNameTextView = 2131361834;
            public const int attachment_nameText = 2131361835;
            public const int audioButtonPlay = 2131361836;
            public const int audioLength = 2131361837;
            public const int auth_web_view = 2131361838;
            public const int awayMessageText = 2131361839;
            public const int awayMessageView = 2131361840;
            public const int btnCallEnd = 2131361841;
            public const int btnClose = 2131361842;
            public const int btnMute = 2131361843;
            public const int btnPictureChoose = 2131361844;
            public const int btnSpeaker = 2131361845;
            public const int btnVideo = 2131361846;
            public const int btn_postlog = 2131361847;
            public const int call_statusText = 2131361848;
            public const int capturedImageView = 2131361849;
            public const int changeEnvButton = 2131361850;
            public const int chatImage = 2131361851;
            public const int chat_attachButton = 2131361852;
            public const int chat_composerLayout = 2131361853;
            public const int chat_contactsListView = 2131361854;
            public const int chat_groupInfoButton = 2131361855;
            public const int chat_messageEditText = 2131361856;
            public const int chat_messagesListView = 2131361857;
            public const int chat_recordButton = 2131361858;
            public const int chat_recordingHintText = 2131361859;
            public const int chat_recordingLayout = 2131361860;
            public const int chat_recordingTimeText = 2131361861;
            public const int chat_sendButton = 2131361862;
            public const int chat_titleText = 2131361863;
            public const int chat_tokenizerField = 2131361864;
            public const int confirmNotificationButton = 2131361865;
            public const int contact_accessory = 2131361866;
            public const int contact_app_logo = 2131361867;
            public const int contact_audio = 2131361868;
            public const int contact_avatar = 2131361869;
            public const int contact_name = 2131361870;
            public const int contact_video = 2131361871;
            public const int directoryContactProfileInfo = 2131361872;
            public const int directory_contactName = 2131361873;
            public const int directory_contactSelected = 2131361874;
            public const int directory_groupName = 2131361875;
            public const int directory_listView = 2131361876;
            public const int directory_searchView = 2131361877;
            public const int directory_startChatButton = 2131361878;
            public const int etProfileViewFirstName = 2131361879;
            public const int etProfileViewLastName = 2131361880;
            public const int etProfileViewPhone = 2131361881;
            public const int groupinfo_addContactButton = 2131361882;
            public const int groupinfo_contactName = 2131361883;
            public const int groupinfo_groupImage = 2131361884;
            public const int groupinfo_groupName = 2131361885;
            public const int groupinfo_participantsListView = 2131361886;
            public const int groupinfo_photoChooserButton = 2131361887;
            public const int imgGroupAvatar = 2131361888;
            public const int lvPopupOptionsEscalationContacts = 2131361889;
            public const int menu_delete = 2131361890;
            public const int messageArrow = 2131361891;
            public const int messageBody = 2131361892;
            public const int messageTextContent = 2131361893;
            public const int notificationAttachmentsList = 2131361894;
            public const int notification_bodyText = 2131361895;
            public const int notification_infoText = 2131361896;
            public const int passcode_cancelButton = 2131361897;
            public const int passcode_editText = 2131361898;
            public const int passcode_promptText = 2131361899;
            public const int passcode_submitButton = 2131361900;
            public const int playAudioButton = 2131361901;
            public const int popupOptionsCheck = 2131361902;
            public const int popupOptionsEscalate = 2131361903;
            public const int profile_emailText = 2131361904;
            public const int profile_pictureImage = 2131361905;
            public const int receivedInformationView = 2131361906;
            public const int rlPopupOptionsTimeframe = 2131361907;
            public const int senderHeadImage = 2131361908;
            public const int senderHeadView = 2131361909;
            public const int senderInformationView = 2131361910;
            public const int show_log = 2131361911;
            public const int threadViews_listView = 2131361912;
            public const int tvGroupName = 2131361913;
            public const int tvPopupOptionsEndDate = 2131361914;
            public const int tvPopupOptionsEndTime = 2131361915;
            public const int tvPopupOptionsEscalateToLabel = 2131361916;
            public const int tvPopupOptionsEscalationContact = 2131361917;
            public const int tvPopupOptionsHeadline = 2131361918;
            public const int tvPopupOptionsStartDate = 2131361919;
            public const int tvPopupOptionsStartTime = 2131361920;
            public const int tvPopupOptionsTimeframeLabel = 2131361921;
            public const int tvPopupOptionsTimeframeValue = 2131361922;
            public const int uploadLogButton = 2131361923;
            public const int viewCallControls = 2131361924;
            public const int viewCallRootLayout = 2131361925;
            public const int viewCloseRootLayout = 2131361926;
            public const int viewHeader = 2131361927;
            public const int viewPasscodeRoot = 2131361928;
            public const int viewVideoLayerMain = 2131361929;
            public const int viewVideoLayerSecondary = 2131361930;
            public const int viewVideoRootLayout = 2131361931;
            public const int view_activity_indicator = 2131361932;
        }

        public partial class Layout
        {
            public const int ActionBarFullTitle = 2130968576;
            public const int AuthSSOView = 2130968577;
            public const int AwayMessageView = 2130968578;
            public const int ChatView = 2130968579;
            public const int ChatsListItem = 2130968580;
            public const int ChatsListItemAttachment = 2130968581;
            public const int ChatsListItemAudioAttachment = 2130968582;
            public const int ChatsListItemConferenceNotification = 2130968583;
            public const int ChatsListItemImageAttachment = 2130968584;
            public const int ChatsListItemMessages = 2130968585;
            public const int ChatsListItemNotification = 2130968586;
            public const int ChatsListItemPDFAttachment = 2130968587;
            public const int ChatsListItemPollingNotification = 2130968588;
            public const int ChatsListItemPollingOption = 2130968589;
            public const int ChatsListItemPrivateGroup = 2130968590;
            public const int ConfirmCameraImage = 2130968591;
            public const int ContactsPickerItem = 2130968592;
            public const int CustomActionBar_BackView = 2130968593;
            public const int DirectoryContactItem = 2130968594;
            public const int DirectoryEndOfDataItem = 2130968595;
            public const int DirectoryGroupItem = 2130968596;
            public const int DirectoryLoadingItem = 2130968597;
            public const int DirectoryView = 2130968598;
            public const int ForgotPasswordView = 2130968599;
            public const int GroupInfoContactItem = 2130968600;
            public const int GroupInfoView = 2130968601;
            public const int LoginView = 2130968602;
            public const int ProfileView = 2130968603;
            public const int RegistrationView = 2130968604;
            public const int SplashView = 2130968605;
            public const int ThreadsView = 2130968606;
            public const int View_Call = 2130968607;
            public const int View_Notifications = 2130968608;
            public const int View_Passcode = 2130968609;
            public const int View_Status = 2130968610;
            public const int View_Video = 2130968611;
            public const int WebView = 2130968612;
            public const int left_audio_cell = 2130968613;
            public const int left_away_cell = 2130968614;
            public const int left_cell = 2130968615;
            public const int left_image_cell = 2130968616;
            public const int left_unsupported_cell = 2130968617;
            public const int left_video_cell = 2130968618;
            public const int main_left = 2130968619;
            public const int presence_message_cell = 2130968620;
            public const int right_audio_cell = 2130968621;
            public const int right_cell = 2130968622;
            public const int right_image_cell = 2130968623;
            public const int right_unsupported_cell = 2130968624;
            public const int right_video_cell = 2130968625;
            public const int time_and_date_cell = 2130968626;
        }

        public partial class Menu
        {
            public const int thread_list_item_popup_menu = 2131034112;
        }

        public partial class Raw
        {
            public const int call_dialing = 2131165184;
            public const int call_failed = 2131165185;
            public const int call_line_busy = 2131165186;
            public const int chatbeep = 2131165187;
            public const int incoming_tone = 2131165188;
            public const int notificationsound = 2131165189;
            public const int sound_message = 2131165191;
            public const int sound_ringtone = 2131165192;
        }

        public partial class String
        {
            public const int Help_ConnectionStatus = 2131427328;
            public const int Help_Environment = 2131427329;
            public const int Help_Environment_Switch_Question = 2131427330;
            public const int Help_Environment_Switch_Title = 2131427331;
            public const int Loading = 2131427332;
            public const int app_name = 2131427333;
            public const int button_cancel = 2131427334;
            public const int button_ok = 2131427335;
            public const int chat_hold_to_talk = 2131427336;
            public const int chat_message_hint = 2131427337;
            public const int chat_send = 2131427338;
            public const int chat_unsupported_message = 2131427339;
            public const int confirm_camera_image_use = 2131427340;
            public const int delete = 2131427341;
            public const int directory_end_of_data = 2131427342;
            public const int directory_search_hint = 2131427343;
            public const int directory_start_chat = 2131427344;
            public const int forgot_password_reset = 2131427345;
            public const int group_name_hint = 2131427346;
            public const int help_and_about = 2131427347;
            public const int help_send_feedback = 2131427348;
            public const int help_terms = 2131427349;
            public const int help_version = 2131427350;
            public const int hint_confirm_password = 2131427351;
            public const int hint_email = 2131427352;
            public const int hint_first_name = 2131427353;
            public const int hint_last_name = 2131427354;
            public const int hint_password = 2131427355;
            public const int hint_phone = 2131427356;
            public const int login_environment = 2131427357;
            public const int login_forgot_password = 2131427358;
            public const int login_register = 2131427359;
            public const int login_sign_in = 2131427360;
            public const int login_sso = 2131427361;
            public const int notification_call_channel = 2131427362;
            public const int notification_call_description = 2131427363;
            public const int notification_chat_channel = 2131427364;
            public const int notification_chat_description = 2131427365;
            public const int notification_confirm = 2131427366;
            public const int notification_history_channel = 2131427367;
            public const int notification_history_description = 2131427368;
            public const int notification_join_conference = 2131427369;
            public const int photo_choose_from_library_dialog_title = 2131427370;
            public const int profile_add_photo = 2131427371;
            public const int profile_add_photo_cancel = 2131427372;
            public const int profile_add_photo_take = 2131427373;
            public const int registration_register = 2131427374;
            public const int registration_terms_accept = 2131427375;
            public const int registration_terms_link = 2131427376;
            public const int sso_back = 2131427377;
            public const int threads_away_message = 2131427378;
            public const int threads_directory = 2131427379;
            public const int threads_help = 2131427380;
            public const int threads_new_chat = 2131427381;
            public const int threads_passcode = 2131427382;
            public const int threads_private_group = 2131427383;
            public const int threads_profile = 2131427384;
            public const int upload_log = 2131427385;
        }

        public partial class Xml
        {
            public const int preference_help = 2131099648;
        }

        public partial class Styleable
        {
            public static int[] MvxBinding = new int[] { 2130771968, 2130771972 };
            public const int MvxBinding_MvxBind = 0;
            public const int MvxBinding_MvxLang = 1;
            public static int[] MvxControl = new int[] { 2130771974 };
            public const int MvxControl_MvxTemplate = 0;
            public static int[] MvxExpandableListView = new int[] { 2130771970 };
            public const int MvxExpandableListView_MvxGroupItemTemplate = 0;
            public static int[] MvxImageView = new int[] { 2130771973 };
            public const int MvxImageView_MvxSource = 0;
            public static int[] MvxListView = new int[] { 2130771969, 2130771971 };
            public const int MvxListView_MvxDropDownItemTemplate = 0;
            public const int MvxListView_MvxItemTemplate = 1;
        }
    }
}
