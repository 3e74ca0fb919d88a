namespace MasterApp.Model
{
    /// <summary>
    /// Menu entries, of which Browse is currently the only one.
    /// </summary>
    public enum MenuItemType
    {
        Browse
    }
    public class HomeMenuItem
    {
        public MenuItemType Id { get; set; }

        public string Title { get; set; }
    }
}
