// Stand-in for the host's parameter server: paths "<source>/<component>/<parameter>" of the
// components registered under a source, the string[] values that the host itself publishes, and
// the operator's set of a component parameter.
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.Parameter2;
using Lornevia.CommonAndInterfaces.Utility.Parameter.Provider;

namespace Lornevia.Stubs
{
    public class ParameterServer : IParameterServerDN
    {
        public const string ProfilesPath = "local/SaBottomProfileManager/Profiles";
        public const string ChannelsPath = "local/TransceiverMgr/Channels";
        private const int E_Fail = unchecked((int)0x80004005);

        private readonly Dictionary<string, ProviderParameter<string[]>> _hostValues = new Dictionary<string, ProviderParameter<string[]>>();
        private readonly Dictionary<string, ParameterProviderComponent> _components = new Dictionary<string, ParameterProviderComponent>();
        private readonly Dictionary<int, string> _open = new Dictionary<int, string>();
        private int _lastCookie;

        public ParameterServer()
        {
            foreach (string path in new[] { ProfilesPath, ChannelsPath })
                _hostValues[path] = new ProviderParameter<string[]>().Initialize(path, "Published by the host", null);
        }

        /// <summary>
        /// The paths of the subscriptions that are open.
        /// </summary>
        public IEnumerable<string> OpenSubscriptions
        {
            get { return _open.Values; }
        }

        public void Register(string source, string componentName, ParameterProviderComponent component)
        {
            _components[source + "/" + componentName] = component;
        }

        /// <summary>
        /// The host publishes a new value of one of its own paths.
        /// </summary>
        public void Publish(string path, string[] value)
        {
            _hostValues[path].Set(value);
        }

        /// <summary>
        /// The operator sets a component parameter. Returns 0, or non-zero when refused.
        /// </summary>
        public int SetValue(string path, object value)
        {
            ProviderParameter parameter = Find(path);
            return parameter == null ? E_Fail : parameter.SetFromOutside(value);
        }

        /// <summary>
        /// phr is only written on a failure.
        /// </summary>
        public void Subscribe_r(string bstrPath, IParameterSubscriber2 pISubscriber, ref int plCookie, ref int phr)
        {
            ProviderParameter parameter = Find(bstrPath);
            if (parameter == null)
            {
                plCookie = 0;
                phr = E_Fail;
                return;
            }
            int hr;
            string attDescr;
            plCookie = ++_lastCookie;
            parameter.Subscribe_r(plCookie, pISubscriber, out hr, out attDescr);
            _open[plCookie] = bstrPath;
        }

        public void CloseSubscription_r(string bstrPath, int lCookie, IParameterSubscriber2 pISubscriber, ref int phr)
        {
            string path;
            if (_open.TryGetValue(lCookie, out path) && path == bstrPath && Find(path).Unsubscribe(lCookie, pISubscriber))
                _open.Remove(lCookie);
            else
                phr = E_Fail;
        }

        private ProviderParameter Find(string path)
        {
            ProviderParameter<string[]> hostValue;
            if (_hostValues.TryGetValue(path, out hostValue))
                return hostValue;
            int slash = path.LastIndexOf('/');
            ParameterProviderComponent component;
            if (slash < 0 || !_components.TryGetValue(path.Substring(0, slash), out component))
                return null;
            return component.GetParameter(path.Substring(slash + 1));
        }
    }
}
