/*
 * Validates entered text against a parameter's type and bounds. Bound bindings are refreshed
 * first, string bounds are converted to the parameter type, and the Validate call on the type
 * decides. The exceptions it raises are mapped to messages.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace WpfApplication2
{
    /// <summary>
    /// Проверка вводимого значения параметра на тип и диапазон.
    /// </summary>
    public class ParameterRule : ValidationRule
    {
        public ParameterFrameworkElement ParameterArguments { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Границы в шаблоне строки привязаны без уведомлений об изменении: после смены протокола
            // (OnProtocolChanged) модель пересчитывает их при чтении MinValue, поэтому привязки
            // перечитываются здесь, минимум первым. Непривязанные аргументы читаются как есть.
            foreach (var property in new[] { ParameterFrameworkElement.MinValueProperty, ParameterFrameworkElement.MaxValueProperty })
            {
                // Arguments without a binding return null here and keep whatever values were set.
                var binding = BindingOperations.GetBindingExpression(ParameterArguments, property);
                if (binding != null)
                {
                    binding.UpdateTarget();
                }
            }

            Type type = ParameterArguments.TypeParameter;
            // Declared before the try so the overflow message can show whichever bounds were
            // converted before the failure.
            object min = null, max = null;
            try
            {
                // Границы, заданные строками, приводятся к типу параметра.
                min = ToType(ParameterArguments.MinValue, type, cultureInfo);
                max = ToType(ParameterArguments.MaxValue, type, cultureInfo);
                // Failures surface as the exceptions caught below. A bound that fails to convert
                // takes the same path, so it is reported as a bad value.
                type.Validate(value, min, max);
                return ValidationResult.ValidResult;
            }
            catch (FormatException)
            {
                return new ValidationResult(false, string.Format("Значение не является числом типа {0}.", type.Name));
            }
            catch (InvalidCastException)
            {
                return new ValidationResult(false, string.Format("Значение не является числом типа {0}.", type.Name));
            }
            catch (OverflowException)
            {
                // The range text appears only if at least one bound was converted; a null bound
                // prints as empty text.
                return new ValidationResult(false, min == null && max == null
                    ? "Значение вне допустимого диапазона."
                    : string.Format("Значение должно быть в диапазоне от {0} до {1}.", min, max));
            }
        }

        private static object ToType(object bound, Type type, CultureInfo culture)
        {
            var text = bound as string;
            if (text == null)
            {
                return bound;
            }

            // Empty text means no bound (null); non-strings, null included, pass through
            // unchanged. Example: "100" for UInt16 becomes (ushort)100, using the rule's culture.
            return text.Length == 0 ? null : Convert.ChangeType(text, type, culture);
        }
    }
}
