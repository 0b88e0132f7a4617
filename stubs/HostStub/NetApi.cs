// Stand-in for Windows netapi32 (NetShareGetInfo, NetApiBufferFree), which Linux lacks: a
// computer's shares and their types come from the real SMB server, asked with smbclient.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;

namespace HostStub
{
    static class NetApi
    {
        const int ERROR_BAD_NETPATH = 53;
        const int ERROR_INVALID_LEVEL = 124;
        const int NERR_NetNameNotFound = 2310;

        const uint STYPE_DISKTREE = 0;
        const uint STYPE_PRINTQ = 1;
        const uint STYPE_DEVICE = 2;
        const uint STYPE_IPC = 3;
        const uint STYPE_SPECIAL = 0x80000000;

        public sealed class Share
        {
            public string Name;
            public uint Type;
            public string Remark;
        }

        /// <summary>
        /// The shares of a computer as its SMB server lists them (smbclient -L //HOST -N -g), or
        /// null when no server answers.
        /// </summary>
        public static List<Share> GetShares(string server)
        {
            var info = new ProcessStartInfo("smbclient", "-L \"//" + server + "\" -N -g -t 10")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (var process = Process.Start(info))
            {
                process.ErrorDataReceived += (sender, e) => { };
                process.BeginErrorReadLine();
                var output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    return null;
                var shares = new List<Share>();
                foreach (var line in output.Split('\n'))
                {
                    var fields = line.TrimEnd('\r').Split(new[] { '|' }, 3);
                    if (fields.Length < 3)
                        continue;
                    uint type;
                    switch (fields[0])
                    {
                        case "Disk": type = STYPE_DISKTREE; break;
                        case "Printer": type = STYPE_PRINTQ; break;
                        case "Device": type = STYPE_DEVICE; break;
                        case "IPC": type = STYPE_IPC; break;
                        default: continue;
                    }
                    if (fields[1].EndsWith("$"))
                        type |= STYPE_SPECIAL;
                    shares.Add(new Share { Name = fields[1], Type = type, Remark = fields[2] });
                }
                return shares;
            }
        }

        /// <summary>
        /// Finds one share of a server; the status is 0 or the Windows error.
        /// </summary>
        public static Share GetShare(string server, string name, out int status)
        {
            var shares = GetShares(server);
            var share = shares?.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
            status = shares == null ? ERROR_BAD_NETPATH : share == null ? NERR_NetNameNotFound : 0;
            return share;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int NetShareGetInfoFunction(IntPtr server, IntPtr share, int level, out IntPtr buffer);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int NetApiBufferFreeFunction(IntPtr buffer);

        /// <summary>
        /// Fills a SHARE_INFO_1 (netname, type, remark) in one buffer that NetApiBufferFree frees.
        /// </summary>
        public static readonly NetShareGetInfoFunction NetShareGetInfo = (IntPtr serverName, IntPtr shareName, int level, out IntPtr buffer) =>
        {
            buffer = IntPtr.Zero;
            if (level != 1)
                return ERROR_INVALID_LEVEL;
            var server = (Marshal.PtrToStringUni(serverName) ?? string.Empty).TrimStart('\\');
            int status;
            var share = GetShare(server.Length == 0 ? "localhost" : server, Marshal.PtrToStringUni(shareName), out status);
            if (share == null)
                return status;

            var header = 3 * IntPtr.Size;
            var name = (share.Name.Length + 1) * 2;
            buffer = Marshal.AllocHGlobal(header + name + (share.Remark.Length + 1) * 2);
            CopyString(share.Name, new IntPtr(buffer.ToInt64() + header));
            CopyString(share.Remark, new IntPtr(buffer.ToInt64() + header + name));
            Marshal.WriteIntPtr(buffer, 0, new IntPtr(buffer.ToInt64() + header));
            Marshal.WriteInt32(buffer, IntPtr.Size, (int)share.Type);
            Marshal.WriteIntPtr(buffer, 2 * IntPtr.Size, new IntPtr(buffer.ToInt64() + header + name));
            return 0;
        };

        public static readonly NetApiBufferFreeFunction NetApiBufferFree = buffer =>
        {
            Marshal.FreeHGlobal(buffer);
            return 0;
        };

        static void CopyString(string text, IntPtr target)
        {
            Marshal.Copy((text + "\0").ToCharArray(), 0, target, text.Length + 1);
        }
    }
}
