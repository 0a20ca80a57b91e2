/*
 * Shows a standard message box, owned by the main window only when that window exists and is
 * visible, so messages shown before the main window appears still display.
 */
using System.Windows;

namespace WpfApplication2
{
    /// <summary>
    /// Окно сообщения, принадлежащее главному окну, когда оно уже показано.
    /// </summary>
    public static class MessageBoxEx
    {
        public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
        {
            Window owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                return MessageBox.Show(owner, text, caption, button, image);
            }

            return MessageBox.Show(text, caption, button, image);
        }
    }
}
