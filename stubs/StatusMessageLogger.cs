// Stand-in for the host's status message logger: keeps the messages, prints each new one and each
// acknowledgement, and hands each new one to its event clients.
using System;
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement;

namespace Lornevia.Stubs
{
    public class StatusMessageLogger : IStatusMessageLogger
    {
        public readonly List<StatusMessage> Messages = new List<StatusMessage>();
        private readonly List<IStatusMessageEventSink> _clients = new List<IStatusMessageEventSink>();

        public void LogMessage(string bstrMessageID, string bstrMessageText)
        {
            StatusMessage message = new StatusMessage(bstrMessageText);
            Messages.Add(message);
            Console.WriteLine("Message logged: " + bstrMessageText);
            foreach (IStatusMessageEventSink client in _clients.ToArray())
                client.NotifyNewMessage(message);
        }

        public void AcknowledgeMessage(IStatusMessage pIStatusMessage)
        {
            ((StatusMessage)pIStatusMessage).Acknowledged = true;
            Console.WriteLine("Message acknowledged: " + pIStatusMessage.MessageText);
        }

        public void AddEventClient(IStatusMessageEventSink pISink, uint facilityID, string bstrClientName)
        {
            _clients.Add(pISink);
        }
    }

    public class StatusMessage : IStatusMessage
    {
        public StatusMessage(string messageText)
        {
            MessageText = messageText;
        }

        public string MessageText { get; private set; }

        public bool Acknowledged { get; set; }
    }
}
