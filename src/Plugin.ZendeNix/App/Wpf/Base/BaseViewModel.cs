namespace Plugin.ZendeNix.App.Wpf.Base
{
    using System;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Windows;

    /// <summary>
    /// Base for objects used as a window's DataContext; bindings listen to its PropertyChanged.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Параметр отвечающий за Dispose выполнил ли наш объект полную очистку ресурсов.
        /// </summary>
        private bool _disposedValue = false;

        public BaseModel Model { get; set; }

        public Window Window { get; set; }

        /// <summary>
        /// The back-link to the model is set before InitializeViewModel, so overrides can use Model
        /// and model changes already reach this view model.
        /// </summary>
        public void SetModel(BaseModel model)
        {
            this.Model = model;
            this.Model.ViewModel = this;
            this.InitializeViewModel();
        }

        public virtual void InitializeViewModel()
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
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    // Handlers are cleared only on explicit Dispose; a second call does nothing.
                    this.PropertyChanged = null;
                }

                _disposedValue = true;
            }
        }

        ~BaseViewModel()
        {
            // Не изменяйте этот код. Разместите код очистки выше в методе Dispose(bool disposing).
            this.Dispose(false);
        }

        /// <summary>
        /// Метод очистки ресурсов объекта.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
