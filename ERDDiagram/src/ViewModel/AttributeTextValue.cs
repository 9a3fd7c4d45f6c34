namespace ERDDiagram.ViewModel
{
    /// <summary>
    /// One option of a filter value list: the value sent and the label shown.
    /// </summary>
    public class AttributeTextValue
    {
        public AttributeTextValue(string value, string text)
        {
            Value = value;
            Text = text;
        }

        public string Value { get; private set; }
        public string Text { get; private set; }
    }
}
