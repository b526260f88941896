namespace Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("B860A576-AB6F-42EC-A4BD-A8BD34443932")]
    public interface IStatusMessageLogger
    {
        /// <summary>
        /// Logs a new message and hands it to the event clients.
        /// </summary>
        void LogMessage(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrMessageID,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrMessageText
            );

        /// <summary>
        /// Acknowledges a logged message.
        /// </summary>
        void AcknowledgeMessage(
            [In, MarshalAs(UnmanagedType.Interface)] IStatusMessage pIStatusMessage
            );

        /// <summary>
        /// Registers pISink to be told of new messages of the given facility.
        /// </summary>
        void AddEventClient(
            [In, MarshalAs(UnmanagedType.Interface)] IStatusMessageEventSink pISink,
            [In]uint facilityID,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrClientName
            );
    }
}
