/*
 * Declares the COM callback through which a publisher pushes a processed data buffer to a
 * subscriber, tagged with its subscription cookie.
 */
namespace Lornevia.CommonAndInterfaces.Interop.ProcessingManagement
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("BAFFB98E-626D-4FD4-B61D-3849903F846C")]
    public interface IProcessedDataSubscriber
    {
        /// <summary>
        /// The marshaller sizes pBuf from nBufLength, the parameter at index 1.
        /// </summary>
        void NotifyDataChanged(
            [In]int lCookie,
            [In]int nBufLength,
            [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=1)] byte[] pBuf
            );
    }
}
