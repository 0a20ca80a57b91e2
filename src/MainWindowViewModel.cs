/*
 * Drives the main window of a device configurator. It keeps one shared Parameters set, saves it to
 * and loads it from binary files, and reads and writes its values over the Device port. UI
 * commands are BaseCommand wrappers that call private handlers. The document handlers keep
 * FileDocument, IsModified and IsNewDocument in step, and TitleWindow reflects them. Device
 * exchanges run on a thread-pool thread through MethodInvoker.BeginInvoke and pass through
 * Transaction, which holds a lock and opens and closes the port around each batch. They report
 * back to the UI thread by dispatching whatever handler the shared progressInc field holds. Reads
 * and writes show a modal ProgressWindow, while a connection check gathers its results into one
 * message box.
 */
namespace WpfApplication2
{
    using Microsoft.Win32;

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    using Forms = System.Windows.Forms;

    /// <summary>
    /// Модель представления главного окна.
    /// </summary>
    public class MainWindowViewModel : BaseViewModel, IDisposable
    {
        /// <summary>
        /// Built on the first access of ToolbarButtons and reused after that.
        /// </summary>
        private ObservableCollection<ItemToolbar> toolbarButtons;
        /// <summary>
        /// Built on the first access of TreeViewItems; Dispose walks it to release the view model
        /// of each page.
        /// </summary>
        private ObservableCollection<TreeViewItemEx> treeViewItems;
        /// <summary>
        /// Progress handler of the exchange in progress. Worker code dispatches whatever delegate
        /// this field holds at the moment of each call, and the completion callbacks set it back to
        /// null.
        /// </summary>
        private StateAsyncOperation progressInc = null;
        private string statusMessage;
        /// <summary>
        /// Cache behind AllParameters, filled once from ParameterList.
        /// </summary>
        private IEnumerable<Parameter> allParameters;
        /// <summary>
        /// View models wrapping the dev and ver parameters; the field holds them so that Dispose
        /// can release them.
        /// </summary>
        private List<ParameterViewModel> hiddenParameters;
        private bool isModified = false;
        /// <summary>
        /// Taken by Transaction so that two exchanges started by different commands never use the
        /// device port at the same time.
        /// </summary>
        private object lockObject = new object();
        private string statusDev = Properties.Resources.NotDefine;
        /// <summary>
        /// The single parameter set; Device, the pages and document loading all work on these same
        /// Parameter objects by reference.
        /// </summary>
        private Parameters parameterList = new Parameters();
        private string statusVer = Properties.Resources.NotDefine;

        /// <summary>
        /// One batch of exchanges over a port that is already open; Transaction calls it between
        /// OpenPort and ClosePort on a worker thread.
        /// </summary>
        public delegate void ReadWriteOperation(IEnumerable<Parameter> parameters);

        /// <summary>
        /// Делегат вызова метода, умеющего отображать асинхронный прогресс.
        /// </summary>
        /// <param name="incrementProgress"> Признак автоинкремента индикатора прогресса.</param>
        /// <param name="message"> Сообщение.</param>
        /// <param name="image"> Имя ресурса образа для индикатора прогресса.</param>
        public delegate void StateAsyncOperation(bool incrementProgress, string image, string text, string description);

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="MainWindowViewModel"/>.
        /// </summary>
        public MainWindowViewModel()
        {
            // Because the flag starts as true, the first Save of a session asks for a file name,
            // just like Save As.
            this.IsNewDocument = true; // document is new for load setting

            this.LoadSettingFromRegistry();

            // CanExecuteChanged of every BaseCommand is tied to CommandManager.RequerySuggested,
            // so WPF re-evaluates CanExecute lambdas such as CanSaveDocument whenever it requeries
            // commands.
            this.CommandNew = new BaseCommand(param => 
                {
                    this.OnNewDocument();
                });

            this.CommandOpen = new BaseCommand(param =>
                {
                    this.OnOpenDocument();
                });

            // Save and Save As are enabled only while IsModified is true.
            this.CommandSave = new BaseCommand(param =>
                {
                    this.OnSaveDocument();
                },
                param =>
                {
                    return this.CanSaveDocument();
                });

            this.CommandSaveAs = new BaseCommand(param =>
            {
                this.OnSaveAsDocument();
            },
            param =>
            {
                return this.CanSaveDocument();
            });

            this.CommandExit = new BaseCommand(param =>
            {
                Application.Current.Shutdown();
            });

            this.CommandAbout = new BaseCommand(param =>
            {
                // The command parameter must be the owner Window, because it is cast to Window
                // directly.
                About about = new About((Window)param);
                about.ShowDialog();
            });

            // Reading and Writing expect an IEnumerable<Parameter> as their parameter: the toolbar
            // buttons are built with AllParameters and each tree item with its page's list. A null
            // CanExecute keeps both commands always enabled.
            this.CommandReading = new BaseCommand(param =>
                {
                    this.OnReadingParameters(param);
                }, 
                null);

            this.CommandWriting = new BaseCommand(param =>
            {
                this.OnWritingParameters(param);
            },
                null);

            this.CommandPortSetting = new BaseCommand(param =>
            {
                this.OnPortSetting();
            });

            this.CommandCheckConnection = new BaseCommand(param =>
            {
                this.OnCheckConnection();
            });

            this.CommandParametersInfo = new BaseCommand(param =>
            {
                this.GenerateParametersInfo();
            });

            // Device is built over the same ParameterList. OnAplyWrited handles its AplyWrited
            // event by pushing changed port settings back to the device.
            this.Device = new Device(this.ParameterList);
            this.Device.AplyWrited += this.OnAplyWrited;
            // The dev and ver parameters are looked up by name here, so the constructor depends on
            // the parameter set containing both names.
            this.hiddenParameters = new List<ParameterViewModel>()
                                    {
                                        new ParameterViewModel(this.ParameterList["dev"]),
                                        new ParameterViewModel(this.ParameterList["ver"])
                                    };
        }

        #region MVVM
        /// <summary>
        /// Gets заголовок окна.
        /// </summary>
        public string TitleWindow
        {
            get
            {
                const string Title = "Конфигуратор СМИ2";

                // Example: with FileDocument set to C:\cfg\a.smi2 and IsModified true, the result
                // is the constant title, " - ", the path and a trailing "*". Without a file only
                // the constant title is returned.
                if (!string.IsNullOrEmpty(this.FileDocument))
                {
                    return Title + " - " + this.FileDocument + (this.IsModified ? "*" : string.Empty);
                }

                return Title;
            }
        }

        /// <summary>
        /// Gets полный путь открытого / сохраненного документа.
        /// </summary>
        public string FileDocument { get; private set; }

        /// <summary>
        /// Gets команда работы с новым документом.
        /// </summary>
        public ICommand CommandNew { get; private set; }

        /// <summary>
        /// Gets команда работы с существующим документом.
        /// </summary>
        public ICommand CommandOpen { get; private set; }

        /// <summary>
        /// Gets команда сохранения открытого документа.
        /// </summary>
        public ICommand CommandSave { get; private set; }

        /// <summary>
        /// Gets команда сохранения открытого документа под новым именем.
        /// </summary>
        public ICommand CommandSaveAs { get; private set; }

        /// <summary>
        /// Gets команда завершения работы с программой.
        /// </summary>
        public ICommand CommandExit { get; private set; }

        /// <summary>
        /// Gets команда чтения параметров.
        /// </summary>
        public ICommand CommandReading { get; private set; }

        /// <summary>
        /// Gets команда записи параметров.
        /// </summary>
        public ICommand CommandWriting { get; private set; }

        /// <summary>
        /// Gets команда проверки связи.
        /// </summary>
        public ICommand CommandCheckConnection { get; private set; }

        /// <summary>
        /// Gets команда информации о программе.
        /// </summary>
        public ICommand CommandAbout { get; private set; }

        /// <summary>
        /// Gets команда настройки коммуникационного порта.
        /// </summary>
        public ICommand CommandPortSetting { get; private set; }

        /// <summary>
        /// Gets команда информации о параметрах устройства.
        /// </summary>
        public ICommand CommandParametersInfo { get; private set; }

        /// <summary>
        /// Gets все параметры.
        /// </summary>
        public IEnumerable<Parameter> AllParameters
        {
            get
            {
                // Computed once; every later call returns the same sequence object, so the toolbar
                // buttons and any other user share it.
                if (this.allParameters == null)
                {
                    this.allParameters = this.ParameterList.GetAllParameters();
                }

                return this.allParameters;
            }
        }

        /// <summary>
        /// Признак модифицированного документа.
        /// </summary>
        internal bool IsModified
        {
            get
            {
                return this.isModified;
            }

            set
            {
                // The early return avoids a title change notification when the flag keeps its
                // value.
                if (this.isModified == value)
                {
                    return;
                }

                this.isModified = value;
                // TitleWindow depends on this flag through its "*" suffix, so the title binding is
                // refreshed here.
                this.OnPropertyChanged(() => this.TitleWindow);
            }
        }

        /// <summary>
        /// Gets or sets признак нового, еще не сохраненного, документа.
        /// </summary>
        private bool IsNewDocument { get; set; }
        #endregion

        #region Navigation
        /// <summary>
        /// Gets кнопки панели быстрого доступа.
        /// </summary>
        public ObservableCollection<ItemToolbar> ToolbarButtons
        {
            get
            {
                // Built lazily because it uses the commands created in the constructor. The read
                // and write buttons receive AllParameters, so the toolbar acts on every parameter.
                if (this.toolbarButtons == null)
                {
                    this.toolbarButtons = new ObservableCollection<ItemToolbar>(new ItemToolbar[]
                                             {
                                                 new ToolbarButtonEx("../Resources/newFileSmall.png", "../Resources/newFile.png", "Новый", "Создать новый документ", this.CommandNew),                                
                                                 new ToolbarButtonEx("../Resources/openFileSmall.png", "../Resources/openFileLarge.png", "Открыть", "Открыть существующий документ", this.CommandOpen),
                                                 new ToolbarButtonEx("../Resources/save.png", "../Resources/saveLarge.png", "Сохранить", "Сохранить текущие изменения в документе", this.CommandSave),                                                                                               
                                                 new SeparatorEx(),
                                                 new ToolbarButtonEx("../Resources/readingSmall.png", "../Resources/reading.png", "Считать", "Считать все параметры из прибора", this.CommandReading, this.AllParameters),
                                                 new ToolbarButtonEx("../Resources/writingSmall.png", "../Resources/writing.png", "Записать", "Записать все параметры в прибор", this.CommandWriting, this.AllParameters),
                                 });
                }

                return this.toolbarButtons;
            }
        }

        /// <summary>
        /// Gets список TreeViewItem.
        /// </summary>
        public ObservableCollection<TreeViewItemEx> TreeViewItems
        {
            get
            {
                if (this.treeViewItems == null)
                {
                    // Each of the three pages shows one subset of ParameterList: net, worker or
                    // variable parameters. The same subset goes to the matching tree item.
                    PageParameterList pageNet = new PageParameterList();
                    IEnumerable<Parameter> plNet = this.ParameterList.GetNetParameters();
                    pageNet.ViewModel.ShowParameterList(plNet, true);
                    PageParameterList pageWorker = new PageParameterList();
                    IEnumerable<Parameter> plWorker = this.ParameterList.GetWorkerParameters();
                    pageWorker.ViewModel.ShowParameterList(plWorker, true);
                    PageParameterList pageVariable = new PageParameterList();
                    IEnumerable<Parameter> plVariable = this.ParameterList.GetVariableParameters();
                    pageVariable.ViewModel.ShowParameterList(plVariable, true);
                    this.treeViewItems = new ObservableCollection<TreeViewItemEx>(new TreeViewItemEx[]
                                             {
                                                new TreeViewItemEx(Properties.Resources.TitleNetPage, pageNet, Properties.Resources.DescriptionNetPage, @"../Resources/port32.png", "сетевые параметры", plNet),
                                                new TreeViewItemEx(Properties.Resources.TitleWorkerPage, pageWorker, Properties.Resources.DescriptionWorkerPage, @"../Resources/edit.png", "основные параметры", plWorker),
                                                new TreeViewItemEx(Properties.Resources.TitleVariablePage, pageVariable, Properties.Resources.DescriptionVariablePage, @"../Resources/indicator.png", "параметры переменной", plVariable) 
                                             });

                    // Tree items reuse the window's Reading and Writing commands, so a read from a
                    // page runs through OnReadingParameters exactly as one from the toolbar does.
                    foreach (TreeViewItemEx treeViewItem in this.treeViewItems)
                    {
                        treeViewItem.CommandRead = this.CommandReading;
                        treeViewItem.CommandWrite = this.CommandWriting;
                    }
                }

                return this.treeViewItems;
            }
        }
        #endregion

        #region Dialogs

        /// <summary>
        /// Переносит измененные настройки порта в параметры записи и записывает их в прибор.
        /// </summary>
        /// <param name="sender">Источник события.</param>
        /// <param name="e">Event arguments.</param>
        private void OnAplyWrited(object sender, EventArgs e)
        {
            // The body is queued on the application dispatcher. The parameter copy and the write
            // it may start therefore run on the UI thread, after this handler has returned.
            Application.Current.Dispatcher.BeginInvoke(new Forms.MethodInvoker(() =>
            {
                // Each row pairs a parameter with its underscore-prefixed counterpart; column 0 is
                // copied into column 1. bPS and PrtY number their members otherwise than _bps and
                // _prty, so an enum value is carried over by member name where the types differ.
                Parameter[,] copyParameters =
                    {
                        { this.ParameterList["bps"],  this.ParameterList["_bps"] },
                        { this.ParameterList["Len"],  this.ParameterList["_Len"] },
                        { this.ParameterList["PrtY"], this.ParameterList["_PrtY"] },
                        { this.ParameterList["Sbit"], this.ParameterList["_Sbit"] },
                        { this.ParameterList["Addr"], this.ParameterList["_Addr"] }
                    };

                bool isWriteParameter = false;
                for (int i = 0; i < copyParameters.GetLength(0); i++)
                {
                    string value = copyParameters[i, 0].Value;
                    // portType is the type of the target, underscore-prefixed parameter of the
                    // row.
                    Type portType = copyParameters[i, 1].TypeParameter;
                    if (copyParameters[i, 0].TypeParameter != portType && portType.IsEnum && !string.IsNullOrEmpty(value))
                    {
                        // Worked example: the source type has member X with value 2 and the target
                        // type has X with value 0. The string "2" is turned into the name X, then
                        // formatted with "d" as the decimal string "0". An empty value skips this
                        // step and is copied as it stands.
                        string name = Enum.GetName(copyParameters[i, 0].TypeParameter, Int32.Parse(value));
                        value = Enum.Format(portType, Enum.Parse(portType, name), "d");
                    }

                    // Rows are compared ordinally after conversion. A row whose target already
                    // holds the same text is left alone and does not count as a change.
                    if (!string.Equals(value, copyParameters[i, 1].Value, StringComparison.Ordinal))
                    {
                        copyParameters[i, 1].Value = value;
                        isWriteParameter = true;
                    }
                }

                if (isWriteParameter)
                {
                    // The whole port setting group is written once through PortSettingViewModel,
                    // even when only one row changed. When nothing differed, no write takes place.
                    PortSettingViewModel.SetParametersToDevice(this, new List<Parameter>(this.ParameterList.GetPortSettingParameters()));
                }
            }));
        }
        #endregion

        /// <summary>
        /// Gets or sets признак авто закрытия окон отображения статуса записи / чтения.
        /// </summary>
        public bool IsAutoClose { get; set; }

        /// <summary>
        /// Gets текущий открытый документ.
        /// </summary>
        public Device Device { get; private set; }

        /// <summary>
        /// Gets параметры.
        /// </summary>
        internal Parameters ParameterList 
        { 
            get 
            { 
                return this.parameterList; 
            } 
        }

        /// <summary>
        /// Gets or sets текст сообщения о версии программного обеспечения.
        /// </summary>
        public string StatusVer 
        { 
            get
            {
                return this.statusVer;
            }

            set
            {
                if (string.Equals(this.statusVer, value, StringComparison.CurrentCulture))
                {
                    return;
                }

                this.statusVer = value;
                this.OnPropertyChanged(() => this.StatusVer);
            }
        }

        /// <summary>
        /// Gets or sets текст сообщения о устройстве.
        /// </summary>
        public string StatusDev 
        { 
            get
            {
                return this.statusDev;
            }

            set
            {
                if (string.Equals(this.statusDev, value, StringComparison.CurrentCulture))
                {
                    return;
                }

                this.statusDev = value;
                this.OnPropertyChanged(() => this.StatusDev);
            }
        }

        /// <summary>
        /// Gets or sets текст сообщения об ошибках коммуникации.
        /// </summary>
        public string StatusMessage 
        { 
            get
            {
                return this.statusMessage;
            }

            set
            {
                // Skips the notification when the text is equal under current-culture comparison.
                if (string.Equals(this.statusMessage, value, StringComparison.CurrentCulture))
                {
                    return;
                }

                this.statusMessage = value;
                this.OnPropertyChanged(() => this.StatusMessage);
            }
        }

        /// <summary>
        /// Производит подготовку нового документа для работы с параметрами.
        /// </summary>
        private void OnNewDocument()
        {
            // A false result means the user cancelled either the prompt or the save dialog. The
            // current values then stay untouched.
            if (!this.CheckIsModifiedAndSave(true))
            {
                return;
            }

            // Clears the value and both error fields of every parameter, so the pages show an
            // empty configuration.
            foreach (Parameter parameter in this.ParameterList.GetAllParameters())
            {
                parameter.Value = null;
                parameter.Error = null;
                parameter.ErrorUser = null;
            }

            // The new document has no file, so the next Save asks for a name through the Save As
            // path.
            this.IsModified = false;
            this.IsNewDocument = true;
            this.FileDocument = null;
            this.UpdateTitleWindow();
        }

        /// <summary>
        /// Производит выбор для открытия файла и загрузку его в качестве текущего документа для работы с параметрами.
        /// </summary>
        private void OnOpenDocument()
        {
            if (!this.CheckIsModifiedAndSave(true))
            {
                return;
            }

            var openFileDialog = new Forms.OpenFileDialog();
            // FilterIndex is 1-based, so 1 selects the *.smi2 filter. RestoreDirectory puts the
            // process current directory back after the dialog closes.
            openFileDialog.Filter =
                "Файлы конфигураций (*.smi2)|*.smi2|Все файлы (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Title = "Выберите файл конфигурации...";
            if (openFileDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                using (FileStream stream = File.OpenRead(openFileDialog.FileName))
                {
                    // Loaded parameters are matched to the live ones by Name. Only those whose
                    // DestinationType is not Other take the loaded value and errors; the rest keep
                    // their current state.
                    var loadParameters = Parameters.LoadBinaryData(stream);
                    foreach (Parameter loadParameter in loadParameters)
                    {
                        Parameter parameter = this.ParameterList[loadParameter.Name];
                        if (parameter.DestinationType != TypeToDestination.Other)
                        {
                            parameter.Value = loadParameter.Value;
                            parameter.Error = loadParameter.Error;
                            parameter.ErrorUser = loadParameter.ErrorUser;
                        }
                    }
                }

                // Document state changes only after the whole file has been read. A cancelled
                // dialog changes nothing.
                this.FileDocument = openFileDialog.FileName;
                this.IsModified = false;
                this.IsNewDocument = false;
                this.UpdateTitleWindow();
            }
        }

        /// <summary>
        /// Also serves as the CanExecute of Save and Save As.
        /// </summary>
        private bool CanSaveDocument()
        {
            return this.IsModified;
        }

        private void OnSaveDocument()
        {
            // A document never saved has IsNewDocument true, so Save acts like Save As and asks
            // for a file name.
            this.SaveDocument(this.IsNewDocument);
        }

        private void OnSaveAsDocument()
        {
            this.SaveDocument(true);
        }

        /// <summary>
        /// Сохранение активного документа при его изменении.
        /// </summary>
        /// <param name="canceled">Признак отображения кнопки "Отмена".</param>
        /// <returns>Результат сохранения.</returns>
        internal bool CheckIsModifiedAndSave(bool canceled)
        {
            // Cases: when not modified, it returns true with no prompt. Yes returns the result of
            // the save. No clears IsModified and returns true. Cancel returns false. With canceled
            // set to false, the prompt offers only Yes and No.
            if (!this.IsModified)
            {
                return true;
            }

            MessageBoxResult result = MessageBoxEx.Show(Properties.Resources.QuestionSaveChanges, 
                                      Properties.Resources.AppTitle, 
                                      canceled ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo, 
                                      MessageBoxImage.Asterisk);

            if (result == MessageBoxResult.Yes)
            {
                return this.SaveDocument(this.IsNewDocument);
            }

            // After the answer No, the flag is cleared so that later checks in the same action do
            // not ask again.
            if (result != MessageBoxResult.Cancel)
            {
                this.IsModified = false;
            }

            return result != MessageBoxResult.Cancel;
        }

        /// <summary>
        /// Сохранение открытого документа работы с параметрами.
        /// </summary>
        /// <param name="saveAs">Признак сохранения под новым именем.</param>
        /// <returns>Результат сохранения документа.</returns>
        private bool SaveDocument(bool saveAs)
        {
            if (saveAs)
            {
                // A cancelled dialog returns false before FileDocument changes, so the previous
                // file name is kept.
                var saveFileDialog = new Forms.SaveFileDialog();
                saveFileDialog.FileName = "Безымянный";
                saveFileDialog.Filter =
                    Properties.Resources.FilterConfigurationFiles + " (*.smi2)|*.smi2";
                saveFileDialog.Title = Properties.Resources.TitleSaveConfigurationAs;

                saveFileDialog.FilterIndex = 1;
                Forms.DialogResult result = saveFileDialog.ShowDialog();
                if (result != Forms.DialogResult.OK)
                {
                    return false;
                }

                this.FileDocument = saveFileDialog.FileName;
            }
            else
            {
                // A plain save of an unmodified document writes nothing and still reports success.
                if (!this.IsModified)
                {
                    return true;
                }
            }

            // File.Create replaces an existing file. All parameters are written in the binary form
            // that OnOpenDocument reads back with Parameters.LoadBinaryData.
            using (FileStream stream = File.Create(this.FileDocument))
            {
                Parameters.SaveAsBinaryData(stream, new List<Parameter>(this.ParameterList.GetAllParameters()));
            }

            this.IsModified = false;
            this.IsNewDocument = false;
            this.UpdateTitleWindow();
            return true;
        }

        /// <summary>
        /// Вызывает окно настройки коммуникационного порта.
        /// </summary>
        private void OnPortSetting()
        {
            // Modal dialog owned by the main window; this command returns only after the dialog
            // closes.
            var portWindow = new PortSettingWindow();
            portWindow.Owner = Application.Current.MainWindow;
            portWindow.ShowDialog();
        }

        /// <summary>
        /// Обновление заголовка окна.
        /// </summary>
        private void UpdateTitleWindow()
        {
            this.OnPropertyChanged(() => this.TitleWindow);
        }

        /// <summary>
        /// Чтение настройки из реестра.
        /// </summary>
        private void LoadSettingFromRegistry()
        {
            // Registry.GetValue takes a full key name, so the hive name from
            // Registry.CurrentUser.Name is joined with the relative key path.
            string registryPath = Path.Combine(Registry.CurrentUser.Name, @"Software\Jalmenex\Configurator SMI2");
            // The default FalseString is returned when the value is missing. GetValue returns null
            // when the key itself is missing, and "as" turns a non-string value into null, so
            // IsAutoClose stays false in all these cases.
            var strAutoClose = Registry.GetValue(registryPath, "IsAutoClose", bool.FalseString) as string;
            // The comparison ignores case, so both "true" and "TRUE" turn auto-close on.
            if (string.Equals(strAutoClose, bool.TrueString, StringComparison.OrdinalIgnoreCase))
            {
                this.IsAutoClose = true;
            }
        }

        private void GenerateParametersInfo()
        {
            // Shown modeless with Show, so the main window stays usable while this window is open.
            var parametersInfoWindow = new ParametersInfoWindow();
            parametersInfoWindow.Owner = Application.Current.MainWindow;
            parametersInfoWindow.Show();
        }

        /// <summary>
        /// Производит очередь асинхронных обменов для проверки соединения с прибором.
        /// </summary>
        private void OnCheckConnection()
        {
            // checkInc sets this flag on the UI thread. Transaction dispatches that handler with
            // Dispatcher.Invoke, which waits, so the flag is already set when the callback reads
            // it.
            bool isError = false;
            ReadWriteOperation method = (IEnumerable<Parameter> parameters) =>
            {
                // Reads only. A failed read leaves its Error text on the parameter; it is not
                // reported as it happens, but it shows up in the summary.
                foreach (Parameter parameter in parameters)
                {
                    this.Device.ReadParameter(parameter);                }
            };

            // Copied into a list so that the worker and the summary go over the same parameters in
            // the same order.
            var checkedParameters = new List<Parameter>(this.ParameterList.GetCommonParameters());
            var action = new Forms.MethodInvoker(() =>
            {
                this.Transaction(method, checkedParameters);
            });

            // This handler is reached only from Transaction's catch. It therefore runs when the
            // exchange throws, shows the exception text and marks the check as failed so that no
            // summary follows.
            StateAsyncOperation checkInc = (bool isIncrement, string img, string title, string description) =>
            {
                MessageBoxEx.Show(title, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                isError = true;
            };
            // Must be set before BeginInvoke starts the worker, because Transaction reads the
            // field when an exception occurs.
            this.progressInc = checkInc;

            // Runs on a thread-pool thread after Transaction has returned; EndInvoke completes the
            // asynchronous call.
            AsyncCallback asyncCallback = (IAsyncResult ar) =>
            {
                action.EndInvoke(ar);
                ar.AsyncWaitHandle.Close();

                // Cleared so that later callbacks do not use this operation's handler; a read or
                // write started meanwhile keeps its own.
                System.Threading.Interlocked.CompareExchange(ref this.progressInc, null, checkInc);

                if (isError)
                {
                    return;
                }

                // Worked example: a FullName of 12 characters is padded with 18 spaces to 30. A
                // space and then the value follow, or the Error text when the value is empty,
                // giving one line per parameter.
                var message = new StringBuilder();
                foreach (Parameter parameter in checkedParameters)
                {
                    message.AppendFormat(
                        "{0} {1}{2}", 
                        parameter.FullName.PadRight(30), 
                        string.IsNullOrEmpty(parameter.Value) ? parameter.Error : parameter.Value, 
                        Environment.NewLine);
                }

                // Status properties and the message box belong to the UI thread, so this part is
                // dispatched there.
                var dispatcherAction = new Forms.MethodInvoker(() =>
                {
                    // An empty dev or ver value falls back to the NotDefine resource text.
                    string text = this.ParameterList["dev"].Value;
                    this.StatusDev = string.IsNullOrEmpty(text) ? Properties.Resources.NotDefine : text;

                    text = this.ParameterList["ver"].Value;
                    this.StatusVer = string.IsNullOrEmpty(text) ? Properties.Resources.NotDefine : text;

                    MessageBoxEx.Show(message.ToString(), Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                });

                Application.Current.Dispatcher.BeginInvoke(dispatcherAction);
            };

            // The worker runs on a thread-pool thread. This method returns at once, and the UI
            // keeps running while the check goes on.
            action.BeginInvoke(asyncCallback, null);
        }

        /// <summary>
        /// Чтение параметров выбранной вкладки.
        /// </summary>
        /// <param name="param">Список параметров для чтения.</param>
        private void OnReadingParameters(object param)
        {
            // Parameters marked write-only are skipped when reading. The Where sequence is lazy
            // and is materialised by AsyncOperationIO.
            IEnumerable<Parameter> parameters = ((IEnumerable<Parameter>)param).Where(item => !item.IsWriteOnly);
            ReadWriteOperation method = (IEnumerable<Parameter> processingParameters) =>
            {
                int diagnostic = 0;
                foreach (Parameter parameter in processingParameters)
                {
                    if (this.Device.ReadParameter(parameter))
                    {
                        // The handler and its four arguments are passed to the dispatcher. The
                        // field is read on the worker thread at each call, so every row goes to
                        // the handler of the current exchange.
                        Application.Current.Dispatcher.BeginInvoke(
                            this.progressInc,
                            true,
                            "../Resources/Ok.png",
                            string.Format("Чтение параметра {0}: значение = {1}", parameter.Name, Parameter.ValueToDisplay(parameter)),
                            null);
                        continue;
                    }

                    Application.Current.Dispatcher.BeginInvoke(
                        this.progressInc,
                        true,
                        Properties.Resources.ImageExclamation,
                        "Ошибка чтения параметра " + parameter.Name,
                        parameter.Error);
                    // Only the error that equals ErrorNoAnswer counts toward the stop condition; other
                    // errors just log and continue.
                    if (!string.Equals(parameter.Error, Properties.Resources.ErrorNoAnswer, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    // Worked example: ErrorNoAnswer on the 2nd, 5th and 9th parameters stops the
                    // loop at the 9th. Successes in between do not reset the count.
                    diagnostic++;
                    if (diagnostic < 3)
                    {
                        continue;
                    }

                    // The flag false adds this closing row without moving the progress bar.
                    Application.Current.Dispatcher.BeginInvoke(
                        this.progressInc, 
                        false, 
                        Properties.Resources.ImageError, 
                        "Проверьте правильность подключения прибора!",
                        null);
                    break;
                }
            };

            this.AsyncOperationIO(method, parameters, "Считывание параметров...", null);
        }

        /// <summary>
        /// Запись параметров выбранной вкладки.
        /// </summary>
        /// <param name="param">Список параметров.</param>
        private void OnWritingParameters(object param)
        {
            // Parameters marked read-only are skipped when writing.
            IEnumerable<Parameter> parameters = ((IEnumerable<Parameter>)param).Where(item => !item.IsReadOnly);
            ReadWriteOperation method = (IEnumerable<Parameter> processingParameters) =>
            {
                int diagnostic = 0;
                foreach (Parameter parameter in processingParameters)
                {
                    // On success the row shows the value as Parameter.ValueToDisplay formats it
                    // once the write has finished.
                    if (this.Device.WriteParameter(parameter))
                    {
                        Application.Current.Dispatcher.BeginInvoke(
                            this.progressInc,
                            true,
                            "../Resources/Ok.png",
                            string.Format("Запись параметра {0}: новое значение = {1}", parameter.Name, Parameter.ValueToDisplay(parameter)),
                            null);
                        continue;
                    }

                    Application.Current.Dispatcher.BeginInvoke(
                        this.progressInc, 
                        true, 
                        Properties.Resources.ImageExclamation,
                        "Ошибка записи параметра " + parameter.Name,
                        parameter.Error);
                    if (!string.Equals(parameter.Error, Properties.Resources.ErrorNoAnswer, StringComparison.Ordinal))
                    {
                        continue;
                    }

                    diagnostic++;
                    // As in reading, three ErrorNoAnswer errors in the batch end the write early.
                    if (diagnostic < 3)
                    {
                        continue;
                    }

                    Application.Current.Dispatcher.BeginInvoke(
                        this.progressInc,
                        false,
                        Properties.Resources.ImageError,
                        "Проверьте правильность подключения прибора!",
                        null);
                    break;
                }
            };

            this.AsyncOperationIO(method, parameters, "Запись параметров...", null);
        }

        /// <summary>
        /// Установка очереди асинхронных обменов, их запуск, ожидание выполнения и отображение статуса
        /// завершения.
        /// </summary>
        /// <param name="method">Метод для выполнения обмена за одним циклом.</param>
        /// <param name="parameters">Список параметров для обработки.</param>
        /// <param name="text">Текст сопровождения процесса выполнения.</param>
        /// <param name="image">Образ сопровождения процесса выполнения.</param>
        private void AsyncOperationIO(ReadWriteOperation method, IEnumerable<Parameter> parameters, string text, string image)
        {
            // The dialog is owned by the main window. Its progress maximum equals the number of
            // parameters left after filtering, and each dispatched row with the increment flag
            // adds one to the progress.
            var dlg = new ProgressWindow(Application.Current.MainWindow);
            // Materialises the lazy sequence once, so the count and the worker see the same items.
            List<Parameter> processingParameters = new List<Parameter>(parameters);

            dlg.ViewModel.MaximumProgress = processingParameters.Count;
            dlg.ViewModel.TextState = text;            
            dlg.ViewModel.ImageState = image;
            var action = new Forms.MethodInvoker(() =>
            {
                this.Transaction(method, processingParameters);
            });

            // Runs on a pool thread after the batch. It clears progressInc, sets the final text,
            // then waits 4 seconds on that thread before closing the dialog when IsAutoClose is
            // on. Otherwise the user closes the dialog.
            AsyncCallback asyncCallback = delegate(IAsyncResult ar)
            {
                action.EndInvoke(ar);
                ar.AsyncWaitHandle.Close();

                this.progressInc = null;
                var completeAction = new Forms.MethodInvoker(() =>
                {
                    dlg.ViewModel.TextState = "Операция завершена.";
                });
                // Invoke waits until the text has been set on the UI thread, so the 4-second pause
                // starts after the user can already see it.
                Application.Current.Dispatcher.Invoke(completeAction);

                System.Threading.Thread.Sleep(4000);
                if (this.IsAutoClose)
                {
                    var closeAction = new Forms.MethodInvoker(() =>
                    {
                        dlg.Close();
                    });
                    Application.Current.Dispatcher.BeginInvoke(closeAction);
                }
            };

            // Assigned before BeginInvoke, so the first row the worker dispatches already has a
            // handler. The handler runs on the UI thread and updates the dialog's rows and
            // progress.
            this.progressInc = (bool isIncrement, string img, string title, string description) =>
            {
                if (isIncrement)
                {
                    dlg.ViewModel.ValueProgress += 1;
                }

                dlg.ViewModel.AddRow(img, title, description);
            };

            // dlg is passed as the state object of the asynchronous call.
            action.BeginInvoke(asyncCallback, dlg);
            // ShowDialog blocks this handler but runs a nested dispatcher loop, so rows dispatched
            // by the worker are processed while the dialog is open. The command returns when the
            // dialog closes.
            dlg.ShowDialog();
        }

        /// <summary>
        /// Выполняет пакет транзакций в синхронном режиме.
        /// </summary>
        /// <param name="method">Метод, выполняющий требуемый набор транзакций.</param>
        /// <param name="parameters">Коллекция параметров для выполнения транзакции.</param>
        private void Transaction(ReadWriteOperation method, IEnumerable<Parameter> parameters)
        {
            // Serialises batches: a second exchange waits here on its own pool thread until the
            // first has closed the port.
            lock (this.lockObject)
            {
                try
                {
                    try
                    {
                        // The port is opened and closed for each batch, and the finally block
                        // closes it even when OpenPort or the batch throws.
                        this.Device.OpenPort();
                        method(parameters);
                    }
                    finally
                    {
                        this.Device.ClosePort();
                    }
                }
                catch (Exception exception)
                {
                    // Every failure of the exchange is shown here: an exception that reached
                    // EndInvoke in the callback on a pool thread would end the program.
                    if (this.progressInc != null)
                    {
                        // Invoke blocks the worker until the handler has run on the UI thread.
                        // When no handler is set, the exception is not shown.
                        Application.Current.Dispatcher.Invoke(
                            this.progressInc,
                            false,
                            "../Resources/exclamation.png",
                            exception.Message,
                            null);
                    }
                }
            }
        }

        /// <summary>
        /// Освобождает ресурсы, занятые текущим экземпляром <see cref="MainWindowViewModel"/>.
        /// </summary>
        /// <param name="disposing">Если равно <c>true</c>, то ресурсы будут освобождены.</param>
        protected override void Dispose(bool disposing)
        {
            // Releases the hidden dev and ver view models, then the view model of each page
            // reached through an item's Tag when that Tag is a PageParameterList, then the Device.
            // The base class disposes after that.
            if (disposing)
            {
                foreach (ParameterViewModel parameter in this.hiddenParameters)
                {
                    parameter.Dispose();
                }

                foreach (TreeViewItemEx item in this.TreeViewItems)
                {
                    PageParameterList page = item.Tag as PageParameterList;
                    if (page != null)
                    {
                        page.ViewModel.Dispose();
                    }
                }

                this.Device.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
