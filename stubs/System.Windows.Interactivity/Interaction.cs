// Stands in for System.Windows.Interactivity (Blend SDK, not served): Interaction.Triggers on an element,
// an EventTrigger that fires on a named event of that element, and InvokeCommandAction that runs a command.
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]

namespace System.Windows.Interactivity
{
    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// The triggers of the element; made on first use, each joined to the element as it is added.
        /// </summary>
        public static TriggerCollection GetTriggers(DependencyObject obj)
        {
            var triggers = (TriggerCollection)obj.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection(obj);
                obj.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }
    }

    public sealed class TriggerCollection : FreezableCollection<TriggerBase>
    {
        private readonly DependencyObject host;

        internal TriggerCollection(DependencyObject host)
        {
            this.host = host;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        /// <summary>
        /// Only added triggers are handled, so one removed from the collection keeps its event
        /// handler on the element, where the Blend SDK detaches it.
        /// </summary>
        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (host != null && e.NewItems != null)
            {
                foreach (TriggerBase trigger in e.NewItems)
                {
                    trigger.Attach(host);
                }
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            // A copy made by Freezable cloning has no host, so its triggers never attach, unlike
            // the Blend SDK's collection, which attaches to the element it is later associated
            // with.
            return new TriggerCollection(null);
        }
    }

    [ContentProperty("Actions")]
    public abstract class TriggerBase : Freezable
    {
        private readonly TriggerActionCollection actions = new TriggerActionCollection();

        protected TriggerBase()
        {
            // The actions reach the element's DataContext through the trigger, as bindings on them need.
            OnFreezablePropertyChanged(null, actions);
        }

        public TriggerActionCollection Actions
        {
            get { return actions; }
        }

        internal abstract void Attach(DependencyObject host);

        protected void InvokeActions(object parameter)
        {
            foreach (var action in actions)
            {
                action.Invoke(parameter);
            }
        }
    }

    public sealed class TriggerActionCollection : FreezableCollection<TriggerAction>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new TriggerActionCollection();
        }
    }

    public abstract class TriggerAction : Freezable
    {
        internal abstract void Invoke(object parameter);
    }

    /// <summary>
    /// Fires its actions each time the element raises the event named EventName (default Loaded).
    /// </summary>
    public class EventTrigger : TriggerBase
    {
        public string EventName { get; set; } = "Loaded";

        internal override void Attach(DependencyObject host)
        {
            // The event is looked up only on the host element itself, while the Blend SDK's
            // EventTrigger can also listen on another source through SourceName or SourceObject.
            var eventInfo = host.GetType().GetEvent(EventName, BindingFlags.Instance | BindingFlags.Public);
            if (eventInfo == null)
            {
                throw new ArgumentException("No event " + EventName + " on " + host.GetType().Name);
            }
            var handler = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.Instance | BindingFlags.NonPublic);
            eventInfo.AddEventHandler(host, Delegate.CreateDelegate(eventInfo.EventHandlerType, this, handler));
        }

        private void OnEvent(object sender, EventArgs e)
        {
            InvokeActions(e);
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    /// <summary>
    /// Runs Command with CommandParameter when it can run.
    /// </summary>
    public sealed class InvokeCommandAction : TriggerAction
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register(
            "Command", typeof(ICommand), typeof(InvokeCommandAction), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register(
            "CommandParameter", typeof(object), typeof(InvokeCommandAction), new PropertyMetadata(null));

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

        internal override void Invoke(object parameter)
        {
            var command = Command;
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InvokeCommandAction();
        }
    }
}
