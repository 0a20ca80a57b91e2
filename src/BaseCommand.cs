namespace WpfApplication2
{
    using System;
    using System.Windows.Input;

    /// <summary>
    /// Базовая реализация команд интерфейса.
    /// </summary>
    internal class BaseCommand : ICommand
    {
        private readonly Action<object> _command;

        private readonly Func<object, bool> _canExecute;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="BaseCommand"/>.
        /// </summary>
        /// <param name="command">Делегат действия команды.</param>
        /// <param name="canExecute">Делегат проверки возможности выполнения команды.</param>
        public BaseCommand(Action<object> command, Func<object, bool> canExecute = null)
        {
            // Fails at construction instead of at the first Execute.
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            this._canExecute = canExecute;
            this._command = command;
        }

        /// <summary>
        /// Определяет метод для ветора команд.
        /// </summary>
        /// <param name="parameter">Параметр.</param>
        public void Execute(object parameter)
        {
            this._command(parameter);
        }

        /// <summary>
        /// Определяет метод, указывающий, может ли данная команда выполняться в ее текущем состоянии.
        /// </summary>
        /// <param name="parameter">Параметр.</param>
        /// <returns>Результат выполнения метода.</returns>
        public bool CanExecute(object parameter)
        {
            // With no predicate the command can always run; only Save and Save As pass one.
            if (this._canExecute == null)
            {
                return true;
            }

            return this._canExecute(parameter);
        }

        /// <summary>
        /// Событие наступает, когда изменения влияют на способность команде быть выполненной.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Forwarding to RequerySuggested makes WPF re-query CanExecute on input and focus
            // changes, which is how Save enables itself once the document is modified.
            add
            {
                CommandManager.RequerySuggested += value;
            }

            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
    }
}
