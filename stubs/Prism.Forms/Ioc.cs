// Stand-in for the Prism.Core and Prism.Forms packages (Prism 7.2): the container abstraction and its helpers.
using System;
using Xamarin.Forms;

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);
    }

    public interface IContainerRegistry
    {
        void RegisterInstance(Type type, object instance);
        void RegisterSingleton(Type from, Type to);
        void Register(Type from, Type to);
        void Register(Type from, Type to, string name);
        bool IsRegistered(Type type);
        bool IsRegistered(Type type, string name);
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
        void FinalizeExtension();
    }

    public static class ContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider)
        {
            return (T)provider.Resolve(typeof(T));
        }

        public static void RegisterInstance<T>(this IContainerRegistry registry, T instance)
        {
            registry.RegisterInstance(typeof(T), instance);
        }

        public static void RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            registry.RegisterSingleton(typeof(TFrom), typeof(TTo));
        }

        public static void Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom
        {
            registry.Register(typeof(TFrom), typeof(TTo));
        }

        // A page is registered as a named mapping of object; navigation resolves it by that name.
        public static void RegisterForNavigation<TView>(this IContainerRegistry registry, string name = null) where TView : Page
        {
            registry.RegisterForNavigation(typeof(TView), name);
        }

        public static void RegisterForNavigation(this IContainerRegistry registry, Type viewType, string name)
        {
            if (!typeof(Page).IsAssignableFrom(viewType))
            {
                throw new ArgumentException(viewType.FullName + " is not a Page", nameof(viewType));
            }
            registry.Register(typeof(object), viewType, string.IsNullOrEmpty(name) ? viewType.Name : name);
        }
    }
}
