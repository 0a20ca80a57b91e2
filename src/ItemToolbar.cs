/*
 * Models toolbar entries as plain data. ItemToolbar is an empty base class so that buttons and
 * separators can share one collection. ToolbarButtonEx carries a button's images, texts and
 * command, while SeparatorEx only marks a divider.
 */
using System.Windows.Input;

namespace WpfApplication2
{
    public class ItemToolbar
    {
        public ItemToolbar()
        { }
    }

    public class ToolbarButtonEx: ItemToolbar
    {
        public string ImageSmall { get; set; }
        public string ImageLarge { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public ICommand Command { get; set; }
        public object CommandParameter { get; set; }

        /// <summary>
        /// commandParameter defaults to null, so a button created without it passes null to its
        /// command.
        /// </summary>
        public ToolbarButtonEx(string imageSmall, string imageLarge, string title, string description, ICommand command, object commandParameter = null)
        {
            ImageSmall = imageSmall;
            ImageLarge = imageLarge;
            Title = title;
            Description = description;
            Command = command;
            CommandParameter = commandParameter;
        }
    }

    public class SeparatorEx : ItemToolbar
    {
        public SeparatorEx()
        { }
    }
}
