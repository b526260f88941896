/*
 * Keeps a component's parameters by name and raises their change events, since Add makes the
 * component each parameter's Owner. The host calls AcquireServices first, which stores the
 * integrator, then Start and Stop; each defers to an overridable hook that returns true unless
 * overridden.
 */
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.CommonAndInterfaces.Utility.Parameter.Provider
{
    /// <summary>
    /// Base of a plug-in component that publishes parameters. The host hands in its services with
    /// AcquireServices, then calls Start and Stop.
    /// </summary>
    public abstract class ParameterProviderComponent
    {
        /// <summary>
        /// Keyed by parameter name; adding a second parameter under the same name replaces the
        /// first.
        /// </summary>
        private readonly Dictionary<string, ProviderParameter> _parameters = new Dictionary<string, ProviderParameter>();

        public IIntegrator Integrator { get; private set; }

        public event EventHandler<ParameterChangingEventArgs> ParameterChanging;

        public event EventHandler<ParameterChangedEventArgs> ParameterChanged;

        public bool AcquireServices(IIntegrator integrator)
        {
            // Stored before the hook runs, so an OnAcquireServices override can already call
            // LocateService.
            Integrator = integrator;
            return OnAcquireServices();
        }

        public bool Start()
        {
            return OnStart();
        }

        public bool Stop()
        {
            return OnStop();
        }

        /// <summary>
        /// The parameter added under name, or null.
        /// </summary>
        public ProviderParameter GetParameter(string name)
        {
            ProviderParameter parameter;
            _parameters.TryGetValue(name, out parameter);
            return parameter;
        }

        protected virtual bool OnAcquireServices()
        {
            return true;
        }

        protected virtual bool OnStart()
        {
            return true;
        }

        protected virtual bool OnStop()
        {
            return true;
        }

        protected T LocateService<T>() where T : class
        {
            // Returns null before AcquireServices, and also when no service implements T.
            return Integrator == null ? null : Integrator.LocateService(typeof(T)) as T;
        }

        protected void Add(ProviderParameter parameter)
        {
            // Without an Owner, SetFromOutside still stores and tells the value but raises no
            // events.
            parameter.Owner = this;
            _parameters[parameter.Name] = parameter;
        }

        internal void OnParameterChanging(ParameterChangingEventArgs args)
        {
            // With no handlers attached, nothing is raised.
            ParameterChanging?.Invoke(this, args);
        }

        internal void OnParameterChanged(ParameterChangedEventArgs args)
        {
            ParameterChanged?.Invoke(this, args);
        }
    }
}
