namespace Lornevia.CommonAndInterfaces.Interop.ProcessingManagement
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("ED086E4D-1EA9-4C51-81ED-08C1B866B2D9")]
    public interface IProcessedDataPublisher
    {
        /// <summary>
        /// Opens a subscription on the data named by bstrDataFormat, e.g. "BottomProfile,FanID=PV1".
        /// lCookie is 0 when it fails.
        /// </summary>
        void OpenSubscription(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrDataFormat,
            [In, MarshalAs(UnmanagedType.Interface)] IProcessedDataSubscriber pISubscriber,
            [Out] out int lCookie
            );

        /// <summary>
        /// Closes the subscription identified by lCookie.
        /// </summary>
        void CloseDataSubscription(
            [In]int lCookie
            );
    }
}
