/*
 * Fills a WPF FlowDocument table with a reference listing of the parameters from the main window's
 * parameter list. The constructor looks up the cell style once, then adds one row group. In that
 * group each destination group gets a full-width heading row followed by one six-cell row per
 * parameter. Resources are found with TryFindResource, so a missing style or brush yields null
 * rather than an exception.
 */
namespace WpfApplication2 {
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class ParametersInfoViewModel : BaseViewModel {
        private readonly Style cellStyle;

        public ParametersInfoViewModel(Table table) {
            // Read before building rows because GenerateRow applies this style to every cell.
            cellStyle = (Style)table.TryFindResource("cellStyle");
            GenerateDocument(table);
        }

        private void GenerateDocument(Table table) {
            table.RowGroups.Add(GenerateRows(table));
        }

        private TableRowGroup GenerateRows(Table table) {
            MainWindow mainWindow = (MainWindow)Application.Current.MainWindow;
            TableRowGroup result = new TableRowGroup();
            result.Style = (Style)table.TryFindResource("dataRowStyle");

            // Clearing the Variable bit merges entries that differ only by it: Network | Variable
            // and Network land in one group. Groups keep the order in which their first member
            // appears in the dictionary.
            var group = mainWindow.ViewModel.ParameterList.GetAllParameters().GroupBy(item => item.DestinationType & ~TypeToDestination.Variable);

            foreach (var item in group) {
                TableRow row = new TableRow();

                String typeDescription = item.Key.ToString();
                // Enum values are matched to fields by name; a combined value whose ToString text
                // is not a single member name finds no field, and its raw text is used as the
                // heading.
                FieldInfo typeInfo = typeof(TypeToDestination).GetField(typeDescription);

                if (typeInfo != null) {
                    DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(typeInfo, typeof(DescriptionAttribute));
                    if (attribute != null) {
                        typeDescription = attribute.Description;
                    }
                }

                row.Cells.Add(new TableCell(new Paragraph(new Run(typeDescription))) {
                    // Spans all six columns of the data rows built by GenerateRow.
                    ColumnSpan = 6,
                    Background = (Brush)Application.Current.TryFindResource("MouseOverBrush"),
                    Style = cellStyle,
                    Padding = new Thickness(10),
                    BorderThickness = new Thickness(1, 0, 1, 1),
                    BorderBrush = (Brush)Application.Current.TryFindResource("DarkBrush")
                });
                result.Rows.Add(row);

                foreach (Parameter p in item) {
                    result.Rows.Add(GenerateRow(p));
                }
            }

            return result;
        }

        private TableRow GenerateRow(Parameter p) {
            TableRow row = new TableRow();

            row.Cells.Add(new TableCell(new Paragraph(new Run(p.Name))) { Style = cellStyle, BorderThickness = new Thickness(1, 0, 1, 1) });
            // X2 pads to at least two hex digits: 10 becomes 0x0A, 300 becomes 0x12C.
            row.Cells.Add(new TableCell(new Paragraph(new Run("0x" + p.HashCode.ToString("X2")))) { Style = cellStyle, BorderThickness = new Thickness(0, 0, 1, 1) });
            row.Cells.Add(new TableCell(new Paragraph(new Run(p.FullName))) { Style = cellStyle, TextAlignment = TextAlignment.Left, BorderThickness = new Thickness(0, 0, 1, 1) });

            System.Windows.Controls.Image image = new System.Windows.Controls.Image();
            // Writable parameters get a tick image; read-only ones keep an empty Image so the row
            // still has six cells.
            if (!p.IsReadOnly) {
                image.Stretch = Stretch.None;
                BitmapImage tickImage = new BitmapImage();
                tickImage.BeginInit();
                tickImage.UriSource = new Uri(@"pack://application:,,,/Resources/Ok.png", UriKind.RelativeOrAbsolute);
                tickImage.EndInit();
                image.Source = tickImage;
            }
            row.Cells.Add(new TableCell(new BlockUIContainer(image)) { Style = cellStyle, TextAlignment = TextAlignment.Center, BorderThickness = new Thickness(0, 0, 1, 1) });
            row.Cells.Add(new TableCell(new Paragraph(new Run(GetTypeParameter(p)))) { Style = cellStyle, TextAlignment = TextAlignment.Center, BorderThickness = new Thickness(0, 0, 1, 1) });
            row.Cells.Add(new TableCell(new Paragraph(new Run(p.Description))) { Style = cellStyle, TextAlignment = TextAlignment.Left, BorderThickness = new Thickness(0, 0, 1, 1) });

            return row;
        }

        private static String GetTypeParameter(Parameter p) {
            // Enum-valued parameters are listed as Byte; other types show their
            // DescriptionAttribute text, or the type name when the attribute is absent.
            if (p.IsEnums) {
                return typeof(byte).Name;
            } else {
                DescriptionAttribute attribute = (DescriptionAttribute)Attribute.GetCustomAttribute(p.TypeParameter, typeof(DescriptionAttribute));
                return attribute != null ? attribute.Description : p.TypeParameter.Name;
            }
        }
    }
}
