/*
 * Starts the WPF application by hand. Main creates App, loads app.xaml once and sets
 * MainWindow.xaml as the startup window, then runs the message loop.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace WpfApplication2
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
	public class App : Application
	{
        private bool contentLoaded;

        /// <summary>
        /// The contentLoaded flag makes every call after the first do nothing, so app.xaml is
        /// loaded only once.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
		public void InitializeComponent() 
        {
            if (this.contentLoaded)
            {
                return;
            }

            this.contentLoaded = true;
			this.StartupUri = new System.Uri("View/MainWindow.xaml", System.UriKind.Relative);
			System.Uri resourceLocater = new System.Uri("/WpfApplication2;component/app.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}
		
		[System.STAThreadAttribute()]
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic")]
        [SuppressMessage("Microsoft.Security", "CA2109:ReviewVisibleEventHandlers")]
		public static void Main()
        {
			var app = new App();
			app.InitializeComponent();
			app.Run();
		}
	}
}
