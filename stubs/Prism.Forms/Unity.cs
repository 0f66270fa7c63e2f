// Stand-in for the Prism.Unity.Forms package (Prism 7.2): the container extension over Unity and the application base.
using System;
using System.Linq;
using Prism.Ioc;
using Xamarin.Forms;
using Unity;
using Unity.Injection;
using Unity.Lifetime;
using Unity.Resolution;

namespace Prism.Unity
{
    public class UnityContainerExtension : IContainerExtension
    {
        public UnityContainerExtension() : this(new UnityContainer())
        {
        }

        public UnityContainerExtension(IUnityContainer container)
        {
            Instance = container;
        }

        public IUnityContainer Instance { get; }

        public void FinalizeExtension()
        {
        }

        public void RegisterInstance(Type type, object instance)
        {
            Instance.RegisterInstance(type, null, instance, new ContainerControlledLifetimeManager());
        }

        public void RegisterSingleton(Type from, Type to)
        {
            Instance.RegisterType(from, to, null, new ContainerControlledLifetimeManager());
        }

        public void Register(Type from, Type to)
        {
            Instance.RegisterType(from, to, null, new TransientLifetimeManager());
        }

        // A page is built with its parameterless constructor, as XAML builds it (Unity would take the longest one,
        // e.g. NavigationPage(Page root) with an empty root).
        public void Register(Type from, Type to, string name)
        {
            var members = typeof(Page).IsAssignableFrom(to) && to.GetConstructor(Type.EmptyTypes) != null
                ? new InjectionMember[] { new InjectionConstructor() }
                : new InjectionMember[0];
            Instance.RegisterType(from, to, name, new TransientLifetimeManager(), members);
        }

        public bool IsRegistered(Type type)
        {
            return Instance.IsRegistered(type);
        }

        public bool IsRegistered(Type type, string name)
        {
            return Instance.IsRegistered(type, name);
        }

        public object Resolve(Type type)
        {
            return Instance.Resolve(type, null);
        }

        public object Resolve(Type type, string name)
        {
            return Instance.Resolve(type, name);
        }

        public object Resolve(Type type, params (Type Type, object Instance)[] parameters)
        {
            var overrides = parameters.Select(p => (ResolverOverride)new DependencyOverride(p.Type, p.Instance)).ToArray();
            return Instance.Resolve(type, null, overrides);
        }
    }

    public abstract class PrismApplication : PrismApplicationBase
    {
        protected override IContainerExtension CreateContainerExtension()
        {
            return new UnityContainerExtension();
        }
    }
}
