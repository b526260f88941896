/*
 * Declares the COM callback that the status message logger calls for each new message of the
 * facility the sink was registered for.
 */
namespace Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    /// <summary>
    /// The message passed in can be read or handed to AcknowledgeMessage.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CA40ECAF-A4B1-4987-B2DF-1808C2416697")]
    public interface IStatusMessageEventSink
    {
        /// <summary>
        /// Called with each new message logged.
        /// </summary>
        void NotifyNewMessage(
            [In, MarshalAs(UnmanagedType.Interface)] IStatusMessage pIStatusMessage
            );
    }
}
