/*
 * Plain record for a device type entry; SystemLoader stores a filtered list of these in
 * SystemConfig.DevTypeList.
 */
namespace BrariZa.Model
{
    public class DeviceType
    {
        public long Id { get; set; }
        public int Catalog { get; set; }

        public string CatalogName { get; set; }

        public int DevType { get; set; }

        public string DevTypeStr { get; set; }

        public float LicensePrice { get; set; }

        public int IdPrefix { get; set; }
    }
}
