namespace Plugin.ZendeNix.App.Wpf.Base
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// Model half of the MVVM pair; it raises its own PropertyChanged and forwards every change to
    /// the attached view model.
    /// </summary>
    public abstract class BaseModel : IDisposable
    {
        /// <summary>
        /// Параметр отвечающий за Dispose выполнил ли наш объект полную очистку ресурсов.
        /// </summary>
        private bool _disposedValue = false;

        public delegate void MessageHandler(string body, string title);

        /// <summary>
        /// Экземпляр ViewModel.
        /// </summary>
        public BaseViewModel ViewModel { get; set; }

        /// <summary>
        /// Called by MvvmFactory.CreateWindow only after the view model is linked and set as
        /// DataContext; does nothing by default.
        /// </summary>
        internal virtual void Run()
        { }

        /// <summary>
        /// Событие в котором храним инфо если наше свойство модели изменилось.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// метод вызова в свойстве модели при изменении данных.
        /// </summary>
        /// <param name="prop">Имя свойства модели.</param>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
            // Forwarding under the same property name lets bindings on the view model refresh when
            // a model property changes.
            this.ViewModel?.OnPropertyChanged(prop);
        }

        /// <summary>
        /// Методы устанавливающий значения в поля, отсеживает изменения и вызывает событие PropertyChanged
        /// </summary>
        /// <typeparam name="T">тип параметра.</typeparam>
        /// <param name="field">параметр</param>
        /// <param name="value">значение</param>
        /// <param name="prop">Имя свойства модели.</param>
        /// <returns>bool</returns>
        protected virtual bool Set<T>(ref T field, T value, [CallerMemberName] string prop = "")
        {
            // Equal values raise no notification and return false, so callers can tell whether
            // anything changed.
            if (Equals(field, value))
            {
                return false;
            }

            field = value;
            this.OnPropertyChanged(prop);
            return true;
        }

        /// <summary>
        /// Метод очистки ресурсов объекта.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    // Only an explicit Dispose drops the handlers; the finalizer path just marks
                    // the object disposed, and repeat calls do nothing.
                    this.PropertyChanged = null;
                }

                this._disposedValue = true;
            }
        }

        ~BaseModel()
        {
            // Не изменяйте этот код. Разместите код очистки выше в методе Dispose(bool disposing).
            this.Dispose(false);
        }
    }
}
