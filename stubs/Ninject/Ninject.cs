// Stand-in for Ninject (not served by any registry): a kernel that resolves the bindings its modules make,
// with the binding calls the plug-in uses. A singleton is made once per kernel, a transient binding each time,
// and a name picks its binding. Disposing a kernel disposes the singletons it made.
using System;
using System.Collections.Generic;
using System.Linq;
using Ninject.Activation;
using Ninject.Modules;
using Ninject.Syntax;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        IBindingToSyntax<T> Bind<T>();
        T Get<T>();
        T Get<T>(string name);
    }

    public class StandardKernel : IKernel, IContext
    {
        private readonly List<IBinding> bindings = new List<IBinding>();

        public StandardKernel(params INinjectModule[] modules)
        {
            foreach (var module in modules)
            {
                module.OnLoad(this);
            }
        }

        public IBindingToSyntax<T> Bind<T>()
        {
            var binding = new Binding<T>();
            bindings.Add(binding);
            return binding;
        }

        public T Get<T>() => Resolve<T>(binding => true, typeof(T).Name);

        public T Get<T>(string name) => Resolve<T>(binding => binding.Name == name, $"{typeof(T).Name} ({name})");

        private T Resolve<T>(Func<IBinding, bool> match, string what)
        {
            var found = bindings.Where(match).OfType<Binding<T>>().ToList();
            // No match throws here even for a concrete class. Ninject's StandardKernel instead
            // binds an unbound concrete type to itself and creates it. More than one match throws
            // in both.
            if (found.Count != 1)
            {
                throw new ActivationException($"Error activating {what}: {found.Count} matching bindings.");
            }

            return found[0].Activate(this);
        }

        public void Dispose() => bindings.ForEach(binding => binding.Dispose());
    }

    public class ActivationException : Exception
    {
        public ActivationException(string message) : base(message) { }
    }

    internal interface IBinding : IDisposable
    {
        string Name { get; }
    }

    internal sealed class Binding<T> : IBinding, IBindingToSyntax<T>, IBindingWhenInNamedWithOrOnSyntax<T>
    {
        private Func<IContext, T> method;
        private bool singleton;
        private bool made;
        private T instance;

        public string Name { get; private set; }

        public IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method)
        {
            this.method = method;
            return this;
        }

        public IBindingNamedWithOrOnSyntax<T> InSingletonScope()
        {
            singleton = true;
            return this;
        }

        public IBindingNamedWithOrOnSyntax<T> InTransientScope()
        {
            singleton = false;
            return this;
        }

        public IBindingWithOrOnSyntax<T> Named(string name)
        {
            Name = name;
            return this;
        }

        public T Activate(IContext context)
        {
            if (!singleton)
            {
                return method(context);
            }

            lock (this)
            {
                if (!made)
                {
                    instance = method(context);
                    made = true;
                }

                return instance;
            }
        }

        public void Dispose()
        {
            if (made && instance is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }
}

namespace Ninject.Activation
{
    /// <summary>What a binding's method is handed when it makes an instance.</summary>
    public interface IContext
    {
    }
}

namespace Ninject.Syntax
{
    public interface IBindingToSyntax<T>
    {
        IBindingWhenInNamedWithOrOnSyntax<T> ToMethod(Func<IContext, T> method);
    }

    public interface IBindingWithOrOnSyntax<T>
    {
    }

    public interface IBindingNamedWithOrOnSyntax<T> : IBindingWithOrOnSyntax<T>
    {
        IBindingWithOrOnSyntax<T> Named(string name);
    }

    public interface IBindingWhenInNamedWithOrOnSyntax<T> : IBindingNamedWithOrOnSyntax<T>
    {
        IBindingNamedWithOrOnSyntax<T> InSingletonScope();
        IBindingNamedWithOrOnSyntax<T> InTransientScope();
    }
}

namespace Ninject.Modules
{
    public interface INinjectModule : IDisposable
    {
        void OnLoad(IKernel kernel);
    }

    /// <summary>A set of bindings that a kernel loads.</summary>
    public abstract class NinjectModule : INinjectModule
    {
        public IKernel Kernel { get; private set; }

        public abstract void Load();

        public void OnLoad(IKernel kernel)
        {
            Kernel = kernel;
            Load();
        }

        protected IBindingToSyntax<T> Bind<T>() => Kernel.Bind<T>();

        public void Dispose()
        {
            Kernel = null;
        }
    }
}
