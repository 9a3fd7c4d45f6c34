namespace ERDDiagram.Model
{
    /// <summary>
    /// One text item from the data service: the page title, or the saved diagram XML.
    /// </summary>
    public class DataItem
    {
        public DataItem(string title)
        {
            Title = title;
        }

        public string Title { get; private set; }
    }
}
