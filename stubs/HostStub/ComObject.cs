// Stand-in for the Windows COM runtime: COM objects built by hand. Each interface of an object is
// an unmanaged block whose first field points to a vtable of Cdecl delegate pointers, slots 0-2
// IUnknown, then the interface's methods in the order the project declares them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace HostStub
{
    static class HResult
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_NOTIMPL = unchecked((int)0x80004001);
        public const int E_NOINTERFACE = unchecked((int)0x80004002);
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int REGDB_E_CLASSNOTREG = unchecked((int)0x80040154);
        public const int ERROR_CANCELLED = unchecked((int)0x800704C7);

        /// <summary>
        /// Runs a method body and turns an exception into the HRESULT the caller gets back, since
        /// no exception may cross into native code.
        /// </summary>
        public static int Call(Func<int> body)
        {
            try
            {
                return body();
            }
            catch (Exception e)
            {
                return Marshal.GetHRForException(e);
            }
        }
    }

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int QueryInterfaceMethod(IntPtr self, ref Guid iid, out IntPtr ppv);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate uint RefCountMethod(IntPtr self);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int Method(IntPtr self);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int PtrMethod(IntPtr self, IntPtr arg);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int IntMethod(IntPtr self, int arg);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int PtrIntMethod(IntPtr self, IntPtr arg1, int arg2);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int OutIntMethod(IntPtr self, out int result);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int OutPtrMethod(IntPtr self, out IntPtr result);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int IntOutIntMethod(IntPtr self, int arg, out int result);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int IntOutPtrMethod(IntPtr self, int arg, out IntPtr result);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int IntPtrOutPtrMethod(IntPtr self, int arg1, IntPtr arg2, out IntPtr result);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)] delegate int PtrIntPtrMethod(IntPtr self, IntPtr arg1, int arg2, IntPtr arg3);

    /// <summary>
    /// One interface's vtable: the IUnknown slots, then the given methods; a null method answers
    /// E_NOTIMPL. The delegates live as long as the vtable, which lives as long as the process.
    /// </summary>
    sealed class VTable
    {
        static readonly QueryInterfaceMethod QueryInterface = (IntPtr self, ref Guid iid, out IntPtr ppv) =>
            ComObject.FromInterface(self).QueryInterface(iid, out ppv);
        static readonly RefCountMethod AddRef = self => ComObject.FromInterface(self).AddRef();
        static readonly RefCountMethod Release = self => ComObject.FromInterface(self).Release();
        static readonly Method NotImplemented = self => HResult.E_NOTIMPL;

        readonly Delegate[] _methods;

        public readonly Guid[] Iids;
        public readonly IntPtr Pointer;

        /// <param name="iids">The interface and the interfaces it derives from, which it answers.</param>
        /// <param name="methods">The methods from slot 3 on.</param>
        public VTable(string[] iids, params Delegate[] methods)
        {
            Iids = iids.Select(iid => new Guid(iid)).ToArray();
            _methods = new Delegate[] { QueryInterface, AddRef, Release }
                .Concat(methods.Select(method => method ?? NotImplemented)).ToArray();
            Pointer = Marshal.AllocHGlobal(IntPtr.Size * _methods.Length);
            for (var i = 0; i < _methods.Length; i++)
                Marshal.WriteIntPtr(Pointer, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_methods[i]));
        }
    }

    /// <summary>
    /// A COM object: one unmanaged block an interface, each pointing to its vtable. The block is
    /// the interface pointer handed out; it maps back to the managed object.
    /// </summary>
    abstract class ComObject
    {
        static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        static readonly Dictionary<IntPtr, ComObject> Objects = new Dictionary<IntPtr, ComObject>();

        readonly VTable[] _tables;
        readonly IntPtr[] _interfaces;
        int _references;

        protected ComObject(params VTable[] tables)
        {
            _tables = tables;
            _interfaces = new IntPtr[tables.Length];
            lock (Objects)
            {
                for (var i = 0; i < tables.Length; i++)
                {
                    _interfaces[i] = Marshal.AllocHGlobal(IntPtr.Size);
                    Marshal.WriteIntPtr(_interfaces[i], tables[i].Pointer);
                    Objects.Add(_interfaces[i], this);
                }
            }
        }

        /// <summary>
        /// Runs a method body on the object behind an interface pointer: S_OK, or the HRESULT of
        /// what it threw.
        /// </summary>
        protected static int Call<T>(IntPtr self, Action<T> body) where T : ComObject
        {
            return HResult.Call(() =>
            {
                body(FromInterface<T>(self));
                return HResult.S_OK;
            });
        }

        public static ComObject FromInterface(IntPtr pointer)
        {
            lock (Objects)
                return Objects[pointer];
        }

        public static T FromInterface<T>(IntPtr pointer) where T : ComObject
        {
            ComObject value;
            lock (Objects)
                return pointer != IntPtr.Zero && Objects.TryGetValue(pointer, out value) ? value as T : null;
        }

        /// <summary>
        /// Hands out the interface with that IID, with a reference the caller must release.
        /// </summary>
        public int QueryInterface(Guid iid, out IntPtr ppv)
        {
            for (var i = 0; i < _tables.Length; i++)
            {
                if (iid == IID_IUnknown || _tables[i].Iids.Contains(iid))
                {
                    ppv = _interfaces[i];
                    AddRef();
                    return HResult.S_OK;
                }
            }
            ppv = IntPtr.Zero;
            return HResult.E_NOINTERFACE;
        }

        /// <summary>
        /// Answers a creating call that asks for riid with a new reference, releasing the
        /// creator's own.
        /// </summary>
        public int HandOut(IntPtr riid, out IntPtr ppv)
        {
            return HandOut((Guid)Marshal.PtrToStructure(riid, typeof(Guid)), out ppv);
        }

        public int HandOut(string iid, out IntPtr ppv)
        {
            return HandOut(new Guid(iid), out ppv);
        }

        int HandOut(Guid iid, out IntPtr ppv)
        {
            AddRef();
            var hr = QueryInterface(iid, out ppv);
            Release();
            return hr;
        }

        public uint AddRef()
        {
            lock (Objects)
                return (uint)++_references;
        }

        public uint Release()
        {
            lock (Objects)
            {
                if (--_references > 0)
                    return (uint)_references;
                foreach (var pointer in _interfaces)
                {
                    Objects.Remove(pointer);
                    Marshal.FreeHGlobal(pointer);
                }
                OnFinalRelease();
                return 0;
            }
        }

        protected virtual void OnFinalRelease()
        {
        }

        /// <summary>
        /// Calls a method of a COM object that the project hands in, by its vtable slot.
        /// </summary>
        public static T Slot<T>(IntPtr pointer, int slot) where T : class
        {
            var table = Marshal.ReadIntPtr(pointer);
            return Marshal.GetDelegateForFunctionPointer(Marshal.ReadIntPtr(table, slot * IntPtr.Size), typeof(T)) as T;
        }
    }
}
