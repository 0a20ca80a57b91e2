/*
 * Main window. It creates its view model, binds to it, and selects the first tree item. Closing
 * asks the view model to save changes, and the view model is disposed once the window has closed.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace WpfApplication2
{
    /// <summary>
    /// Главное окно программы.
    /// </summary>
    public partial class MainWindow : Window, IView<MainWindowViewModel>
    {
        public MainWindowViewModel ViewModel { get; private set; }

        public MainWindow()
        {
            InitializeComponent();
            ViewModel = new MainWindowViewModel();
            DataContext = ViewModel;
            // TreeViewItems must contain at least one item when the window is created, so a page
            // is selected at start-up.
            ViewModel.TreeViewItems[0].IsSelected = true;
        }

        /// <summary>
        /// Окно остается открытым, если пользователь отменил сохранение измененного документа.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !ViewModel.CheckIsModifiedAndSave(true);
            base.OnClosing(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // Disposed after base.OnClosed, so Closed handlers still see a live view model.
            ViewModel.Dispose();
        }
    }
}
