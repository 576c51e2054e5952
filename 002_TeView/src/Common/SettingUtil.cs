/*
 * Builds protocol Setting objects for numeric codes. The resources decide which codes exist, a
 * default value fills in a missing value, and a fixed per-code table gives the length.
 */
using BrariZa.Ptcl;
namespace TeView.Common
{
    public class SettingUtil
    {
        /// <summary>
        /// Returns null when the resource "setting_code_&lt;code&gt;" is missing or empty, so the
        /// language resources decide which codes exist.
        /// </summary>
        public static Setting CreateByCode(int code, int cellType,string value = null)
        {
            // For example, code 7 looks up "setting_code_7".
            string name = ResourcesHelper.GetResource("setting_code_" + code);

            // A null value falls back to GetDefaultValue, which returns "0" for every code.
            if(value == null)
            {
                value = GetDefaultValue(code, cellType);
            }

            // The length is computed even when null is returned below.
            int length = GetLengthByCode(code);

            // The resource name only decides whether a Setting is created and is not passed into
            // it.
            if (name!=null && name != "") {
                return new Setting(code, value, length);

            }
            return null;
        }

        /// <summary>
        /// Maps a code to its length: code 2 gives 6, code 7 gives 8, the codes listed below give
        /// 4, and every other code gives 2.
        /// </summary>
        private static int GetLengthByCode(int code)
        {
            int len = 2;
            //除下面几个特殊Code之外,其他的都为2
            switch (code)
            {
                case 2:
                    len = 6 * 1;
                    break;
                case 7:
                    len = 2 * 4;
                    break;
                case 15:
                case 17:
                case 19:
                case 23:
                case 39:
                case 85:
                case 120:
                case 122:
                case 124:
                case 126:
                case 129:
                case 131:
                    //4个单位
                    len = 2 * 2;
                    break;
                default:
                    len = 2 * 1;
                    break;
            }
            return len;
        }

        public static string GetDefaultValue(int code,int cellType)
        {
            string value = "0";
            switch (code)    {
                case 93:
                case 94:
                    break;

            }
            return value;
        }

        /// <summary>
        /// Accepts any code and value.
        /// </summary>
        public static bool Check(int code,string value) {
            return true;
        }
    }
}
