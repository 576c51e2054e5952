/*
 * Plain data holder for an organisation record: identity, parent id, short, English and full
 * names, codes, type, contact details, description, owning user, status and region. It has only
 * auto-properties and no logic.
 */
namespace BrariZa.Model
{
    public class Org
    {
        public long Id { get; set; }

        public long ParentId { get; set; }

        public string Name { get; set; }

        public string EnName { get; set; }

        public string FullName { get; set; }

        public string Code { get; set; }

        public string FullCode { get; set; }

        public int Type { get; set; }

        public string Address { get; set; }

        public string Contact { get; set; }

        public string Fax { get; set; }

        public string Email { get; set; }

        public string Description { get; set; }

        public string UserId { get; set; }

        public int Status { get; set; }

        public string RegionCode { get; set; }
    }
}
