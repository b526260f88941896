// Stand-in for the host's integrator: hands the plug-ins the host's services, each found by an
// interface it implements.
using System;
using System.Linq;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.Stubs
{
    public class Integrator : IIntegrator
    {
        private readonly object[] _services;

        public Integrator(params object[] services)
        {
            _services = services;
        }

        public object LocateService(Type serviceType)
        {
            return _services.FirstOrDefault(serviceType.IsInstanceOfType);
        }
    }
}
