using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace WpfApplication2
{
    /// <summary>
    /// конвертер состояние сегмента переключателя побитового вывода
    /// </summary>
    public class FillSegmentConverter : IValueConverter
    {
        /* брашы для закраски сегмента*/
        readonly SolidColorBrush BrushOrange = new SolidColorBrush(Colors.Orange);
        readonly SolidColorBrush BrushWhite = new SolidColorBrush(Colors.White);

        /// <summary>
        /// конвертация состояния
        /// </summary>
        /// <param name="value">входной сигнал - значение параметра</param>
        /// <param name="targetType">выходоной сигнал</param>
        /// <param name="parameter">номер сегмента</param>
        /// <param name="culture">культура</param>
        /// <returns>кисть закраски сегмента</returns>
        public object Convert(object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // With no segment number there is no bit to test, so the segment is shown unfilled.
            if (parameter == null)
                return BrushWhite;

            // The value is read as an unsigned bit mask; ToUInt32 throws on negative or
            // non-numeric input.
            uint vParameter = System.Convert.ToUInt32(value);
            int segmentIndex = System.Convert.ToInt32(parameter);

            // Bit n of the value lights segment n; for example, value 5 (binary 101) fills
            // segments 0 and 2. The shift count is masked to its low 5 bits, so segment 32 tests
            // bit 0.
            if (((vParameter & (1 << segmentIndex)) == 0))
                return BrushWhite;
            else
                return BrushOrange;
        }

        /// <summary>
        /// обратная конвертация состояния
        /// </summary>
        /// <param name="value">входной сигнал - значение параметра</param>
        /// <param name="targetType">выходоной сигнал</param>
        /// <param name="parameter">номер сегмента</param>
        /// <param name="culture">культура</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Segments are display only; a two-way binding on this converter throws.
            throw new NotImplementedException("Обратное преобразование не поддерживается.");
        }
    }
}
