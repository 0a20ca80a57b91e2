/*
 * Code-behind that builds the window's view model from the table element declared in XAML, and
 * then hides the title icon once the native window exists.
 */
using System.Windows;

namespace WpfApplication2
{
    /// <summary>
    /// Логика взаимодействия для ParametersInfoWindow.xaml
    /// </summary>
    public partial class ParametersInfoWindow : Window
    {
        public ParametersInfoWindow()
        {
            InitializeComponent();
            // InitializeComponent must run first because it assigns the table field passed here.
            DataContext = new ParametersInfoViewModel(table);
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            // This runs in OnSourceInitialized because the native window handle exists only from
            // this point.
            NativeMethods.HiddenIconFromTitle(this);
        }
    }
}
