// Stand-in for the part that the host's bottom profile manager and processing manager share:
// subscriptions on the data of one id, and the data of that id marshalled into a buffer for them.
using System;
using System.Collections.Generic;
using System.Linq;
using Lornevia.CommonAndInterfaces.Interop.ProcessingManagement;
using Lornevia.CommonAndInterfaces.Utility;

namespace Lornevia.Stubs
{
    public abstract class ProcessedDataPublisher : IProcessedDataPublisher
    {
        private readonly string _dataFormatPrefix;
        private readonly Dictionary<int, KeyValuePair<string, IProcessedDataSubscriber>> _subscriptions = new Dictionary<int, KeyValuePair<string, IProcessedDataSubscriber>>();
        private int _lastCookie;

        protected ProcessedDataPublisher(string dataFormatPrefix)
        {
            _dataFormatPrefix = dataFormatPrefix;
        }

        /// <summary>
        /// The ids that have an open subscription.
        /// </summary>
        public IEnumerable<string> Subscribed
        {
            get { return _subscriptions.Values.Select(s => s.Key); }
        }

        public void OpenSubscription(string bstrDataFormat, IProcessedDataSubscriber pISubscriber, out int lCookie)
        {
            lCookie = 0;
            if (!bstrDataFormat.StartsWith(_dataFormatPrefix, StringComparison.Ordinal))
                return;
            lCookie = ++_lastCookie;
            _subscriptions[lCookie] = new KeyValuePair<string, IProcessedDataSubscriber>(bstrDataFormat.Substring(_dataFormatPrefix.Length), pISubscriber);
        }

        public void CloseDataSubscription(int lCookie)
        {
            _subscriptions.Remove(lCookie);
        }

        protected void Send(string id, object data)
        {
            byte[] buffer = RawSerializing.Serialize(data);
            foreach (KeyValuePair<int, KeyValuePair<string, IProcessedDataSubscriber>> subscription in _subscriptions.Where(s => s.Value.Key == id).ToArray())
                subscription.Value.Value.NotifyDataChanged(subscription.Key, buffer.Length, buffer);
        }
    }
}
