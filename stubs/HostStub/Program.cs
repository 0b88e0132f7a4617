// Stand-in for the Windows host's start of a program: installs the hooks that answer the
// project's calls into ole32, shell32 and netapi32 (stubs/native), then runs the program's
// assembly as Windows would.
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace HostStub
{
    public static class Hooks
    {
        const int HOOK_CO_CREATE_INSTANCE = 0;
        const int HOOK_SH_CREATE_ITEM_FROM_PARSING_NAME = 1;
        const int HOOK_SH_BIND_TO_PARENT = 2;
        const int HOOK_NET_SHARE_GET_INFO = 3;
        const int HOOK_NET_API_BUFFER_FREE = 4;

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int CoCreateInstanceFunction(IntPtr clsid, IntPtr outer, uint context, IntPtr riid, out IntPtr ppv);

        // libole32.so, libshell32.so and libnetapi32.so are one library, so one call sets them all.
        [DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void HostStubSetHook(int hook, IntPtr target);

        /// <summary>
        /// ole32 CoCreateInstance: the classes the stand-in knows, REGDB_E_CLASSNOTREG for others.
        /// </summary>
        static readonly CoCreateInstanceFunction CoCreateInstance = (IntPtr clsid, IntPtr outer, uint context, IntPtr riid, out IntPtr ppv) =>
        {
            ppv = IntPtr.Zero;
            var id = (Guid)Marshal.PtrToStructure(clsid, typeof(Guid));
            ComObject instance = id == Pathname.CLSID ? new Pathname()
                : id == FileOpenDialog.CLSID ? new FileOpenDialog()
                : (ComObject)null;
            return instance == null ? HResult.REGDB_E_CLASSNOTREG : instance.HandOut(riid, out ppv);
        };

        /// <summary>
        /// Sets every hook to the stand-in's own function, also over one that a caller set.
        /// </summary>
        public static void Install()
        {
            HostStubSetHook(HOOK_CO_CREATE_INSTANCE, Marshal.GetFunctionPointerForDelegate(CoCreateInstance));
            HostStubSetHook(HOOK_SH_CREATE_ITEM_FROM_PARSING_NAME, Marshal.GetFunctionPointerForDelegate(ShellItem.SHCreateItemFromParsingName));
            HostStubSetHook(HOOK_SH_BIND_TO_PARENT, Marshal.GetFunctionPointerForDelegate(ShellFolder.SHBindToParent));
            HostStubSetHook(HOOK_NET_SHARE_GET_INFO, Marshal.GetFunctionPointerForDelegate(NetApi.NetShareGetInfo));
            HostStubSetHook(HOOK_NET_API_BUFFER_FREE, Marshal.GetFunctionPointerForDelegate(NetApi.NetApiBufferFree));
        }
    }

    static class Program
    {
        /// <summary>
        /// Runs the program assembly named by the first argument with the rest, and returns its
        /// exit code.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: HostStub.exe PROGRAM.exe [ARGUMENTS...]");
                return 2;
            }
            Hooks.Install();
            return AppDomain.CurrentDomain.ExecuteAssembly(args[0], args.Skip(1).ToArray());
        }
    }
}
