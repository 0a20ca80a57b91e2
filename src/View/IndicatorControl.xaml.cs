/*
 * Draws four digits of eight segments each and ties every segment to one bit of the view model's
 * Value, so a segment's fill follows its bit and a click on it flips that bit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WpfApplication2
{
    /// <summary>
    /// Портрет четырехразрядного индикатора: по восемь сегментов (семь и точка) в разряде.
    /// </summary>
    public partial class IndicatorControl : UserControl, IView<IndicatorViewModel>
    {
        /// <summary>Положение сегментов a..g и точки в разряде.</summary>
        private static readonly Rect[] Segments =
        {
            new Rect(6, 0, 20, 5), new Rect(26, 5, 5, 20), new Rect(26, 30, 5, 20), new Rect(6, 50, 20, 5),
            new Rect(1, 30, 5, 20), new Rect(1, 5, 5, 20), new Rect(6, 25, 20, 5), new Rect(34, 50, 5, 5)
        };

        public IndicatorViewModel ViewModel { get; private set; }

        public IndicatorControl()
        {
            InitializeComponent();
            ViewModel = new IndicatorViewModel();
            DataContext = ViewModel;

            // The converter is looked up after InitializeComponent has loaded the control's
            // resources, and it gets the segment's bit number as its parameter.
            var converter = (IValueConverter)FindResource("fillSegmentConverter");
            for (int digit = 0; digit < 4; digit++)
            {
                var canvas = new Canvas { Width = 42, Height = 56, Margin = new Thickness(2) };
                for (int segment = 0; segment < Segments.Length; segment++)
                {
                    // Digit 0 takes bits 0 to 7 and digit 3 takes bits 24 to 31, so segment g of
                    // digit 2 (index 6) gives bit 22. The local copy gives each click handler its
                    // own bit, because the loop variables are shared by every closure made in the
                    // loop.
                    int bit = digit * 8 + segment;
                    var shape = new Rectangle
                    {
                        Width = Segments[segment].Width,
                        Height = Segments[segment].Height,
                        Stroke = Brushes.Gray,
                        Cursor = Cursors.Hand
                    };
                    Canvas.SetLeft(shape, Segments[segment].X);
                    Canvas.SetTop(shape, Segments[segment].Y);
                    shape.SetBinding(Shape.FillProperty, new Binding("Value") { Converter = converter, ConverterParameter = bit });
                    shape.MouseLeftButtonDown += (sender, e) => ViewModel.Value ^= 1u << bit;
                    canvas.Children.Add(shape);
                }

                digits.Children.Add(canvas);
            }
        }
    }
}
