using System;
using System.Runtime.InteropServices;

namespace DevOperate
{
    /// <summary>
    /// Turns the packed parameter structures into the bytes a frame carries, and back.
    /// </summary>
    public static class ObjHelper
    {
        public static byte[] RawSerialize(object obj)
        {
            int size = Marshal.SizeOf(obj);
            byte[] buffer = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(obj, ptr, false);
                Marshal.Copy(ptr, buffer, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return buffer;
        }

        /// <summary>
        /// Fills obj from data at offset and returns the offset after it, or -1 when data is too short.
        /// </summary>
        public static int RawDeserialize(byte[] data, int offset, object obj)
        {
            int size = Marshal.SizeOf(obj);
            if (data == null || offset < 0 || data.Length - offset < size)
                return -1;
            IntPtr ptr = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.Copy(data, offset, ptr, size);
                Marshal.PtrToStructure(ptr, obj);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }
            return offset + size;
        }

        /// <summary>
        /// A deep copy of a packed structure, made through its bytes.
        /// </summary>
        public static object RawClone(object obj)
        {
            object copy = Activator.CreateInstance(obj.GetType());
            RawDeserialize(RawSerialize(obj), 0, copy);
            return copy;
        }
    }
}
