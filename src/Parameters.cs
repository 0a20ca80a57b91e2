/*
 * Holds the parameter table in a dictionary keyed by upper-cased name, filled at construction from
 * parameters.xml next to the executable. The indexer gives case-insensitive lookup. The Get...
 * methods return lazily evaluated views filtered by each parameter's DestinationType flags,
 * several of them ending with the Aply entry. Lists of parameters are written and read as XML,
 * either to a file or to any stream supplied by the caller.
 */
namespace WpfApplication2 {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using WpfApplication2.Properties;

    public sealed class Parameters {
        public Parameter this[String name] {
            get {
                Parameter parameter;
                // The name is upper-cased to match the keys, so "_port" and "_PORT" reach the same
                // entry; an unknown name throws ArgumentNullException carrying the message text
                // instead of returning null.
                if (!parameters.TryGetValue(name.ToUpper(), out parameter))
                    throw new ArgumentNullException(String.Format(@"Параметр с именем {0} не найден в таблице параметров!", name));
                return parameter;
            }
        }

        #region Private field
        //--------------------------------------------------------------------------
        //
        //  Private field
        //
        //--------------------------------------------------------------------------
        private Dictionary<String, Parameter> parameters = new Dictionary<String, Parameter>();
        #endregion

        public Parameters() {
            // Load failures are reported to the user inside LoadParameters and the false result is
            // ignored, so the object is still built, with an empty table when the file cannot be
            // read.
            LoadParameters();
        }

        /// <summary>
        /// Инициализирует список параметров, загружает таблицу параметров.
        /// </summary>
        /// <returns>Словарь параметров.</returns>
        private Dictionary<String, Parameter> Initialize() {
            parameters = new Dictionary<String, Parameter>();
            parameters["DEV"] = new Parameter("dev", typeof(String), "Имя прибора", "Уникальное имя прибора.", TypeToDestination.Worker);
            parameters["VER"] = new Parameter("ver", typeof(String), "Версия прибора", null, TypeToDestination.Worker);
            parameters["BPS"] = new Parameter("bPS", typeof(TypeChar8), "Версия прибора", null, TypeToDestination.Network | TypeToDestination.Variable);
            return parameters;
        }

        public void SaveParameters() {
            try {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Parameter>));
                var list = new List<Parameter>(parameters.Select(param => param.Value));

                // Writes every current parameter, in dictionary order, to _parameters.xml in the
                // executable's folder; any failure is only traced, so the caller never sees an
                // exception.
                using (Stream st = File.Create(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "_parameters.xml"))) {
                    serializer.Serialize(st, list);
                }
            } catch (Exception ex) {
                Trace.WriteLine(ex.Message);
            }
        }
        
        internal Boolean LoadParameters() {
            try {
                var serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Parameter>));

                using (Stream st = File.OpenRead(Path.Combine(Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "parameters.xml"))) {
                    // The whole file is deserialized before any entry is stored, so a malformed
                    // file leaves the table untouched.
                    var list = (List<Parameter>)serializer.Deserialize(st);

                    foreach (Parameter param in list) {
                        // Keys are upper-cased; if two entries differ only in case, the later one
                        // replaces the earlier.
                        parameters[param.Name.ToUpper()] = param;
                    }
                }

                return true;
            } catch (System.UnauthorizedAccessException ex) {
                MessageBoxEx.Show(ex.Message, Properties.Resources.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            } catch (System.IO.IOException ex) {
                MessageBoxEx.Show(ex.Message, Properties.Resources.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            } catch (ArgumentException ex) {
                MessageBoxEx.Show(ex.Message, Properties.Resources.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            } catch (InvalidOperationException ex) {
                // XmlSerializer reports malformed XML as InvalidOperationException; a missing file
                // arrives as an IOException subtype. Other exception types are not caught here.
                MessageBoxEx.Show(ex.Message, Properties.Resources.AppTitle, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            return false;
        }

        internal static void SaveAsBinaryData(Stream stream, IList parameters) {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Parameter>));
            // Cast throws InvalidCastException if any element is not a Parameter; the caller owns
            // the stream and its position.
            serializer.Serialize(stream, new List<Parameter>(parameters.Cast<Parameter>()));
        }

        internal static IList LoadBinaryData(Stream stream) {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(List<Parameter>));
            try {
                return (IList)serializer.Deserialize(stream);
            } catch (InvalidOperationException ex) {
                // Re-throws XML format errors as SerializationException, keeping the original as
                // the inner exception, so callers need to catch only that type for bad data.
                throw new System.Runtime.Serialization.SerializationException(ex.Message, ex);
            }
        }

        internal IEnumerable<Parameter> GetAllParameters() {
            foreach (Parameter item in parameters.Values) {
                // Excludes any parameter with the PortSetting bit set, even when combined with
                // other bits.
                if ((item.DestinationType & TypeToDestination.PortSetting) != TypeToDestination.PortSetting) {
                    yield return item;
                }
            }
        }

        internal IEnumerable<Parameter> GetWorkerParameters() {
            foreach (Parameter item in parameters.Values) {
                if ((item.DestinationType & TypeToDestination.Worker) == TypeToDestination.Worker) {
                    yield return item;
                }
            }
            // Looked up only when enumeration reaches the end; if no APLY entry exists, the
            // indexer throws at that point.
            yield return this["Aply"];
        }

        internal IEnumerable<Parameter> GetPortSettingParameters() {
            foreach (Parameter item in parameters.Values) {
                // Exact equality, not a bit test: an item flagged PortSetting together with
                // another bit is returned neither here nor by GetAllParameters.
                if (item.DestinationType == TypeToDestination.PortSetting) {
                    yield return item;
                }
            }
        }

        internal IEnumerable<Parameter> GetNetParameters() {
            foreach (Parameter item in parameters.Values) {
                // Bit test, so an entry flagged Network | Variable is returned both here and by
                // GetVariableParameters.
                if ((item.DestinationType & TypeToDestination.Network) == TypeToDestination.Network) {
                    yield return item;
                }
            }
            yield return this["Aply"];
        }

        internal IEnumerable<Parameter> GetVariableParameters() {
            foreach (Parameter item in parameters.Values) {
                if ((item.DestinationType & TypeToDestination.Variable) == TypeToDestination.Variable) {
                    yield return item;
                }
            }
            yield return this["Aply"];
        }

        internal IEnumerable<Parameter> GetCommonParameters() {
            foreach (Parameter item in parameters.Values) {
                if ((item.DestinationType & TypeToDestination.Common) == TypeToDestination.Common) {
                    yield return item;
                }
            }
        }
    }
}
