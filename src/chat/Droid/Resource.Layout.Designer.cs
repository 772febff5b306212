#pragma warning disable 1591

namespace chat.Droid {
	
	
	public partial class Resource {
		
		public partial class Layout {
			
			// aapt resource value: 0x7f0a0000
			public const int abc_action_bar_title_item = 2131427328;
			
			// aapt resource value: 0x7f0a0001
			public const int abc_action_bar_up_container = 2131427329;
			
			// aapt resource value: 0x7f0a0002
			public const int abc_action_menu_item_layout = 2131427330;
			
			// aapt resource value: 0x7f0a0003
			public const int abc_action_menu_layout = 2131427331;
			
			// aapt resource value: 0x7f0a0004
			public const int abc_action_mode_bar = 2131427332;
			
			// aapt resource value: 0x7f0a0005
			public const int abc_action_mode_close_item_material = 2131427333;
			
			// aapt resource value: 0x7f0a0006
			public const int abc_activity_chooser_view = 2131427334;
			
			// aapt resource value: 0x7f0a0007
			public const int abc_activity_chooser_view_list_item = 2131427335;
			
			// aapt resource value: 0x7f0a0008
			public const int abc_alert_dialog_button_bar_material = 2131427336;
			
			// aapt resource value: 0x7f0a0009
			public const int abc_alert_dialog_material = 2131427337;
			
			// aapt resource value: 0x7f0a000a
			public const int abc_alert_dialog_title_material = 2131427338;
			
			// aapt resource value: 0x7f0a000b
			public const int abc_dialog_title_material = 2131427339;
			
			// aapt resource value: 0x7f0a000c
			public const int abc_expanded_menu_layout = 2131427340;
			
			// aapt resource value: 0x7f0a000d
			public const int abc_list_menu_item_checkbox = 2131427341;
			
			// aapt resource value: 0x7f0a000e
			public const int abc_list_menu_item_icon = 2131427342;
			
			// aapt resource value: 0x7f0a000f
			public const int abc_list_menu_item_layout = 2131427343;
			
			// aapt resource value: 0x7f0a0010
			public const int abc_list_menu_item_radio = 2131427344;
			
			// aapt resource value: 0x7f0a0011
			public const int abc_popup_menu_header_item_layout = 2131427345;
			
			// aapt resource value: 0x7f0a0012
			public const int abc_popup_menu_item_layout = 2131427346;
			
			// aapt resource value: 0x7f0a0013
			public const int abc_screen_content_include = 2131427347;
			
			// aapt resource value: 0x7f0a0014
			public const int abc_screen_simple = 2131427348;
			
			// aapt resource value: 0x7f0a0015
			public const int abc_screen_simple_overlay_action_mode = 2131427349;
			
			// aapt resource value: 0x7f0a0016
			public const int abc_screen_toolbar = 2131427350;
			
			// aapt resource value: 0x7f0a0017
			public const int abc_search_dropdown_item_icons_2line = 2131427351;
			
			// aapt resource value: 0x7f0a0018
			public const int abc_search_view = 2131427352;
			
			// aapt resource value: 0x7f0a0019
			public const int abc_select_dialog_material = 2131427353;
			
			// aapt resource value: 0x7f0a001a
			public const int AccountDisplayItem = 2131427354;
			
			// aapt resource value: 0x7f0a001b
			public const int AddParticipants = 2131427355;
			
			// aapt resource value: 0x7f0a001c
			public const int AnimationItems = 2131427356;
			
			// aapt resource value: 0x7f0a001d
			public const int AttachmentSaver = 2131427357;
			
			// aapt resource value: 0x7f0a001e
			public const int BasicToolbar = 2131427358;
			
			// aapt resource value: 0x7f0a001f
			public const int BlankStateLayout = 2131427359;
			
			// aapt resource value: 0x7f0a0020
			public const int BottomBarActions = 2131427360;
			
			// aapt resource value: 0x7f0a0021
			public const int ChatParticipants = 2131427361;
			
			// aapt resource value: 0x7f0a0022
			public const int ChatTab1 = 2131427362;
			
			// aapt resource value: 0x7f0a0023
			public const int ContactListItem = 2131427363;
			
			// aapt resource value: 0x7f0a0024
			public const int Conversation = 2131427364;
			
			// aapt resource value: 0x7f0a0025
			public const int ConversationActivity = 2131427365;
			
			// aapt resource value: 0x7f0a0026
			public const int ConversationAttachCapture = 2131427366;
			
			// aapt resource value: 0x7f0a0027
			public const int ConversationAttachmentToolbar = 2131427367;
			
			// aapt resource value: 0x7f0a0028
			public const int ConversationContent = 2131427368;
			
			// aapt resource value: 0x7f0a0029
			public const int ConversationHeader = 2131427369;
			
			// aapt resource value: 0x7f0a002a
			public const int ConversationHeaderParticipants = 2131427370;
			
			// aapt resource value: 0x7f0a002b
			public const int ConversationListItem = 2131427371;
			
			// aapt resource value: 0x7f0a002c
			public const int ConversationMediaPicker = 2131427372;
			
			// aapt resource value: 0x7f0a002d
			public const int ConversationMessageListItem = 2131427373;
			
			// aapt resource value: 0x7f0a002e
			public const int ConversationMessageToolbar = 2131427374;
			
			// aapt resource value: 0x7f0a002f
			public const int Conversations = 2131427375;
			
			// aapt resource value: 0x7f0a0030
			public const int ConversationTimerToolbar = 2131427376;
			
			// aapt resource value: 0x7f0a0031
			public const int CreateEditContact = 2131427377;
			
			// aapt resource value: 0x7f0a0032
			public const int CropActivity = 2131427378;
			
			// aapt resource value: 0x7f0a0033
			public const int CurrentPlanUpgrade = 2131427379;
			
			// aapt resource value: 0x7f0a0034
			public const int CustomSegmentedControl = 2131427380;
			
			// aapt resource value: 0x7f0a0035
			public const int design_bottom_navigation_item = 2131427381;
			
			// aapt resource value: 0x7f0a0036
			public const int design_bottom_sheet_dialog = 2131427382;
			
			// aapt resource value: 0x7f0a0037
			public const int design_layout_snackbar = 2131427383;
			
			// aapt resource value: 0x7f0a0038
			public const int design_layout_snackbar_include = 2131427384;
			
			// aapt resource value: 0x7f0a0039
			public const int design_layout_tab_icon = 2131427385;
			
			// aapt resource value: 0x7f0a003a
			public const int design_layout_tab_text = 2131427386;
			
			// aapt resource value: 0x7f0a003b
			public const int design_menu_item_action_area = 2131427387;
			
			// aapt resource value: 0x7f0a003c
			public const int design_navigation_item = 2131427388;
			
			// aapt resource value: 0x7f0a003d
			public const int design_navigation_item_header = 2131427389;
			
			// aapt resource value: 0x7f0a003e
			public const int design_navigation_item_separator = 2131427390;
			
			// aapt resource value: 0x7f0a003f
			public const int design_navigation_item_subheader = 2131427391;
			
			// aapt resource value: 0x7f0a0040
			public const int design_navigation_menu = 2131427392;
			
			// aapt resource value: 0x7f0a0041
			public const int design_navigation_menu_item = 2131427393;
			
			// aapt resource value: 0x7f0a0042
			public const int design_text_input_password_icon = 2131427394;
			
			// aapt resource value: 0x7f0a0043
			public const int DialogListItem = 2131427395;
			
			// aapt resource value: 0x7f0a0044
			public const int DnaContent = 2131427396;
			
			// aapt resource value: 0x7f0a0045
			public const int DnaContentHeader = 2131427397;
			
			// aapt resource value: 0x7f0a0046
			public const int DnaHeader = 2131427398;
			
			// aapt resource value: 0x7f0a0047
			public const int DnaItemSwitch = 2131427399;
			
			// aapt resource value: 0x7f0a0048
			public const int DummyNavigationItem = 2131427400;
			
			// aapt resource value: 0x7f0a0049
			public const int DuoSettings = 2131427401;
			
			// aapt resource value: 0x7f0a004a
			public const int DuoTwoFactor = 2131427402;
			
			// aapt resource value: 0x7f0a004b
			public const int EnterpriseInvite = 2131427403;
			
			// aapt resource value: 0x7f0a004c
			public const int ExpandedImageActivity = 2131427404;
			
			// aapt resource value: 0x7f0a004d
			public const int FamilyInvitesActivity = 2131427405;
			
			// aapt resource value: 0x7f0a004e
			public const int FourPlusPersonsConversation = 2131427406;
			
			// aapt resource value: 0x7f0a004f
			public const int Gallery = 2131427407;
			
			// aapt resource value: 0x7f0a0050
			public const int GalleryFooter = 2131427408;
			
			// aapt resource value: 0x7f0a0051
			public const int GalleryHeader = 2131427409;
			
			// aapt resource value: 0x7f0a0052
			public const int GalleryImages = 2131427410;
			
			// aapt resource value: 0x7f0a0053
			public const int GroupWithName = 2131427411;
			
			// aapt resource value: 0x7f0a0054
			public const int GroupWithoutName = 2131427412;
			
			// aapt resource value: 0x7f0a0055
			public const int Help = 2131427413;
			
			// aapt resource value: 0x7f0a0056
			public const int HelpContent = 2131427414;
			
			// aapt resource value: 0x7f0a0057
			public const int HelpContentBody = 2131427415;
			
			// aapt resource value: 0x7f0a0058
			public const int HelpContentHeader = 2131427416;
			
			// aapt resource value: 0x7f0a0059
			public const int HelpContentItem = 2131427417;
			
			// aapt resource value: 0x7f0a005a
			public const int ImageMessageListItem = 2131427418;
			
			// aapt resource value: 0x7f0a005b
			public const int ImagePreview = 2131427419;
			
			// aapt resource value: 0x7f0a005c
			public const int ImagePreviewItem = 2131427420;
			
			// aapt resource value: 0x7f0a005d
			public const int InvitationsActivity = 2131427421;
			
			// aapt resource value: 0x7f0a005e
			public const int InvitationsLayout = 2131427422;
			
			// aapt resource value: 0x7f0a005f
			public const int InvitationsListItem = 2131427423;
			
			// aapt resource value: 0x7f0a0060
			public const int InviteContacts = 2131427424;
			
			// aapt resource value: 0x7f0a0061
			public const int InvitePrompt = 2131427425;
			
			// aapt resource value: 0x7f0a0062
			public const int EvdavanDialog = 2131427426;
			
			// aapt resource value: 0x7f0a0063
			public const int EvdavanEnterpriseInvitePopup = 2131427427;
			
			// aapt resource value: 0x7f0a0064
			public const int EvdavanHeaderText = 2131427428;
			
			// aapt resource value: 0x7f0a0065
			public const int EvdavanMessageRetractionPopupLayout = 2131427429;
			
			// aapt resource value: 0x7f0a0066
			public const int Login = 2131427430;
			
			// aapt resource value: 0x7f0a0067
			public const int LoginAddInfo = 2131427431;
			
			// aapt resource value: 0x7f0a0068
			public const int LoginBiometric = 2131427432;
			
			// aapt resource value: 0x7f0a0069
			public const int LoginChangeMasterPassword = 2131427433;
			
			// aapt resource value: 0x7f0a006a
			public const int LoginEmail = 2131427434;
			
			// aapt resource value: 0x7f0a006b
			public const int LoginEnterprise = 2131427435;
			
			// aapt resource value: 0x7f0a006c
			public const int LoginFromVaultActivity = 2131427436;
			
			// aapt resource value: 0x7f0a006d
			public const int LoginPassword = 2131427437;
			
			// aapt resource value: 0x7f0a006e
			public const int LoginPasswordAccountSpinnerItem = 2131427438;
			
			// aapt resource value: 0x7f0a006f
			public const int LoginPasswordAccountSpinnerSelectedItem = 2131427439;
			
			// aapt resource value: 0x7f0a0070
			public const int LoginRegister = 2131427440;
			
			// aapt resource value: 0x7f0a0071
			public const int LoginRegisterHeader = 2131427441;
			
			// aapt resource value: 0x7f0a0072
			public const int LoginSecurityAnswer = 2131427442;
			
			// aapt resource value: 0x7f0a0073
			public const int LoginTwoFactor = 2131427443;
			
			// aapt resource value: 0x7f0a0074
			public const int Main = 2131427444;
			
			// aapt resource value: 0x7f0a0075
			public const int MainActivityNew = 2131427445;
			
			// aapt resource value: 0x7f0a0076
			public const int MainContactsFragment = 2131427446;
			
			// aapt resource value: 0x7f0a0077
			public const int MainContentLarge = 2131427447;
			
			// aapt resource value: 0x7f0a0078
			public const int MainContentLongText = 2131427448;
			
			// aapt resource value: 0x7f0a0079
			public const int MainContentTabsContent = 2131427449;
			
			// aapt resource value: 0x7f0a007a
			public const int MessageDetail = 2131427450;
			
			// aapt resource value: 0x7f0a007b
			public const int MsgDetailRecipientsListItem = 2131427451;
			
			// aapt resource value: 0x7f0a007c
			public const int NativeContactSearchItem = 2131427452;
			
			// aapt resource value: 0x7f0a007d
			public const int NavigationMenuProfile = 2131427453;
			
			// aapt resource value: 0x7f0a007e
			public const int notification_action = 2131427454;
			
			// aapt resource value: 0x7f0a007f
			public const int notification_action_tombstone = 2131427455;
			
			// aapt resource value: 0x7f0a0080
			public const int notification_media_action = 2131427456;
			
			// aapt resource value: 0x7f0a0081
			public const int notification_media_cancel_action = 2131427457;
			
			// aapt resource value: 0x7f0a0082
			public const int notification_template_big_media = 2131427458;
			
			// aapt resource value: 0x7f0a0083
			public const int notification_template_big_media_custom = 2131427459;
			
			// aapt resource value: 0x7f0a0084
			public const int notification_template_big_media_narrow = 2131427460;
			
			// aapt resource value: 0x7f0a0085
			public const int notification_template_big_media_narrow_custom = 2131427461;
			
			// aapt resource value: 0x7f0a0086
			public const int notification_template_custom_big = 2131427462;
			
			// aapt resource value: 0x7f0a0087
			public const int notification_template_icon_group = 2131427463;
			
			// aapt resource value: 0x7f0a0088
			public const int notification_template_lines_media = 2131427464;
			
			// aapt resource value: 0x7f0a0089
			public const int notification_template_media = 2131427465;
			
			// aapt resource value: 0x7f0a008a
			public const int notification_template_media_custom = 2131427466;
			
			// aapt resource value: 0x7f0a008b
			public const int notification_template_part_chronometer = 2131427467;
			
			// aapt resource value: 0x7f0a008c
			public const int notification_template_part_time = 2131427468;
			
			// aapt resource value: 0x7f0a008d
			public const int OnePersonConversation = 2131427469;
			
			// aapt resource value: 0x7f0a008e
			public const int OneTimePasscodesDnaItem = 2131427470;
			
			// aapt resource value: 0x7f0a008f
			public const int ParticipantAvatar = 2131427471;
			
			// aapt resource value: 0x7f0a0090
			public const int ParticipantsListItem = 2131427472;
			
			// aapt resource value: 0x7f0a0091
			public const int PendinRequests = 2131427473;
			
			// aapt resource value: 0x7f0a0092
			public const int PreparedAttachmentItem = 2131427474;
			
			// aapt resource value: 0x7f0a0093
			public const int Profile = 2131427475;
			
			// aapt resource value: 0x7f0a0094
			public const int ProfileContent = 2131427476;
			
			// aapt resource value: 0x7f0a0095
			public const int ProgressOverlay = 2131427477;
			
			// aapt resource value: 0x7f0a0096
			public const int Records = 2131427478;
			
			// aapt resource value: 0x7f0a0097
			public const int RecyclerViewGeneralLayout = 2131427479;
			
			// aapt resource value: 0x7f0a0098
			public const int Search = 2131427480;
			
			// aapt resource value: 0x7f0a0099
			public const int SecurityQA = 2131427481;
			
			// aapt resource value: 0x7f0a009a
			public const int SecurityQuestionLearnMore = 2131427482;
			
			// aapt resource value: 0x7f0a009b
			public const int select_dialog_item_material = 2131427483;
			
			// aapt resource value: 0x7f0a009c
			public const int select_dialog_multichoice_material = 2131427484;
			
			// aapt resource value: 0x7f0a009d
			public const int select_dialog_singlechoice_material = 2131427485;
			
			// aapt resource value: 0x7f0a009e
			public const int SelfDestructLayout = 2131427486;
			
			// aapt resource value: 0x7f0a009f
			public const int SettingsAdvancedSettings = 2131427487;
			
			// aapt resource value: 0x7f0a00a0
			public const int SettingsChangeEmail = 2131427488;
			
			// aapt resource value: 0x7f0a00a1
			public const int SettingsChangePhoneNumber = 2131427489;
			
			// aapt resource value: 0x7f0a00a2
			public const int SettingsContent = 2131427490;
			
			// aapt resource value: 0x7f0a00a3
			public const int SettingsContentBody = 2131427491;
			
			// aapt resource value: 0x7f0a00a4
			public const int SettingsContentHeader = 2131427492;
			
			// aapt resource value: 0x7f0a00a5
			public const int SettingsItemButton = 2131427493;
			
			// aapt resource value: 0x7f0a00a6
			public const int SettingsItemDropdown = 2131427494;
			
			// aapt resource value: 0x7f0a00a7
			public const int SettingsItemSwitch = 2131427495;
			
			// aapt resource value: 0x7f0a00a8
			public const int SettingsResetMasterPassword = 2131427496;
			
			// aapt resource value: 0x7f0a00a9
			public const int SettingsResetSecurityQuestion = 2131427497;
			
			// aapt resource value: 0x7f0a00aa
			public const int SettingsThemeDialog = 2131427498;
			
			// aapt resource value: 0x7f0a00ab
			public const int SettingsThemeDialogTheme = 2131427499;
			
			// aapt resource value: 0x7f0a00ac
			public const int ShareLayout = 2131427500;
			
			// aapt resource value: 0x7f0a00ad
			public const int SingleChoiceItem = 2131427501;
			
			// aapt resource value: 0x7f0a00ae
			public const int SpinnerTextView = 2131427502;
			
			// aapt resource value: 0x7f0a00af
			public const int SsoWebFragment = 2131427503;
			
			// aapt resource value: 0x7f0a00b0
			public const int support_simple_spinner_dropdown_item = 2131427504;
			
			// aapt resource value: 0x7f0a00b1
			public const int TabsContent = 2131427505;
			
			// aapt resource value: 0x7f0a00b2
			public const int TextMessageListItem = 2131427506;
			
			// aapt resource value: 0x7f0a00b3
			public const int ThreePersonsConversation = 2131427507;
			
			// aapt resource value: 0x7f0a00b4
			public const int tooltip = 2131427508;
			
			// aapt resource value: 0x7f0a00b5
			public const int TooltipLayout = 2131427509;
			
			// aapt resource value: 0x7f0a00b6
			public const int TrustEAndTermsPrivacySection = 2131427510;
			
			// aapt resource value: 0x7f0a00b7
			public const int TwoFactorAuthentication = 2131427511;
			
			// aapt resource value: 0x7f0a00b8
			public const int TwoFactorAuthenticationBody = 2131427512;
			
			// aapt resource value: 0x7f0a00b9
			public const int TwoFactorAuthQr = 2131427513;
			
			// aapt resource value: 0x7f0a00ba
			public const int TwoFactorRSA = 2131427514;
			
			// aapt resource value: 0x7f0a00bb
			public const int TwoFactorTextMessage = 2131427515;
			
			// aapt resource value: 0x7f0a00bc
			public const int TwoPersonsConversation = 2131427516;
			
			// aapt resource value: 0x7f0a00bd
			public const int UpgradeAccount = 2131427517;
			
			// aapt resource value: 0x7f0a00be
			public const int UpgradeOptionsItem = 2131427518;
			
			// aapt resource value: 0x7f0a00bf
			public const int VideoPreview = 2131427519;
			
			// aapt resource value: 0x7f0a00c0
			public const int VideoPreviewLayout = 2131427520;
			
			// aapt resource value: 0x7f0a00c1
			public const int ViewProfile = 2131427521;
			
			// aapt resource value: 0x7f0a00c2
			public const int XmlParser = 2131427522;
			
			// aapt resource value: 0x7f0a00c3
			public const int XmlWebview = 2131427523;
			
			static Layout() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Layout() {
			}
		}

		public partial class Menu {
			
			// aapt resource value: 0x7f0d0000
			public const int add_participants_menu = 2131492864;
			
			// aapt resource value: 0x7f0d0001
			public const int chat_participants_menu = 2131492865;
			
			// aapt resource value: 0x7f0d0002
			public const int conversation_attachments_menu = 2131492866;
			
			// aapt resource value: 0x7f0d0003
			public const int conversation_menu = 2131492867;
			
			// aapt resource value: 0x7f0d0004
			public const int crop_menu = 2131492868;
			
			// aapt resource value: 0x7f0d0005
			public const int edit_contact_menu = 2131492869;
			
			// aapt resource value: 0x7f0d0006
			public const int group_details_menu = 2131492870;
			
			// aapt resource value: 0x7f0d0007
			public const int image_preview_menu = 2131492871;
			
			// aapt resource value: 0x7f0d0008
			public const int image_save_menu = 2131492872;
			
			// aapt resource value: 0x7f0d0009
			public const int invite_menu_items = 2131492873;
			
			// aapt resource value: 0x7f0d000a
			public const int invite_menu_select = 2131492874;
			
			// aapt resource value: 0x7f0d000b
			public const int main_drawer = 2131492875;
			
			// aapt resource value: 0x7f0d000c
			public const int main_toolbar_menu = 2131492876;
			
			// aapt resource value: 0x7f0d000d
			public const int save_menu = 2131492877;
			
			// aapt resource value: 0x7f0d000e
			public const int search = 2131492878;
			
			// aapt resource value: 0x7f0d000f
			public const int set_contact_editable = 2131492879;
			
			// aapt resource value: 0x7f0d0010
			public const int share_menu = 2131492880;
			
			// aapt resource value: 0x7f0d0011
			public const int view_accepted_profile_menu = 2131492881;
			
			// aapt resource value: 0x7f0d0012
			public const int view_invited_profile_menu = 2131492882;
			
			static Menu() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Menu() {
			}
		}	

		public partial class Mipmap {
			
			// aapt resource value: 0x7f0f0000
			public const int app_icon = 2131558400;
			
			// aapt resource value: 0x7f0f0001
			public const int dranenex = 2131558401;
			
			static Mipmap() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Mipmap() {
			}
		}
		
		public partial class Raw {
			
			// aapt resource value: 0x7f100000
			public const int dranenex = 2131623936;
			
			static Raw() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Raw() {
			}
		}
	}
}
#pragma warning restore 1591
