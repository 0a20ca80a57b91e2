/*
 * Holds the state of the progress window for device exchange: bar maximum and position, status
 * text and image, and a growing log. Each setter raises a change notification through the base
 * class on every assignment, even when the value is unchanged. Rows is an observable collection,
 * so added log rows appear in bound lists.
 */
namespace WpfApplication2
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// Модель представления окна хода обмена с прибором.
    /// </summary>
    public class ProgressViewModel : BaseViewModel
    {
        /// <summary>
        /// ValueProgress is not limited to MaximumProgress here; callers keep the two consistent.
        /// </summary>
        private int maximumProgress;
        private int valueProgress;
        private string textState;
        private string imageState;

        public ProgressViewModel()
        {
            // Created once; the private setter keeps bindings attached to this same collection.
            this.Rows = new ObservableCollection<ProgressRow>();
        }

        public int MaximumProgress
        {
            get { return this.maximumProgress; }
            set
            {
                this.maximumProgress = value;
                this.OnPropertyChanged(() => this.MaximumProgress);
            }
        }

        public int ValueProgress
        {
            get { return this.valueProgress; }
            set
            {
                this.valueProgress = value;
                this.OnPropertyChanged(() => this.ValueProgress);
            }
        }

        public string TextState
        {
            get { return this.textState; }
            set
            {
                this.textState = value;
                this.OnPropertyChanged(() => this.TextState);
            }
        }

        /// <summary>Путь к изображению состояния или null.</summary>
        public string ImageState
        {
            get { return this.imageState; }
            set
            {
                this.imageState = value;
                this.OnPropertyChanged(() => this.ImageState);
            }
        }

        /// <summary>Журнал обмена.</summary>
        public ObservableCollection<ProgressRow> Rows { get; private set; }

        public void AddRow(string image, string title, string description)
        {
            // This class only appends to the log, one row per call.
            this.Rows.Add(new ProgressRow { Image = image, Title = title, Description = description });
        }
    }

    /// <summary>
    /// Строка журнала обмена.
    /// </summary>
    public class ProgressRow
    {
        public string Image { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }
}
