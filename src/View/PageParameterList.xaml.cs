using System.Windows;
using System.Windows.Controls;

namespace WpfApplication2
{
    /// <summary>
    /// Страница списка параметров.
    /// </summary>
    public partial class PageParameterList : UserControl, IView<PageListParameterViewModel>
    {
        public PageListParameterViewModel ViewModel { get; private set; }

        public PageParameterList()
        {
            InitializeComponent();
            ViewModel = new PageListParameterViewModel(popup);
            DataContext = ViewModel;
        }

        /// <summary>
        /// Окно портрета закрывается, когда фокус уходит из него.
        /// </summary>
        private void OnIndicatorLostFocus(object sender, RoutedEventArgs e)
        {
            if (!popup.Child.IsKeyboardFocusWithin)
            {
                popup.IsOpen = false;
            }
        }
    }
}
