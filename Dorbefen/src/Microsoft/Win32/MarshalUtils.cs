namespace Microsoft.Win32 {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Copies managed arrays to and from COM task memory for the custom marshalers.
    /// </summary>
    internal static class MarshalUtils {
        /// <summary>
        /// Copies a non-null array into a new COM task memory block and points ptr and count at it.
        /// A null array frees the block that ptr and count describe and sets both to zero.
        /// LPWStr stores one task memory string per element, the block holding their pointers;
        /// Struct stores the structs one after another.
        /// </summary>
        internal static void ArrayToPtr<T>(T[] array, UnmanagedType type, ref IntPtr ptr, ref uint count) {
            int size = (type == UnmanagedType.LPWStr) ? IntPtr.Size : Marshal.SizeOf(typeof(T));
            if (array != null) {
                IntPtr block = Marshal.AllocCoTaskMem(size * array.Length);
                for (int i = 0; i < array.Length; i++) {
                    IntPtr element = new IntPtr(block.ToInt64() + (long)i * size);
                    if (type == UnmanagedType.LPWStr) {
                        Marshal.WriteIntPtr(element, Marshal.StringToCoTaskMemUni((string)(object)array[i]));
                    } else {
                        Marshal.StructureToPtr(array[i], element, false);
                    }
                }
                ptr = block;
                count = (uint)array.Length;
            } else {
                if (ptr != IntPtr.Zero) {
                    for (uint i = 0; i < count; i++) {
                        IntPtr element = new IntPtr(ptr.ToInt64() + (long)i * size);
                        if (type == UnmanagedType.LPWStr) {
                            Marshal.FreeCoTaskMem(Marshal.ReadIntPtr(element));
                        } else {
                            Marshal.DestroyStructure(element, typeof(T));
                        }
                    }
                    Marshal.FreeCoTaskMem(ptr);
                }
                ptr = IntPtr.Zero;
                count = 0;
            }
        }

        /// <summary>
        /// Reads count elements back from ptr, laid out as ArrayToPtr writes them.
        /// </summary>
        internal static T[] PtrToArray<T>(UnmanagedType type, IntPtr ptr, uint count) {
            int size = (type == UnmanagedType.LPWStr) ? IntPtr.Size : Marshal.SizeOf(typeof(T));
            T[] array = new T[count];
            for (uint i = 0; i < count; i++) {
                IntPtr element = new IntPtr(ptr.ToInt64() + (long)i * size);
                if (type == UnmanagedType.LPWStr) {
                    array[i] = (T)(object)Marshal.PtrToStringUni(Marshal.ReadIntPtr(element));
                } else {
                    array[i] = (T)Marshal.PtrToStructure(element, typeof(T));
                }
            }
            return array;
        }
    }
}
