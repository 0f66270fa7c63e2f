// Stand-in for the Prism.Core and Prism.Forms packages (Prism 7.2): BindableBase and the view model locator.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Mvvm")]
[assembly: XmlnsDefinition("http://prismlibrary.com", "Prism.Behaviors")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty =
            BindableProperty.CreateAttached("AutowireViewModel", typeof(bool?), typeof(ViewModelLocator), null,
                propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable)
        {
            return (bool?)bindable.GetValue(AutowireViewModelProperty);
        }

        public static void SetAutowireViewModel(BindableObject bindable, bool? value)
        {
            bindable.SetValue(AutowireViewModelProperty, value);
        }

        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if ((bool?)newValue == true)
            {
                ViewModelLocationProvider.AutoWireViewModelChanged(bindable, (view, viewModel) => ((BindableObject)view).BindingContext = viewModel);
            }
        }
    }

    public static class ViewModelLocationProvider
    {
        // Finds the view model of a view by convention and resolves it through the application's container,
        // with an INavigationService bound to the view's page.
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContextCallback)
        {
            var viewModelType = GetViewModelType(view.GetType());
            if (viewModelType == null)
            {
                return;
            }
            // If no Prism application is running, this stub throws. Prism instead falls back to
            // its default view model factory, which creates the view model with
            // Activator.CreateInstance.
            var container = PrismApplicationBase.Current?.Container
                ?? throw new InvalidOperationException("No PrismApplication is running: cannot resolve " + viewModelType.FullName);
            var navigationService = container.Resolve(typeof(INavigationService));
            if (navigationService is PageNavigationService pageNavigation)
            {
                pageNavigation.Page = view as Page ?? PageUtilities.GetContainingPage(view as Element);
            }
            var viewModel = container.Resolve(viewModelType, (typeof(INavigationService), navigationService));
            setDataContextCallback(view, viewModel);
        }

        // X.Views.Y -> X.ViewModels.YViewModel; a name ending in "View" gets "Model"; looked up in the view's assembly.
        internal static Type GetViewModelType(Type viewType)
        {
            // This stub consults only the naming convention. Prism first checks view-to-view-model
            // mappings registered with ViewModelLocationProvider.Register and a resolver that can
            // be replaced.
            var viewName = viewType.FullName.Replace(".Views.", ".ViewModels.");
            var suffix = viewName.EndsWith("View") ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(viewName + suffix);
        }
    }
}
