/*
 * Base for the application's view models. Derived models raise PropertyChanged with a name taken
 * from a property lambda, and ask their window to close through the RequestClose event. Dispose
 * runs an empty Dispose(bool) hook that subclasses override.
 */
namespace WpfApplication2 {
    using System;
    using System.ComponentModel;
    using System.Linq.Expressions;

    /// <summary>
    /// Базовый класс для всех моделей представления приложения, поддерживает универсальную реализацию INotifyPropertyChange, и имеет шаблонную функциональность для Closeability.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged, IDisposable {
        private bool disposed;

        #region Requests
        //------------------------------------------------------
        //
        //  Requests
        //
        //------------------------------------------------------
        public event EventHandler RequestClose;

        /// <summary>Вызывается для запроса закрытия текущего окна.</summary>        
        protected void OnRequestClose() {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot turn it into a null invocation; with no subscribers nothing happens.
            EventHandler handler = RequestClose;
            if (handler != null) {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion

        #region INotifyPropertyChange Members
        //------------------------------------------------------
        //
        //  INotifyPropertyChange
        //
        //------------------------------------------------------
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged<T>(Expression<Func<T>> action) {
            OnPropertyChanged(GetPropertyName(action));
        }

        static string GetPropertyName<T>(Expression<Func<T>> action) {
            // Only a plain member access such as () => Title works, giving the name "Title"; any
            // other lambda body throws InvalidCastException here.
            var expression = (MemberExpression)action.Body;
            return expression.Member.Name;
        }

        private void OnPropertyChanged(string propertyName) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region IDisposable Members
        /// <summary>Вызывается для очистки неуправляемых ресурсов.</summary>
        protected virtual void Dispose(Boolean disposing) { }

        public void Dispose() {
            // The flag is set only after the hook runs, so the first call passes true and every
            // later call passes false.
            Dispose(!this.disposed);
            GC.SuppressFinalize(this);

            this.disposed = true;
        }
        #endregion
    }
}
