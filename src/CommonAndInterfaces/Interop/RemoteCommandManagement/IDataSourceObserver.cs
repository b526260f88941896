/*
 * Declares the COM callback that tells an observer which server application has become the active
 * data source, passed as a BSTR.
 */
namespace Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("5ABEDFC8-9463-4C40-AE94-22A903F3F3EB")]
    public interface IDataSourceObserver
    {
        void NotifyActiveSourceChanged(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrServerApplication
            );
    }
}
