/*
 * Color strings for UI binding, given as hex codes or color names. The fields are mutable statics,
 * so any change reaches every reader.
 */
namespace BrariZa.Common
{
    // 绑定UI界面的公用类型
    public class ColorUtil
    {

        public static string OnColor = "#00E676";
        public static string OffColor = "White";

        public static string OkColor = "#00E676";
        public static string WarnColor = "#F4511E";

        public static string NullColor = "Transparent";

        public static string EvbebexBlue = "#1C93EC";
        public static string EvbebexGray = "#78909C";
    }

}
