/*
 * Base application that wires the container by naming convention and then chooses the first page.
 * RegisterTypes scans the core assembly and the derived app's assembly. OnInitialized runs in this
 * order: it initialises the thread helper, subscribes to profile restores, reports the launch and
 * calls the app's hook. It then navigates to the base path or to AuthenticationPage, depending on
 * the override flag and the login attempt. Sleep and resume pause or resume the cron scheduler
 * before publishing their events. A profile restored under a new device id has its old storage
 * folder moved under the new id.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PCLStorage;
using Prism.Events;
using Prism.Ioc;
using Prism.Unity;
using Xamarin.Forms;
using Dordetro.Core.Cron;
using Dordetro.Core.Events;
using Dordetro.Core.Extensions;
using Dordetro.Core.Model.AppData;
using Dordetro.Core.Services.Interfaces;
using Dordetro.Core.Utilities.General;
using Dordetro.Core.Utilities.Thread;

namespace Dordetro.Core
{
    /// <summary>
    /// The base of every Dordetro app: registers the core's and the app's services and pages, records the
    /// launch, restores the signed-in profile and chooses the first page.
    /// </summary>
    public abstract class DordetroPrismApplication : PrismApplication
    {
        public static double SafeInsetsTopBottomDP { get; set; }

        /// <summary>
        /// Navigation uses this value as an absolute path, prefixed with "/", which replaces the
        /// whole navigation stack.
        /// </summary>
        public abstract string ApplicationBasePath { get; }

        public abstract string ApplicationName { get; }

        /// <summary>
        /// Called from OnInitialized after the launch is reported and before any navigation.
        /// </summary>
        public virtual void OnDordetroApplicationInitialized()
        {
        }

        /// <summary>
        /// When true, startup goes straight to the base path without trying a login, and
        /// ResetBasePath runs after that navigation.
        /// </summary>
        public virtual bool ShouldOverrideAuthenticationWorkflow() => false;

        public virtual void SetCommonService()
        {
        }

        /// <summary>
        /// By default this asks the network service.
        /// </summary>
        public virtual Task<UserUtils.UserRegistered> IsUserRegistered(UserProfile user) => Container.Resolve<INetworkService>().IsUserRegistered(user);

        public virtual Task<bool> OnFirstLoginAsync(UserProfile user) => Task.FromResult(true);

        public virtual Task OnDeviceUnregistration(UserProfile user) => Task.CompletedTask;

        protected virtual void ResetBasePath()
        {
        }

        /// <summary>
        /// Each service interface (I&lt;Name&gt;) of the core and of the app is registered as a singleton with the class
        /// that implements it; interfaces that only the platform implements come from DependencyService; every page
        /// is registered for navigation by its class name.
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Distinct in the scan removes the second copy when the derived app lives in the core
            // assembly.
            RegisterByConvention(containerRegistry, typeof(DordetroPrismApplication).Assembly, GetType().Assembly);
        }

        public static void RegisterByConvention(IContainerRegistry containerRegistry, params Assembly[] assemblies)
        {
            var types = assemblies.Distinct().SelectMany(a => a.GetTypes()).ToArray();
            var classes = types.Where(t => t.IsClass && !t.IsAbstract && !t.IsGenericTypeDefinition).ToArray();
            foreach (var service in types.Where(t => t.IsInterface && !t.IsGenericTypeDefinition))
            {
                // Every concrete class implementing the interface counts. A "root" is one whose
                // base class does not itself implement it.
                var implementations = classes.Where(c => service.IsAssignableFrom(c)).ToArray();
                var roots = implementations.Where(c => !service.IsAssignableFrom(c.BaseType)).ToArray();
                // The class named like the interface without its leading "I" wins, so IUserService
                // takes UserService. Otherwise a single root is used. For example, A and B : A
                // implementing IFooService give roots [A], so A is chosen. Two unrelated
                // implementors with no name match give null, and the interface is left
                // unregistered.
                var implementation = implementations.FirstOrDefault(c => c.Name == service.Name.Substring(1)) ?? (roots.Length == 1 ? roots[0] : null);
                // Only service interfaces are registered here. For example, IPersistenceService
                // qualifies by its name, while record interfaces such as IUserProfileRecord are
                // skipped even when classes implement them.
                if (implementation != null && (service.Name.EndsWith("Service") || service.Namespace.Contains(".Services")))
                {
                    containerRegistry.RegisterSingleton(service, implementation);
                }
                else if (implementations.Length == 0)
                {
                    // When no class implements an interface, it is asked of DependencyService
                    // through reflection, because the type is known only at run time. A non-null
                    // global instance is registered as that interface.
                    var platform = typeof(DependencyService).GetMethod(nameof(DependencyService.Get)).MakeGenericMethod(service)
                        .Invoke(null, new object[] { DependencyFetchTarget.GlobalInstance });
                    if (platform != null)
                    {
                        containerRegistry.RegisterInstance(service, platform);
                    }
                }
            }
            // Each concrete Page is keyed by its class name. That key is what paths such as
            // "/AuthenticationPage" refer to.
            foreach (var page in classes.Where(c => typeof(Page).IsAssignableFrom(c)))
            {
                containerRegistry.RegisterForNavigation(page, page.Name);
            }
        }

        protected override async void OnInitialized()
        {
            // This runs first, on the thread that calls OnInitialized, before any other startup
            // work.
            ThreadHelper.Initialize(Environment.CurrentManagedThreadId);
            // The subscription is made before AttemptToLogin runs below.
            Container.Resolve<IEventAggregator>().GetEvent<UserRestoredEvent>().Subscribe(OnUserRestored);
            Container.Resolve<IDordetroService>().NotifyLaunch(ApplicationName);
            OnDordetroApplicationInitialized();

            // The three branches differ only in where they navigate and whether ResetBasePath
            // follows.
            if (ShouldOverrideAuthenticationWorkflow())
            {
                await NavigationService.NavigateAsync("/" + ApplicationBasePath);
                ResetBasePath();
            }
            else if (Container.Resolve<IUserService>().AttemptToLogin())
            {
                await NavigationService.NavigateAsync("/" + ApplicationBasePath);
            }
            else
            {
                await NavigationService.NavigateAsync("/AuthenticationPage");
            }
        }

        /// <summary>
        /// The scheduler is paused before subscribers hear of the sleep. On resume, it restarts
        /// before they hear of the resume.
        /// </summary>
        protected override void OnSleep()
        {
            CronScheduler.Sleep();
            Container.Resolve<IEventAggregator>().GetEvent<OnSleepEvent>().Publish();
        }

        protected override void OnResume()
        {
            CronScheduler.Resume();
            Container.Resolve<IEventAggregator>().GetEvent<OnResumeEvent>().Publish();
        }

        /// <summary>
        /// A profile signed in again under a new device id keeps its files: the old device's folder moves to the new id.
        /// </summary>
        private async void OnUserRestored(UserRestoredEventArgs args)
        {
            try
            {
                // When the device id is unchanged, nothing moves.
                if (args.OldDeviceId != args.NewUser.DeviceID)
                {
                    var storageService = Container.Resolve<IStorageService>();
                    // Init is awaited before CommonStorageDirectory is read.
                    await storageService.Init();
                    var common = storageService.CommonStorageDirectory;
                    if (await common.CheckExistsAsync(args.OldDeviceId) == ExistenceCheckResult.FolderExists)
                    {
                        var oldFolder = await common.GetFolderAsync(args.OldDeviceId);
                        // The target folder under the new id is created, or opened if it already
                        // exists, and the old folder is moved into it.
                        await oldFolder.MoveThisFolderToTargetAsync(await common.CreateFolderAsync(args.NewUser.DeviceID, CreationCollisionOption.OpenIfExists));
                    }
                }
            }
            catch (Exception e)
            {
                Container.Resolve<ILoggingService>().LogException(e, "Failed to move the restored profile's data");
            }
            finally
            {
                // Finished runs on every path, including unchanged ids and failures, so whoever
                // waits on the restore is always released.
                args.Finished();
            }
        }
    }
}
