/*
 * Talks to one device over a serial port. A Parameter is turned into a binary packet of address,
 * request flag with data length, name hash, data and CRC. The packet is sent as a text frame, and
 * the reply is decoded, checked and converted back into the parameter's text value. Port settings
 * start as defaults, are replaced from a registry blob when one exists, and can be reloaded from
 * the parameter table through SetPortSetting. OpenPort must be called before ReadParameter or
 * WriteParameter, which share the one open port. Exchange failures are reported through the
 * parameter's Error text rather than exceptions; only opening the port throws.
 */
namespace WpfApplication2 {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Runtime.InteropServices;
    using System.Text;

    using Microsoft.Win32;

    /// <summary>
    /// Обмен с прибором по протоколу Овен через последовательный порт.
    /// Кадр: '#', каждый байт пакета двумя символами ('G' + старшая тетрада, 'G' + младшая), '\r'.
    /// Пакет: адрес; старшие биты адреса (7..5), признак запроса (4) и длина данных (3..0);
    /// свертка имени параметра; данные; CRC - все 16-битные величины старшим байтом вперед.
    /// </summary>
    public class Device : IDisposable {
        /// <summary>Свертка имени "N.err": ответ прибора об ошибке.</summary>
        private const ushort HashError = 0x0233;

        /// <summary>
        /// Code page 1251 is used in both directions for string parameters, so text written by
        /// ToData reads back unchanged through FromData.
        /// </summary>
        private static readonly Encoding Win1251 = Encoding.GetEncoding(1251);
        /// <summary>
        /// Null while closed. OpenPort sets it; ClosePort or a failed open clears it. Exchange uses
        /// it directly, so with no open port a read or write fails on the null field.
        /// </summary>
        private SerialPort port;

        /// <summary>Возникает после успешной записи команды "Aply".</summary>
        public event EventHandler AplyWrited;

        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public int DataBits { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public int AddressDevice { get; set; }

        /// <summary>
        /// Настройки порта по умолчанию заменяются сохраненными в реестре (значение PortSetting),
        /// которые переносятся и в параметры порта общей таблицы.
        /// </summary>
        public Device(Parameters parameters) {
            // These defaults stay in effect when the registry holds no saved settings, because the
            // constructor then returns before SetPortSetting.
            PortName = "COM1";
            BaudRate = 9600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            AddressDevice = 1;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Jalmenex\Configurator SMI2")) {
                // A missing key, and a value that is not a byte array, both lead to the early
                // return below.
                var data = key == null ? null : key.GetValue("PortSetting") as byte[];
                if (data == null) {
                    return;
                }

                using (var stream = new MemoryStream(data)) {
                    // Only the Value of each saved parameter is copied, by name, into the shared
                    // table; the table's types, limits and other attributes are kept.
                    foreach (Parameter saved in Parameters.LoadBinaryData(stream)) {
                        parameters[saved.Name].Value = saved.Value;
                    }
                }
            }

            // Runs only after values were restored, so the properties reflect the registry and not
            // the defaults.
            SetPortSetting(parameters);
        }

        /// <summary>
        /// Переносит настройки порта из параметров _port, _bps, _len, _prty, _sbit и _addr.
        /// </summary>
        internal void SetPortSetting(Parameters parameters) {
            // All six values are parsed from text. A non-numeric rate, length or address raises
            // FormatException from Int32.Parse; parity and stop bits accept either a member name
            // such as "None" or its number.
            PortName = parameters["_port"].Value;
            BaudRate = Int32.Parse(parameters["_bps"].Value);
            DataBits = Int32.Parse(parameters["_len"].Value);
            Parity = (Parity)Enum.Parse(typeof(Parity), parameters["_prty"].Value);
            StopBits = (StopBits)Enum.Parse(typeof(StopBits), parameters["_sbit"].Value);
            AddressDevice = Int32.Parse(parameters["_addr"].Value);
        }

        public static string[] ScanPort() {
            return SerialPort.GetPortNames();
        }

        public void OpenPort() {
            try {
                // The 500 ms timeouts bound each ReadChar and ReadTo in Exchange, where a silent
                // device surfaces as TimeoutException.
                port = new SerialPort(PortName, BaudRate, Parity, DataBits, StopBits) { ReadTimeout = 500, WriteTimeout = 500 };
                port.Open();
            } catch (Exception ex) {
                // Leaves the device closed after a failed open; the original exception is kept as
                // InnerException.
                port = null;
                throw new InvalidOperationException(string.Format("Не удалось открыть порт {0}: {1}", PortName, ex.Message), ex);
            }
        }

        public void ClosePort() {
            // A second call, or Dispose after ClosePort, does nothing once the field is null.
            if (port != null) {
                port.Close();
                port = null;
            }
        }

        public bool ReadParameter(Parameter parameter) {
            byte[] data;
            // A read request carries no data, so the length nibble of the second header byte is
            // zero.
            if (!Exchange(parameter, true, new byte[0], out data)) {
                return false;
            }

            // Exchange has already cleared Error; the reply data is converted according to the
            // parameter's type.
            parameter.Value = FromData(parameter.TypeParameter, data);
            return true;
        }

        public bool WriteParameter(Parameter parameter) {
            byte[] data;
            try {
                // Conversion errors are stored in Error and stop the write before anything is
                // sent. Other exception types are not caught here.
                data = ToData(parameter.TypeParameter, parameter.Value);
            } catch (FormatException ex) {
                parameter.Error = ex.Message;
                return false;
            } catch (OverflowException ex) {
                parameter.Error = ex.Message;
                return false;
            }

            byte[] answer;
            if (!Exchange(parameter, false, data, out answer)) {
                return false;
            }

            // The event fires only after the device accepted the write; the name is matched
            // without regard to case.
            if (string.Equals(parameter.Name, "Aply", StringComparison.OrdinalIgnoreCase) && AplyWrited != null) {
                AplyWrited(this, EventArgs.Empty);
            }
            return true;
        }

        public void Dispose() {
            ClosePort();
        }

        /// <summary>
        /// Шаг CRC протокола Овен над старшими битами байта: steps = 8 для CRC пакета, 7 для свертки имени.
        /// </summary>
        internal static ushort Crc(ushort crc, byte value, int steps) {
            // Each step takes the next bit of value from the top, because value shifts left and is
            // truncated to a byte. It compares that bit with the top CRC bit and, on a mismatch,
            // shifts and XORs in 0x8F57. Example: Crc(0, 0x80, 1) sees 1 XOR 0, so it returns
            // 0x8F57. With 7 steps the lowest bit of value is never used, so the 7 significant
            // bits must sit in bits 7..1, as HashCode arranges with its left shift.
            for (int i = 0; i < steps; i++, value <<= 1) {
                crc = ((value ^ (crc >> 8)) & 0x80) != 0 ? (ushort)((crc << 1) ^ 0x8F57) : (ushort)(crc << 1);
            }
            return crc;
        }

        /// <summary>
        /// Отправляет запрос и разбирает ответ; при неудаче заполняет Error параметра.
        /// </summary>
        private bool Exchange(Parameter parameter, bool read, byte[] data, out byte[] answer) {
            answer = null;
            ushort hash = parameter.HashCode;
            var packet = new List<byte>();
            // Addresses above 255 are split: the high bits go into the first byte and the low
            // three bits into bits 7..5 of the second. Example: 300 gives 0x25 (300 >> 3 = 37) and
            // 0x80 (300 & 7 = 4, shifted by 5), plus 0x10 for a read.
            if (AddressDevice > 255) {
                packet.Add((byte)(AddressDevice >> 3));
                packet.Add((byte)(((AddressDevice & 7) << 5) | (read ? 0x10 : 0) | data.Length));
            } else {
                packet.Add((byte)AddressDevice);
                packet.Add((byte)((read ? 0x10 : 0) | data.Length));
            }
            // The name hash, and after the data the CRC, are stored high byte first.
            packet.Add((byte)(hash >> 8));
            packet.Add((byte)hash);
            packet.AddRange(data);
            // The CRC covers every packet byte that comes before it, header included, a full byte
            // (8 steps) at a time.
            ushort crc = 0;
            foreach (byte b in packet) {
                crc = Crc(crc, b, 8);
            }
            packet.Add((byte)(crc >> 8));
            packet.Add((byte)crc);

            var frame = new StringBuilder("#");
            foreach (byte b in packet) {
                // Each nibble becomes a letter from 'G' to 'V'. Example: byte 0x1A is sent as
                // "HQ".
                frame.Append((char)('G' + (b >> 4))).Append((char)('G' + (b & 0xF)));
            }
            frame.Append('\r');

            string text;
            try {
                // Stale input is dropped so a late reply to an earlier request cannot be taken as
                // the answer to this one.
                port.DiscardInBuffer();
                port.Write(frame.ToString());
                // Anything before the reply's '#' start mark is skipped, such as echo or noise.
                // Each character waits at most the read timeout.
                while (port.ReadChar() != '#') {
                }
                // ReadTo returns the text without the trailing carriage return.
                text = port.ReadTo("\r");
            } catch (TimeoutException) {
                // A timeout in either ReadChar or ReadTo is reported as no answer.
                parameter.Error = Properties.Resources.ErrorNoAnswer;
                return false;
            }

            var bytes = new List<byte>();
            for (int i = 0; i + 1 < text.Length; i += 2) {
                // Reverses the frame encoding pair by pair. An odd trailing character is ignored
                // here and rejected by the length check below.
                bytes.Add((byte)(((text[i] - 'G') << 4) | ((text[i + 1] - 'G') & 0xF)));
            }
            crc = 0;
            // The CRC is computed over all but the last two bytes before the size is checked. With
            // fewer than three bytes the loop simply does not run.
            for (int i = 0; i < bytes.Count - 2; i++) {
                crc = Crc(crc, bytes[i], 8);
            }
            // The order of the || tests matters: the byte count is checked before bytes[1] and the
            // CRC bytes are indexed. A valid reply has at least 6 bytes (2 header, 2 hash, 2 CRC),
            // and its length nibble must equal the number of data bytes between them.
            if (text.Length % 2 != 0 || bytes.Count < 6 || (bytes[1] & 0xF) != bytes.Count - 6
                || crc != (bytes[bytes.Count - 2] << 8 | bytes[bytes.Count - 1])) {
                parameter.Error = "Ответ прибора искажен (ошибка формата или контрольной суммы)";
                return false;
            }

            ushort answerHash = (ushort)(bytes[2] << 8 | bytes[3]);
            // The data lies between the hash (bytes 2..3) and the CRC.
            answer = bytes.GetRange(4, bytes.Count - 6).ToArray();
            // An error reply carries the device's code in its first data byte. An error hash with
            // no data falls through to the hash comparison.
            if (answerHash == HashError && answer.Length > 0) {
                parameter.Error = string.Format("Прибор сообщил об ошибке 0x{0:X2}", answer[0]);
                return false;
            }
            if (answerHash != hash) {
                parameter.Error = "Ответ прибора относится к другому параметру";
                return false;
            }

            // Success clears any earlier exchange error.
            parameter.Error = null;
            return true;
        }

        /// <summary>
        /// Данные для записи по типу параметра; пустое значение - запись без данных (команда Aply).
        /// </summary>
        private static byte[] ToData(Type type, string value) {
            byte[] data;
            // An empty value means a write with no data, so the length nibble becomes zero.
            if (string.IsNullOrEmpty(value)) {
                return new byte[0];
            }
            if (type == typeof(TypeChar8)) {
                TypeChar8.ConvertToData(value, out data);
                return data;
            }
            if (type == typeof(TypeChar4)) {
                TypeChar4.ConvertToData(value, out data);
                return data;
            }
            if (type == typeof(string)) {
                // Овен передает строки в обратном порядке байтов.
                data = Win1251.GetBytes(value);
                Array.Reverse(data);
                return data;
            }
            if (type == typeof(float)) {
                // Accepts a comma as decimal separator, matching the comma that FromData produces.
                // Bytes go out high byte first.
                data = BitConverter.GetBytes(float.Parse(value.Replace(',', '.'), CultureInfo.InvariantCulture));
                if (BitConverter.IsLittleEndian) {
                    Array.Reverse(data);
                }
                return data;
            }

            // Перечисления занимают один байт, целые - свой размер, старшим байтом вперед.
            object number = Convert.ChangeType(value, type.IsEnum ? typeof(byte) : type, CultureInfo.InvariantCulture);
            // Example: "300" for UInt16 gives size 2 and bytes 0x01 0x2C. "-2" for Int16 gives
            // 0xFF 0xFE, since the right shift keeps the sign. An enum value is its member number
            // and must fit a byte, or ChangeType throws OverflowException, which WriteParameter
            // catches.
            long bits = Convert.ToInt64(number);
            // Marshal.SizeOf of the boxed number gives the field width, which is 1 for enums.
            data = new byte[Marshal.SizeOf(number)];
            for (int i = data.Length - 1; i >= 0; i--, bits >>= 8) {
                data[i] = (byte)bits;
            }
            return data;
        }

        private static string FromData(Type type, byte[] data) {
            if (type == typeof(TypeChar8)) {
                return TypeChar8.ConvertFromData(data);
            }
            if (type == typeof(TypeChar4)) {
                return TypeChar4.ConvertFromData(data);
            }
            if (type == typeof(string)) {
                // The array is cloned so that reversing it does not alter the caller's array.
                var text = (byte[])data.Clone();
                Array.Reverse(text);
                return Win1251.GetString(text);
            }
            if (type == typeof(float)) {
                // Ответ из трех байтов - то же число без младшего байта.
                var number = new byte[4];
                // Data shorter than four bytes is padded with zeros at the low end; longer data is
                // cut to four bytes.
                Array.Copy(data, number, Math.Min(data.Length, 4));
                if (BitConverter.IsLittleEndian) {
                    Array.Reverse(number);
                }
                // The decimal point is turned into a comma for display, the form ToData accepts
                // back.
                return BitConverter.ToSingle(number, 0).ToString(CultureInfo.InvariantCulture).Replace('.', ',');
            }

            long bits = 0;
            foreach (byte b in data) {
                // Bytes are joined high byte first.
                bits = bits << 8 | b;
            }
            // The casts restore the sign of 16- and 32-bit values. Example: bytes 0xFF 0xFE give
            // bits 65534, which prints as -2 for Int16. Other types, unsigned ones included, print
            // the raw bits. An enum type is switched on its underlying type's code.
            switch (Type.GetTypeCode(type)) {
                case TypeCode.Int16:
                    return ((short)bits).ToString(CultureInfo.InvariantCulture);
                case TypeCode.Int32:
                    return ((int)bits).ToString(CultureInfo.InvariantCulture);
                default:
                    return bits.ToString(CultureInfo.InvariantCulture);
            }
        }
    }
}
