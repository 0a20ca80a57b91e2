/*
 * Holds the data that a tree node binds to: display texts, an arbitrary Tag, read and write
 * commands with one shared parameter, and child items. Only IsSelected raises PropertyChanged, so
 * changes made to other properties after binding do not reach the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace WpfApplication2
{
    [Serializable]
    public class TreeViewItemEx : INotifyPropertyChanged
    {
        /// <summary>
        /// This is the backing field for IsSelected; the setter raises PropertyChanged even when
        /// the new value equals the old one.
        /// </summary>
        private bool isSelected;

        /**
         * Содержимое элемента дерева 
         */
        public string Title { get; set; }
        /**
         * Данные 
         */
        public Object Tag { get; set; }
        /**
         * Иконка 
         */
        public string Image { get; set; }
        /**
         * Описание всплывающей подсказки
         */
        public string Description { get; set; }
        /**
         * Дочерние элементы 
         */
        public List<TreeViewItemEx> Children { get; private set; }
        /**
         * Содержимое буквицы считывания параметра устройства 
         */
        public string HyperlinkRead { get; private set; }
        /**
         * Содержимое буквицы записи параметра устройства 
         */
        public string HyperlinkWrite { get; private set; }
        /**
         * Команда считывания
         */
        public ICommand CommandRead { get; set; }
        /**
         * Команда записи
         */
        public ICommand CommandWrite { get; set; }
        /**
         * Параметры вызываеммой команды
         */
        public object CommandParameter { get; set; }
        /**
         * Текущее состояние элемента дерева устройств 
         */
        public Boolean IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        
        public TreeViewItemEx(string title, Object tag, string description, string image, string linkText, object parameter)
        {
            Title = title;
            Tag = tag;
            Description = description;
            Image = image;
            // Both link texts are built once from linkText with fixed prefixes, so linkText "X"
            // gives "Считать X" and "Записать X". Their setters are private, so these texts cannot
            // change later.
            HyperlinkRead = "Считать " + linkText;
            HyperlinkWrite = "Записать " + linkText;
            CommandParameter = parameter;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// This method is public, so outside code can raise a change notification for any property
        /// name.
        /// </summary>
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
