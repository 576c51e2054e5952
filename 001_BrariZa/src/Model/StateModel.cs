/*
 * Display descriptor pairing a state key with a colour and a label; the only constructor sets all
 * three.
 */
namespace BrariZa.Model
{
    public class StateModel
    {
        public string Color { get; set; }

        public string Label { get; set; }

        public string Key { get; set; }

        public StateModel(string key, string color, string label)
        {
            Key = key;
            Color = color;
            Label = label;
        }
    }
}
