/*
 * Converts between managed strings and zero-terminated UTF-8 byte buffers in unmanaged memory for
 * native interop.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Dordetro.Core.Utilities.Unsafe
{
    public static class UnsafeUtils
    {
        public static unsafe string StringFromNativeUTF8(IntPtr nativeUtf8)
        {
            if (nativeUtf8 != IntPtr.Zero)
            {
                byte* nativeUtf8Ptr2 = (byte*) nativeUtf8.ToPointer();
                int len = 0;
                while (nativeUtf8Ptr2[len] != 0) ++len;
                byte[] buffer = new byte[len];
                System.Runtime.InteropServices.Marshal.Copy(nativeUtf8, buffer, 0, len);
                return System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
            }
            return null;
        }

        public static IntPtr Utf8IntPtrFromString(string str)
        {
            if (!String.IsNullOrEmpty(str))
            {
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(str);
                // One extra byte holds the terminating zero written below. The caller owns this
                // memory and frees it with Marshal.FreeHGlobal.
                IntPtr unmanagedPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(buffer.Length + 1);
                System.Runtime.InteropServices.Marshal.Copy(buffer, 0, unmanagedPointer, buffer.Length);
                System.Runtime.InteropServices.Marshal.WriteByte(unmanagedPointer, buffer.Length, 0);
                return unmanagedPointer;
            }
            // Null and empty strings both map to IntPtr.Zero, which StringFromNativeUTF8 turns
            // back into null, not an empty string.
            return System.IntPtr.Zero;
        }
    }
}
