/*
 * A text/value pair for combo boxes. ToString returns Text, so controls that show items through
 * ToString display it.
 */
namespace BrariZa.Common
{
    public class ComboxItem
    {
        public ComboxItem(string text, string value)
        {
            this.Text = text;
            this.Value = value;
        }

        public string Text { get; set; }
        public string Value { get; set; }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
