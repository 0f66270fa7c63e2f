/*
 * Acts as a brief transit page: when navigated to, it logs, waits two seconds and then navigates
 * to AuthenticationPage, while the other overrides only defer to the base class.
 */
using Docunet.Services;
using Prism.Events;
using Prism.Logging;
using Prism.Navigation;
using System.Threading.Tasks;
using Dordetro.Core.Services.Interfaces;
using IAppService = Docunet.Services.IAppService;

namespace Docunet.ViewModels.Custom
{
    public class IntermediateAddUserPageViewModel : ViewModelBase
    {
        public IntermediateAddUserPageViewModel(INavigationService navigationService, 
                                                IAppService appService, 
                                                ILoggingService loggerFacade,
                                                IEventAggregator eventAggregator) : base(navigationService, appService, loggerFacade, eventAggregator)
        {
        }

        public override void OnNavigatedFrom(INavigationParameters parameters)
        {
            base.OnNavigatedFrom(parameters);
        }

        /// <summary>
        /// Being async void, this returns to the navigation caller at the first await, so the
        /// caller's navigation finishes before the delay runs, and exceptions after that point
        /// can't reach the caller.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            LoggerFacade.Log("Intermediate add user page, navigating to the authentication page.", Category.Info, Priority.Medium);

            base.OnNavigatedTo(parameters);

            await Task.Delay(2000);

            if (NavigationService != null)
            {
                // The leading slash makes this an absolute Prism navigation, which replaces the
                // navigation stack instead of pushing onto it.
                await NavigationService.NavigateAsync("/AuthenticationPage");
            }
        }

        public override void OnNavigatingTo(INavigationParameters parameters)
        {
            base.OnNavigatingTo(parameters);
        }

        public override string ToString()
        {
            return base.ToString();
        }
    }
}
