// Stand-in for the Windows shell's namespace (shell32 SHCreateItemFromParsingName and
// SHBindToParent, IShellItem, IPersistIDList, IShellFolder), which Linux lacks: the Network
// folder, the computers in it named by the HOSTSTUB_COMPUTERS setting (default localhost), and a
// computer's shares as its SMB server lists them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace HostStub
{
    /// <summary>
    /// A shell item's place in the namespace: its item ids from the desktop, the Network folder's
    /// first, then "\\HOST", then the share's name.
    /// </summary>
    sealed class ShellPath
    {
        public const string Network = "::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}";

        const uint SFGAO_FOLDER = 0x20000000;

        public readonly string[] Ids;

        public ShellPath(IEnumerable<string> ids)
        {
            Ids = ids.ToArray();
        }

        /// <summary>
        /// The path of the Network folder or of a UNC name, or null for any other name.
        /// </summary>
        public static ShellPath Parse(string name)
        {
            if (string.Equals(name, Network, StringComparison.OrdinalIgnoreCase))
                return new ShellPath(new[] { Network });
            if (name == null || !name.StartsWith(@"\\") || name.Length == 2)
                return null;
            var parts = name.Substring(2).TrimEnd('\\').Split('\\');
            return new ShellPath(new[] { Network, @"\\" + parts[0] }.Concat(parts.Skip(1)));
        }

        /// <summary>
        /// The name that Parse reads back: the Network folder's id, "\\HOST" or "\\HOST\share".
        /// </summary>
        public string ParsingName
        {
            get { return Ids.Length <= 2 ? Ids.LastOrDefault() ?? string.Empty : string.Join(@"\", Ids.Skip(1)); }
        }

        public string Server
        {
            get { return Ids.Length > 1 ? Ids[1].Substring(2) : null; }
        }

        public ShellPath Child(string id)
        {
            return new ShellPath(Ids.Concat(new[] { id }));
        }

        /// <summary>
        /// SFGAO_FOLDER for the Network folder, a computer and a disk share; a print queue is not.
        /// </summary>
        public uint Attributes
        {
            get
            {
                if (Ids.Length != 3)
                    return Ids.Length < 3 ? SFGAO_FOLDER : 0;
                int status;
                var share = NetApi.GetShare(Server, Ids[2], out status);
                return share != null && (share.Type & 0xFF) == 0 ? SFGAO_FOLDER : 0;
            }
        }

        /// <summary>
        /// The Network folder holds the computers of the setting, a computer its disk and print
        /// queue shares; nothing else has children here.
        /// </summary>
        public IEnumerable<ShellPath> Children()
        {
            if (Ids.Length == 1)
            {
                var computers = Environment.GetEnvironmentVariable("HOSTSTUB_COMPUTERS");
                return (string.IsNullOrWhiteSpace(computers) ? "localhost" : computers)
                    .Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(host => Child(@"\\" + host));
            }
            if (Ids.Length == 2)
                return (NetApi.GetShares(Server) ?? new List<NetApi.Share>())
                    .Where(share => share.Type == 0 || share.Type == 1).Select(share => Child(share.Name));
            return Enumerable.Empty<ShellPath>();
        }

        public override string ToString()
        {
            return ParsingName;
        }

        /// <summary>
        /// An ID list in COM task memory: each item a 16-bit size then its id in UTF-16, ending
        /// with a zero size.
        /// </summary>
        public static IntPtr ToIdList(IEnumerable<string> ids)
        {
            var bytes = new List<byte>();
            foreach (var id in ids)
            {
                var data = Encoding.Unicode.GetBytes(id);
                bytes.AddRange(BitConverter.GetBytes((ushort)(data.Length + 2)));
                bytes.AddRange(data);
            }
            bytes.AddRange(new byte[2]);
            var pidl = Marshal.AllocCoTaskMem(bytes.Count);
            Marshal.Copy(bytes.ToArray(), 0, pidl, bytes.Count);
            return pidl;
        }

        /// <summary>
        /// The ids of an ID list, each with the address of its item.
        /// </summary>
        public static List<KeyValuePair<IntPtr, string>> FromIdList(IntPtr pidl)
        {
            var items = new List<KeyValuePair<IntPtr, string>>();
            for (int size; (size = (ushort)Marshal.ReadInt16(pidl)) != 0; pidl = new IntPtr(pidl.ToInt64() + size))
            {
                var data = new byte[size - 2];
                Marshal.Copy(new IntPtr(pidl.ToInt64() + 2), data, 0, data.Length);
                items.Add(new KeyValuePair<IntPtr, string>(pidl, Encoding.Unicode.GetString(data)));
            }
            return items;
        }
    }

    /// <summary>
    /// A shell item: IShellItem (GetAttributes) and IPersistIDList (GetIDList).
    /// </summary>
    sealed class ShellItem : ComObject
    {
        public const string IID_IShellItem = "43826D1E-E718-42EE-BC55-A1E261C37BFE";

        static readonly VTable IShellItem = new VTable(new[] { IID_IShellItem },
            null, null, null,
            new IntOutIntMethod((IntPtr self, int mask, out int attributes) =>
            {
                var value = 0;
                var hr = HResult.Call(() =>
                {
                    value = (int)FromInterface<ShellItem>(self).Path.Attributes & mask;
                    return value == mask ? HResult.S_OK : HResult.S_FALSE;
                });
                attributes = value;
                return hr;
            }));

        static readonly VTable IPersistIDList = new VTable(new[] { "1079ACFC-29BD-11D3-8E0D-00C04F6837D5", "0000010C-0000-0000-C000-000000000046" },
            null, null,
            new OutPtrMethod((IntPtr self, out IntPtr pidl) =>
            {
                pidl = ShellPath.ToIdList(FromInterface<ShellItem>(self).Path.Ids);
                return HResult.S_OK;
            }));

        public readonly ShellPath Path;

        public ShellItem(ShellPath path) : base(IShellItem, IPersistIDList)
        {
            Path = path;
        }

        /// <summary>
        /// A new item's IShellItem, with a reference the caller must release.
        /// </summary>
        public static IntPtr Create(ShellPath path)
        {
            IntPtr item;
            new ShellItem(path).HandOut(IID_IShellItem, out item);
            return item;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SHCreateItemFromParsingNameFunction(IntPtr path, IntPtr bindContext, IntPtr riid, out IntPtr ppv);

        public static readonly SHCreateItemFromParsingNameFunction SHCreateItemFromParsingName = (IntPtr name, IntPtr bindContext, IntPtr riid, out IntPtr ppv) =>
        {
            ppv = IntPtr.Zero;
            var path = ShellPath.Parse(Marshal.PtrToStringUni(name));
            return path == null ? unchecked((int)0x80070002) : new ShellItem(path).HandOut(riid, out ppv);
        };
    }

    /// <summary>
    /// A folder's IShellFolder, as SHBindToParent gives it: GetDisplayNameOf a child's ID.
    /// </summary>
    sealed class ShellFolder : ComObject
    {
        const uint SHGDN_INFOLDER = 0x1;
        const uint SHGDN_FORPARSING = 0x8000;

        static readonly VTable IShellFolder = new VTable(new[] { "000214E6-0000-0000-C000-000000000046" },
            null, null, null, null, null, null, null, null,
            new PtrIntPtrMethod((self, child, flags, strret) => HResult.Call(() =>
            {
                var id = ShellPath.FromIdList(child).First().Value;
                var name = ((uint)flags & (SHGDN_FORPARSING | SHGDN_INFOLDER)) == SHGDN_FORPARSING
                    ? FromInterface<ShellFolder>(self)._path.Child(id).ParsingName : id;
                var value = new STRRET();
                value.union.pOleStr = Marshal.StringToCoTaskMemUni(name);
                Marshal.StructureToPtr(value, strret, false);
                return HResult.S_OK;
            })));

        /// <summary>
        /// STRRET as the caller declares it (uType STRRET_WSTR, then the union holding pOleStr),
        /// written with the runtime's own layout of that declaration, which the caller reads back.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        struct STRRET
        {
            public uint uType;
            public STRRET_UNION union;
        }

        [StructLayout(LayoutKind.Explicit, Size = 260)]
        struct STRRET_UNION
        {
            [FieldOffset(0)]
            public IntPtr pOleStr;
        }

        readonly ShellPath _path;

        ShellFolder(ShellPath path) : base(IShellFolder)
        {
            _path = path;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int SHBindToParentFunction(IntPtr pidl, IntPtr riid, out IntPtr ppv, out IntPtr last);

        /// <summary>
        /// The parent folder of an absolute ID list, and its last item inside that list.
        /// </summary>
        public static readonly SHBindToParentFunction SHBindToParent = (IntPtr pidl, IntPtr riid, out IntPtr ppv, out IntPtr last) =>
        {
            var items = ShellPath.FromIdList(pidl);
            ppv = last = IntPtr.Zero;
            if (items.Count == 0)
                return HResult.E_INVALIDARG;
            last = items.Last().Key;
            return new ShellFolder(new ShellPath(items.Take(items.Count - 1).Select(item => item.Value))).HandOut(riid, out ppv);
        };
    }
}
