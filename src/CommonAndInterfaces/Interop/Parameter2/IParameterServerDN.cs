namespace Lornevia.CommonAndInterfaces.Interop.Parameter2
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("6870971D-FFB5-49DA-8AA7-0083C22A7CE0")]
    public interface IParameterServerDN
    {
        /// <summary>
        /// Subscribes to the parameter at bstrPath ("source/component/parameter"). plCookie gets a
        /// non-zero cookie; an unknown path leaves it 0 and sets phr non-zero.
        /// </summary>
        void Subscribe_r(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrPath,
            [In, MarshalAs(UnmanagedType.Interface)] IParameterSubscriber2 pISubscriber,
            [In, Out] ref int plCookie,
            [In, Out] ref int phr
            );

        /// <summary>
        /// Closes the subscription opened on bstrPath under lCookie; phr is non-zero when none is found.
        /// </summary>
        void CloseSubscription_r(
            [In, MarshalAs(UnmanagedType.BStr)] string bstrPath,
            [In]int lCookie,
            [In, MarshalAs(UnmanagedType.Interface)] IParameterSubscriber2 pISubscriber,
            [In, Out] ref int phr
            );
    }
}
