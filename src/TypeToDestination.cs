/*
 * Flags naming parameter groups. Each member is a distinct bit, so groups can be combined; for
 * example, Worker | Network is 9.
 */
namespace WpfApplication2
{
    [System.Flags]
    public enum TypeToDestination
    {
        None = 0,
        [System.ComponentModel.Description("Основные параметры")]
        Worker = 1,
        [System.ComponentModel.Description("Общие параметры")]
        Common = 2,
        /// <summary>
        /// PortSetting, Extended and Other carry no Description.
        /// </summary>
        PortSetting = 4,
        [System.ComponentModel.Description("Сетевые параметры")]
        Network = 8,
        [System.ComponentModel.Description("Параметры переменной")]
        Variable = 16,
        Extended = 32,
        Other = 64,
    }
}
