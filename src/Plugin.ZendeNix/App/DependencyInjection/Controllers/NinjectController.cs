namespace Plugin.ZendeNix.App.DependencyInjection.Controllers
{
    using System;

    using Ninject;
    using Ninject.Modules;

    /// <summary>
    /// Контроллер для Ninject.
    /// </summary>
    public class NinjectController : IDisposable
    {
        #region Fields

        /// <summary>
        /// Default module. ResetModule rebuilds from it every time, and it is disposed together
        /// with the controller.
        /// </summary>
        private readonly NinjectModule Module;

        #endregion

        #region Properties

        /// <summary>
        /// получение экземпляра IoC контейнера.
        /// </summary>
        public IKernel? Kernel { get; private set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="module">Модуль для IoC контейнера.</param>
        public NinjectController(NinjectModule module)
        {
            this.Module = module;
            this.ResetModule();
        }

        /// <summary>
        /// Освобождает ресурсы при сборке мусора.
        /// </summary>
        ~NinjectController()
        {
            this.Dispose(false);
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Пересоздание IoC контейнера с модулем по умолчанию.
        /// </summary>
        public void ResetModule()
        {
            // The old kernel is disposed before it is replaced, so its singletons such as the view
            // sessions go with it. Callers reading Kernel see the new one at once.
            this.Kernel?.Dispose();
            this.Kernel = new StandardKernel(this.Module);
        }

        /// <summary>
        /// Пересоздание IoC контейнера с новым модулем.
        /// </summary>
        /// <param name="ninjectModule">Модуль для IoC контейнера.</param>
        public void SetModule(NinjectModule ninjectModule)
        {
            this.Kernel?.Dispose();
            // Module stays the default, so a later ResetModule returns to it. The module passed
            // here is never disposed by this controller.
            this.Kernel = new StandardKernel(ninjectModule);
        }

        #endregion

        #region Private methods

        #region IDisposable Support

        /// <inheritdoc />
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Переопределяемый метод, освобождения ресурсов.
        /// </summary>
        /// <param name="disposing">Параметр отвечающий за ресурсы.</param>
        protected virtual void Dispose(bool disposing)
        {
            // On the finalizer path nothing is disposed.
            if (disposing)
            {
                this.Kernel?.Dispose();
                this.Module?.Dispose();
            }
        }
        #endregion

        #endregion
    }
}
