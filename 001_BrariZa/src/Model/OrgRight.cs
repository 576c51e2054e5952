/*
 * Plain record linking an organisation code to two integer right values and a software name.
 */
namespace BrariZa.Model
{
    public class OrgRight
    {
        public long Id { get; set; }

        public string OrgCode { get; set; }

        public int NameRight { get; set; }

        public int SoftNameRight { get; set; }

        public string SoftName { get; set; }
    }
}
