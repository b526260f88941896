/*
 * Declares the COM interface through which an observer subscribes to sounder operation in one
 * mode; the publisher then calls its StartOperation and TerminateOperation.
 */
namespace Lornevia.CommonAndInterfaces.Interop.SounderOperationManagement
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    /// <summary>
    /// lMode carries a SounderMode value cast to int, such as 1 for SounderMode_Active.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("0388F057-2D9A-4F79-9E38-BFD4DD74C897")]
    public interface IOperationControlPublisher
    {
        /// <summary>
        /// Subscribes pIObserver to the operation of the given SounderMode.
        /// </summary>
        void SubscribeMode(
            [In, MarshalAs(UnmanagedType.Interface)] IOperationControlObserver pIObserver,
            [In]int lMode,
            [In]int lFlags
            );
    }
}
