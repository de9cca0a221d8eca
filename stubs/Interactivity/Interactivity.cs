// Stand-in for System.Windows.Interactivity and the CallMethodAction of Microsoft.Expression.Interactions
// (Blend SDK), which no registry serves: the members the Power Supply Monitoring Tool (034) uses,
// Behavior<T> for ApplicationCommandBehavior and Interaction.Triggers / EventTrigger /
// CallMethodAction for the XAML that calls view-model methods with event signatures.
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactivity", "System.Windows.Interactivity")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/expression/2010/interactions", "Microsoft.Expression.Interactivity.Core")]

namespace System.Windows.Interactivity
{
    /// <summary>Something that is attached to one element.</summary>
    public abstract class AttachableBase : Freezable
    {
        protected DependencyObject AssociatedElement { get; private set; }

        /// <summary>
        /// Attach accepts any element and can be called again with no check.
        /// System.Windows.Interactivity throws when an instance is hosted in a second place, or
        /// when a Behavior&lt;T&gt; is attached to an element that is not a T. Here a wrong type
        /// shows only as an InvalidCastException when AssociatedObject is read.
        /// </summary>
        public void Attach(DependencyObject element)
        {
            AssociatedElement = element;
            OnAttachedCore();
        }

        internal abstract void OnAttachedCore();

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>A behaviour attached to an element of type T.</summary>
    public abstract class Behavior<T> : AttachableBase where T : DependencyObject
    {
        protected T AssociatedObject { get { return (T)AssociatedElement; } }

        internal override void OnAttachedCore()
        {
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }
    }

    /// <summary>An action run by a trigger, with the event's arguments.</summary>
    public abstract class TriggerAction : AttachableBase
    {
        internal override void OnAttachedCore()
        {
        }

        public DependencyObject AssociatedObject { get { return AssociatedElement; } }

        public abstract void Invoke(object parameter);
    }

    public class TriggerActionCollection : Collection<TriggerAction>
    {
    }

    /// <summary>Runs its actions when the named event of the element it is attached to is raised.</summary>
    [ContentProperty("Actions")]
    public class EventTrigger : AttachableBase
    {
        public EventTrigger()
        {
            Actions = new TriggerActionCollection();
        }

        /// <summary>
        /// EventName has no default here, so a trigger without one fails when it is attached,
        /// because GetEvent is called with null; in System.Windows.Interactivity, EventTrigger
        /// listens to Loaded by default.
        /// </summary>
        public string EventName { get; set; }

        public TriggerActionCollection Actions { get; private set; }

        internal override void OnAttachedCore()
        {
            foreach (TriggerAction action in Actions)
                action.Attach(AssociatedElement);
            EventInfo info = AssociatedElement.GetType().GetEvent(EventName);
            if (info == null)
                throw new ArgumentException("No event " + EventName + " on " + AssociatedElement.GetType().Name);
            MethodInfo handler = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            info.AddEventHandler(AssociatedElement, Delegate.CreateDelegate(info.EventHandlerType, this, handler));
        }

        void OnEvent(object sender, EventArgs e)
        {
            foreach (TriggerAction action in Actions)
                action.Invoke(e);
        }
    }

    /// <summary>
    /// Items are attached to Owner as soon as they are inserted, and nothing detaches them, because
    /// removal is not overridden. A removed trigger therefore keeps its event handler, unlike
    /// System.Windows.Interactivity, whose collections detach items on removal.
    /// </summary>
    public class TriggerCollection : Collection<EventTrigger>
    {
        internal DependencyObject Owner;

        protected override void InsertItem(int index, EventTrigger item)
        {
            base.InsertItem(index, item);
            item.Attach(Owner);
        }
    }

    /// <summary>
    /// As with TriggerCollection, a removed behaviour stays attached.
    /// </summary>
    public class BehaviorCollection : Collection<AttachableBase>
    {
        internal DependencyObject Owner;

        protected override void InsertItem(int index, AttachableBase item)
        {
            base.InsertItem(index, item);
            item.Attach(Owner);
        }
    }

    /// <summary>The attached collections Interaction.Triggers and Interaction.Behaviors.</summary>
    public static class Interaction
    {
        static readonly DependencyProperty TriggersProperty = DependencyProperty.RegisterAttached(
            "ShadowTriggers", typeof(TriggerCollection), typeof(Interaction), new PropertyMetadata(null));

        static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction), new PropertyMetadata(null));

        public static TriggerCollection GetTriggers(DependencyObject element)
        {
            var triggers = (TriggerCollection)element.GetValue(TriggersProperty);
            if (triggers == null)
            {
                triggers = new TriggerCollection { Owner = element };
                element.SetValue(TriggersProperty, triggers);
            }
            return triggers;
        }

        public static BehaviorCollection GetBehaviors(DependencyObject element)
        {
            var behaviors = (BehaviorCollection)element.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection { Owner = element };
                element.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}

namespace Microsoft.Expression.Interactivity.Core
{
    using System.Windows.Interactivity;

    /// <summary>Calls MethodName on TargetObject (the element's DataContext when not set), either
    /// without arguments or as (sender, eventArgs) with the element as sender.</summary>
    public class CallMethodAction : TriggerAction
    {
        public static readonly DependencyProperty TargetObjectProperty = DependencyProperty.Register(
            "TargetObject", typeof(object), typeof(CallMethodAction), new PropertyMetadata(null));

        public object TargetObject
        {
            get { return GetValue(TargetObjectProperty); }
            set { SetValue(TargetObjectProperty, value); }
        }

        public string MethodName { get; set; }

        public override void Invoke(object parameter)
        {
            object target = TargetObject;
            var element = AssociatedObject as FrameworkElement;
            if (target == null && element != null)
                target = element.DataContext;
            if (target == null)
                return;
            foreach (MethodInfo method in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (method.Name != MethodName)
                    continue;
                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length == 0)
                {
                    method.Invoke(target, null);
                    return;
                }
                if (parameters.Length == 2 && parameters[1].ParameterType.IsInstanceOfType(parameter))
                {
                    method.Invoke(target, new object[] { AssociatedObject, parameter });
                    return;
                }
            }
        }
    }
}
