// Stand-in for the Prism.Forms package (Prism 7.2): a behavior that runs a command when an event of its object fires.
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Behaviors
{
    /// <summary>
    /// It offers only EventName, Command and CommandParameter, unlike Prism, whose
    /// EventArgsParameterPath and EventArgsConverter properties can reshape the event arguments
    /// before they reach the command.
    /// </summary>
    public class EventToCommandBehavior : Behavior<View>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior), null,
                propertyChanged: (bindable, oldValue, newValue) => ((EventToCommandBehavior)bindable).OnEventNameChanged((string)oldValue, (string)newValue));

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior), null);

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior), null);

        private static readonly MethodInfo OnEventRaisedMethod =
            typeof(EventToCommandBehavior).GetMethod(nameof(OnEventRaised), BindingFlags.NonPublic | BindingFlags.Instance);

        private EventInfo eventInfo;
        private Delegate handler;

        public string EventName
        {
            get { return (string)GetValue(EventNameProperty); }
            set { SetValue(EventNameProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public View AssociatedObject { get; private set; }

        protected override void OnAttachedTo(View bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnAssociatedBindingContextChanged;
            AddHandler(EventName);
        }

        protected override void OnDetachingFrom(View bindable)
        {
            RemoveHandler();
            bindable.BindingContextChanged -= OnAssociatedBindingContextChanged;
            AssociatedObject = null;
            base.OnDetachingFrom(bindable);
        }

        private void OnAssociatedBindingContextChanged(object sender, EventArgs e)
        {
            BindingContext = AssociatedObject?.BindingContext;
        }

        private void OnEventNameChanged(string oldName, string newName)
        {
            if (AssociatedObject != null)
            {
                RemoveHandler();
                AddHandler(newName);
            }
        }

        // Builds a handler of the event's own delegate type that passes the event's last argument on.
        private void AddHandler(string eventName)
        {
            if (AssociatedObject == null || string.IsNullOrEmpty(eventName))
            {
                return;
            }
            eventInfo = AssociatedObject.GetType().GetRuntimeEvent(eventName)
                ?? throw new ArgumentException("EventToCommandBehavior: no event '" + eventName + "' on " + AssociatedObject.GetType().Name);
            var parameters = eventInfo.EventHandlerType.GetMethod("Invoke").GetParameters();
            var arguments = Array.ConvertAll(parameters, p => Expression.Parameter(p.ParameterType, p.Name));
            Expression eventArgs = arguments.Length == 0
                ? (Expression)Expression.Constant(null)
                : Expression.Convert(arguments[arguments.Length - 1], typeof(object));
            var body = Expression.Call(Expression.Constant(this), OnEventRaisedMethod, eventArgs);
            handler = Expression.Lambda(eventInfo.EventHandlerType, body, arguments).Compile();
            eventInfo.AddEventHandler(AssociatedObject, handler);
        }

        private void RemoveHandler()
        {
            if (eventInfo != null && handler != null && AssociatedObject != null)
            {
                eventInfo.RemoveEventHandler(AssociatedObject, handler);
            }
            eventInfo = null;
            handler = null;
        }

        private void OnEventRaised(object eventArgs)
        {
            var command = Command;
            if (command == null)
            {
                return;
            }
            // A CommandParameter that was explicitly set to null is passed as null, and the event
            // arguments, EventArgs.Empty included, are otherwise passed as they are; Prism falls
            // back to the event arguments whenever the parameter is null.
            var parameter = IsSet(CommandParameterProperty) ? CommandParameter : eventArgs;
            if (command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
