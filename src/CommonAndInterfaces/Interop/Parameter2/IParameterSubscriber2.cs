namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("B9D9CE1A-5C43-4D81-BC09-24AB96F49847")]
    public interface IParameterSubscriber2
    {
        /// <summary>
        /// Reports that an attribute of the subscribed parameter changed.
        /// </summary>
        void NotifyAttributeChanged(
            [In]int lCookie,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrAttribName,
            [In, MarshalAs(UnmanagedType.Struct)] object vAttribValue,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pIUnkParam
            );

        /// <summary>
        /// Reports the new value of the parameter subscribed under lCookie.
        /// </summary>
        void NotifyValueChanged(
            [In]int lCookie,
            [In, MarshalAs(UnmanagedType.Struct)] object vPar,
            [In]ulong dwlTime,
            [In, MarshalAs(UnmanagedType.IUnknown)] object pIUnkParam
            );
    }
}
