/*
 * Wraps one device Parameter for binding. It forwards name, value, error and type, and adds
 * derived display values: visibility, group, cursor, remark, the choice list and a typed min/max
 * range. The constructor subscribes to the parameter's ValueChanged and ErrorChanged. ValueChanged
 * may run a private handler named by the parameter, re-raises Value, and marks the main window's
 * document as modified on the UI thread. The range comes from the parameter's text bounds and is
 * recomputed lazily when IsRecalculateRange is set. Dispose removes both event subscriptions.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Application = System.Windows.Application;
using Cursors = System.Windows.Input.Cursors;

namespace WpfApplication2
{
    /// <summary>
    /// ViewModel для параметра устройства.
    /// </summary>
    public class ParameterViewModel : BaseViewModel
    {
        private Parameter parameter;
        private System.Collections.ObjectModel.ObservableCollection<object> items;

        /// <summary>
        /// Видимость параметра.
        /// </summary>
        public Visibility Visible
        {
            get
            {
                // Only the exact value Other hides the row; combined flags still show.
                if (parameter.DestinationType == TypeToDestination.Other)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Имя группы, в которую входит параметр.
        /// </summary>
        public string GroupName
        {
            get
            {
                // Uses the same Extended-bit test as the split in PageListParameterViewModel, so
                // group and list placement agree.
                if ((parameter.DestinationType & TypeToDestination.Extended) != TypeToDestination.Extended)
                {
                    return "Основная группа параметров";
                }

                return "Расширенная группа параметров";
            }
        }

        #region CommandResetParameter

        private ICommand commandResetParameter;

        /// <summary>
        /// Команда для сброса параметра в значение по умолчанию.
        /// </summary>
        public ICommand CommandResetParameter
        {
            get
            {
                if (commandResetParameter == null)
                {
                    // Available only when a default exists; running it goes through the Value
                    // setter, so float text is normalized and the user error is cleared.
                    commandResetParameter = new BaseCommand(param => { this.Value = this.DefaultValue; }, param => this.DefaultValue != null);
                }

                return commandResetParameter;
            }
        }

        #endregion

        #region DefaultValue

        private string defaultValue;

        /// <summary>
        /// Значение параметра по умолчанию.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                // Copied once in the constructor; later changes to the parameter's default are not
                // seen here.
                return this.defaultValue;
            }
        }

        #endregion

        #region MaxValue

        private object maxValue;

        /// <summary>
        /// Максимальное значение параметра
        /// </summary>
        public object MaxValue
        {
            get
            {
                // Reading either bound clears the flag through CalculateRange, so the
                // recalculation happens only once per change.
                if (this.parameter.IsRecalculateRange)
                {
                    this.CalculateRange();
                }

                return this.maxValue;
            }
        }

        #endregion

        #region MinValue

        private object minValue;

        /// <summary>
        /// Минимальное значение параметра
        /// </summary>
        public object MinValue
        {
            get
            {
                // The range is recomputed lazily here because another parameter (see
                // OnProtocolChanged) can change this parameter's MinValue and MaxValue and set
                // IsRecalculateRange. MaxValue checks the flag too.
                if (this.parameter.IsRecalculateRange)
                {
                    this.CalculateRange();
                }

                return this.minValue;
            }
        }

        #endregion

        #region Remark

        /// <summary>
        /// Примечание для параметров, только для чтения
        /// </summary>
        public string Remark
        {
            get
            {
                if (!this.IsReadOnly)
                {
                    return null;
                }

                return "Примечание: параметр доступен только на чтение.";
            }
        }

        #endregion

        #region CursorValue

        public Cursor CursorValue
        {
            get
            {
                if (this.IsReadOnly)
                {
                    return Cursors.Arrow;
                }

                return Cursors.Pen;
            }
        }

        #endregion

        /// <summary>
        /// Список значений для комбобокса
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<object> Items
        {
            get
            {
                if (this.items == null)
                {
                    // A parameter named _Port, compared case-insensitively, lists the ports
                    // returned by Device.ScanPort instead of enum values; the result is cached, so
                    // ports are scanned only on first read.
                    if (string.Equals(this.parameter.Name, "_Port", StringComparison.OrdinalIgnoreCase))
                    {
                        this.items = new System.Collections.ObjectModel.ObservableCollection<object>(Device.ScanPort());
                    }
                    else
                    {
                        if (!this.parameter.IsEnums)
                        {
                            // Non-enum parameters return null without caching; the page treats
                            // null as having no list editor.
                            return null;
                        }

                        this.items = new System.Collections.ObjectModel.ObservableCollection<object>(
                            Parameter.GetListValues(this.parameter).ToList());
                    }
                }

                return items;
            }
        }

        /// <summary>
        /// Тип параметра: byte, int, string, etc.
        /// </summary>
        public Type TypeParameter
        {
            get
            {
                return this.parameter.TypeParameter;
            }
        }

        /// <summary>
        /// Текст ошибки
        /// </summary>
        public string ErrorValue
        {
            get
            {
                // A user-set error text takes precedence over the parameter's own Error.
                if (!string.IsNullOrEmpty(this.parameter.ErrorUser))
                {
                    return this.parameter.ErrorUser;
                }

                return this.parameter.Error;
            }
        }

        /// <summary>
        /// Значение параметра.
        /// </summary>
        public string Value
        {
            get
            {
                return this.parameter.Value;
            }

            set
            {
                // Equal text is ignored, so no write reaches the parameter and ErrorUser is kept.
                if (string.Equals(this.parameter.Value, value, StringComparison.Ordinal))
                {
                    return;
                }

                // Float and double values are stored with a comma decimal separator, so "1.5" is
                // saved as "1,5". Extension.Validate reads either separator; CalculateRange parses
                // with the current culture.
                this.parameter.Value = 
                    this.TypeParameter == typeof(float) || this.TypeParameter == typeof(double) 
                    ? value.Replace('.',',') 
                    : value;
                // A new value clears any earlier user error, such as the address range error set
                // in OnProtocolChanged.
                this.parameter.ErrorUser = null;
            }
        }

        /// <summary>
        /// Наименованиее параметра.
        /// </summary>
        public string Name
        {
            get
            {
                return this.parameter.Name;
            }
        }

        /// <summary>
        /// Комментарий для параметра.
        /// </summary>
        public string Description
        {
            get
            {
                return this.parameter.Description;
            }
        }

        /// <summary>
        /// Полное имя параметра. Пример: Вход 1_Код нормализации датчика.
        /// </summary>
        public string FullName
        {
            get
            {
                return this.parameter.FullName;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return this.parameter.IsReadOnly;
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="parameter">Параметр</param>
        public ParameterViewModel(Parameter parameter)
        {
            this.parameter = parameter;
            this.parameter.ValueChanged += parameter_ValueChanged;
            this.parameter.ErrorChanged += parameter_ErrorChanged;
            this.defaultValue = parameter.DefaultValue;
            // Subscriptions are made here and removed only in Dispose, so an undisposed view model
            // keeps receiving the parameter's events.
            this.CalculateRange();
        }

        /// <summary>
        /// OnDevChanged, OnVerChanged and OnProtocolChanged have no direct callers; they
        /// are found by name through parameter.MethodChangedValue in parameter_ValueChanged.
        /// Renaming them or making them public breaks that lookup, because only non-public instance
        /// methods are searched.
        /// </summary>
        private void OnDevChanged()
        {
            // The main window must be the MainWindow type; an empty value shows the NotDefine
            // resource text instead.
            var mainWnd = (MainWindow)Application.Current.MainWindow;
            mainWnd.ViewModel.StatusDev = string.IsNullOrEmpty(parameter.Value)
                                     ? Properties.Resources.NotDefine
                                     : this.parameter.Value;
        }

        private void OnVerChanged()
        {
            var mainWnd = (MainWindow)Application.Current.MainWindow;
            mainWnd.ViewModel.StatusVer = string.IsNullOrEmpty(parameter.Value)
                                     ? Properties.Resources.NotDefine
                                     : this.parameter.Value;
        }

        private void OnProtocolChanged()
        {
            var mainWnd = (MainWindow)Application.Current.MainWindow;
            // The address parameter's bounds depend on the selected protocol, so they are
            // rewritten here.
            var addr = mainWnd.ViewModel.ParameterList["addr"];
            Enums.Protocol proto;
            // Values that do not parse as a Protocol leave the address bounds and error unchanged.
            if (Enum.TryParse(this.parameter.Value, out proto))
            {
                switch (proto)
                {
                    case Enums.Protocol.Owen:
                        addr.MinValue = "0";
                        addr.MaxValue = "2047";
                        break;
                    default:
                        addr.MinValue = "1";
                        addr.MaxValue = "255";
                        break;
                }
                // Validates the current address against the new bounds at once, because the value
                // itself did not change and would not otherwise be checked.
                var res = new ParameterRule {ParameterArguments = new ParameterFrameworkElement(addr.TypeParameter, addr.MinValue, addr.MaxValue)}.Validate(addr.Value, System.Globalization.CultureInfo.CurrentCulture);
                if (!res.IsValid)
                {
                    addr.ErrorUser = Properties.Resources.ErrorAddressOutOfRange;
                }
                else
                {
                    addr.ErrorUser = null;
                }
                // Tells the address's view model to rebuild its typed MinValue and MaxValue on the
                // next read.
                addr.IsRecalculateRange = true;
            }
        }

        void parameter_ErrorChanged(object sender, EventArgs e)
        {
            this.OnPropertyChanged(() => this.ErrorValue);
        }

        void parameter_ValueChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.MethodInvoker invokeMethod = () =>
            {
                // Only non-public instance methods declared on this class are found; an unknown
                // name finds nothing and nothing is invoked.
                MethodInfo mi = GetType().GetMethod(parameter.MethodChangedValue, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (mi != null)
                {
                    mi.Invoke(this, null);
                }
            };

            if (!string.IsNullOrEmpty(this.parameter.MethodChangedValue))
            {
                // Dispatcher.Invoke runs the handler on the UI thread and waits for it, because
                // the handlers change window view model properties.
                Application.Current.Dispatcher.Invoke(invokeMethod);
            }

            this.OnPropertyChanged(() => this.Value);

            // ValueChanged may arrive from another thread; IsModified is then set asynchronously
            // on the UI thread and the method returns.
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke((System.Windows.Forms.MethodInvoker)(() => 
                {
                    var wnd = (MainWindow)Application.Current.MainWindow;
                    wnd.ViewModel.IsModified = true;
                }));
                return;
            }

            var mainWnd = (MainWindow)Application.Current.MainWindow;
            mainWnd.ViewModel.IsModified = true;
        }

        /// <summary>
        /// Обновляет представление параметра.
        /// </summary>
        internal void UpdateValue()
        {
            // Raises the Value change without touching the parameter, so bindings reread a value
            // that changed elsewhere.
            this.OnPropertyChanged(() => this.Value);
        }

        /// <summary>
        /// Рассчитывает минимальное и максимальное значение параметра.
        /// </summary>
        private void CalculateRange()
        {
            try
            {
                // The flag is cleared before parsing, so a bound that fails to parse is not
                // retried on every read.
                this.parameter.IsRecalculateRange = false;

                // An empty bound leaves the previous typed value in place; at first that is null,
                // meaning no limit.
                if (!string.IsNullOrEmpty(this.parameter.MinValue))
                {
                    this.minValue = Convert.ChangeType(this.parameter.MinValue, this.parameter.TypeParameter, System.Globalization.CultureInfo.CurrentCulture);
                }

                if (!string.IsNullOrEmpty(this.parameter.MaxValue))
                {
                    // For int with MaxValue "255" the field holds a boxed 255, which can be
                    // compared with a converted value of the same type.
                    this.maxValue = Convert.ChangeType(this.parameter.MaxValue, this.parameter.TypeParameter, System.Globalization.CultureInfo.CurrentCulture);
                }
            }
            catch (InvalidCastException)
            {
            }
            catch (FormatException)
            {
            }
            catch (ArgumentNullException)
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.parameter.ValueChanged -= parameter_ValueChanged;
                this.parameter.ErrorChanged -= parameter_ErrorChanged;
                if (this.items != null)
                {
                    // Only the cached list is emptied; the parameter is not disposed here.
                    this.items.Clear();
                }
            }

            base.Dispose(disposing);
        }
    }
}
