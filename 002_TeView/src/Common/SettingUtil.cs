using BrariZa.Ptcl;
namespace TeView.Common
{
    public class SettingUtil
    {
        /// <summary>
        /// Returns null when the resource "setting_code_&lt;Code&gt;" is missing or empty, so the
        /// language resources decide which codes exist.
        /// </summary>
        public static Setting CreateByCode(int Code, int CellType,string Value = null)
        {
            string name = ResourcesHelper.GetResource("setting_code_" + Code);

            // A null Value falls back to GetDefaultValue, which returns "0" for every code.
            if(Value == null)
            {
                Value = GetDefaultValue(Code, CellType);
            }

            int length = GetLengthByCode(Code);

            if (name!=null && name != "") {
                Setting setting = new Setting(Code, Value, length);
                return setting;
            }
            return null;
        }

        /// <summary>
        /// Data length per code, e.g. code 2 gives 6, code 7 gives 8, code 15 gives 4 and code 3
        /// gives 2.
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

        public static string GetDefaultValue(int Code,int CellType)
        {
            string value = "0";
            switch (Code)    {
                case 93:
                case 94:
                    break;

            }
            return value;
        }

        public static bool Check(int code,string value) {
            return true;
        }
    }
}
