namespace Lornevia.CommonAndInterfaces.Interop.RemoteCommandManagement
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("81E42058-31F5-4E53-BDA8-55C2D3EDFF09")]
    public interface IDataSourceManager
    {
        /// <summary>
        /// Registers pIObserver to be told when the active data source changes.
        /// </summary>
        void AddDataSourceObserver(
            [In, MarshalAs(UnmanagedType.Interface)] IDataSourceObserver pIObserver
            );

        /// <summary>
        /// Unregisters pIObserver.
        /// </summary>
        void RemoveDataSourceObserver(
            [In, MarshalAs(UnmanagedType.Interface)] IDataSourceObserver pIObserver
            );
    }
}
