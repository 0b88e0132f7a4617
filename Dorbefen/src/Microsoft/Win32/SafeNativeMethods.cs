/*
 * Declares P/Invoke signatures into shell32, kernel32, ole32 and netapi32. Each returns the native
 * status unchanged, so callers must check it, and anything native hands back must be freed with
 * the matching call.
 */
namespace Microsoft.Win32 {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security;

    /// <summary>
    /// Native functions of the Windows shell, kernel, OLE and network APIs used by this assembly.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class SafeNativeMethods {
        #region shell32
        /// <summary>
        /// IidParameterIndex = 2 has the marshaller wrap ppv as the interface whose IID is passed
        /// in riid. A failing HRESULT is returned, not thrown.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int SHCreateItemFromParsingName([In, MarshalAs(UnmanagedType.LPWStr)] string pszPath, [In, MarshalAs(UnmanagedType.Interface)] IBindCtx pbc, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out object ppv);

        /// <summary>
        /// IidParameterIndex = 1 ties ppv to riid, and ppidlLast receives the item's last ID for
        /// use with the returned folder.
        /// </summary>
        [DllImport("shell32.dll", ExactSpelling = true)]
        internal static extern int SHBindToParent([In] IntPtr pidl, [In] ref Guid riid, [MarshalAs(UnmanagedType.Interface, IidParameterIndex = 1)] out object ppv, out IntPtr ppidlLast);
        #endregion shell32

        #region kernel32
        /// <summary>
        /// GlobalLock and GlobalUnlock are used as a pair, and HandleRef keeps the handle's owner
        /// alive for the length of each call.
        /// </summary>
        [DllImport("kernel32.dll", ExactSpelling = true)]
        internal static extern IntPtr GlobalLock(HandleRef hMem);

        [DllImport("kernel32.dll", ExactSpelling = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GlobalUnlock(HandleRef hMem);
        #endregion kernel32

        #region ole32
        [DllImport("ole32.dll", ExactSpelling = true)]
        internal static extern void ReleaseStgMedium(ref NativeComInterfaces.STGMEDIUM pmedium);
        #endregion ole32

        #region netapi32
        /// <summary>
        /// On success NetShareGetInfo allocates bufptr, and that buffer must go back through
        /// NetApiBufferFree.
        /// </summary>
        [DllImport("netapi32.dll", CharSet = CharSet.Unicode, ExactSpelling = true)]
        internal static extern int NetShareGetInfo([In, MarshalAs(UnmanagedType.LPWStr)] string servername, [In, MarshalAs(UnmanagedType.LPWStr)] string netname, int level, out IntPtr bufptr);

        [DllImport("netapi32.dll", ExactSpelling = true)]
        internal static extern int NetApiBufferFree(IntPtr Buffer);
        #endregion netapi32
    }
}
