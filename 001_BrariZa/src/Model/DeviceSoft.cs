/*
 * Plain record for a released software package of a device type, pairing numeric type and version
 * values with display strings, a download location, size and release time.
 */
namespace BrariZa.Model
{
    public class DeviceSoft
    {
        public long Id { get; set; }

        public string Name { get; set; }

        public int DevType { get; set; }

        public string DevTypeStr { get; set; }

        public int Version { get; set; }

        public string VersionStr { get; set; }

        public string SoftUrl { get; set; }

        public int Size { get; set; }

        public string Ptcl { get; set; }

        public string PtclVer { get; set; }

        public global::System.DateTime ReleaseTime { get; set; }
    }
}
