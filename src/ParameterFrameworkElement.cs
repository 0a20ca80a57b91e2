/*
 * Carries a parameter's type and bounds to ParameterRule. Being a FrameworkElement lets these
 * values come from data binding, while the second constructor fills them directly in code.
 */
using System;
using System.Windows;

namespace WpfApplication2
{
    /// <summary>
    /// Аргументы проверки значения для ParameterRule. Как элемент шаблона строки наследует
    /// DataContext строки и привязывает тип и границы параметра.
    /// </summary>
    public class ParameterFrameworkElement : FrameworkElement
    {
        public static readonly DependencyProperty TypeParameterProperty =
            DependencyProperty.Register("TypeParameter", typeof(Type), typeof(ParameterFrameworkElement));

        /// <summary>
        /// Bounds are typed as object: they may hold strings, which ParameterRule converts to the
        /// parameter type, or values already of that type. Empty strings mean no bound.
        /// </summary>
        public static readonly DependencyProperty MinValueProperty =
            DependencyProperty.Register("MinValue", typeof(object), typeof(ParameterFrameworkElement));

        public static readonly DependencyProperty MaxValueProperty =
            DependencyProperty.Register("MaxValue", typeof(object), typeof(ParameterFrameworkElement));

        public Type TypeParameter
        {
            get { return (Type)GetValue(TypeParameterProperty); }
            set { SetValue(TypeParameterProperty, value); }
        }

        public object MinValue
        {
            get { return GetValue(MinValueProperty); }
            set { SetValue(MinValueProperty, value); }
        }

        public object MaxValue
        {
            get { return GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        /// <summary>
        /// The parameterless form serves XAML, where the values are supplied by bindings.
        /// </summary>
        public ParameterFrameworkElement()
        {
        }

        public ParameterFrameworkElement(Type typeParameter, object minValue, object maxValue)
        {
            TypeParameter = typeParameter;
            MinValue = minValue;
            MaxValue = maxValue;
        }
    }
}
