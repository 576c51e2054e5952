/*
 * Integer codes for battery chemistries, held in static fields that are not readonly.
 */
namespace BrariZa.Model
{
    public class CellType
    {
        // 电池类型
        public static int LI_O2 = 1;
        public static int LI_Fe_O4 = 2;
        public static int LI_Mn = 3;
    }
}
