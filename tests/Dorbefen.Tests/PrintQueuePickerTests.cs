/*
 * Tests the print-queue picker by running its real modal loop, with an Application.Idle handler
 * that finds the window by title and clicks its list and buttons. The filter and share tests call
 * the shell item filter and NetUtils directly. Every test starts with freshly installed host
 * hooks, and the one test that swaps in its own SHBindToParent hook must restore them before it
 * returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Dorbefen.Toolkit;
using HostStub;
using Microsoft.Win32;
using Xunit;

namespace Dorbefen.Tests
{
    /// <summary>
    /// The print-queue picker, its shell item filter and the share lookup, through the host
    /// stand-in's dialog, shell items and netapi32 over the Samba server of stubs/smb.conf.
    /// </summary>
    public class PrintQueuePickerTests
    {
        /// <summary>
        /// IncludeItem answers S_OK to list an item and S_FALSE to hide it.
        /// </summary>
        const int S_OK = 0;
        const int S_FALSE = 1;

        /// <summary>
        /// xUnit builds a new instance for every test, so Hooks.Install runs before each one.
        /// </summary>
        public PrintQueuePickerTests()
        {
            Hooks.Install();
        }

        /// <summary>
        /// Works the stand-in's window as a user would: each time the window is idle, the action
        /// clicks on what it shows.
        /// </summary>
        static DialogResult ShowDialog(SelectPrintQueueDialog dialog, Action<ListBox, Button, Button> act)
        {
            // Idle fires whenever the message loop runs out of messages, so act can run many times
            // while the window is open. ShowDialog returns only after act clicks something that
            // closes the window.
            EventHandler idle = (sender, e) =>
            {
                // The window is found by its caption, so Title must be set and must differ from
                // any other open form's. Until the window is visible, the handler does nothing.
                var window = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Text == dialog.Title);
                if (window != null && window.Visible)
                    act((ListBox)window.Controls["items"], (Button)window.Controls["ok"], (Button)window.Controls["cancel"]);
            };
            Application.Idle += idle;
            try
            {
                return dialog.ShowDialog();
            }
            finally
            {
                // Unsubscribing in finally keeps this handler from driving later tests' dialogs,
                // even when ShowDialog throws.
                Application.Idle -= idle;
            }
        }

        static NativeComInterfaces.IShellItem CreateItem(string name)
        {
            var iid = typeof(NativeComInterfaces.IShellItem).GUID;
            object item;
            // Because riid carries IShellItem's GUID, ppv comes back already typed as that
            // interface.
            SafeNativeMethods.SHCreateItemFromParsingName(name, null, ref iid, out item);
            return (NativeComInterfaces.IShellItem)item;
        }

        [Fact]
        public void SelectingTheQueueGivesOkAndItsName()
        {
            var dialog = new SelectPrintQueueDialog { Title = "Pick a printer", SelectButtonText = "&Select", SelectedPrinterText = "&Printer" };
            // shown collects the names from every idle pass, so the assertions below cover every
            // list the window displayed.
            var shown = new List<string>();
            string okText = null;

            // Opens \\localhost, then picks its queue; anything else cancels.
            var result = ShowDialog(dialog, (items, ok, cancel) =>
            {
                okText = ok.Text;
                var names = items.Items.Cast<object>().Select(item => item.ToString()).ToList();
                shown.AddRange(names);
                // The queue is looked for first, so the pass that lists the computer's contents
                // picks it, while the earlier pass finds only \\localhost.
                var index = names.IndexOf(@"\\localhost\queue");
                if (index < 0)
                    index = names.IndexOf(@"\\localhost");
                if (index < 0)
                {
                    // Cancelling on any other list stops an unexpected page from leaving the modal
                    // loop open.
                    cancel.PerformClick();
                    return;
                }
                items.SelectedIndex = index;
                ok.PerformClick();
            });

            Assert.Equal("&Select", okText);
            Assert.Contains(@"\\localhost", shown);
            // The disk share on the same server must never be listed, even though its print-queue
            // sibling is.
            Assert.DoesNotContain(@"\\localhost\public", shown);
            Assert.Equal(DialogResult.OK, result);
            Assert.Equal(@"\\localhost\queue", dialog.PrintQueue);

            dialog.Reset();
            Assert.Null(dialog.PrintQueue);
            Assert.Null(dialog.Title);
        }

        [Fact]
        public void CancelGivesCancelAndNoQueue()
        {
            var container = new Container();
            var dialog = new SelectPrintQueueDialog(container) { Title = "Cancel the printer" };
            // Passing a container registers the dialog as one of its components.
            Assert.Contains(dialog, container.Components.Cast<IComponent>());

            var result = ShowDialog(dialog, (items, ok, cancel) => cancel.PerformClick());

            Assert.Equal(DialogResult.Cancel, result);
            Assert.Null(dialog.PrintQueue);
        }

        [Fact]
        public void TheFilterShowsFoldersComputersAndPrintQueuesOnly()
        {
            var filter = new NativeComInterfaces.ShellItemFilter();

            // The ::{guid} item covers the folder case in this test's name, and the computer and
            // its print queue are kept too.
            Assert.Equal(S_OK, filter.IncludeItem(CreateItem("::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}")));
            Assert.Equal(S_OK, filter.IncludeItem(CreateItem(@"\\localhost")));
            Assert.Equal(S_OK, filter.IncludeItem(CreateItem(@"\\localhost\queue")));
            // A disk share is hidden, and so is any item below a queue, so browsing stops at the
            // queue.
            Assert.Equal(S_FALSE, filter.IncludeItem(CreateItem(@"\\localhost\public")));
            Assert.Equal(S_FALSE, filter.IncludeItem(CreateItem(@"\\localhost\queue\deeper")));
        }

        /// <summary>
        /// Declared Cdecl to match HostStubSetHook. riid and ppv are raw pointers, so the delegate
        /// marshals nothing itself.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int SHBindToParentFunction(IntPtr pidl, IntPtr riid, out IntPtr ppv, out IntPtr last);

        // The stand-in's hook setter (stubs/native/winhost.c); hook 2 answers SHBindToParent.
        [DllImport("ole32.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern void HostStubSetHook(int hook, IntPtr target);

        /// <summary>
        /// A shell folder that gives a child's name as an offset into its ID, not as a wide string.
        /// </summary>
        sealed class OffsetNameFolder : NativeComInterfaces.IShellFolder
        {
            public void GetDisplayNameOf(IntPtr pidl, NativeComInterfaces.SHGDNF uFlags, out NativeComInterfaces.STRRET pName)
            {
                pName = new NativeComInterfaces.STRRET { uType = NativeComInterfaces.STRRET_TYPE.STRRET_OFFSET };
                // STRRET_OFFSET with uOffset 2 names the child by a byte offset into its ID
                // instead of a wide string, and the filter must hide such an item.
                pName.union.uOffset = 2;
            }

            public void ParseDisplayName(IntPtr hwnd, System.Runtime.InteropServices.ComTypes.IBindCtx pbc, string pszDisplayName, out uint pchEaten, out IntPtr ppidl, ref uint pdwAttributes) { throw new NotImplementedException(); }
            public void EnumObjects(IntPtr hwnd, NativeComInterfaces.ESHCONTF grfFlags, out IntPtr ppenumIDList) { throw new NotImplementedException(); }
            public void BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv) { throw new NotImplementedException(); }
            public void BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv) { throw new NotImplementedException(); }
            public int CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2) { throw new NotImplementedException(); }
            public void CreateViewObject(IntPtr hwndOwner, ref Guid riid, out IntPtr ppv) { throw new NotImplementedException(); }
            public void GetAttributesOf(uint cidl, IntPtr[] apidl, ref NativeComInterfaces.ESFGAO rgfInOut) { throw new NotImplementedException(); }
            public void GetUIObjectOf(IntPtr hwndOwner, uint cidl, IntPtr[] apidl, ref Guid riid, uint rgfReserved, out IntPtr ppv) { throw new NotImplementedException(); }
            public void SetNameOf(IntPtr hwnd, IntPtr pidl, string pszName, NativeComInterfaces.ESHCONTF uFlags, out IntPtr ppidlOut) { throw new NotImplementedException(); }
        }

        [Fact]
        public void TheFilterHidesAnItemWhoseFolderGivesNoWideStringName()
        {
            var folder = new OffsetNameFolder();
            SHBindToParentFunction bindToParent = (IntPtr pidl, IntPtr riid, out IntPtr ppv, out IntPtr last) =>
            {
                // ppv is a COM-callable wrapper around folder, and last is the item's whole ID.
                ppv = Marshal.GetComInterfaceForObject(folder, typeof(NativeComInterfaces.IShellFolder));
                last = pidl;
                return S_OK;
            };
            // From here on, SHBindToParent is answered by this delegate until the hooks are
            // installed again.
            HostStubSetHook(2, Marshal.GetFunctionPointerForDelegate(bindToParent));
            try
            {
                Assert.Equal(S_FALSE, new NativeComInterfaces.ShellItemFilter().IncludeItem(CreateItem(@"\\localhost\queue")));
            }
            finally
            {
                // The hooks are reinstalled before the delegate may be collected, so its function
                // pointer stays valid for as long as it is hooked.
                Hooks.Install();
                GC.KeepAlive(bindToParent);
            }
        }

        [Fact]
        public void GetShareInformationTellsAPrintQueueFromADiskShare()
        {
            Assert.Equal(ShareType.PrintQueue, NetUtils.GetShareInformation("localhost", "queue").Type);
            Assert.Equal(ShareType.Disk, NetUtils.GetShareInformation("localhost", "public").Type);
        }

        [Fact]
        public void GetShareInformationFailsForAnUnknownShareOrServer()
        {
            // An unknown share on a known server must fail with native code 2310, while an unknown
            // server only has to raise Win32Exception.
            Assert.Equal(2310, Assert.Throws<Win32Exception>(() => NetUtils.GetShareInformation("localhost", "nosuchshare")).NativeErrorCode);
            Assert.Throws<Win32Exception>(() => NetUtils.GetShareInformation("nosuchserver.invalid", "queue"));
        }
    }
}
