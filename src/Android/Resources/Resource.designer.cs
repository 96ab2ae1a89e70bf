// Kept by hand, as Xamarin projects commit it: the ids of the files in Resources/.
namespace driverNavigationApp.Android
{
    public partial class Resource
    {
        public partial class Drawable
        {
            public const int stat_notify_element = 0x7f020000;
            public const int bg12 = 0x7f020001;
            public const int Icon = 0x7f020002;
            public const int mainLogo = 0x7f020003;
            public const int app_icon_onewhite = 0x7f020004;
            public const int android_driver = 0x7f020005;
            public const int red_MarkerA = 0x7f020006;
            public const int red_MarkerB = 0x7f020007;
            public const int red_MarkerC = 0x7f020008;
            public const int red_MarkerD = 0x7f020009;
            public const int red_MarkerE = 0x7f02000a;
            public const int red_MarkerF = 0x7f02000b;
            public const int red_MarkerG = 0x7f02000c;
            public const int red_MarkerH = 0x7f02000d;
            public const int red_MarkerI = 0x7f02000e;
            public const int red_MarkerJ = 0x7f02000f;
            public const int red_MarkerK = 0x7f020010;
            public const int red_MarkerL = 0x7f020011;
            public const int red_MarkerM = 0x7f020012;
            public const int red_MarkerN = 0x7f020013;
            public const int red_MarkerO = 0x7f020014;
            public const int red_MarkerP = 0x7f020015;
            public const int red_MarkerQ = 0x7f020016;
            public const int red_MarkerR = 0x7f020017;
            public const int red_MarkerS = 0x7f020018;
            public const int red_MarkerT = 0x7f020019;
            public const int red_MarkerU = 0x7f02001a;
            public const int red_MarkerV = 0x7f02001b;
            public const int red_MarkerW = 0x7f02001c;
            public const int red_MarkerX = 0x7f02001d;
            public const int red_MarkerY = 0x7f02001e;
            public const int red_MarkerZ = 0x7f02001f;
            public const int blue_MarkerA = 0x7f020020;
            public const int blue_MarkerB = 0x7f020021;
            public const int blue_MarkerC = 0x7f020022;
            public const int blue_MarkerD = 0x7f020023;
            public const int blue_MarkerE = 0x7f020024;
            public const int blue_MarkerF = 0x7f020025;
            public const int blue_MarkerG = 0x7f020026;
            public const int blue_MarkerH = 0x7f020027;
            public const int blue_MarkerI = 0x7f020028;
            public const int blue_MarkerJ = 0x7f020029;
            public const int blue_MarkerK = 0x7f02002a;
            public const int blue_MarkerL = 0x7f02002b;
            public const int blue_MarkerM = 0x7f02002c;
            public const int blue_MarkerN = 0x7f02002d;
            public const int blue_MarkerO = 0x7f02002e;
            public const int blue_MarkerP = 0x7f02002f;
            public const int blue_MarkerQ = 0x7f020030;
            public const int blue_MarkerR = 0x7f020031;
            public const int blue_MarkerS = 0x7f020032;
            public const int blue_MarkerT = 0x7f020033;
            public const int blue_MarkerU = 0x7f020034;
            public const int blue_MarkerV = 0x7f020035;
            public const int blue_MarkerW = 0x7f020036;
            public const int blue_MarkerX = 0x7f020037;
            public const int blue_MarkerY = 0x7f020038;
            public const int blue_MarkerZ = 0x7f020039;
        }
        public partial class Layout
        {
            public const int dialogmenualert = 0x7f030000;
            public const int dialogmenualert2 = 0x7f030001;
        }
        public partial class Raw
        {
            public const int tickS = 0x7f040000;
            public const int DrawerCloseS = 0x7f040001;
            public const int DrawerOpenS = 0x7f040002;
            public const int NewJobReceivedS = 0x7f040003;
            public const int tick1S = 0x7f040004;
            public const int CalculationCompleteS = 0x7f040005;
            public const int UpdateReceivedS = 0x7f040006;
            public const int Arrive_SetAutoS = 0x7f040007;
            public const int LostConnectionS = 0x7f040008;
            public const int JobRemovedS = 0x7f040009;
            public const int MessageFailedS = 0x7f04000a;
            public const int sweepS = 0x7f04000b;
            public const int ErrorS = 0x7f04000c;
            public const int NotificationArrivedS = 0x7f04000d;
            public const int POB_SetAutoS = 0x7f04000e;
        }
        public partial class Id
        {
            public const int messageHeader_TextBox = 0x7f050000;
            public const int message_TextBox = 0x7f050001;
            public const int button1 = 0x7f050002;
            public const int buttonDecline = 0x7f050003;
        }
        public partial class Style
        {
            public const int Theme_Dialog_Alert = 0x7f060000;
            public const int Theme_Splash = 0x7f060001;
        }
    }
}
