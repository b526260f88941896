namespace Lornevia.CommonAndInterfaces.Interop.PersistState
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("A3A38D87-9587-4A49-A8EB-05D095B42BBF")]
    public interface IPersistStateDN
    {
        /// <summary>
        /// Restores the component state from the storage handed in as pUnkStateContext.
        /// </summary>
        void LoadState_r(
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkStateContext,
            [In]int persistStateFlag,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pIUnkClientsEnum,
            [Out] out int result
            );

        /// <summary>
        /// Writes the component state into the storage handed in as pUnkStateContext.
        /// </summary>
        void SaveState_r(
            [In, MarshalAs(UnmanagedType.IUnknown)] object pUnkStateContext,
            [In]int persistStateFlag,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pIUnkClientsEnum,
            [Out] out int result
            );
    }
}
