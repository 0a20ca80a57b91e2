namespace WpfApplication2
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Модель представления портрета индикатора: 32 бита сегментов четырех разрядов.
    /// </summary>
    public class IndicatorViewModel : BaseViewModel
    {
        private uint value;

        /// <summary>Возникает при изменении сегментов.</summary>
        public event EventHandler ValueChanged;

        /// <summary>Бит n - сегмент n (разряд n / 8, сегмент n % 8 в разряде).</summary>
        public uint Value
        {
            get
            {
                return this.value;
            }

            set
            {
                if (this.value == value)
                {
                    return;
                }

                this.value = value;
                this.OnPropertyChanged(() => this.Value);

                EventHandler handler = this.ValueChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>Значение в виде текста параметра типа TypeChar4; пустой текст - ни одного сегмента.</summary>
        public string ValueString
        {
            get
            {
                return this.value.ToString("X8", CultureInfo.InvariantCulture);
            }

            set
            {
                this.Value = string.IsNullOrEmpty(value) ? 0 : uint.Parse(value, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }
        }
    }
}
