// Stand-in for Blend's EventTrigger: invokes its actions when the named event of the element it is
// attached to is raised, with the event's arguments as the parameter.
using System.Reflection;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    [ContentProperty("Actions")]
    public class EventTrigger : TriggerBase<DependencyObject>
    {
        public static readonly DependencyProperty EventNameProperty = DependencyProperty.Register(
            "EventName", typeof(string), typeof(EventTrigger), new PropertyMetadata("Loaded", OnEventNameChanged));

        private Delegate _handler;
        private EventInfo _event;
        private object _source;

        public EventTrigger()
        {
        }

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            RegisterEvent(AssociatedObject, EventName);
        }

        protected override void OnDetaching()
        {
            UnregisterEvent();
            base.OnDetaching();
        }

        private static void OnEventNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var trigger = (EventTrigger)d;
            if (trigger.AssociatedObject == null)
            {
                return;
            }

            trigger.UnregisterEvent();
            trigger.RegisterEvent(trigger.AssociatedObject, (string)e.NewValue);
        }

        private void RegisterEvent(object source, string eventName)
        {
            if (source == null || string.IsNullOrEmpty(eventName))
            {
                return;
            }

            var eventInfo = source.GetType().GetEvent(eventName);
            if (eventInfo == null)
            {
                throw new ArgumentException($"{source.GetType().Name} has no event {eventName}.");
            }

            var invoke = typeof(EventTrigger).GetMethod(nameof(OnEvent), BindingFlags.Instance | BindingFlags.NonPublic);
            _handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, this, invoke);
            eventInfo.AddEventHandler(source, _handler);
            _event = eventInfo;
            _source = source;
        }

        private void UnregisterEvent()
        {
            if (_event != null)
            {
                _event.RemoveEventHandler(_source, _handler);
            }

            _event = null;
            _source = null;
            _handler = null;
        }

        private void OnEvent(object sender, EventArgs eventArgs)
        {
            InvokeActions(eventArgs);
        }
    }
}
