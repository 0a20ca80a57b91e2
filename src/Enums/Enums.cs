/*
 * Defines the enumerations for serial-link settings, indicator and display behaviour, protocols,
 * operation status and variable types, with most members carrying a Description text and a few
 * hidden by Browsable(false). Some settings have two enums with different numbering: BaudRate and
 * Parity use small codes, while BaudRatePort holds the rate itself and ParityPort swaps the values
 * for even and odd. A value from one of these enums therefore cannot be cast to its partner
 * without mapping it by name or description.
 */
using System;
using System.ComponentModel;

namespace Enums
{
    /* Описание длины адреса */
    public enum AddressLength
    {
        /// <summary>
        /// Each value equals the length it names, so a cast to int gives 8 or 11 directly.
        /// </summary>
        [Description("8")]
        Length_8 = 8,
        [Description("11")]
        Length_11 = 11
    }

    public enum BaudRate
    {
        /// <summary>
        /// None is -1 so it stays outside the 0 to 8 code range, and Browsable(false) keeps it out
        /// of display lists.
        /// </summary>
        [Description("")]
        [Browsable(false)]
        None = -1,
        /// <summary>
        /// Codes rise with the rate from 0 to 8, so baud_9600 is 2, not 9600.
        /// </summary>
        [Description("2400")]
        baud_2400 = 0,
        [Description("4800")]
        baud_4800 = 1,
        [Description("9600")]
        baud_9600 = 2,
        [Description("14400")]
        baud_14400 = 3,
        [Description("19200")]
        baud_19200 = 4,
        [Description("28800")]
        baud_28800 = 5,
        [Description("38400")]
        baud_38400 = 6,
        [Description("57600")]
        baud_57600 = 7,
        [Description("115200")]
        baud_115200 = 8
    }

    public enum BaudRatePort
    {
        /// <summary>
        /// None is 0 here because every real member uses its rate as its value, so (int)baud_19200
        /// is 19200.
        /// </summary>
        [Description("")]
        [Browsable(false)]
        None = 0,
        [Description("2400")]
        baud_2400 = 2400,
        [Description("4800")]
        baud_4800 = 4800,
        [Description("9600")]
        baud_9600 = 9600,
        [Description("14400")]
        baud_14400 = 14400,
        [Description("19200")]
        baud_19200 = 19200,
        [Description("28800")]
        baud_28800 = 28800,
        [Description("38400")]
        baud_38400 = 38400,
        [Description("57600")]
        baud_57600 = 57600,
        [Description("115200")]
        baud_115200 = 115200
    }
    /* описание размера байтовых посылок */
    public enum DataBits
    {
        /// <summary>
        /// Each value equals the bit count it names.
        /// </summary>
        [Description("7")]
        data_7 = 7,
        [Description("8")]
        data_8 = 8
    }
    /* Описывает логические состояния индикатора */
    public enum LogicWorker
    {
        [Description("Выключено")]
        Disable = 0,
        [Description("П-образная логика")]
        P_logic = 1,
        [Description("U-образная логика")]
        U_logic = 2
    }
    /* описывает идикатор в нормальном его поведении */
    public enum ModeIndicator
    {
        [Description("Горит")]
        Steady = 0,
        /// <summary>
        /// Blinking is 187 rather than 1, so a cast to int yields 187, and any value other than 0
        /// or 187 has no named member.
        /// </summary>
        [Description("Мигает")]
        Blinking = 187
    }
    /* описание четности представлений вычислений проверки  */
    public enum Parity
    {
        [Description("Отсутствует")]
        No = 0,
        [Description("Чет")]
        Even = 1,
        [Description("Нечет")]
        Odd = 2
    }

    /// <summary>
    /// Odd is 1 and Even is 2, the reverse of Parity, so (ParityPort)(int)Parity.Even gives Odd.
    /// </summary>
    public enum ParityPort
    {
        [Description("Отсутствует")]
        No = 0,
        [Description("Чет")]
        Even = 2,
        [Description("Нечет")]
        Odd = 1
    }

    public enum StopBits
    {
        /// <summary>
        /// None and stop_15 are hidden by Browsable(false); stop_15 is 3 while stop_2 is 2, so a
        /// value is not the number of stop bits.
        /// </summary>
        [Description("Отсутствует")]
        [Browsable(false)]
        None = 0,
        [Description("1")]
        stop_1 = 1,
        [Description("1.5")]
        [Browsable(false)]
        stop_15 = 3,
        [Description("2")]
        stop_2 = 2
    }
    /* позиции вывода точки на дисплее */
    public enum PositionDot
    {
        /// <summary>
        /// The descriptions sketch a four-digit reading: from Dot_1 on, the dot moves one place
        /// left per step, so Dot_3 leaves two digits after it.
        /// </summary>
        [Description("0 (0000)")]
        Dot_0 = 0,
        [Description("1 (0000.)")]
        Dot_1 = 1,
        [Description("2 (000.0)")]
        Dot_2 = 2,
        [Description("3 (00.00)")]
        Dot_3 = 3,
        [Description("4 (0.000)")]
        Dot_4 = 4
    }
    /* все поотколы подерживаемые  */
    public enum Protocol
    {
        [Description("ModBus ASCII")]
        ModbusAscii = 0,
        [Description("ModBus RTU")]
        ModbusRtu = 1,
        [Description("Овен")]
        Owen = 2
    }

    public enum StateOperation
    {
        /// <summary>
        /// Zero means success, and each nonzero code names the stage that failed.
        /// </summary>
        [Description("Ошибок нет")]
        NoError = 0,
        [Description("Ошибка записи в EEPROM")]
        EepromWriteError = 1,
        [Description("Ошибка применения параметров")]
        ApplyError = 2
    }

    /* Все типы представлений переменных в устройстве */
    public enum TypeVariable
    {
        /// <summary>
        /// Int, Word and Float carry no Description, so only the last two members have display
        /// text.
        /// </summary>
        Int = 0,
        Word = 1,
        Float = 2,
        [Description("String[8]")]
        String_4 = 3,
        [Description("Портреты")]
        Portret = 4
    }
}
