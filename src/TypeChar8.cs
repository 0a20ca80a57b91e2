using System;
using System.ComponentModel;
using System.Text;

namespace WpfApplication2
{
    /// <summary>
    /// Тип параметра: текст до 8 символов (Windows-1251), передается 8 байтами, дополненными
    /// пробелами.
    /// </summary>
    [Description("Char[8]")]
    public static class TypeChar8
    {
        private const int Length = 8;

        /// <summary>
        /// Преобразует текст в данные для прибора; текст длиннее 8 символов вызывает
        /// OverflowException.
        /// </summary>
        public static void ConvertToData(string value, out byte[] data)
        {
            byte[] text = Encoding.GetEncoding(1251).GetBytes(value);
            if (text.Length > Length)
            {
                throw new OverflowException(string.Format("Текст длиннее {0} символов.", Length));
            }

            data = new byte[Length];
            for (int i = 0; i < Length; i++)
            {
                data[i] = i < text.Length ? text[i] : (byte)' ';
            }
        }

        public static string ConvertFromData(byte[] data)
        {
            return Encoding.GetEncoding(1251).GetString(data).TrimEnd(' ');
        }
    }
}
