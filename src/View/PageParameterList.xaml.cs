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
        /// Портрет открывается с StaysOpen = true, чтобы его не закрыл щелчок, которым он открыт;
        /// после открытия он закрывается щелчком вне его.
        /// </summary>
        private void OnPopupOpened(object sender, System.EventArgs e)
        {
            popup.StaysOpen = false;
        }
    }
}
