/*
 * Pins the buffer so the garbage collector cannot move it while Marshal copies to or from its
 * address, and frees the pin in a finally block even when the copy throws.
 */
using System;
using System.Runtime.InteropServices;

namespace Lornevia.CommonAndInterfaces.Utility
{
    /// <summary>
    /// Converts between a sequential struct and the raw bytes of its marshalled layout.
    /// </summary>
    public static class RawSerializing
    {
        public static object Deserialize(byte[] buffer, Type type)
        {
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure(handle.AddrOfPinnedObject(), type);
            }
            finally
            {
                handle.Free();
            }
        }

        public static byte[] Serialize(object structure)
        {
            // The buffer is sized by the marshalled layout, not by the managed object.
            byte[] buffer = new byte[Marshal.SizeOf(structure)];
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                // fDeleteOld is false because the new buffer holds no earlier structure whose
                // fields would need freeing.
                Marshal.StructureToPtr(structure, handle.AddrOfPinnedObject(), false);
            }
            finally
            {
                handle.Free();
            }
            return buffer;
        }
    }
}
