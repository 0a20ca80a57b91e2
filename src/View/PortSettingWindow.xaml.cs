/*
 * Shows the port settings view model's parameters in the embedded page, closes the window when the
 * view model asks, and disposes the page's view model once the window is closed.
 */
using System.Windows;

namespace WpfApplication2
{
    /// <summary>
    /// Диалог настройки коммуникационного порта.
    /// </summary>
    public partial class PortSettingWindow : Window
    {
        public PortSettingWindow()
        {
            InitializeComponent();
            var viewModel = new PortSettingViewModel();
            DataContext = viewModel;
            page.ViewModel.ShowParameterList(viewModel.Parameters);
            viewModel.RequestClose += (sender, e) => Close();
            Closed += (sender, e) => page.ViewModel.Dispose();
        }
    }
}
