using System;
using System.Collections.Generic;
using System.Globalization;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// A named parameter of a component, with the subscribers that are told its value.
    /// </summary>
    public abstract class ProviderParameter
    {
        private readonly List<KeyValuePair<int, IParameterSubscriber2>> _subscribers = new List<KeyValuePair<int, IParameterSubscriber2>>();

        internal ParameterProviderComponent Owner;

        public string Name { get; protected set; }

        public string Description { get; protected set; }

        /// <summary>
        /// Subscribes under the caller's cookie. No value is sent until the next one is told.
        /// </summary>
        public void Subscribe_r(int cookie, IParameterSubscriber2 subscriber, out int hr, out string attDescr)
        {
            _subscribers.Add(new KeyValuePair<int, IParameterSubscriber2>(cookie, subscriber));
            hr = 0;
            attDescr = Description;
        }

        public bool Unsubscribe(int cookie, IParameterSubscriber2 subscriber)
        {
            return _subscribers.RemoveAll(s => s.Key == cookie && s.Value == subscriber) > 0;
        }

        /// <summary>
        /// A set from outside the component (the operator, through the parameter server). Returns
        /// 0, or non-zero when the value is refused.
        /// </summary>
        public abstract int SetFromOutside(object value);

        protected void Notify(object value)
        {
            foreach (KeyValuePair<int, IParameterSubscriber2> subscriber in _subscribers.ToArray())
                subscriber.Value.NotifyValueChanged(subscriber.Key, value, (ulong)DateTime.UtcNow.Ticks, null);
        }
    }

    public class ProviderParameter<T> : ProviderParameter
    {
        public T Value { get; private set; }

        public ProviderParameter<T> Initialize(string name, string description, T value)
        {
            Name = name;
            Description = description;
            Value = value;
            return this;
        }

        /// <summary>
        /// The component publishes a value: subscribers are told when it changed.
        /// </summary>
        public void Update(T value)
        {
            if (!Equals(Value, value))
                Set(value);
        }

        /// <summary>
        /// The component sets a value itself: subscribers are told every time, and no change
        /// events are raised.
        /// </summary>
        public void Set(T value)
        {
            Value = value;
            Notify(Published);
        }

        /// <summary>
        /// The value as subscribers are told it.
        /// </summary>
        protected virtual object Published
        {
            get { return Value; }
        }

        protected virtual bool InRange(T value)
        {
            return true;
        }

        /// <summary>
        /// ParameterChanging is raised while the old value is still in place, ParameterChanged
        /// after the new one is stored and told.
        /// </summary>
        public override int SetFromOutside(object value)
        {
            T newValue = (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
            if (!InRange(newValue))
                return 1;
            Owner?.OnParameterChanging(new ParameterChangingEventArgs(Name, newValue));
            Set(newValue);
            Owner?.OnParameterChanged(new ParameterChangedEventArgs(Name, newValue));
            return 0;
        }
    }
}
