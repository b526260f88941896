// Stand-in for the host's data source manager: keeps the observers, and the host switches the
// active data source.
using System.Collections.Generic;
using Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement;

namespace Lornevia.Stubs
{
    public class DataSourceManager : IDataSourceManager
    {
        private readonly List<IDataSourceObserver> _observers = new List<IDataSourceObserver>();

        public void AddDataSourceObserver(IDataSourceObserver pIObserver)
        {
            _observers.Add(pIObserver);
        }

        public void RemoveDataSourceObserver(IDataSourceObserver pIObserver)
        {
            _observers.Remove(pIObserver);
        }

        public void SetActiveSource(string source)
        {
            foreach (IDataSourceObserver observer in _observers.ToArray())
                observer.NotifyActiveSourceChanged(source);
        }
    }
}
