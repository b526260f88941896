/*
 * Declares the COM interface of one logged status message, which the logger hands to event sinks
 * and takes back in AcknowledgeMessage.
 */
namespace Lornevia.CommonAndInterfaces.Interop.StatusMessageManagement
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("97F6AE8E-C554-47D9-86AE-F5F9A89F4BB0")]
    public interface IStatusMessage
    {
        /// <summary>
        /// The text of the message.
        /// </summary>
        string MessageText
        {
            // The text is marshalled back as a BSTR.
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
        }
    }
}
