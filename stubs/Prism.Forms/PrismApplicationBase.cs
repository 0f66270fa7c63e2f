// Stand-in for the Prism.Forms package (Prism 7.2): the application base that builds the container and starts navigation.
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace Prism
{
    public abstract class PrismApplicationBase : Application
    {
        private IContainerExtension containerExtension;

        protected PrismApplicationBase()
        {
            Initialize();
        }

        public static new PrismApplicationBase Current => Application.Current as PrismApplicationBase;

        public IContainerProvider Container => containerExtension;

        // Bound to the application: absolute navigation replaces MainPage, relative navigation starts at the current page.
        protected INavigationService NavigationService { get; set; }

        protected virtual void Initialize()
        {
            containerExtension = CreateContainerExtension();
            RegisterRequiredTypes(containerExtension);
            RegisterTypes(containerExtension);
            containerExtension.FinalizeExtension();
            NavigationService = containerExtension.Resolve<INavigationService>();
            // Prism runs more steps between filling the container and OnInitialized than this stub
            // does, such as the platform initializer, the module catalog and the view model
            // locator setup.
            OnInitialized();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterInstance(typeof(IContainerExtension), containerExtension);
            containerRegistry.RegisterInstance(typeof(IContainerProvider), containerExtension);
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IPageDialogService, PageDialogService>();
            containerRegistry.Register<INavigationService, PageNavigationService>();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();
    }
}
