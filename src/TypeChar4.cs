using System;
using System.ComponentModel;
using System.Globalization;

namespace WpfApplication2
{
    /// <summary>
    /// Тип параметра: 32 сегмента четырехразрядного индикатора (разряд 0 - младший байт, бит n
    /// байта - сегмент n, восьмой - точка). Текст - 8 шестнадцатеричных цифр, в приборе 4 байта
    /// старшим байтом вперед.
    /// </summary>
    [Description("Char[4]")]
    public static class TypeChar4
    {
        public static void ConvertToData(string value, out byte[] data)
        {
            uint segments = UInt32.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            data = BitConverter.GetBytes(segments);
            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(data);
            }
        }

        public static string ConvertFromData(byte[] data)
        {
            uint segments = 0;
            foreach (byte b in data)
            {
                segments = segments << 8 | b;
            }

            return segments.ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}
