namespace Microsoft.Win32 {
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    /// <summary>
    /// The type of a network share, the low bits of the native share type.
    /// </summary>
    public enum ShareType {
        Disk = 0,
        PrintQueue = 1,
        Device = 2,
        Ipc = 3,
    }

    /// <summary>
    /// Describes a network share.
    /// </summary>
    public sealed class ShareInformation {
        private readonly ShareType _type;

        internal ShareInformation(ShareType type) {
            _type = type;
        }

        /// <summary>
        /// Gets the type of the share.
        /// </summary>
        public ShareType Type {
            get {
                return _type;
            }
        }
    }

    /// <summary>
    /// Network share utility class.
    /// </summary>
    public static class NetUtils {
        private const uint STYPE_MASK = 0x000000FF;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHARE_INFO_1 {
            public string shi1_netname;
            public uint shi1_type;
            public string shi1_remark;
        }

        /// <summary>
        /// Returns information about the specified share of a server.
        /// </summary>
        /// <param name="server">The name of the server.</param>
        /// <param name="share">The name of the share.</param>
        /// <returns>The information about the share.</returns>
        /// <exception cref="Win32Exception">The share or the server cannot be reached.</exception>
        public static ShareInformation GetShareInformation(string server, string share) {
            IntPtr buffer;
            int status = SafeNativeMethods.NetShareGetInfo(server, share, 1, out buffer);
            if (status != 0) {
                throw new Win32Exception(status);
            }
            try {
                SHARE_INFO_1 info = (SHARE_INFO_1)Marshal.PtrToStructure(buffer, typeof(SHARE_INFO_1));
                return new ShareInformation((ShareType)(info.shi1_type & STYPE_MASK));
            } finally {
                SafeNativeMethods.NetApiBufferFree(buffer);
            }
        }
    }
}
