namespace WpfApplication2 {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Xml.Serialization;

    /// <summary>
    /// Параметр устройства. Сохраняется в XML (таблица параметров, документы, настройки порта);
    /// тип параметра записывается своим полным именем в атрибут Type.
    /// </summary>
    public class Parameter {
        private string value;
        private string error;
        private string errorUser;

        /// <summary>Возникает при изменении значения параметра.</summary>
        public event EventHandler ValueChanged;

        /// <summary>Возникает при изменении текста ошибки (Error или ErrorUser).</summary>
        public event EventHandler ErrorChanged;

        /// <summary>Имя параметра по протоколу Овен, например "bPS".</summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>Тип значения параметра.</summary>
        [XmlIgnore]
        public Type TypeParameter { get; set; }

        /// <summary>Полное имя типа для XML, например "System.UInt16" или "Enums.BaudRate".</summary>
        [XmlAttribute("Type")]
        public string TypeName {
            get { return TypeParameter == null ? null : TypeParameter.FullName; }
            set { TypeParameter = typeof(Parameter).Assembly.GetType(value) ?? Type.GetType(value); }
        }

        [XmlAttribute]
        public string FullName { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public TypeToDestination DestinationType { get; set; }

        /// <summary>Значение параметра в виде текста; у перечислений - номер члена.</summary>
        [XmlAttribute]
        public string Value {
            get { return value; }
            set {
                if (string.Equals(this.value, value, StringComparison.Ordinal)) return;
                this.value = value;
                Raise(ValueChanged);
            }
        }

        /// <summary>Ошибка обмена с прибором.</summary>
        [XmlAttribute]
        public string Error {
            get { return error; }
            set {
                if (string.Equals(error, value, StringComparison.Ordinal)) return;
                error = value;
                Raise(ErrorChanged);
            }
        }

        /// <summary>Ошибка, выставленная программой (например, адрес вне диапазона протокола).</summary>
        [XmlAttribute]
        public string ErrorUser {
            get { return errorUser; }
            set {
                if (string.Equals(errorUser, value, StringComparison.Ordinal)) return;
                errorUser = value;
                Raise(ErrorChanged);
            }
        }

        [XmlAttribute]
        public string DefaultValue { get; set; }

        [XmlAttribute]
        public string MinValue { get; set; }

        [XmlAttribute]
        public string MaxValue { get; set; }

        [XmlAttribute, DefaultValue(false)]
        public bool IsReadOnly { get; set; }

        [XmlAttribute, DefaultValue(false)]
        public bool IsWriteOnly { get; set; }

        /// <summary>Имя метода ParameterViewModel, вызываемого при изменении значения.</summary>
        [XmlAttribute]
        public string MethodChangedValue { get; set; }

        /// <summary>Признак пересчета диапазона значений в ParameterViewModel.</summary>
        [XmlIgnore]
        public bool IsRecalculateRange { get; set; }

        public bool IsEnums {
            get { return TypeParameter.IsEnum; }
        }

        /// <summary>
        /// Свертка имени по протоколу Овен: каждый символ дает код (цифры 0..9, буквы 10..35,
        /// '-' 36, '_' 37, '/' 38, пробел 39), умноженный на два; точка добавляет единицу к коду
        /// перед ней; имя дополняется пробелами до четырех кодов.
        /// </summary>
        public ushort HashCode {
            get {
                var codes = new List<int>();
                foreach (char c in Name) {
                    if (c == '.') {
                        codes[codes.Count - 1]++;
                        continue;
                    }
                    int code = char.IsDigit(c) ? c - '0'
                        : char.IsLetter(c) ? char.ToUpperInvariant(c) - 'A' + 10
                        : c == '-' ? 36 : c == '_' ? 37 : c == '/' ? 38 : 39;
                    codes.Add(code * 2);
                }
                while (codes.Count < 4) {
                    codes.Add(39 * 2);
                }

                ushort hash = 0;
                for (int i = 0; i < 4; i++) {
                    hash = Device.Crc(hash, (byte)(codes[i] << 1), 7);
                }
                return hash;
            }
        }

        public Parameter() {
        }

        public Parameter(string name, Type type, string fullName, string description, TypeToDestination destination) {
            Name = name;
            TypeParameter = type;
            FullName = fullName;
            Description = description;
            DestinationType = destination;
        }

        /// <summary>
        /// Значения перечисления для выбора из списка, кроме скрытых атрибутом Browsable(false).
        /// </summary>
        public static IEnumerable<ListValue> GetListValues(Parameter parameter) {
            return from field in parameter.TypeParameter.GetFields(BindingFlags.Public | BindingFlags.Static)
                   let browsable = (BrowsableAttribute)Attribute.GetCustomAttribute(field, typeof(BrowsableAttribute))
                   where browsable == null || browsable.Browsable
                   select new ListValue(Enum.Format(parameter.TypeParameter, field.GetValue(null), "d"), GetDescription(field));
        }

        /// <summary>
        /// Текст значения для пользователя: описание члена перечисления или само значение.
        /// </summary>
        public static string ValueToDisplay(Parameter parameter) {
            if (!parameter.IsEnums || string.IsNullOrEmpty(parameter.Value)) {
                return parameter.Value;
            }

            string name = Enum.GetName(parameter.TypeParameter, Enum.Parse(parameter.TypeParameter, parameter.Value));
            return name == null ? parameter.Value : GetDescription(parameter.TypeParameter.GetField(name));
        }

        private static string GetDescription(FieldInfo field) {
            var attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return attribute != null ? attribute.Description : field.Name;
        }

        private void Raise(EventHandler handler) {
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// Элемент списка значений: показывает описание, хранит номер члена перечисления.
    /// </summary>
    public class ListValue {
        public string Value { get; private set; }
        public string Description { get; private set; }

        public ListValue(string value, string description) {
            Value = value;
            Description = description;
        }

        public override string ToString() {
            return Description;
        }
    }
}
