/*
 * Name, label and value triple; the empty constructor leaves all three null until they are
 * assigned.
 */
namespace BrariZa.Model
{
    public class ValueModel
    {
        public ValueModel() { }

        public ValueModel(string name, string label, string value)
        {
            Name = name;
            Label = label;
            Value = value;
        }
        public string Name { get; set; }

        public string Label { get; set; }

        public string Value { get; set; }
    }
}
