namespace Lornevia.CommonAndInterfaces.Interop.SounderOperationManagement
{
    using System;
    using System.Runtime.InteropServices;

    using Lornevia.CommonAndInterfaces.Interop;
    
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("E2BD6D24-7AF7-4A73-83DD-1F043DED7850")]
    public interface IOperationControlObserver
    {
        /// <summary>
        /// The sounder starts operating, live or as a replay of bstrFiles.
        /// </summary>
        void StartOperation(
            [In]bool bReplay,
            [In, MarshalAs(UnmanagedType.BStr)] string bstrFiles
            );

        /// <summary>
        /// The sounder stops operating.
        /// </summary>
        void TerminateOperation();
    }
}
