// Stand-in for the host's sounder operation control: keeps the observers, and the host starts and
// terminates operation.
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.SounderOperationManagement;
using Lornevia.CommonAndInterfaces.ManagedInterfaces;

namespace Lornevia.Stubs
{
    public class SounderOperationControl : ISounderOperationControl, IOperationControlPublisher
    {
        private readonly List<IOperationControlObserver> _observers = new List<IOperationControlObserver>();

        public void SubscribeMode(IOperationControlObserver pIObserver, int lMode, int lFlags)
        {
            _observers.Add(pIObserver);
        }

        public void StartOperation()
        {
            foreach (IOperationControlObserver observer in _observers.ToArray())
                observer.StartOperation(false, "");
        }

        public void TerminateOperation()
        {
            foreach (IOperationControlObserver observer in _observers.ToArray())
                observer.TerminateOperation();
        }
    }
}
