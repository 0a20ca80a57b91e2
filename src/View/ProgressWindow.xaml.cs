/*
 * Uses a fresh progress view model as its data context, is owned by the window it is given, and
 * closes when the OnClose handler runs.
 */
using System.Windows;

namespace WpfApplication2
{
    /// <summary>
    /// Окно хода чтения и записи параметров.
    /// </summary>
    public partial class ProgressWindow : Window, IView<ProgressViewModel>
    {
        public ProgressViewModel ViewModel { get; private set; }

        public ProgressWindow(Window owner)
        {
            InitializeComponent();
            Owner = owner;
            ViewModel = new ProgressViewModel();
            DataContext = ViewModel;
        }

        private void OnClose(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
