// Stand-in for CAB's event broker (see WorkItem.cs): events marked [EventPublication] reach every
// method marked [EventSubscription] with the same topic among the objects built in the tree.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Microsoft.Practices.CompositeUI.EventBroker
{
    public enum PublicationScope
    {
        Global
    }

    public enum ThreadOption
    {
        Publisher,
        UserInterface
    }

    [AttributeUsage(AttributeTargets.Event)]
    public class EventPublicationAttribute : Attribute
    {
        /// <summary>
        /// This stub discards the scope, so every publication reaches subscribers anywhere in the
        /// tree; CAB also has WorkItem and Descendants scopes, which limit delivery.
        /// </summary>
        public EventPublicationAttribute(string topic, PublicationScope scope)
        {
            Topic = topic;
        }

        public string Topic { get; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class EventSubscriptionAttribute : Attribute
    {
        public EventSubscriptionAttribute(string topic)
        {
            Topic = topic;
        }

        public string Topic { get; }
        public ThreadOption Thread { get; set; }
    }
}

namespace Microsoft.Practices.CompositeUI.Services
{
    using Microsoft.Practices.CompositeUI.EventBroker;

    /// <summary>
    /// Sets an item's [ServiceDependency] work item, creates its [CreateNew] properties in the same
    /// work item, and hands its publications and subscriptions to the root's event broker.
    /// </summary>
    public static class ObjectBuilder
    {
        public static void BuildUp(WorkItem workItem, object item)
        {
            foreach (PropertyInfo property in item.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                // In this stub a [ServiceDependency] property is set only when it can hold the
                // work item; any other type is left unset, whereas CAB looks up a service of that
                // type.
                if (property.IsDefined(typeof(ServiceDependencyAttribute), true) && property.PropertyType.IsInstanceOfType(workItem))
                    property.SetValue(item, workItem);
                else if (property.IsDefined(typeof(CreateNewAttribute), true))
                    property.SetValue(item, workItem.Items.AddNew(property.PropertyType));
            }
            workItem.RootWorkItem.EventBroker.Register(item);
        }
    }

    public class EventBrokerService
    {
        private class Subscription
        {
            public string Topic;
            public object Target;
            public MethodInfo Method;
            public SynchronizationContext Context;
        }

        private class Publication
        {
            public EventBrokerService Broker;
            public string Topic;

            public void Fire(object sender, EventArgs e) => Broker.Fire(Topic, sender, e);
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        public void Register(object item)
        {
            Type type = item.GetType();
            foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (EventSubscriptionAttribute subscription in method.GetCustomAttributes(typeof(EventSubscriptionAttribute), true))
                {
                    // A UI-thread subscriber keeps the context of the thread that built it.
                    SynchronizationContext context = subscription.Thread == ThreadOption.UserInterface ? SynchronizationContext.Current : null;
                    lock (_subscriptions)
                        _subscriptions.Add(new Subscription { Topic = subscription.Topic, Target = item, Method = method, Context = context });
                }
            }
            foreach (EventInfo publishedEvent in type.GetEvents(BindingFlags.Public | BindingFlags.Instance))
            {
                foreach (EventPublicationAttribute publication in publishedEvent.GetCustomAttributes(typeof(EventPublicationAttribute), true))
                {
                    Publication relay = new Publication { Broker = this, Topic = publication.Topic };
                    publishedEvent.AddEventHandler(item, Delegate.CreateDelegate(publishedEvent.EventHandlerType, relay, typeof(Publication).GetMethod("Fire")));
                }
            }
        }

        public void Unregister(object item)
        {
            lock (_subscriptions)
                _subscriptions.RemoveAll(subscription => subscription.Target == item);
        }

        private void Fire(string topic, object sender, EventArgs e)
        {
            List<Subscription> targets;
            lock (_subscriptions)
                targets = _subscriptions.Where(subscription => subscription.Topic == topic).ToList();
            // In this stub a throwing subscriber stops the remaining ones, and its exception
            // arrives wrapped in TargetInvocationException; CAB calls every subscriber first and
            // then throws an EventTopicException that gathers the failures.
            foreach (Subscription subscription in targets)
            {
                object[] arguments = { sender, e };
                if (subscription.Context != null)
                    subscription.Context.Send(state => subscription.Method.Invoke(subscription.Target, arguments), null);
                else
                    subscription.Method.Invoke(subscription.Target, arguments);
            }
        }
    }
}
