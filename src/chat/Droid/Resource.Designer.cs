#pragma warning disable 1591

namespace chat.Droid {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
    public partial class Resource {
        
        public partial class Id {
            
            public const int action0 = 2131296263;
            
            public const int actions = 2131296282;
            
            public const int action_bar = 2131296264;
            
            public const int action_bar_activity_content = 2131296265;
            
            public const int action_bar_container = 2131296266;
            
            public const int action_bar_root = 2131296267;
            
            public const int action_bar_spinner = 2131296268;
            
            public const int action_bar_subtitle = 2131296269;
            
            public const int action_bar_title = 2131296270;
            
            public const int action_container = 2131296271;
            
            public const int action_context_bar = 2131296272;
            
            public const int action_divider = 2131296273;
            
            public const int action_image = 2131296274;
            
            public const int action_menu_divider = 2131296275;
            
            public const int action_menu_presenter = 2131296276;
            
            public const int action_mode_bar = 2131296277;
            
            public const int action_mode_bar_stub = 2131296278;
            
            public const int action_mode_close_button = 2131296279;
            
            public const int action_search = 2131296280;
            
            public const int action_text = 2131296281;
            
            public const int activity_chooser_view_content = 2131296283;
            
            public const int add = 2131296284;
            
            public const int addParticipant = 2131296285;
            
            public const int adjust_height = 2131296286;
            
            public const int adjust_width = 2131296287;
            
            public const int alertTitle = 2131296288;
            
            public const int all = 2131296289;
            
            public const int ALT = 2131296256;
            
            public const int always = 2131296290;
            
            public const int appBarLayout = 2131296291;
            
            public const int async = 2131296292;
            
            public const int auto = 2131296293;
            
            public const int beginning = 2131296294;
            
            public const int blocking = 2131296295;
            
            public const int bottom = 2131296296;
            
            public const int bottom_menu = 2131296297;
            
            public const int btnCancel = 2131296298;
            
            public const int btnInvite = 2131296299;
            
            public const int btnSave = 2131296300;
            
            public const int button1 = 2131296301;
            
            public const int buttonPanel = 2131296302;
            
            public const int cancel_action = 2131296303;
            
            public const int cbTickSelect = 2131296304;
            
            public const int center = 2131296305;
            
            public const int center_horizontal = 2131296306;
            
            public const int center_vertical = 2131296307;
            
            public const int cgHeader = 2131296308;
            
            public const int checkbox = 2131296309;
            
            public const int chronometer = 2131296310;
            
            public const int ciHeader = 2131296311;
            
            public const int civAvatar = 2131296312;
            
            public const int civAvatar0 = 2131296313;
            
            public const int civAvatar1 = 2131296314;
            
            public const int civAvatar2 = 2131296315;
            
            public const int civAvatar3 = 2131296316;
            
            public const int clContainer = 2131296317;
            
            public const int clContainerView = 2131296318;
            
            public const int clContent = 2131296319;
            
            public const int clip_horizontal = 2131296321;
            
            public const int clip_vertical = 2131296322;
            
            public const int clXmlContainerView = 2131296320;
            
            public const int collapseActionView = 2131296323;
            
            public const int contact = 2131296324;
            
            public const int contactAcceptedInvite = 2131296325;
            
            public const int contactEmail = 2131296326;
            
            public const int contactName = 2131296327;
            
            public const int contactPhone = 2131296328;
            
            public const int contactStatusMessage = 2131296329;
            
            public const int container = 2131296330;
            
            public const int contentPanel = 2131296331;
            
            public const int conversationGallery = 2131296332;
            
            public const int conversationGalleryHdr = 2131296333;
            
            public const int coordinator = 2131296334;
            
            public const int CTRL = 2131296257;
            
            public const int FUNCTION = 2131296258;
            
            public const int custom = 2131296335;
            
            public const int customPanel = 2131296336;
            
            public const int cvCropImage = 2131296337;
            
            public const int dark = 2131296338;
            
            public const int decor_content_parent = 2131296339;
            
            public const int default_activity_button = 2131296340;
            
            public const int design_bottom_sheet = 2131296341;
            
            public const int design_menu_item_action_area = 2131296342;
            
            public const int design_menu_item_action_area_stub = 2131296343;
            
            public const int design_menu_item_text = 2131296344;
            
            public const int design_navigation_view = 2131296345;
            
            public const int disableHome = 2131296346;
            
            public const int dlHelp = 2131296347;
            
            public const int dlMain = 2131296348;
            
            public const int drawer = 2131296349;
            
            public const int duo_cancel = 2131296350;
            
            public const int duo_instructions = 2131296351;
            
            public const int duo_passcode = 2131296352;
            
            public const int duo_phone_call = 2131296353;
            
            public const int duo_push = 2131296354;
            
            public const int duo_select_method = 2131296355;
            
            public const int duo_submit = 2131296356;
            
            public const int duo_text_message = 2131296357;
            
            public const int edit_query = 2131296358;
            
            public const int email = 2131296359;
            
            public const int end = 2131296360;
            
            public const int end_padder = 2131296361;
            
            public const int enterAlways = 2131296362;
            
            public const int enterAlwaysCollapsed = 2131296363;
            
            public const int etCode = 2131296364;
            
            public const int etConfirmMasterPassword = 2131296365;
            
            public const int etConfirmPassword = 2131296366;
            
            public const int etConfirmSecurityAnswer = 2131296367;
            
            public const int etCreateSecurityQuestion = 2131296368;
            
            public const int etCurrentMasterPassword = 2131296369;
            
            public const int etCurrentPhoneNumber = 2131296370;
            
            public const int etEmail = 2131296371;
            
            public const int etEnterpriseDomain = 2131296372;
            
            public const int etFullName = 2131296373;
            
            public const int etGroupName = 2131296374;
            
            public const int etMasterPassword = 2131296375;
            
            public const int etMessage = 2131296376;
            
            public const int etName = 2131296377;
            
            public const int etNewEmail = 2131296378;
            
            public const int etNewEmail2 = 2131296379;
            
            public const int etNewMasterPassword = 2131296380;
            
            public const int etNewPhoneNumber = 2131296381;
            
            public const int etPassword = 2131296382;
            
            public const int etPhone = 2131296383;
            
            public const int etPhoneNumber = 2131296384;
            
            public const int etRsaEmail = 2131296385;
            
            public const int etRsaSecurId = 2131296386;
            
            public const int etSearch = 2131296387;
            
            public const int etSecurityAnswer = 2131296388;
            
            public const int etSharedText = 2131296389;
            
            public const int etStatusMessage = 2131296390;
            
            public const int etUsername = 2131296391;
            
            public const int etVerificationCode = 2131296392;
            
            public const int et_two_factor_totp = 2131296393;
            
            public const int exitUntilCollapsed = 2131296394;
            
            public const int expand_activities_button = 2131296395;
            
            public const int expanded_menu = 2131296396;
            
            public const int fConversation = 2131296397;
            
            public const int fMainTabs = 2131296398;
            
            public const int fabMain = 2131296399;
            
            public const int fabSendInvite = 2131296400;
            
            public const int fill = 2131296401;
            
            public const int fill_horizontal = 2131296402;
            
            public const int fill_vertical = 2131296403;
            
            public const int @fixed = 2131296404;
            
            public const int flAppContent = 2131296405;
            
            public const int flAttachmentsToBeSent = 2131296406;
            
            public const int flAttmSelectorLayout = 2131296407;
            
            public const int flContacts = 2131296408;
            
            public const int flContainer = 2131296409;
            
            public const int flConversationAttachmentToolbar = 2131296410;
            
            public const int flConversationContent = 2131296411;
            
            public const int flConversationHeader = 2131296412;
            
            public const int flConversationMessageToolbar = 2131296413;
            
            public const int flFragmentContainer = 2131296414;
            
            public const int flHelpContent = 2131296415;
            
            public const int flHelpContentBody = 2131296416;
            
            public const int flHelpContentHeader = 2131296417;
            
            public const int flInformation = 2131296418;
            
            public const int flLoginContent = 2131296419;
            
            public const int flMainContent = 2131296420;
            
            public const int flNavigationDrawer = 2131296421;
            
            public const int flNavigationMenu = 2131296422;
            
            public const int flProfileContent = 2131296423;
            
            public const int flSecurityQuestionsContent = 2131296424;
            
            public const int flSeparator = 2131296425;
            
            public const int flSettingsContentBody = 2131296426;
            
            public const int flSettingsContentHeader = 2131296427;
            
            public const int flTimerToolbar = 2131296428;
            
            public const int flTwoFactorContentBody = 2131296429;
            
            public const int footer = 2131296430;
            
            public const int forever = 2131296431;
            
            public const int form = 2131296432;
            
            public const int ghost_view = 2131296433;
            
            public const int glFooter = 2131296434;
            
            public const int glInfo = 2131296435;
            
            public const int gvThemes = 2131296436;
            
            public const int home = 2131296437;
            
            public const int homeAsUp = 2131296438;
            
            public const int icon = 2131296439;
            
            public const int icon_group = 2131296440;
            
            public const int icon_only = 2131296441;
            
            public const int ifRoom = 2131296442;
            
            public const int image = 2131296443;
            
            public const int info = 2131296444;
            
            public const int italic = 2131296445;
            
            public const int item_touch_helper_previous_elevation = 2131296446;
            
            public const int ivAccepted = 2131296447;
            
            public const int ivAddParticipants = 2131296448;
            
            public const int ivAttachCapture = 2131296449;
            
            public const int ivAttachFromGallery = 2131296450;
            
            public const int ivAttachMedia = 2131296451;
            
            public const int ivAttachSticker = 2131296452;
            
            public const int ivAvatar = 2131296453;
            
            public const int ivBack = 2131296454;
            
            public const int ivBadge = 2131296455;
            
            public const int ivBlankState = 2131296456;
            
            public const int ivCamera = 2131296457;
            
            public const int ivCancel = 2131296458;
            
            public const int ivCancelEdit = 2131296459;
            
            public const int ivChevron = 2131296460;
            
            public const int ivClear = 2131296461;
            
            public const int ivClearSearch = 2131296462;
            
            public const int ivClose = 2131296463;
            
            public const int ivDeclined = 2131296464;
            
            public const int ivDelete = 2131296465;
            
            public const int ivDnaEvdavanLogo = 2131296466;
            
            public const int ivDnaLogo = 2131296467;
            
            public const int ivEdit = 2131296469;
            
            public const int ivEditProfile = 2131296470;
            
            public const int ivETrust = 2131296468;
            
            public const int ivFavorite = 2131296471;
            
            public const int ivFingerprint = 2131296472;
            
            public const int ivGallery = 2131296473;
            
            public const int ivGif = 2131296474;
            
            public const int ivHamburger = 2131296475;
            
            public const int ivHelpIcon = 2131296476;
            
            public const int ivIcon = 2131296477;
            
            public const int ivImg = 2131296478;
            
            public const int ivImgProtectedOwned = 2131296479;
            
            public const int ivLogo = 2131296480;
            
            public const int ivMessage = 2131296481;
            
            public const int ivMore = 2131296482;
            
            public const int ivNext = 2131296483;
            
            public const int ivParticipant = 2131296484;
            
            public const int ivPreparedAttachment = 2131296485;
            
            public const int ivProfilePicture = 2131296486;
            
            public const int ivSearch = 2131296487;
            
            public const int ivSelected = 2131296488;
            
            public const int ivSend = 2131296489;
            
            public const int ivSentIndicator = 2131296490;
            
            public const int ivShareWith = 2131296491;
            
            public const int ivSms = 2131296492;
            
            public const int ivTimer = 2131296493;
            
            public const int ivTrialNotif = 2131296494;
            
            public const int ivTxtProtectedOwned = 2131296495;
            
            public const int ivUnreadCount = 2131296496;
            
            public const int iv_two_factor_secret_key_qr = 2131296497;
            
            public const int largeLabel = 2131296498;
            
            public const int left = 2131296499;
            
            public const int light = 2131296500;
            
            public const int line1 = 2131296501;
            
            public const int line3 = 2131296502;
            
            public const int listMode = 2131296503;
            
            public const int list_item = 2131296504;
            
            public const int llAttachmentToolbar = 2131296505;
            
            public const int llBackground = 2131296506;
            
            public const int llBlankState = 2131296507;
            
            public const int llBody = 2131296508;
            
            public const int llBottomBar = 2131296509;
            
            public const int llBottomToolbar = 2131296510;
            
            public const int llContainer = 2131296511;
            
            public const int llContainerView = 2131296512;
            
            public const int llContent = 2131296513;
            
            public const int llContentContainer = 2131296514;
            
            public const int llContentView = 2131296515;
            
            public const int llDuoLayout = 2131296516;
            
            public const int llFooter = 2131296517;
            
            public const int llItemContent = 2131296518;
            
            public const int llLoginToolbar = 2131296519;
            
            public const int llMainContent = 2131296520;
            
            public const int llMessage = 2131296521;
            
            public const int llNext = 2131296522;
            
            public const int llProfileContainer = 2131296523;
            
            public const int llSaveAndLoginToolbar = 2131296524;
            
            public const int llSearchContainer = 2131296525;
            
            public const int llSegmentedControl = 2131296526;
            
            public const int llTS = 2131296527;
            
            public const int llTimestampContainer = 2131296528;
            
            public const int llTop = 2131296529;
            
            public const int llTrialNotif = 2131296530;
            
            public const int llUpgradeOptionItem = 2131296531;
            
            public const int llUploads = 2131296532;
            
            public const int llUserStatus = 2131296533;
            
            public const int llViewContainer = 2131296534;
            
            public const int llWhole = 2131296535;
            
            public const int lvConversationMessages = 2131296536;
            
            public const int lvDnaItems = 2131296537;
            
            public const int lvHelpContent = 2131296538;
            
            public const int lvParticipants = 2131296539;
            
            public const int main_content = 2131296540;
            
            public const int makeGroupChat = 2131296541;
            
            public const int masked = 2131296542;
            
            public const int media_actions = 2131296543;
            
            public const int message = 2131296544;
            
            public const int messageEditText = 2131296545;
            
            public const int MessagesListView = 2131296260;
            
            public const int META = 2131296259;
            
            public const int miCrop = 2131296546;
            
            public const int miDelete = 2131296547;
            
            public const int miFavorite = 2131296548;
            
            public const int miLeaveGroup = 2131296549;
            
            public const int miRetractAll = 2131296550;
            
            public const int miSave = 2131296551;
            
            public const int miSearch = 2131296552;
            
            public const int miSelect = 2131296553;
            
            public const int miShare = 2131296554;
            
            public const int miStealth = 2131296555;
            
            public const int mi_add_participants = 2131296556;
            
            public const int mi_delete_contact = 2131296557;
            
            public const int mi_details = 2131296558;
            
            public const int mi_done = 2131296559;
            
            public const int mi_edit = 2131296560;
            
            public const int mi_edit_contact = 2131296561;
            
            public const int mi_leave_conversation = 2131296562;
            
            public const int mi_remove = 2131296563;
            
            public const int mi_resend_invite = 2131296564;
            
            public const int mi_retract_all = 2131296565;
            
            public const int mi_retract_messages = 2131296566;
            
            public const int mi_search = 2131296567;
            
            public const int mi_select = 2131296568;
            
            public const int middle = 2131296569;
            
            public const int mini = 2131296570;
            
            public const int multiply = 2131296571;
            
            public const int nAccount = 2131296572;
            
            public const int nChat = 2131296573;
            
            public const int nDna = 2131296574;
            
            public const int nHelp = 2131296575;
            
            public const int nLogout = 2131296576;
            
            public const int nPrivacyPolicy = 2131296577;
            
            public const int nRateEvdavan = 2131296578;
            
            public const int nSettings = 2131296579;
            
            public const int nVault = 2131296580;
            
            public const int name = 2131296581;
            
            public const int nav_view = 2131296582;
            
            public const int navigation_header_container = 2131296583;
            
            public const int never = 2131296584;
            
            public const int newContact = 2131296585;
            
            public const int none = 2131296586;
            
            public const int normal = 2131296587;
            
            public const int notification_background = 2131296588;
            
            public const int notification_main_column = 2131296589;
            
            public const int notification_main_column_container = 2131296590;
            
            public const int nsvScroller = 2131296591;
            
            public const int parallax = 2131296592;
            
            public const int parentPanel = 2131296593;
            
            public const int parent_matrix = 2131296594;
            
            public const int participantsHdr = 2131296595;
            
            public const int pbDownload = 2131296596;
            
            public const int pbLoading = 2131296597;
            
            public const int pbLoadingSymbol = 2131296598;
            
            public const int pbPasswordStrength = 2131296599;
            
            public const int pbProgress = 2131296600;
            
            public const int pbSdProgress = 2131296601;
            
            public const int pbStorage = 2131296602;
            
            public const int pbTimeLeft = 2131296603;
            
            public const int phone = 2131296604;
            
            public const int pin = 2131296605;
            
            public const int poProgress = 2131296606;
            
            public const int progressView = 2131296607;
            
            public const int progress_circular = 2131296608;
            
            public const int progress_horizontal = 2131296609;
            
            public const int radio = 2131296610;
            
            public const int rb1000 = 2131296611;
            
            public const int rb10000 = 2131296612;
            
            public const int rb100000 = 2131296613;
            
            public const int rbg = 2131296614;
            
            public const int recyclerView = 2131296615;
            
            public const int resend_button = 2131296616;
            
            public const int right = 2131296617;
            
            public const int right_icon = 2131296618;
            
            public const int right_side = 2131296619;
            
            public const int rlActions = 2131296620;
            
            public const int rlAgreement = 2131296621;
            
            public const int rlAnimation = 2131296622;
            
            public const int rlBody = 2131296623;
            
            public const int rlChoiceCorresponder = 2131296624;
            
            public const int rlContainer = 2131296625;
            
            public const int rlContainerView = 2131296626;
            
            public const int rlContent = 2131296627;
            
            public const int rlConversationAttachmentPicker = 2131296628;
            
            public const int rlConversationAttachmentToolbarContainer = 2131296629;
            
            public const int rlConversationContainer = 2131296630;
            
            public const int rlConversationContentContainer = 2131296631;
            
            public const int rlConversationHeaderContainer = 2131296632;
            
            public const int rlDnaContentHeaderContainer = 2131296633;
            
            public const int rlDnaItemSwitchContainer = 2131296634;
            
            public const int rlEnt = 2131296635;
            
            public const int rlForm = 2131296636;
            
            public const int rlGalleryBody = 2131296637;
            
            public const int rlHdr = 2131296638;
            
            public const int rlHeader = 2131296639;
            
            public const int rlImage = 2131296640;
            
            public const int rlImagePicker = 2131296641;
            
            public const int rlInvite = 2131296642;
            
            public const int rlLoadingOverlay = 2131296643;
            
            public const int rlLoginContainer = 2131296644;
            
            public const int rlMedia = 2131296645;
            
            public const int rlMessageContent = 2131296646;
            
            public const int rlMessageToolbarWrapper = 2131296647;
            
            public const int rlMessageToolbars = 2131296648;
            
            public const int rlMsgWrapper = 2131296649;
            
            public const int rlNavigationMenuProfileContainer = 2131296650;
            
            public const int rlOptions = 2131296651;
            
            public const int rlOtpToolbar = 2131296652;
            
            public const int rlPreparedAttachment = 2131296653;
            
            public const int rlProfileContentContainer = 2131296654;
            
            public const int rlSaveAndLoginToolbar = 2131296655;
            
            public const int rlSelectors = 2131296656;
            
            public const int rlTimer = 2131296657;
            
            public const int rlToolbarViewContainer = 2131296658;
            
            public const int rlTwoFactorToolbar = 2131296659;
            
            public const int rlUploadActions = 2131296660;
            
            public const int rlUserChatContainer = 2131296661;
            
            public const int rvAttachments = 2131296662;
            
            public const int rvContacts = 2131296663;
            
            public const int rvConversationContent = 2131296664;
            
            public const int rvConversations = 2131296665;
            
            public const int rvGallery = 2131296666;
            
            public const int rvMedia = 2131296667;
            
            public const int rvParticipants = 2131296668;
            
            public const int rvPlans = 2131296669;
            
            public const int rvResults = 2131296670;
            
            public const int rvSlider = 2131296671;
            
            public const int rvUploads = 2131296672;
            
            public const int sAccounts = 2131296673;
            
            public const int save_image_matrix = 2131296678;
            
            public const int save_non_transition_alpha = 2131296679;
            
            public const int save_scale_type = 2131296680;
            
            public const int sbTimer = 2131296681;
            
            public const int screen = 2131296682;
            
            public const int scroll = 2131296683;
            
            public const int scrollIndicatorDown = 2131296684;
            
            public const int scrollIndicatorUp = 2131296685;
            
            public const int scrollView = 2131296686;
            
            public const int scrollable = 2131296687;
            
            public const int search_badge = 2131296688;
            
            public const int search_bar = 2131296689;
            
            public const int search_button = 2131296690;
            
            public const int search_close_btn = 2131296691;
            
            public const int search_edit_frame = 2131296692;
            
            public const int search_go_btn = 2131296693;
            
            public const int search_mag_icon = 2131296694;
            
            public const int search_plate = 2131296695;
            
            public const int search_src_text = 2131296696;
            
            public const int search_voice_btn = 2131296697;
            
            public const int select_dialog_listview = 2131296698;
            
            public const int sendMessageButton = 2131296699;
            
            public const int SHIFT = 2131296261;
            
            public const int SYM = 2131296262;
            
            public const int shortcut = 2131296700;
            
            public const int showCustom = 2131296701;
            
            public const int showHome = 2131296702;
            
            public const int showTitle = 2131296703;
            
            public const int skcvAnimation = 2131296704;
            
            public const int skcvAvatar = 2131296705;
            
            public const int skcvHeader = 2131296706;
            
            public const int skcvImage = 2131296707;
            
            public const int skcvLogo = 2131296708;
            
            public const int skcvOptImg = 2131296709;
            
            public const int smallLabel = 2131296710;
            
            public const int snackbar_action = 2131296711;
            
            public const int snackbar_text = 2131296712;
            
            public const int snap = 2131296713;
            
            public const int sOtp = 2131296674;
            
            public const int spGallery = 2131296714;
            
            public const int sPhoneRegion = 2131296675;
            
            public const int spRegion = 2131296715;
            
            public const int spRegions = 2131296716;
            
            public const int spTwoFactorChoices = 2131296717;
            
            public const int spacer = 2131296718;
            
            public const int split_action_bar = 2131296719;
            
            public const int src_atop = 2131296720;
            
            public const int src_in = 2131296721;
            
            public const int src_over = 2131296722;
            
            public const int sSpinner = 2131296676;
            
            public const int sState = 2131296677;
            
            public const int standard = 2131296723;
            
            public const int start = 2131296724;
            
            public const int status_bar_latest_event_content = 2131296725;
            
            public const int submenuarrow = 2131296726;
            
            public const int submit_area = 2131296727;
            
            public const int svDuo = 2131296728;
            
            public const int svScroller = 2131296729;
            
            public const int svUpgrade = 2131296730;
            
            public const int swlContacts = 2131296731;
            
            public const int swlConversations = 2131296732;
            
            public const int tabMode = 2131296733;
            
            public const int tag_transition_group = 2131296734;
            
            public const int text = 2131296735;
            
            public const int text1 = 2131296736;
            
            public const int text2 = 2131296737;
            
            public const int textSpacerNoButtons = 2131296738;
            
            public const int textSpacerNoTitle = 2131296739;
            
            public const int text_input_password_toggle = 2131296740;
            
            public const int textinput_counter = 2131296741;
            
            public const int textinput_error = 2131296742;
            
            public const int tilCode = 2131296743;
            
            public const int tilConfirmMasterPassword = 2131296744;
            
            public const int tilConfirmSecurityAnswer = 2131296745;
            
            public const int tilCreateSecurityQuestion = 2131296746;
            
            public const int tilCurrentMasterPassword = 2131296747;
            
            public const int tilCurrentPhoneNumber = 2131296748;
            
            public const int tilEmail = 2131296749;
            
            public const int tilFullName = 2131296750;
            
            public const int tilGroupName = 2131296751;
            
            public const int tilMasterPassword = 2131296752;
            
            public const int tilName = 2131296753;
            
            public const int tilNewEmail = 2131296754;
            
            public const int tilNewEmail2 = 2131296755;
            
            public const int tilNewMasterPassword = 2131296756;
            
            public const int tilNewPhoneNumber = 2131296757;
            
            public const int tilPhone = 2131296758;
            
            public const int tilPhoneNumber = 2131296759;
            
            public const int tilRsaEmail = 2131296760;
            
            public const int tilRsaSecurId = 2131296761;
            
            public const int tilSecurityAnswer = 2131296762;
            
            public const int tilStatusMessage = 2131296763;
            
            public const int tilUsername = 2131296764;
            
            public const int tilVerificationCode = 2131296765;
            
            public const int til_passcode = 2131296766;
            
            public const int til_two_factor_totp_group = 2131296767;
            
            public const int time = 2131296768;
            
            public const int timestamp = 2131296769;
            
            public const int title = 2131296770;
            
            public const int titleDividerNoCustom = 2131296771;
            
            public const int title_template = 2131296772;
            
            public const int tlMainContent = 2131296773;
            
            public const int tlMainContentTabs = 2131296774;
            
            public const int toolTipHeaderText = 2131296775;
            
            public const int toolbar = 2131296776;
            
            public const int tooltipButton = 2131296777;
            
            public const int tooltip_background = 2131296778;
            
            public const int tooltip_nav_down = 2131296779;
            
            public const int tooltip_nav_up = 2131296780;
            
            public const int tooltip_text = 2131296781;
            
            public const int top = 2131296782;
            
            public const int topPanel = 2131296783;
            
            public const int top_menu = 2131296784;
            
            public const int touch_outside = 2131296785;
            
            public const int transition_current_scene = 2131296786;
            
            public const int transition_layout_save = 2131296787;
            
            public const int transition_position = 2131296788;
            
            public const int transition_scene_layoutid_cache = 2131296789;
            
            public const int transition_transform = 2131296790;
            
            public const int tvAccept = 2131296791;
            
            public const int tvAppVersion = 2131296792;
            
            public const int tvBiometricLogin = 2131296793;
            
            public const int tvBlankState = 2131296794;
            
            public const int tvButton = 2131296795;
            
            public const int tvCancel = 2131296796;
            
            public const int tvChoice = 2131296797;
            
            public const int tvContent = 2131296798;
            
            public const int tvCountdown = 2131296799;
            
            public const int tvCurrentPlan = 2131296800;
            
            public const int tvCurrentPlanDesc = 2131296801;
            
            public const int tvDeny = 2131296802;
            
            public const int tvDescription = 2131296803;
            
            public const int tvDisplayName = 2131296804;
            
            public const int tvDone = 2131296805;
            
            public const int tvDraft = 2131296806;
            
            public const int tvEmail = 2131296807;
            
            public const int tvEnterpriseLogin = 2131296808;
            
            public const int tvExpDate = 2131296809;
            
            public const int tvExpDateDesc = 2131296810;
            
            public const int tvForgotPassword = 2131296811;
            
            public const int tvGroupName = 2131296812;
            
            public const int tvHeader = 2131296813;
            
            public const int tvHeaderDate = 2131296814;
            
            public const int tvHeaderTitle = 2131296815;
            
            public const int tvHelpMessage = 2131296816;
            
            public const int tvIBtn = 2131296817;
            
            public const int tvInfo = 2131296818;
            
            public const int tvInvite = 2131296819;
            
            public const int tvInvitePeople = 2131296820;
            
            public const int tvLastMessage = 2131296821;
            
            public const int tvListCaption = 2131296822;
            
            public const int tvMessage = 2131296823;
            
            public const int tvMsgHdr = 2131296824;
            
            public const int tvName = 2131296825;
            
            public const int tvNewConversation = 2131296826;
            
            public const int tvNext = 2131296827;
            
            public const int tvNextStep = 2131296828;
            
            public const int tvOK = 2131296829;
            
            public const int tvOneTime = 2131296830;
            
            public const int tvOneTimeDetail = 2131296831;
            
            public const int tvOnlyPassword = 2131296832;
            
            public const int tvOptTitle = 2131296833;
            
            public const int tvOr = 2131296834;
            
            public const int tvParticipants = 2131296835;
            
            public const int tvPeople = 2131296836;
            
            public const int tvPercent = 2131296837;
            
            public const int tvPhoneNumber = 2131296838;
            
            public const int tvPlus = 2131296839;
            
            public const int tvPricing = 2131296840;
            
            public const int tvPrivacyPolicy = 2131296841;
            
            public const int tvRecipients = 2131296842;
            
            public const int tvRemind = 2131296843;
            
            public const int tvResend = 2131296844;
            
            public const int tvRevert = 2131296845;
            
            public const int tvSave = 2131296846;
            
            public const int tvSaveAndLoginToolbarText = 2131296847;
            
            public const int tvScreenTitle = 2131296848;
            
            public const int tvSdInfo = 2131296849;
            
            public const int tvSecCodeNotif = 2131296850;
            
            public const int tvSecurityQuestion = 2131296851;
            
            public const int tvSecurityQuestionDetail = 2131296852;
            
            public const int tvSelect = 2131296853;
            
            public const int tvSelectContact = 2131296854;
            
            public const int tvSelector = 2131296855;
            
            public const int tvSendCode = 2131296856;
            
            public const int tvShow = 2131296857;
            
            public const int tvStatus = 2131296858;
            
            public const int tvStorage = 2131296859;
            
            public const int tvStorageAmt = 2131296860;
            
            public const int tvStorageDesc = 2131296861;
            
            public const int tvStorageInfo = 2131296862;
            
            public const int tvSubinfo = 2131296863;
            
            public const int tvSubtitle = 2131296864;
            
            public const int tvTermsPrivacy = 2131296865;
            
            public const int tvTextSecCode = 2131296866;
            
            public const int tvTimeLeft = 2131296867;
            
            public const int tvTimeStamp = 2131296868;
            
            public const int tvTimer = 2131296869;
            
            public const int tvTitle = 2131296870;
            
            public const int tvTitleInfo = 2131296871;
            
            public const int tvTrialNotif = 2131296872;
            
            public const int tvUpgrade = 2131296873;
            
            public const int tvUpgradeButton = 2131296874;
            
            public const int tvUsername = 2131296875;
            
            public const int tv_two_factor_enter_totp = 2131296876;
            
            public const int tv_two_factor_qr_warn = 2131296877;
            
            public const int tv_two_factor_secret_key_number = 2131296878;
            
            public const int uniform = 2131296879;
            
            public const int up = 2131296880;
            
            public const int useLogo = 2131296881;
            
            public const int username = 2131296882;
            
            public const int vDivider = 2131296883;
            
            public const int vLine = 2131296884;
            
            public const int vLineHeader = 2131296885;
            
            public const int vMedia = 2131296886;
            
            public const int vSeparator = 2131296887;
            
            public const int vSplitPurchase = 2131296888;
            
            public const int verify_identity = 2131296889;
            
            public const int vfContentSwitcher = 2131296890;
            
            public const int vfState = 2131296891;
            
            public const int vgSelfDestruct = 2131296892;
            
            public const int videoView = 2131296893;
            
            public const int view_offset_helper = 2131296894;
            
            public const int visible = 2131296895;
            
            public const int vpMainContent = 2131296896;
            
            public const int vpMainContentTabs = 2131296897;
            
            public const int vvCanvas = 2131296898;
            
            public const int webview = 2131296899;
            
            public const int wide = 2131296900;
            
            public const int withText = 2131296901;
            
            public const int wrap_content = 2131296902;
            
            static Id() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Id() {
            }
        }
        
        public partial class Integer {
            
            public const int abc_config_activityDefaultDur = 2131361792;
            
            public const int abc_config_activityShortDur = 2131361793;
            
            public const int app_bar_elevation_anim_duration = 2131361794;
            
            public const int bottom_sheet_slide_duration = 2131361795;
            
            public const int cancel_button_image_alpha = 2131361796;
            
            public const int config_tooltipAnimTime = 2131361797;
            
            public const int default_blur_radius = 2131361798;
            
            public const int default_downsample_factor = 2131361799;
            
            public const int design_snackbar_text_max_lines = 2131361800;
            
            public const int google_play_services_version = 2131361801;
            
            public const int hide_password_duration = 2131361802;
            
            public const int show_password_duration = 2131361803;
            
            public const int status_bar_notification_info_maxnum = 2131361804;
            
            static Integer() {
                Android.Runtime.ResourceIdManager.UpdateIdValues();
            }
            
            private Integer() {
            }
        }
    }
}
#pragma warning restore 1591
