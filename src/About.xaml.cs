using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace WpfApplication2
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : INotifyPropertyChanged
    {
        string productName;

        /// <summary>
        /// Получает или задает название продукта.
        /// </summary>
        public string ProductName
        {
            get
            {
                return this.productName;
            }
            set
            {
                if (this.productName == value) return;
                this.productName = value;
                // The string must match the property name exactly, or a binding to ProductName is
                // not refreshed.
                this.OnPropertyChanged("ProductName");
            }
        }

        string version;

        /// <summary>
        /// Получает или задает версию программы.
        /// </summary>
        public string Version
        {
            get
            {
                return version;
            }
            set
            {
                if (version == value) return;
                version = value;
                this.OnPropertyChanged("Version");
            }
        }

        string copyright;

        /// <summary>
        /// Получает или задает информацию об авторских правах.
        /// </summary>
        public string Copyright
        {
            get
            {
                return copyright;
            }
            set
            {
                if (copyright == value) return;
                copyright = value;
                this.OnPropertyChanged("Copyright");
            }
        }

        string description;

        /// <summary>
        /// Получает или задает описание программы.
        /// </summary>
        public string Description
        {
            get { return description; }
            set
            {
                if (description == value) return;
                description = value;
                OnPropertyChanged("Description");
            }
        }

        /// <summary>
        /// Получает текущий заголовок сборки.
        /// </summary>
        public string AssemblyTitle
        {
            get
            {
                // The attribute is looked up again on every read; nothing is cached.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    var titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // An empty title is treated like a missing attribute and falls through to the
                    // file name below.
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                // CodeBase is a URI to the assembly file; only the file name without extension is
                // kept, so a path ending in App.exe gives App.
                return Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        /// <summary>
        /// Получает текущую версию сборки.
        /// </summary>
        public string AssemblyVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Получает текущее описание сборки.
        /// </summary>
        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        /// <summary>
        /// Получает текущее имя продукта сборки.
        /// </summary>
        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        /// <summary>
        /// Получает текущие авторские права сборки.
        /// </summary>
        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        /// <summary>
        /// Получает текущую компанию сборки.
        /// </summary>
        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }

        public About()
        {
            // InitializeComponent must run first because it creates the named elements, such as
            // imageIcon, used at the end of this constructor.
            this.InitializeComponent();

            this.Title = string.Format("О программе {0}", AssemblyTitle);
            this.ProductName = AssemblyProduct;
            string[] versions = this.AssemblyVersion.Split(new [] {'.'});
            this.Version = string.Format("Версия {0}.{1} build {2}", versions[0], versions[1], versions[3]);
            this.Copyright = AssemblyCopyright;
            this.Description = AssemblyDescription;
            // The icon associated with the running executable is taken through the WinForms API
            // and turned into an image source for imageIcon.
            this.imageIcon.Source = System.Drawing.Icon.ExtractAssociatedIcon(System.Windows.Forms.Application.ExecutablePath).ToImageSource();
        }
        
        public About(Window parent)
            : this()
        {
            // Owner makes the dialog an owned window of parent, so it stays above the parent and
            // is closed together with it.
            Owner = parent;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            // With no subscribers the delegate is null, and invoking it would throw.
            if (PropertyChanged == null)
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        #endregion

        private void OnOk(object sender, RoutedEventArgs e)
        {
            // Only closes the window; no dialog result is set.
            this.Close();
        }
    }
}
