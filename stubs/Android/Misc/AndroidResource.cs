// Part of the Android host stand-in: the framework's own resource ids (android.R) the app names.
namespace Android
{
    public sealed partial class Resource
    {
        public sealed class Id
        {
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
            public const int Checkbox = 0x01020001;
            public const int Content = 0x01020002;
            public const int Custom = 0x0102002b;
            public const int Edit = 0x01020003;
            public const int Empty = 0x01020004;
            public const int Home = 0x0102002c;
            public const int Icon = 0x01020006;
            public const int List = 0x0102000a;
            public const int Message = 0x0102000b;
            public const int Progress = 0x0102000d;
            public const int Summary = 0x01020010;
            public const int Tabcontent = 0x01020011;
            public const int Tabhost = 0x01020012;
            public const int Tabs = 0x01020013;
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
            public const int Title = 0x01020016;
            public const int SearchEditFrame = 0x01020200;
            public const int SearchMagIcon = 0x01020201;
            public const int SearchPlate = 0x01020202;
            public const int SearchSrcText = 0x01020203;
            public const int SearchCloseBtn = 0x01020204;
            public const int SearchButton = 0x01020205;
            public const int DatePicker = 0x01020206;
            public const int TimePicker = 0x01020207;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleListItem2 = 0x01090004;
            public const int SimpleListItemChecked = 0x01090005;
            public const int SimpleListItemMultipleChoice = 0x01090010;
            public const int SimpleListItemSingleChoice = 0x0109000f;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SelectDialogItem = 0x01090011;
        }

        public sealed class Animation
        {
            public const int FadeIn = 0x010a0000;
            public const int FadeOut = 0x010a0001;
            public const int SlideInLeft = 0x010a0002;
            public const int SlideOutRight = 0x010a0003;
        }

        public sealed class Attribute
        {
            public const int ActionBarSize = 0x010102eb;
            public const int ListChoiceIndicatorMultiple = 0x0101021a;
            public const int ListChoiceIndicatorSingle = 0x0101021b;
            public const int SelectableItemBackground = 0x0101030e;
            public const int StateActivated = 0x010102fe;
            public const int StateChecked = 0x010100a0;
            public const int StateEnabled = 0x0101009e;
            public const int StateFocused = 0x0101009c;
            public const int StatePressed = 0x010100a7;
            public const int StateSelected = 0x010100a1;
            public const int TextColorPrimary = 0x01010036;
            public const int ColorAccent = 0x01010435;
            public const int ColorPrimary = 0x01010433;
        }

        public sealed class Color
        {
            public const int Black = 0x0106000c;
            public const int White = 0x0106000b;
            public const int Transparent = 0x0106000d;
        }

        public sealed class String
        {
            public const int Cancel = 0x01040000;
            public const int Ok = 0x0104000a;
            public const int Yes = 0x01040013;
            public const int No = 0x01040009;
        }

        public sealed class Drawable
        {
            public const int IcMenuSearch = 0x01080042;
            public const int IcDialogAlert = 0x01080027;
        }

        public sealed class Style
        {
            public const int ThemeBlackNoTitleBarFullscreen = 0x0103000a;
            public const int ThemeTranslucentNoTitleBar = 0x0103000f;
        }
    }

    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string ReadContacts = "android.permission.READ_CONTACTS";
            public const string WriteContacts = "android.permission.WRITE_CONTACTS";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string Internet = "android.permission.INTERNET";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string Vibrate = "android.permission.VIBRATE";
        }
    }
}
