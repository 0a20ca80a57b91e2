/*
 * Gives a view a typed, read-only ViewModel property.
 */
namespace WpfApplication2
{
    interface IView<T>
    {
        T ViewModel { get; }
    }
}
