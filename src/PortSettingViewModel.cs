/*
 * Backs the port settings window. The constructor copies the device's current serial settings into
 * the shared parameter list and exposes the port-setting parameters for editing. OK applies them
 * to the device and stores them in the registry, closing the window only on success; Cancel just
 * requests close.
 */
namespace WpfApplication2 {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.IO.Ports;
    using System.Windows;

    using Microsoft.Win32;

    internal class PortSettingViewModel : BaseViewModel {

        #region Commands
        //------------------------------------------------------
        //
        //  Commands
        //
        //------------------------------------------------------
        public System.Windows.Input.ICommand CommandOk { get; private set; }
        public System.Windows.Input.ICommand CommandCancel { get; private set; }
        #endregion

        #region Properties
        //------------------------------------------------------
        //
        //  Properties
        //
        //------------------------------------------------------
        public List<Parameter> Parameters { get; private set; }
        #endregion

        public PortSettingViewModel() {
            MainWindow view = Application.Current.MainWindow as MainWindow;
            MainWindowViewModel viewModel = view.ViewModel;

            CommandOk = new BaseCommand(param => OnOk(viewModel));
            CommandCancel = new BaseCommand(param => OnRequestClose());

            viewModel.ParameterList["_port"].Value = viewModel.Device.PortName;
            viewModel.ParameterList["_bps"].Value = viewModel.Device.BaudRate.ToString();
            viewModel.ParameterList["_len"].Value = viewModel.Device.DataBits.ToString();
            // Parity and stop bits are stored as their numeric values, e.g. Parity.Even gives "2"
            // and StopBits.One gives "1".
            viewModel.ParameterList["_prty"].Value = Enum.Format(typeof(Parity), viewModel.Device.Parity, "d");
            viewModel.ParameterList["_sbit"].Value = Enum.Format(typeof(StopBits), viewModel.Device.StopBits, "d");
            viewModel.ParameterList["_addr"].Value = viewModel.Device.AddressDevice.ToString();

            // Taken after the values above are set, so the edited list holds the same Parameter
            // objects the device settings were copied into.
            Parameters = new List<Parameter>(viewModel.ParameterList.GetPortSettingParameters());
        }

        private void OnOk(MainWindowViewModel mainViewModel) {
            if (SetParametersToDevice(mainViewModel, Parameters)) {
                OnRequestClose();
            }
        }

        internal static bool SetParametersToDevice(MainWindowViewModel mainViewModel, IList parameters) {
            try {
                // The device reads the whole parameter list, not the list argument; if this
                // throws, nothing is saved.
                mainViewModel.Device.SetPortSetting(mainViewModel.ParameterList);

                using (MemoryStream ms = new MemoryStream()) {
                    WpfApplication2.Parameters.SaveAsBinaryData(ms, parameters);
                    // Stored as a binary value under the current user's hive; an ArgumentException
                    // from here is reported after the device has already been changed.
                    Registry.SetValue(Path.Combine(Registry.CurrentUser.Name, @"Software\Jalmenex\Configurator SMI2"), "PortSetting", ms.ToArray(), RegistryValueKind.Binary);
                }

                return true;
            } catch (ArgumentException ex) {
                MessageBoxEx.Show(ex.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            } catch (OverflowException ex) {
                MessageBoxEx.Show(ex.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            } catch (FormatException ex) {
                MessageBoxEx.Show(ex.Message, Properties.Resources.AppTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // Reached after an error message, so OnOk leaves the window open; exception types
            // other than the three caught propagate.
            return false;
        }
    }
}
