/*
 * Holds the parameter list shown on one page and the editing behavior behind it. ShowParameterList
 * turns each Parameter into a ParameterViewModel and splits them by the Extended flag. Main
 * parameters go into the bound Parameters collection, and extended ones wait in
 * ExtendedParameters. CommandShowExParameters moves the extended set in and out of Parameters and
 * flips IsShowExtended, which refreshes the arrow image and tooltip. A click on a value runs
 * ClickToEditValue. It picks a popup, text box or combo box editor, hooks event handlers that
 * remove themselves when editing ends, and focuses the editor. Disposing releases every view model
 * through ClearListParameter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Input;
using Application = System.Windows.Application;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;
using KeyEventHandler = System.Windows.Input.KeyEventHandler;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;

namespace WpfApplication2
{
    /// <summary>
    /// ViewModel для представления, отвечающего за отображения списка параметров.
    /// </summary>
    public class PageListParameterViewModel : BaseViewModel
    {
        private ObservableCollection<ParameterViewModel> parameters;
        private ParameterViewModel selectedParameter;
        /// <summary>
        /// A single popup, supplied by the constructor, is reused for every TypeChar4 parameter
        /// edit.
        /// </summary>
        private Popup popup;

        #region CommandShowExParameters

        private ICommand commandShowExParameters;
        private bool isShowExtended;

        /// <summary>
        /// Команда отображения расширенных параметров
        /// </summary>
        public ICommand CommandShowExParameters
        {
            get
            {
                if (this.commandShowExParameters == null)
                {
                    // Commands are created on first read and reused afterwards; this one has no
                    // can-execute check.
                    this.commandShowExParameters = new BaseCommand(param =>
                    {
                        // Hidden extended parameters are appended to the end of Parameters; when
                        // shown they are removed again, so the same instances move back and forth.
                        if (!this.IsShowExtended)
                        {
                            foreach (var parameter in this.ExtendedParameters)
                            {
                                this.Parameters.Add(parameter);
                            }
                        }
                        else
                        {
                            foreach (var parameterViewModel in this.ExtendedParameters)
                            {
                                this.Parameters.Remove(parameterViewModel);
                            }
                        }

                        // Flipped only after the collection changes, so the arrow and tooltip
                        // match the list that is now shown.
                        this.IsShowExtended = !this.IsShowExtended;
                    }, null);
                }

                return this.commandShowExParameters;
            }
        }

        #endregion

        #region CommandResetOnlyParameter

        private ICommand commandResetOnlyParameter;

        public ICommand CommandResetOnlyParameter
        {
            get
            {
                if (this.commandResetOnlyParameter == null)
                {
                    this.commandResetOnlyParameter = new BaseCommand(param =>
                    {
                        // The command parameter must be the ParameterViewModel itself; the
                        // can-execute delegate below disables the command for anything else or
                        // when there is no default value.
                        var parVm = (ParameterViewModel)param;
                        parVm.Value = parVm.DefaultValue;
                    }, param =>
                        {
                            var parVm = param as ParameterViewModel;
                            return parVm != null && parVm.DefaultValue != null;
                        });
                }

                return this.commandResetOnlyParameter;
            }
        }

        #endregion

        #region ImageArrow

        /// <summary>
        /// Возвращает путь к изображению для расширенного режима параметров.
        /// </summary>
        public string ImageArrow
        {
            get
            {
                if (!IsShowExtended)
                {
                    return "../Resources/down.png";
                }

                return "../Resources/up.png";
            }
        }

        #endregion

        #region CommandClickLabel

        private ICommand commandClickLabel;

        /// <summary>
        /// Команда клика по Label (по значениям параметра)
        /// </summary>
        public ICommand CommandClickLabel
        {
            get
            {
                if (this.commandClickLabel == null)
                {
                    this.commandClickLabel = new BaseCommand(
                        sender => this.ClickToEditValue(sender),
                        null);
                }

                return this.commandClickLabel;
            }
        }

        #endregion

        #region CommandResetParameters

        private ICommand commandResetParameters;

        /// <summary>
        /// Команда, для сброса всех параметров устройства.
        /// </summary>
        public ICommand CommandResetParameters
        {
            get
            {
                if (this.commandResetParameters == null)
                {
                    this.commandResetParameters = new BaseCommand(param =>
                    {
                        // Walks Parameters only, so extended parameters are reset only while they
                        // are shown; those without a default keep their value.
                        foreach (var parameter in this.Parameters)
                        {
                            if (parameter.DefaultValue != null)
                            {
                                parameter.Value = parameter.DefaultValue;
                            }
                        }
                    }, null);
                }

                return this.commandResetParameters;
            }
        }
        #endregion

        #region TooltipExtended

        /// <summary>
        /// Подсказка для расшрения табличной части параметров.
        /// </summary>
        public string TooltipExtended
        {
            get
            {
                if (!this.IsShowExtended)
                {
                    return "Показать дополнительные параметры";
                }

                return "Скрыть дополнительные параметры";
            }
        }

        #endregion

        /// <summary>
        /// Свойство обозначает режим отображения списка параметров.
        /// True - показывает все параметры.
        /// False - не показывает расширенные параметры.
        /// </summary>
        public bool IsShowExtended
        {
            get
            {
                return this.isShowExtended;
            }
            set
            {
                // Every assignment raises change notices for ImageArrow and TooltipExtended,
                // because both are derived from this flag and have no setters of their own.
                this.isShowExtended = value;
                this.OnPropertyChanged(() => this.ImageArrow);
                this.OnPropertyChanged(() => this.TooltipExtended);
            }
        }

        #region VisibleExtended

        private System.Windows.Visibility visibleExtended = Visibility.Collapsed;

        /// <summary>
        /// Отображается элемент разворачивания Параметры / Доп.параметры
        /// </summary>
        public Visibility VisibleExtended
        {
            get
            {
                return this.visibleExtended;
            }

            set
            {
                this.visibleExtended = value;
                this.OnPropertyChanged(() => this.VisibleExtended);
            }
        }

        #endregion

        /// <summary>
        /// Выделенный (активный) параметр
        /// </summary>
        public ParameterViewModel SelectedParameter
        {
            get
            {
                return this.selectedParameter;
            }
            set
            {
                this.selectedParameter = value;
                this.OnPropertyChanged(() => this.SelectedParameter);
            }
        }

        /// <summary>
        /// Список расширенных или скрытых параметров
        /// </summary>
        public List<ParameterViewModel> ExtendedParameters { get; private set; }

        /// <summary>
        /// Список всех параметров устройства
        /// </summary>
        public ObservableCollection<ParameterViewModel> Parameters
        {
            get
            {
                return this.parameters;
            }
            set
            {
                this.parameters = value;
                this.OnPropertyChanged(() => this.Parameters);
            }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="popup"></param>
        public PageListParameterViewModel(Popup popup)
        {
            this.popup = popup;
        }

        /// <summary>
        /// Отображает список параметров среди вкладок, в зависимости от статуса параметра. Основные/Доп.пар.
        /// </summary>
        /// <param name="parameters">Список параметров</param>
        /// <param name="isGroup">Необходимо ли использовать группировку списка параметров</param>
        internal void ShowParameterList(IEnumerable<Parameter> parameters, bool isGroup)
        {
            // Old view models are disposed before new ones are made, so they stop listening to
            // their Parameter events.
            this.ClearListParameter();

            //Добавляем все видимые параметры в список стандартных параметров
            this.Parameters = new ObservableCollection<ParameterViewModel>(
                from par in parameters
                where (par.DestinationType & TypeToDestination.Extended) != TypeToDestination.Extended
                select new ParameterViewModel(par));

            // The source sequence is enumerated a second time here; a parameter lands in exactly
            // one of the two lists, depending on whether its DestinationType has the Extended bit.
            this.ExtendedParameters =
                new List<ParameterViewModel>(
                    from par in parameters
                    where (par.DestinationType & TypeToDestination.Extended) == TypeToDestination.Extended
                    select new ParameterViewModel(par));

            // The expand control is shown only when there is at least one extended parameter.
            this.VisibleExtended = this.ExtendedParameters.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

            if (isGroup)
            {
                // Grouping is added to the default view of the new collection, using
                // ParameterViewModel.GroupName as the key.
                var groupView = CollectionViewSource.GetDefaultView(this.Parameters);
                groupView.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
            }

            // Reset because the new Parameters collection starts without the extended set, and the
            // setter refreshes the arrow and tooltip to match.
            this.IsShowExtended = false;
        }

        /// <summary>
        /// Same as the overload above, without grouping.
        /// </summary>
        internal void ShowParameterList(IEnumerable<Parameter> parameters)
        {
            this.ShowParameterList(parameters, false);
        }

        private void ClearListParameter()
        {
            if (this.parameters != null)
            {
                foreach (var par in this.parameters)
                {
                    // When the extended set is shown, those view models are in both lists and are
                    // passed to Dispose from each loop.
                    par.Dispose();
                }

                this.parameters.Clear();
            }

            if (this.ExtendedParameters != null)
            {
                foreach (var item in this.ExtendedParameters)
                {
                    item.Dispose();
                }

                this.ExtendedParameters.Clear();
            }
        }

        /// <summary>
        /// Открывает редактор значения параметра, по которому кликнули.
        /// </summary>
        /// <param name="sender">Элемент, по которому кликнули.</param>
        private void ClickToEditValue(object sender)
        {
            // The command parameter must be the clicked element; its DataContext gives the
            // parameter and its Tag leads to the editor.
            FrameworkElement element = (FrameworkElement)sender;
            UIElement editor = null;

            ParameterViewModel parameter = element.DataContext as ParameterViewModel;

            if (parameter != null)
            {
                // Read-only parameters are still selected, so the selection follows the click even
                // though no editor opens.
                this.SelectedParameter = parameter;

                //Нельзя не захватить параметр только на чтение
                if (parameter.IsReadOnly)
                {
                    return;
                }

                // Items is null when the parameter offers no value list, so a free-form editor is
                // used.
                if (parameter.Items == null)
                {
                    if (parameter.TypeParameter == typeof(TypeChar4))
                    {
                        // Closing first detaches the handlers of a parameter still open in it.
                        this.popup.IsOpen = false;
                        this.popup.PlacementTarget = element;
                        this.popup.StaysOpen = true;
                        // StaysOpen true keeps the popup open when the mouse is clicked outside
                        // it.
                        this.popup.IsOpen = true;

                        editor = this.popup.Child;

                        var widget = this.popup.Child as IView<IndicatorViewModel>;
                        if (widget != null)
                        {
                            // The widget starts from the current value, and each change it reports
                            // is written back to the parameter.
                            widget.ViewModel.ValueString = parameter.Value;

                            EventHandler handlerChanged =
                                (b, e) => parameter.Value = widget.ViewModel.ValueString;
                            widget.ViewModel.ValueChanged += handlerChanged;

                            EventHandler handler = null;
                            handler = (b, e) =>
                            {
                                // Both handlers unsubscribe when the popup closes, so a later edit
                                // in the same popup does not also update this parameter.
                                this.popup.Closed -= handler;
                                widget.ViewModel.ValueChanged -= handlerChanged;
                            };

                            this.popup.Closed += handler;
                        }
                    }
                    else
                    {
                        editor = this.GetTextEditor(element);
                    }
                }
                else
                {
                    editor = this.GetListEditor(element);
                }
            }

            // A null editor, such as a list parameter without a combo box, leaves the click with
            // no editing effect.
            if (editor != null)
            {
                if (editor.Visibility != Visibility.Visible)
                {
                    editor.Visibility = Visibility.Visible;
                }

                // Focus is queued on the dispatcher so it runs after the current click handling
                // and the visibility change have been processed.
                MethodInvoker method = () => editor.Focus();
                Application.Current.Dispatcher.BeginInvoke(method);
            }
        }

        /// <summary>
        /// Возвращает все параметры: основные и расширенные.
        /// </summary>
        internal IEnumerable<ParameterViewModel> GetParameters()
        {
            // Union yields each instance once, so extended parameters currently also in Parameters
            // are not repeated; ShowParameterList must have run first, or ExtendedParameters is
            // null.
            return this.Parameters.Union(this.ExtendedParameters);
        }

        /// <summary>
        /// Возращает представление для редактирования параметра типа "Список".
        /// </summary>
        /// <param name="clickedElement"></param>
        /// <returns></returns>
        private FrameworkElement GetListEditor(FrameworkElement clickedElement)
        {
            // Two steps of Tag lead to the combo box: the clicked element's Tag is an element
            // whose own Tag is the ComboBox.
            var editor = clickedElement.Tag as FrameworkElement;
            var combo = editor.Tag as ComboBox;

            if (combo != null)
            {
                // Any selection closes the editor by collapsing the combo box.
                SelectionChangedEventHandler selHandler = (b, e) => combo.Visibility = Visibility.Collapsed;
                combo.SelectionChanged += selHandler;

                RoutedEventHandler focusHandler = null;
                focusHandler = (b, e) =>
                {
                    // Focus lost while the drop-down is open is ignored, because choosing from the
                    // open list moves focus into it; only a real exit removes both handlers and
                    // hides the combo box.
                    if (!combo.IsDropDownOpen)
                    {
                        combo.SelectionChanged -= selHandler;
                        combo.LostFocus -= focusHandler;
                        combo.Visibility = Visibility.Collapsed;
                    }
                };
                combo.LostFocus += focusHandler;
            }

            return combo;
        }

        /// <summary>
        /// Создает текстовый редактор
        /// </summary>
        /// <param name="clickedElement">Вызываемый элемент. Используется для получения ссылки на редактор.</param>
        /// <returns>Ссылка на созданный редактор.</returns>
        private FrameworkElement GetTextEditor(FrameworkElement clickedElement)
        {
            // The clicked element's Tag must be the TextBox that edits this value.
            var textBox = clickedElement.Tag as TextBox;

            KeyEventHandler keyHandler = null;
            keyHandler = (obj, args) =>
            {
                // Return ends editing by hiding the box; Handled stops other handlers from also
                // acting on the key.
                if (args.Key == Key.Return)
                {
                    textBox.Visibility = Visibility.Collapsed;
                    args.Handled = true;
                }
            };
            textBox.KeyDown += keyHandler;

            RoutedEventHandler focusHandler = null;
            focusHandler = (b, e) =>
            {
                // Both handlers remove themselves, so repeated clicks on the value do not pile up
                // KeyDown handlers.
                textBox.KeyDown -= keyHandler;
                textBox.LostFocus -= focusHandler;
                textBox.Visibility = Visibility.Collapsed;
            };
            textBox.LostFocus += focusHandler;

            // Selects the whole current text so typing replaces it.
            textBox.SelectAll();
            return textBox;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only on explicit disposal are the child view models released; base.Dispose still
                // runs in both cases.
                this.ClearListParameter();
            }

            base.Dispose(disposing);
        }
    }
}
