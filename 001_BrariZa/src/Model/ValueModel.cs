namespace BrariZa.Model
{
    public class ValueModel
    {
        public ValueModel() { }

        public ValueModel(string name, string lable, string value)
        {
            Name = name;
            Label = lable;
            Value = value;
        }
        public string Name { get; set; }

        public string Label { get; set; }

        public string Value { get; set; }
    }
}
