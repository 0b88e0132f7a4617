/*
 * Declares the COM interop layer for three native components: the directory object picker, the
 * shell file dialogs with their shell items and folders, and the ADSI path name object. It also
 * holds a helper that reads a shell item's parsing name, and a filter built on that helper. The
 * picker flow runs through two custom marshalers. Initialize turns a
 * DsObjectPickerInitializationInfo into a COM task-allocated DSOP_INIT_INFO and frees it after the
 * call. The data object that InvokeDialog returns is unpacked from an HGLOBAL into a
 * DsObjectPickerSelectionList of managed selections. The enums and structs mirror native values
 * and layouts, so their order, sizes and values must not change.
 */
namespace Microsoft.Win32 {
    using System;
    using System.IO;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Permissions;
    using Dorbefen.Resources;

    internal static partial class NativeComInterfaces
    {
        #region Constants
        /// <summary>
        /// These are standard OLE interface ids. Each Guid attribute below must match the native
        /// interface, or the cast to it fails at run time.
        /// </summary>
        internal const string IID_AdviseSink = "0000010F-0000-0000-C000-000000000046";
        /// <summary>
        /// Guid of the IDataObject declared in this class. The selection list marshaler reads the
        /// picker's result through that interface.
        /// </summary>
        internal const string IID_DataObject = "0000010E-0000-0000-C000-000000000046";
        /// <summary>
        /// Guid of IEnumFORMATETC, the enumerator type that IDataObject.EnumFormatEtc returns.
        /// </summary>
        internal const string IID_IEnumFORMATETC = "00000103-0000-0000-C000-000000000046";
        /// <summary>
        /// Guid of IEnumSTATDATA, the enumerator type that IDataObject.EnumDAdvise returns.
        /// </summary>
        internal const string IID_IEnumSTATDATA = "00000105-0000-0000-C000-000000000046";
        /// <summary>
        /// Guid of the IUnknown declaration, which lists the three base methods explicitly.
        /// </summary>
        internal const string IID_IUnknown = "00000000-0000-0000-C000-000000000046";
        /// <summary>
        /// Guid of IPersist, the base of IPersistIDList. GetNameFromShellItem tests a shell item
        /// for IPersistIDList.
        /// </summary>
        internal const string IID_IPersist = "0000010C-0000-0000-C000-000000000046";

        /// <summary>
        /// The picker's class id, used both for creating it and as the Guid of the class types
        /// below.
        /// </summary>
        internal const string CLSID_DsObjectPicker = "17D6CCD8-3B7B-11D2-B9E0-00C04FD8DBF7";
        /// <summary>
        /// IDsObjectPicker carries this id. Its CoClass attribute names
        /// DsObjectPickerCredentialsClass, so creating either picker interface creates the same COM
        /// class.
        /// </summary>
        internal const string IID_IDsObjectPicker = "0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7";
        /// <summary>
        /// IDsObjectPickerCredentials derives from IDsObjectPicker and adds SetCredentials. The
        /// runtime queries the picker object for this id when code casts to that interface.
        /// </summary>
        internal const string IID_IDsObjectPickerCredentials = "E2D3EC9B-D041-445A-8F16-4748DE8FB1CF";

        /// <summary>
        /// FileOpenDialog's Guid attribute uses this id, so new IFileOpenDialog() creates the open
        /// dialog through the CoClass link on the interface.
        /// </summary>
        internal const string CLSID_FileOpenDialog = "DC1C5A9C-E88A-4DDE-A5A1-60F82A20AEF7";
        internal const string CLSID_FileSaveDialog = "C0B4E2F3-BA21-4773-8DBA-335EC946EB8B";
        /// <summary>
        /// IFileDialog declares the members the dialogs share. IFileOpenDialog and IFileSaveDialog
        /// redeclare them with new, because a ComImport interface lays out only its own members in
        /// vtable order.
        /// </summary>
        internal const string IID_IFileDialog = "42F85136-DB7E-439C-85F1-E4075D135FC8";
        internal const string IID_IFileDialogEvents = "973510DB-7D7F-452B-8975-74A85828D354";
        internal const string IID_IFileOpenDialog = "D57C7288-D4AD-4768-BE02-9D969532D960";
        internal const string IID_IFileSaveDialog = "84BCCD23-5FDE-4CDB-AEA4-AF64B83D78AB";
        /// <summary>
        /// IModalWindow is the root of the dialog interfaces and supplies Show, which every derived
        /// dialog interface redeclares first.
        /// </summary>
        internal const string IID_IModalWindow = "B4DB1657-70D7-485E-8E3E-6FCB5A5C1802";

        /// <summary>
        /// Ids of the shell item interfaces. IPersistIDList lets GetNameFromShellItem obtain an
        /// item's ID list, and IShellFolder is the interface requested from SHBindToParent.
        /// </summary>
        internal const string IID_IPersistIDList = "1079ACFC-29BD-11D3-8E0D-00C04F6837D5";
        internal const string IID_IShellItem = "43826D1E-E718-42EE-BC55-A1E261C37BFE";
        internal const string IID_IShellItemArray = "B63EA76D-1F85-456F-A19C-48159EFA858B";
        /// <summary>
        /// ShellItemFilter implements the interface with this id. Through SetFilter it decides
        /// which items the file dialog shows.
        /// </summary>
        internal const string IID_IShellItemFilter = "2659B475-EEB8-48b7-8F07-B378810F48CF";
        internal const string IID_IShellFolder = "000214E6-0000-0000-C000-000000000046";

        /// <summary>
        /// The picker registers its selection format under this name. The string must stay exactly
        /// as written, because the format id is looked up by name.
        /// </summary>
        internal const string CFSTR_DSOP_DS_SELECTION_LIST = "CFSTR_DSOP_DS_SELECTION_LIST";
        
        /// <summary>
        /// ADSI ids. IADs and IADsPathname are dual interfaces. CLSID_Pathname is the Guid of
        /// PathnameClass, which new Pathname() creates through the CoClass attribute on Pathname.
        /// </summary>
        internal const string IID_IADs = "FD8256D0-FD15-11CE-ABC4-02608C9E7553";
        internal const string IID_IADsPathname = "D592AED4-F420-11D0-A36E-00C04FB950DC";
        internal const string CLSID_Pathname = "080D0D78-F421-11D0-A36E-00C04FB950DC";
        #endregion Constants

        #region Static Methods
        /// <summary>
        /// Returns the display name of a shell item in the form chosen by uFlags. The result is
        /// null when the item exposes no ID list, binding to the parent fails to give a child ID,
        /// the parent is not an IShellFolder, or no wide string comes back.
        /// </summary>
        internal static string GetNameFromShellItem(IShellItem psi, SHGDNF uFlags) {
            // The is test performs a QueryInterface through the runtime wrapper. An item without
            // IPersistIDList goes straight to the null result and allocates nothing.
            if (psi is IPersistIDList) {
                // GetIDList hands back a new absolute ID list that this method owns, so each path
                // past the zero check below frees it exactly once.
                IntPtr absolutePidlPtr = ((IPersistIDList)psi).GetIDList();
                // A zero ID list has nothing to bind and nothing to free.
                if (absolutePidlPtr != IntPtr.Zero) {
                    IntPtr childPidlPtr;

                    object parentShellFolder = null;
                    // This local Guid shadows the class constant of the same name. It is a
                    // variable because SHBindToParent takes the interface id by ref.
                    Guid IID_IShellFolder = new Guid(NativeComInterfaces.IID_IShellFolder);
                    // SHBindToParent returns the child ID as a pointer into the absolute ID list,
                    // so the child must not be freed on its own, only the absolute list when done.
                    SafeNativeMethods.SHBindToParent(absolutePidlPtr, ref IID_IShellFolder, out parentShellFolder, out childPidlPtr);
                    
                    // A zero child ID means binding failed. Control then falls through to the
                    // single free of the absolute list.
                    if (childPidlPtr != IntPtr.Zero) {
                        // The as cast yields null rather than throwing when the parent object does
                        // not expose IShellFolder.
                        IShellFolder shellFolder = parentShellFolder as IShellFolder;

                        if (shellFolder != null) {
                            STRRET pStr;
                            // The form of the returned STRRET depends on the folder. With
                            // SHGDN_FORPARSING, as ShellItemFilter passes it, a file system folder
                            // yields a path such as C:\Docs and a network share yields a name such
                            // as \\srv\prn.
                            shellFolder.GetDisplayNameOf(childPidlPtr, uFlags, out pStr);

                            // Only the wide-string form of STRRET is read here. That form holds a
                            // COM task-allocated string that the caller owns.
                            if (pStr.uType == STRRET_TYPE.STRRET_WSTR && pStr.union.pOleStr != IntPtr.Zero) {
                                // PtrToStringUni reads up to the terminating null character, so no
                                // length is needed.
                                string path = Marshal.PtrToStringUni(pStr.union.pOleStr);
                                // The string is copied into managed memory before the native
                                // buffer is freed, so the returned path stays valid.
                                Marshal.FreeCoTaskMem(pStr.union.pOleStr);
                                // The absolute list is freed here as well, because this path
                                // returns before the shared free further down.
                                Marshal.FreeCoTaskMem(absolutePidlPtr);
                                return path;
                            }
                        }
                    }
                    // Reached when the child ID, the folder or a wide string is missing. The
                    // absolute list is released here on those paths.
                    Marshal.FreeCoTaskMem(absolutePidlPtr);
                }
            }
            // Null is the only failure result. IncludeItem treats it the same as an empty name and
            // hides the item.
            return null;
        }
        #endregion Static Methods

        #region Classes
        /// <summary>
        /// Managed holder for the picker's start-up settings. The flag properties and
        /// TargetComputer write straight into a private DSOP_INIT_INFO. The two arrays are kept
        /// apart and become native pointers and counts only when the nested CustomMarshaler copies
        /// this object for Initialize.
        /// </summary>
        internal sealed class DsObjectPickerInitializationInfo {

            #region Private Fields
            /// <summary>
            /// Stays a managed array until marshalling. ArrayToPtr then writes its native pointer
            /// and count into _dsopInitInfo.apwzAttributeNames and cAttributesToFetch.
            /// </summary>
            private string[] _attributeNames;
            /// <summary>
            /// Holds cbSize, the option bits and the target computer. After MarshalManagedToNative
            /// it also holds the array pointers and counts that ArrayToPtr wrote.
            /// </summary>
            private DSOP_INIT_INFO _dsopInitInfo;
            /// <summary>
            /// Entries are plain structs, so their cbSize, scope types, flags and filters must be
            /// filled in before Initialize marshals them.
            /// </summary>
            private DSOP_SCOPE_INIT_INFO[] _dsopScopeInfos;
            #endregion Private Fields

            #region Public Properties
            /// <summary>
            /// This is stored as a bit in the native options, so setting it to false clears only
            /// this bit and leaves the other flags as they were.
            /// </summary>
            public bool AllowSelectMultipleObjects {
                get {
                    // Masking with the flag and comparing the result isolates one bit. For
                    // example, flOptions 3 gives 3 & 1 = 1, so true, and flOptions 2 gives 2 & 1 =
                    // 0, so false.
                    return ((_dsopInitInfo.flOptions & DSOP_FLAG.DSOP_FLAG_MULTISELECT) == DSOP_FLAG.DSOP_FLAG_MULTISELECT);
                }
                set {
                    if (value) {
                        // OR sets the bit without disturbing the others. For example, flOptions 2
                        // becomes 3.
                        _dsopInitInfo.flOptions |= DSOP_FLAG.DSOP_FLAG_MULTISELECT;
                    } else {
                        // AND with the complement clears only this bit. For example, flOptions 3
                        // gives 3 & ~1 = 2, so the DC check bit stays set.
                        _dsopInitInfo.flOptions &= ~DSOP_FLAG.DSOP_FLAG_MULTISELECT;
                    }
                }
            }
            /// <summary>
            /// The names are copied to native memory only when Initialize marshals this object, so
            /// changes made after that call do not reach the picker.
            /// </summary>
            public string[] AttributeNames {
                get { 
                    return _attributeNames; 
                }
                set { 
                    // The array is stored by reference, so edits to its elements made before
                    // Initialize still reach the marshaler.
                    _attributeNames = value; 
                }
            }
            /// <summary>
            /// Each scope entry needs its own cbSize set by the caller. This class does not fill it
            /// in.
            /// </summary>
            public DSOP_SCOPE_INIT_INFO[] Scopes {
                get { 
                    return _dsopScopeInfos; 
                }
                set { 
                    // Stored by reference like AttributeNames. A null array is handed to
                    // ArrayToPtr unchanged when Initialize marshals this object.
                    _dsopScopeInfos = value; 
                }
            }
            /// <summary>
            /// This is a separate bit in the same options field as multiselect, and each property
            /// touches only its own bit.
            /// </summary>
            public bool SkipTargetComputerDCCheck {
                get {
                    // Only bit 2 is tested. For example, flOptions 1 gives 1 & 2 = 0, so false
                    // even though multiselect is on.
                    return ((_dsopInitInfo.flOptions & DSOP_FLAG.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK) == DSOP_FLAG.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK);
                }
                set {
                    if (value) {
                        // OR adds bit 2. For example, flOptions 1 becomes 3.
                        _dsopInitInfo.flOptions |= DSOP_FLAG.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK;
                    } else {
                        // Clearing bit 2 keeps multiselect. For example, flOptions 3 gives 3 & ~2
                        // = 1.
                        _dsopInitInfo.flOptions &= ~DSOP_FLAG.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK;
                    }
                }
            }
            /// <summary>
            /// The target computer is marshalled as a native string inside DSOP_INIT_INFO. Null
            /// leaves the pointer null in the native struct.
            /// </summary>
            public string TargetComputer {
                get { 
                    return _dsopInitInfo.pwzTargetComputer; 
                }
                set { 
                    // _dsopInitInfo is a struct field of this object, so assigning here changes
                    // this object's only copy. A separate native copy exists only during an
                    // Initialize call.
                    _dsopInitInfo.pwzTargetComputer = value; 
                }
            }
            #endregion Public Properties

            #region Constructors
            /// <summary>
            /// Apart from cbSize, every field starts at its default: no option bits, no target
            /// computer and null arrays.
            /// </summary>
            public DsObjectPickerInitializationInfo() {
                // The picker checks cbSize against the native struct size. Marshal.SizeOf gives
                // the unmanaged layout size, which differs from the managed size because the
                // struct holds a string field.
                _dsopInitInfo.cbSize = (uint)Marshal.SizeOf(typeof(DSOP_INIT_INFO));
            }
            #endregion Constructors

            #region Internal Classes
            /// <summary>
            /// Bridges DsObjectPickerInitializationInfo to the native DSOP_INIT_INFO for the
            /// Initialize parameter. The runtime finds this type by the MarshalType string on
            /// Initialize and obtains it through GetInstance. It calls MarshalManagedToNative
            /// before the native call and CleanUpNativeData after it.
            /// </summary>
            internal sealed class CustomMarshaler : System.Runtime.InteropServices.ICustomMarshaler {
                #region Constructors
                /// <summary>
                /// The static constructor creates the single instance before GetInstance can first
                /// be called.
                /// </summary>
                static CustomMarshaler() {
                    _marshaler = new CustomMarshaler();
                }
                /// <summary>
                /// The private constructor makes GetInstance the only source of instances.
                /// </summary>
                private CustomMarshaler() { }
                #endregion Constructors

                #region ICustomMarshaler Members
                /// <summary>
                /// Marshalling allocates nothing on the managed side, so there is nothing to clean
                /// here.
                /// </summary>
                public void CleanUpManagedData(object ManagedObj) {
                }
                public void CleanUpNativeData(IntPtr pNativeData) {
                    // A zero pointer means no block was allocated, so cleanup is skipped.
                    if (pNativeData != IntPtr.Zero) {
                        // The struct is read back from native memory so the pointers and counts
                        // written during marshalling are known again. Each array pointer is then
                        // passed back through ArrayToPtr with a null array, and the target computer
                        // string is destroyed, before the struct block itself goes back to the COM
                        // task allocator.
                        DSOP_INIT_INFO initInfo = (DSOP_INIT_INFO)Marshal.PtrToStructure(pNativeData, typeof(DSOP_INIT_INFO));
                        // Only the local copy's pointer and count fields are updated by these
                        // calls. The native block is not written back.
                        MarshalUtils.ArrayToPtr((string[])null, UnmanagedType.LPWStr, ref initInfo.apwzAttributeNames, ref initInfo.cAttributesToFetch);
                        MarshalUtils.ArrayToPtr((DSOP_SCOPE_INIT_INFO[])null, UnmanagedType.Struct, ref initInfo.aDsScopeInfos, ref initInfo.cDsScopeInfos);
                        // DestroyStructure acts on the native block and frees the string
                        // marshalled for pwzTargetComputer. It treats the IntPtr array fields as
                        // plain values, which is why the arrays go through ArrayToPtr first.
                        Marshal.DestroyStructure(pNativeData, typeof(DSOP_INIT_INFO));
                        // This frees the block allocated with AllocCoTaskMem in
                        // MarshalManagedToNative.
                        Marshal.FreeCoTaskMem(pNativeData);
                    }
                }
                /// <summary>
                /// The cookie is ignored and one shared instance serves every call, so the
                /// marshaler must keep no per-call state.
                /// </summary>
                public static System.Runtime.InteropServices.ICustomMarshaler GetInstance(string cookie) {
                    return _marshaler;
                }
                /// <summary>
                /// By interop convention, -1 means the marshalled data is not a fixed-size value
                /// type.
                /// </summary>
                public int GetNativeDataSize() {
                    return -1;
                }
                /// <summary>
                /// Converts the managed init info into a COM task-allocated DSOP_INIT_INFO block.
                /// It throws for null or for any other type, and the runtime later frees the block
                /// through CleanUpNativeData.
                /// </summary>
                public IntPtr MarshalManagedToNative(object ManagedObj) {
                    if (ManagedObj == null) {
                        throw new ArgumentNullException("ManagedObj");
                    }

                    // The as cast lets a wrong type reach the explicit ArgumentException instead
                    // of an InvalidCastException.
                    DsObjectPickerInitializationInfo managedData = ManagedObj as DsObjectPickerInitializationInfo;
                    if (managedData == null) {
                        throw new ArgumentException("Unsupported managed object type.");
                    }
                    // ArrayToPtr writes the native pointer and count through ref straight into
                    // this object's _dsopInitInfo. It must run before SizeOf and StructureToPtr
                    // below, so that the copied struct already carries the pointers and counts.
                    MarshalUtils.ArrayToPtr(managedData._attributeNames, UnmanagedType.LPWStr, ref managedData._dsopInitInfo.apwzAttributeNames, ref managedData._dsopInitInfo.cAttributesToFetch);
                    // Scope entries are written as UnmanagedType.Struct. Their count goes into
                    // cDsScopeInfos, and the picker uses that count to walk the array.
                    MarshalUtils.ArrayToPtr(managedData._dsopScopeInfos, UnmanagedType.Struct, ref managedData._dsopInitInfo.aDsScopeInfos, ref managedData._dsopInitInfo.cDsScopeInfos);

                    IntPtr nativeData;
                    int nativeDataSize;

                    // SizeOf on the value gives the unmanaged size of DSOP_INIT_INFO, which is the
                    // same number the constructor stored in cbSize.
                    nativeDataSize = Marshal.SizeOf(managedData._dsopInitInfo);
                    nativeData = Marshal.AllocCoTaskMem(nativeDataSize);
                    // The block was just allocated and holds nothing to release, so fDeleteOld is
                    // false. The target computer string is marshalled into a separate native
                    // allocation as part of this copy.
                    Marshal.StructureToPtr(managedData._dsopInitInfo, nativeData, false);

                    // The array pointers stay in this object's _dsopInitInfo as well as in the
                    // native block. Both refer to the same native arrays until CleanUpNativeData
                    // runs.
                    return nativeData;
                }
                /// <summary>
                /// Rebuilds a managed copy from native memory. A zero pointer yields an object
                /// holding only the default cbSize.
                /// </summary>
                public object MarshalNativeToManaged(IntPtr pNativeData) {
                    // A new object already carries the default cbSize. The read below replaces the
                    // whole struct, cbSize included.
                    DsObjectPickerInitializationInfo managedData = new DsObjectPickerInitializationInfo();

                    if (pNativeData != IntPtr.Zero) {
                        // PtrToStructure copies the target computer into a managed string and the
                        // counts and pointers as plain values.
                        managedData._dsopInitInfo = (DSOP_INIT_INFO)Marshal.PtrToStructure(pNativeData, typeof(DSOP_INIT_INFO));
                        // The counts read from native memory decide how many elements PtrToArray
                        // reads. For example, cAttributesToFetch 2 yields a two-name array.
                        managedData._attributeNames = MarshalUtils.PtrToArray<string>(UnmanagedType.LPWStr, managedData._dsopInitInfo.apwzAttributeNames, managedData._dsopInitInfo.cAttributesToFetch);
                        managedData._dsopScopeInfos = MarshalUtils.PtrToArray<DSOP_SCOPE_INIT_INFO>(UnmanagedType.Struct, managedData._dsopInitInfo.aDsScopeInfos, managedData._dsopInitInfo.cDsScopeInfos);
                    }

                    return managedData;
                }
                #endregion ICustomMarshaler Members

                #region Private Fields
                /// <summary>
                /// Shared by every GetInstance call and by each marshalling of every Initialize
                /// argument.
                /// </summary>
                private static readonly CustomMarshaler _marshaler;
                #endregion Private Fields
            }
            #endregion Internal Classes
        }

        /// <summary>
        /// Managed copy of one picked directory object, built while the selection list's memory is
        /// locked. Its strings are already managed when the DS_SELECTION is read, and the
        /// constructor converts the fetched VARIANTs into objects.
        /// </summary>
        internal sealed class DsObjectPickerSelection {
            #region Private Fields
            private string _adsPath;
            /// <summary>
            /// Null when no attributes were requested. Otherwise it holds one object per requested
            /// name, in request order.
            /// </summary>
            private object[] _attributes;
            private string _class;
            /// <summary>
            /// The scope the object was found in, copied from DS_SELECTION.flScopeType.
            /// </summary>
            private DSOP_SCOPE_TYPE _dsopScopeType;
            private string _name;
            private string _userPrincipalName;
            #endregion Private Fields

            #region Public Properties
            public string ADsPath {
                get { 
                    return _adsPath; 
                }
            }
            /// <summary>
            /// Returns the internal array itself, not a copy, so a caller can change its elements.
            /// </summary>
            public object[] Attributes {
                get { 
                    return _attributes; 
                }
            }
            public string Class {
                get { 
                    return _class; 
                }
            }
            public string Name {
                get { 
                    return _name; 
                }
            }
            /// <summary>
            /// A single DSOP_SCOPE_TYPE value reported by the picker for this object.
            /// </summary>
            public DSOP_SCOPE_TYPE Scope {
                get { 
                    return _dsopScopeType; 
                }
            }
            public string UserPrincipalName {
                get { 
                    return _userPrincipalName; 
                }
            }
            #endregion Public Properties

            #region Constructors
            /// <summary>
            /// Attributes stays null when attributeCount is zero. Otherwise pvarFetchedAttributes
            /// points at attributeCount consecutive VARIANTs, read in the order of the requested
            /// attribute names.
            /// </summary>
            public DsObjectPickerSelection(DS_SELECTION selection, uint attributeCount) {
                // PtrToStructure already copied the native strings into managed ones when the
                // DS_SELECTION was read, so these fields do not depend on the locked memory.
                _adsPath = selection.pwzADsPath;
                if (attributeCount > 0) {
                    // GetObjectsForNativeVariants converts each VARIANT to its managed type. For
                    // example, a count of 2 gives a two-element array, and an empty VARIANT
                    // becomes null. The cast to int matches the API's parameter type.
                    _attributes = Marshal.GetObjectsForNativeVariants(selection.pvarFetchedAttributes, (int)attributeCount);
                }
                _class = selection.pwzClass;
                _dsopScopeType = selection.flScopeType;
                _name = selection.pwzName;
                _userPrincipalName = selection.pwzUPN;
            }
            #endregion Constructors
        }

        /// <summary>
        /// Enumerable list of the picker's selections. Only the nested CustomMarshaler can build
        /// it, from the locked HGLOBAL. Enumeration walks the array filled in the constructor.
        /// </summary>
        internal sealed class DsObjectPickerSelectionList : System.Collections.Generic.IEnumerable<DsObjectPickerSelection> {

            #region Private Fields
            /// <summary>
            /// Set once in the constructor and not replaced afterwards.
            /// </summary>
            private DsObjectPickerSelection[] _selections;
            #endregion Private Fields

            #region Constructors
            /// <summary>
            /// Private, so only the nested marshaler can create a list from native memory.
            /// </summary>
            private DsObjectPickerSelectionList(IntPtr ptr) {
                // The header's two uint counts take the first 8 bytes. aDsSelection starts right
                // after them on pointer alignment, so the trailing array begins 8 bytes into the
                // block on both 32-bit and 64-bit.
                DS_SELECTION_LIST list = (DS_SELECTION_LIST)Marshal.PtrToStructure(ptr, typeof(DS_SELECTION_LIST));
                // The native list ends in a variable-length array whose first element is declared
                // as the field aDsSelection, so the array starts at that field's offset from the
                // block start rather than after the struct's size. When cItems is zero the
                // resulting array is empty and so is the selection list.
                DS_SELECTION[] selections = MarshalUtils.PtrToArray<DS_SELECTION>(UnmanagedType.Struct, new IntPtr(ptr.ToInt64() + Marshal.OffsetOf(typeof(DS_SELECTION_LIST), "aDsSelection").ToInt64()), list.cItems);
                // Every selection carries the same count of fetched attributes, because the picker
                // reports that count once for the whole list.
                _selections = Array.ConvertAll(selections, delegate(DS_SELECTION selection) {
                    // Each DS_SELECTION becomes a DsObjectPickerSelection. For example, cItems 2
                    // and cFetchedAttributes 3 yield two selections with three attribute values
                    // each.
                    return new DsObjectPickerSelection(selection, list.cFetchedAttributes);
                });
            }
            #endregion Constructors

            #region IEnumerable<T> Members
            /// <summary>
            /// Each call returns a new enumerator positioned before the first element, so several
            /// enumerations can run independently.
            /// </summary>
            public System.Collections.Generic.IEnumerator<DsObjectPickerSelection> GetEnumerator() {
                return new Enumerator(this);
            }
            #endregion IEnumerable<T> Members

            #region IEnumerable Members
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                // The non-generic form forwards to the generic one, so both walk the same array.
                return GetEnumerator();
            }
            #endregion IEnumerable Members

            #region Internal Classes
            /// <summary>
            /// Converts the data object pointer returned by InvokeDialog into a
            /// DsObjectPickerSelectionList. The runtime reaches it through the MarshalType string
            /// on InvokeDialog and through GetInstance.
            /// </summary>
            internal sealed class CustomMarshaler : System.Runtime.InteropServices.ICustomMarshaler {
                #region Constructors
                static CustomMarshaler() {
                    _marshaler = new CustomMarshaler();
                }
                private CustomMarshaler() { }
                #endregion Constructors

                #region ICustomMarshaler Members
                /// <summary>
                /// The list holds only managed copies, so no managed cleanup is needed.
                /// </summary>
                public void CleanUpManagedData(object ManagedObj) {
                }
                /// <summary>
                /// The native pointer is an IUnknown of the picker's data object. Wrapping it and
                /// releasing the wrapper drops the reference the runtime holds.
                /// </summary>
                public void CleanUpNativeData(IntPtr pNativeData) {
                    if (pNativeData != IntPtr.Zero) {
                        object dataObject = Marshal.GetObjectForIUnknown(pNativeData);
                        // Releasing the wrapper lets the runtime drop its reference on the data
                        // object at once, instead of waiting for finalization.
                        Marshal.ReleaseComObject(dataObject);
                    }
                }
                public static System.Runtime.InteropServices.ICustomMarshaler GetInstance(string cookie) {
                    // Returns the one shared instance whatever the cookie.
                    return _marshaler;
                }
                public int GetNativeDataSize() {
                    return -1;
                }
                /// <summary>
                /// Selection lists only flow from native code to managed code, so the reverse
                /// direction is never supported.
                /// </summary>
                public IntPtr MarshalManagedToNative(object ManagedObj) {
                    throw new NotSupportedException();
                }
                /// <summary>
                /// Pulls the selection list out of the data object returned by InvokeDialog. It
                /// returns null when the data cannot be fetched or the medium carries no HGLOBAL.
                /// </summary>
                public object MarshalNativeToManaged(IntPtr pNativeData) {
                    // The cast resolves to the IDataObject nested in this class, which hides the
                    // Windows Forms type of the same name, and it performs a QueryInterface
                    // through the new wrapper.
                    IDataObject dataObject = (IDataObject)Marshal.GetObjectForIUnknown(pNativeData);
                    // A new FORMATETC leaves ptd zero, which asks for data that does not depend on
                    // a target device.
                    FORMATETC formatEtc = new FORMATETC();

                    // The picker publishes its selection under a registered clipboard format named
                    // by this string. DataFormats.GetFormat registers the name if needed and
                    // returns its id, and that id fits the 16-bit cfFormat field.
                    formatEtc.cfFormat = (ushort)System.Windows.Forms.DataFormats.GetFormat(CFSTR_DSOP_DS_SELECTION_LIST).Id;
                    // The content aspect asks for the data itself rather than an icon or thumbnail
                    // rendering.
                    formatEtc.dwAspect = DVASPECT.DVASPECT_CONTENT;
                    // A value of -1 asks for the whole content rather than one page or part.
                    formatEtc.lindex = -1;
                    // Only an HGLOBAL medium is requested, which is what the GlobalLock path below
                    // relies on.
                    formatEtc.tymed = TYMED.TYMED_HGLOBAL;

                    // Declared outside the try so the second try can read it. It is assigned only
                    // when GetData succeeds, and the catch returns before any read.
                    STGMEDIUM stgMedium;
                    try {
                        // A failing GetData surfaces as an exception through COM interop. It is
                        // swallowed here, and the caller then sees a null selection list instead
                        // of an exception.
                        dataObject.GetData(ref formatEtc, out stgMedium);
                    } catch {
                        return null;
                    }

                    try {
                        // A zero handle means no HGLOBAL came back. The finally still releases the
                        // medium, and null is returned below.
                        if (stgMedium.unionmember != IntPtr.Zero) {
                            // A HandleRef without a wrapper object only carries the raw handle
                            // into GlobalLock and GlobalUnlock.
                            HandleRef hglobal = new HandleRef(null, stgMedium.unionmember);
                            // GlobalLock gives a pointer to the DS_SELECTION_LIST block, valid
                            // only until the matching GlobalUnlock.
                            IntPtr selectionListPtr = SafeNativeMethods.GlobalLock(hglobal);
                            try {
                                // The constructor copies every string and variant into managed
                                // objects before the finally blocks unlock the global handle and
                                // release the medium that owns it, so nothing in the returned list
                                // points into that memory afterwards.
                                return new DsObjectPickerSelectionList(selectionListPtr);
                            } finally {
                                SafeNativeMethods.GlobalUnlock(hglobal);
                            }
                        }
                    } finally {
                        // When the provider supplies an owner in pUnkForRelease, releasing that
                        // owner hands cleanup of the medium back to it. Otherwise the medium is
                        // passed to ReleaseStgMedium.
                        if (stgMedium.pUnkForRelease != IntPtr.Zero) {
                            // Release drops the one reference the medium's owner carried.
                            Marshal.Release(stgMedium.pUnkForRelease);
                        } else {
                            // ReleaseStgMedium chooses how to free unionmember from the tymed
                            // field, so the struct is passed with that field as GetData filled it.
                            SafeNativeMethods.ReleaseStgMedium(ref stgMedium);
                        }
                    }

                    // Reached only when unionmember was zero.
                    return null;
                }
                #endregion ICustomMarshaler Members

                #region Private Fields
                /// <summary>
                /// Shared by every GetInstance call.
                /// </summary>
                private static readonly CustomMarshaler _marshaler;
                #endregion Private Fields
            }
            /// <summary>
            /// Walks the list's array by index. The array is set only in the list's constructor, so
            /// the enumerator sees the same elements throughout.
            /// </summary>
            internal sealed class Enumerator : System.Collections.Generic.IEnumerator<DsObjectPickerSelection> {

                #region Constructors
                /// <summary>
                /// The position starts before the first element, so Current is valid only after
                /// MoveNext has returned true.
                /// </summary>
                public Enumerator(DsObjectPickerSelectionList list) {
                    _current = -1;
                    _list = list;
                }
                #endregion Constructors

                #region IDisposable Members
                /// <summary>
                /// Holds no resources, so there is nothing to dispose.
                /// </summary>
                public void Dispose() { 
                }
                #endregion IDisposable Members

                #region IEnumerator<T> Members
                public DsObjectPickerSelection Current {
                    get {
                        // Reading before the first MoveNext or after MoveNext has returned false
                        // uses an index outside the array and throws IndexOutOfRangeException. For
                        // example, index -1 throws.
                        return _list._selections[_current];
                    }
                }
                #endregion IEnumerator<T> Members

                #region IEnumerator Members
                /// <summary>
                /// Moves one step forward and reports whether the new index still lies inside the
                /// selections array. With zero selections the first call returns false.
                /// </summary>
                public bool MoveNext() {
                    _current++;
                    // With three selections, successive calls move to 0, 1 and 2 and return true,
                    // then move to 3 and return false.
                    return (_current < _list._selections.Length);
                }
                public void Reset() {
                    // Back to the start position, so the next MoveNext reads index 0 again.
                    _current = -1;
                }
                object System.Collections.IEnumerator.Current {
                    get {
                        // Forwards to the typed Current, with the same range rule.
                        return this.Current;
                    }
                }
                #endregion IEnumerator Members

                #region Private Fields
                private volatile int _current;
                private readonly DsObjectPickerSelectionList _list;
                #endregion Private Fields
            }
            #endregion Internal Classes
        }

        /// <summary>
        /// Filter for the shell file dialog. It keeps plain folders, UNC server roots and UNC
        /// shares that are print queues, and hides everything else.
        /// </summary>
        internal class ShellItemFilter : IShellItemFilter {

            /// <summary>
            /// IShellItemFilter reads S_OK as "show the item" and S_FALSE as "hide it".
            /// </summary>
            private const int S_OK = 0;
            private const int S_FALSE = 1;

            /// <summary>
            /// Decides whether the dialog shows one item. When GetNameFromShellItem returns null or
            /// an empty string, the item is hidden.
            /// </summary>
            public int IncludeItem(IShellItem psi) {
                // The parsing name is the form Uri can read, such as \\srv\prn for a share.
                string path = GetNameFromShellItem(psi, SHGDNF.SHGDN_FORPARSING);
                if (!string.IsNullOrEmpty(path)) {
                    // For example, C:\Docs parses as an absolute file URI whose IsUnc is false, so
                    // it takes the folder test. A name that Uri cannot parse at all also takes
                    // that branch.
                    Uri uri;
                    // Only absolute UNC paths take this branch. Every other parsing name falls
                    // through to the folder attribute test.
                    if (Uri.TryCreate(path, UriKind.Absolute, out uri) && uri.IsUnc) {
                        // Uri.Segments counts the leading slash as a segment. For "\\srv" the
                        // segments are "/" (one), and for "\\srv\prn" they are "/" and "prn"
                        // (two). Anything deeper, such as "\\srv\prn\x", has three segments and is
                        // hidden.
                        switch (uri.Segments.Length) {
                            // A bare server name such as \\srv is shown without further checks.
                            case 1: return S_OK;
                            case 2:
                                // For \\srv\prn the host is srv.
                                string server = uri.Host;
                                // LocalPath of \\srv\prn is that same string, so GetFileName
                                // returns its last component, prn.
                                string share = Path.GetFileName(uri.LocalPath);
                                // This makes a network call per share while the dialog enumerates,
                                // so a slow server slows down browsing.
                                ShareInformation shareInformation = NetUtils.GetShareInformation(server, share);
                                // A share of any other type, such as a disk share, reaches the
                                // break and is hidden.
                                if (shareInformation.Type == ShareType.PrintQueue) {
                                    return S_OK;
                                }
                                // The break leaves the switch without the folder test, so the item
                                // reaches the final S_FALSE.
                                break;
                        }
                    } else {
                        // GetAttributes returns only the bits asked for in the mask. This query
                        // therefore tells nothing beyond whether the item is a folder.
                        SFGAO attributeMask = SFGAO.SFGAO_FOLDER;
                        SFGAO attributes = psi.GetAttributes(attributeMask);
                        // Only the folder bit is tested. A plain file returns 0 for it and is
                        // hidden.
                        if ((attributes & SFGAO.SFGAO_FOLDER) == SFGAO.SFGAO_FOLDER) {
                            return S_OK;
                        }
                    }
                }
                // Every case that did not return S_OK above ends here, hidden.
                return S_FALSE;
            }
            /// <summary>
            /// The exception reaches the dialog as a failing HRESULT through COM interop.
            /// </summary>
            public SHCONTF GetEnumFlagsForItem(IShellItem psi) {
                throw new NotSupportedException();
            }
        }
        #endregion Classes

        #region Enums
        /// <summary>
        /// Bit flags combined with OR. The uint base type holds ADS_AUTH_RESERVED, whose value
        /// 2147483648 equals 0x80000000 and is above int's range.
        /// </summary>
        [Flags]
        internal enum ADS_AUTHENTICATION_ENUM : uint {
            ADS_SECURE_AUTHENTICATION = 1,
            ADS_USE_ENCRYPTION = 2,
            /// <summary>
            /// In ADSI this value is an alias of ADS_USE_ENCRYPTION and shares its bit.
            /// </summary>
            ADS_USE_SSL = 2,
            ADS_READONLY_SERVER = 4,
            ADS_PROMPT_CREDENTIALS = 8,
            ADS_NO_AUTHENTICATION = 16,
            ADS_FAST_BIND = 32,
            ADS_USE_SIGNING = 64,
            ADS_USE_SEALING = 128,
            ADS_USE_DELEGATION = 256,
            ADS_SERVER_BIND = 512,
            ADS_NO_REFERRAL_CHASING = 1024,
            ADS_AUTH_RESERVED = 2147483648,
        }
        /// <summary>
        /// Argument of IADsPathname.SetDisplayType, marshalled as I4.
        /// </summary>
        internal enum ADS_DISPLAY_ENUM {
            ADS_DISPLAY_FULL = 1,
            ADS_DISPLAY_VALUE_ONLY = 2,
        }
        /// <summary>
        /// Type of the EscapedMode property, read and written as I4.
        /// </summary>
        internal enum ADS_ESCAPE_MODE_ENUM {
            ADS_ESCAPEDMODE_DEFAULT = 1,
            ADS_ESCAPEMODE_ON = 2,
            ADS_ESCAPEMODE_OFF = 3,
            ADS_ESCAPEMODE_OFF_EX = 4,
        }
        /// <summary>
        /// Argument of Retrieve. Each value selects one rendering of the stored path.
        /// </summary>
        internal enum ADS_FORMAT_ENUM {
            ADS_FORMAT_WINDOWS = 1,
            ADS_FORMAT_WINDOWS_NO_SERVER = 2,
            ADS_FORMAT_WINDOWS_DN = 3,
            ADS_FORMAT_WINDOWS_PARENT = 4,
            ADS_FORMAT_X500 = 5,
            ADS_FORMAT_X500_NO_SERVER = 6,
            ADS_FORMAT_X500_DN = 7,
            ADS_FORMAT_X500_PARENT = 8,
            ADS_FORMAT_SERVER = 9,
            ADS_FORMAT_PROVIDER = 10,
            ADS_FORMAT_LEAF = 11,
        }
        /// <summary>
        /// Argument of Set. It tells the Pathname object which part of a path the given string
        /// holds.
        /// </summary>
        internal enum ADS_SETTYPE_ENUM {
            ADS_SETTYPE_FULL = 1,
            ADS_SETTYPE_PROVIDER = 2,
            ADS_SETTYPE_SERVER = 3,
            ADS_SETTYPE_DN = 4,
        }
        /// <summary>
        /// Advise flags used by DAdvise and STATDATA and marshalled as U4. The members are listed
        /// out of value order, which does not change their values.
        /// </summary>
        [Flags]
        internal enum ADVF {
            ADVF_DATAONSTOP = 64,
            ADVF_NODATA = 1,
            ADVF_ONLYONCE = 4,
            ADVF_PRIMEFIRST = 2,
            ADVFCACHE_FORCEBUILTIN = 16,
            ADVFCACHE_NOHANDLER = 8,
            ADVFCACHE_ONSAVE = 32,
        }
        /// <summary>
        /// Direction argument of IDataObject.EnumFormatEtc, marshalled as U4.
        /// </summary>
        internal enum DATADIR : int {
            DATADIR_GET = 1,
            DATADIR_SET = 2,
        }
        [Flags, ComVisible(false)]
        internal enum DSOP_DOWNLEVEL_FILTER : int {
            /// <summary>
            /// Every downlevel filter value carries the top bit 0x80000000, which lets the picker
            /// tell downlevel flags apart from uplevel ones. Combining them with OR keeps that bit.
            /// The unchecked cast is needed because the values exceed int's positive range.
            /// </summary>
            DSOP_DOWNLEVEL_FILTER_USERS = unchecked((int)0x80000001),
            DSOP_DOWNLEVEL_FILTER_LOCAL_GROUPS = unchecked((int)0x80000002),
            DSOP_DOWNLEVEL_FILTER_GLOBAL_GROUPS = unchecked((int)0x80000004),
            DSOP_DOWNLEVEL_FILTER_COMPUTERS = unchecked((int)0x80000008),
            DSOP_DOWNLEVEL_FILTER_WORLD = unchecked((int)0x80000010),
            DSOP_DOWNLEVEL_FILTER_AUTHENTICATED_USER = unchecked((int)0x80000020),
            DSOP_DOWNLEVEL_FILTER_ANONYMOUS = unchecked((int)0x80000040),
            DSOP_DOWNLEVEL_FILTER_BATCH = unchecked((int)0x80000080),
            DSOP_DOWNLEVEL_FILTER_CREATOR_OWNER = unchecked((int)0x80000100),
            DSOP_DOWNLEVEL_FILTER_CREATOR_GROUP = unchecked((int)0x80000200),
            DSOP_DOWNLEVEL_FILTER_DIALUP = unchecked((int)0x80000400),
            DSOP_DOWNLEVEL_FILTER_INTERACTIVE = unchecked((int)0x80000800),
            DSOP_DOWNLEVEL_FILTER_NETWORK = unchecked((int)0x80001000),
            DSOP_DOWNLEVEL_FILTER_SERVICE = unchecked((int)0x80002000),
            DSOP_DOWNLEVEL_FILTER_SYSTEM = unchecked((int)0x80004000),
            DSOP_DOWNLEVEL_FILTER_EXCLUDE_BUILTIN_GROUPS = unchecked((int)0x80008000),
            DSOP_DOWNLEVEL_FILTER_TERMINAL_SERVER = unchecked((int)0x80010000),
            DSOP_DOWNLEVEL_FILTER_ALL_WELLKNOWN_SIDS = unchecked((int)0x80020000),
            DSOP_DOWNLEVEL_FILTER_LOCAL_SERVICE = unchecked((int)0x80040000),
            DSOP_DOWNLEVEL_FILTER_NETWORK_SERVICE = unchecked((int)0x80080000),
            DSOP_DOWNLEVEL_FILTER_REMOTE_LOGON = unchecked((int)0x80100000),
            DSOP_DOWNLEVEL_FILTER_INTERNET_USER = unchecked((int)0x80200000),
            DSOP_DOWNLEVEL_FILTER_OWNER_RIGHTS = unchecked((int)0x80400000),
            DSOP_DOWNLEVEL_FILTER_SERVICES = unchecked((int)0x80800000),
        }
        /// <summary>
        /// Uplevel filter bits set in each of the three DSOP_UPLEVEL_FILTER_FLAGS fields. Unlike
        /// the downlevel values they have no top bit, and they combine with OR: users plus
        /// computers is 0x802.
        /// </summary>
        [Flags, ComVisible(false)]
        internal enum DSOP_FILTER : int {
            DSOP_FILTER_INCLUDE_ADVANCED_VIEW = 0x00000001,
            DSOP_FILTER_USERS = 0x00000002,
            DSOP_FILTER_BUILTIN_GROUPS = 0x00000004,
            DSOP_FILTER_WELL_KNOWN_PRINCIPALS = 0x00000008,
            DSOP_FILTER_UNIVERSAL_GROUPS_DL = 0x00000010,
            DSOP_FILTER_UNIVERSAL_GROUPS_SE = 0x00000020,
            DSOP_FILTER_GLOBAL_GROUPS_DL = 0x00000040,
            DSOP_FILTER_GLOBAL_GROUPS_SE = 0x00000080,
            DSOP_FILTER_DOMAIN_LOCAL_GROUPS_DL = 0x00000100,
            DSOP_FILTER_DOMAIN_LOCAL_GROUPS_SE = 0x00000200,
            DSOP_FILTER_CONTACTS = 0x00000400,
            DSOP_FILTER_COMPUTERS = 0x00000800,
        }
        /// <summary>
        /// Bits of DSOP_INIT_INFO.flOptions. AllowSelectMultipleObjects and
        /// SkipTargetComputerDCCheck each toggle one of them.
        /// </summary>
        [Flags, ComVisible(false)]
        internal enum DSOP_FLAG : int {
            DSOP_FLAG_MULTISELECT = 0x00000001,
            DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK = 0x00000002,
        }
        /// <summary>
        /// Per-scope bits for DSOP_SCOPE_INIT_INFO.flScope, combined with OR.
        /// </summary>
        [Flags, ComVisible(false)]
        internal enum DSOP_SCOPE_FLAG : int {
            DSOP_SCOPE_FLAG_STARTING_SCOPE = 0x00000001,
            DSOP_SCOPE_FLAG_WANT_PROVIDER_WINNT = 0x00000002,
            DSOP_SCOPE_FLAG_WANT_PROVIDER_LDAP = 0x00000004,
            DSOP_SCOPE_FLAG_WANT_PROVIDER_GC = 0x00000008,
            DSOP_SCOPE_FLAG_WANT_SID_PATH = 0x00000010,
            DSOP_SCOPE_FLAG_WANT_DOWNLEVEL_BUILTIN_PATH = 0x00000020,
            DSOP_SCOPE_FLAG_DEFAULT_FILTER_USERS = 0x00000040,
            DSOP_SCOPE_FLAG_DEFAULT_FILTER_GROUPS = 0x00000080,
            DSOP_SCOPE_FLAG_DEFAULT_FILTER_COMPUTERS = 0x00000100,
            DSOP_SCOPE_FLAG_DEFAULT_FILTER_CONTACTS = 0x00000200,
        }
        /// <summary>
        /// Combined with OR in DSOP_SCOPE_INIT_INFO.flType to request scopes.
        /// DS_SELECTION.flScopeType reports the scope of one found object.
        /// </summary>
        [Flags, ComVisible(false)]
        internal enum DSOP_SCOPE_TYPE : int {
            DSOP_SCOPE_TYPE_TARGET_COMPUTER = 0x00000001,
            DSOP_SCOPE_TYPE_UPLEVEL_JOINED_DOMAIN = 0x00000002,
            DSOP_SCOPE_TYPE_DOWNLEVEL_JOINED_DOMAIN = 0x00000004,
            DSOP_SCOPE_TYPE_ENTERPRISE_DOMAIN = 0x00000008,
            DSOP_SCOPE_TYPE_GLOBAL_CATALOG = 0x00000010,
            DSOP_SCOPE_TYPE_EXTERNAL_UPLEVEL_DOMAIN = 0x00000020,
            DSOP_SCOPE_TYPE_EXTERNAL_DOWNLEVEL_DOMAIN = 0x00000040,
            DSOP_SCOPE_TYPE_WORKGROUP = 0x00000080,
            DSOP_SCOPE_TYPE_USER_ENTERED_UPLEVEL_SCOPE = 0x00000100,
            DSOP_SCOPE_TYPE_USER_ENTERED_DOWNLEVEL_SCOPE = 0x00000200,
        }
        /// <summary>
        /// Marshalled as U4 inside FORMATETC. In this class's code only DVASPECT_CONTENT is
        /// assigned, in the selection marshaler.
        /// </summary>
        [Flags]
        internal enum DVASPECT : int {
            DVASPECT_CONTENT = 1,
            DVASPECT_DOCPRINT = 8,
            DVASPECT_ICON = 4,
            DVASPECT_THUMBNAIL = 2,
        }
        /// <summary>
        /// Attribute bits typed for IShellFolder.GetAttributesOf. The values match the same names
        /// in SFGAO.
        /// </summary>
        public enum ESFGAO : uint {
            SFGAO_CANCOPY = 0x00000001,
            SFGAO_CANMOVE = 0x00000002,
            SFGAO_CANLINK = 0x00000004,
            SFGAO_LINK = 0x00010000,
            SFGAO_SHARE = 0x00020000,
            SFGAO_READONLY = 0x000040000,
            SFGAO_HIDDEN = 0x00080000,
            SFGAO_FOLDER = 0x20000000,
            SFGAO_FILESYSTEM = 0x40000000,
            SFGAO_HASSUBFOLDER = 0x80000000,
        }
        /// <summary>
        /// Enumeration flags typed for IShellFolder.EnumObjects and SetNameOf. The values match the
        /// same names in SHCONTF.
        /// </summary>
        public enum ESHCONTF : int {
            SHCONTF_FOLDERS = 32,
            SHCONTF_NONFOLDERS = 64,
            SHCONTF_INCLUDEHIDDEN = 128,
            SHCONTF_INIT_ON_FIRST_NEXT = 256,
            SHCONTF_NETPRINTERSRCH = 512,
            SHCONTF_SHAREABLE = 1024,
            SHCONTF_STORAGE = 2048,
        }
        /// <summary>
        /// Where AddPlace puts an item in the dialog's places list: bottom is 0, top is 1.
        /// </summary>
        internal enum FDAP {
            FDAP_BOTTOM = 0,
            FDAP_TOP = 1,
        }
        /// <summary>
        /// Returned through the out parameter of IFileDialogEvents.OnOverwrite.
        /// </summary>
        internal enum FDE_OVERWRITE_RESPONSE {
            FDEOR_DEFAULT = 0,
            FDEOR_ACCEPT = 1,
            FDEOR_REFUSE = 2,
        }
        /// <summary>
        /// Returned through the out parameter of IFileDialogEvents.OnShareViolation.
        /// </summary>
        internal enum FDE_SHAREVIOLATION_RESPONSE {
            FDESVR_DEFAULT = 0,
            FDESVR_ACCEPT = 1,
            FDESVR_REFUSE = 2,
        }
        /// <summary>
        /// Passed to SetOptions as U4 and read back by GetOptions. Bits combine with OR:
        /// PICKFOLDERS with FORCEFILESYSTEM gives 0x20 | 0x40 = 0x60.
        /// </summary>
        [Flags]
        internal enum FILEOPENDIALOGOPTIONS : int {
            FILEOPENDIALOGOPTIONS_OVERWRITEPROMPT = 0x00000002,
            FILEOPENDIALOGOPTIONS_STRICTFILETYPES = 0x00000004,
            FILEOPENDIALOGOPTIONS_NOCHANGEDIR = 0x00000008,
            FILEOPENDIALOGOPTIONS_PICKFOLDERS = 0x00000020,
            FILEOPENDIALOGOPTIONS_FORCEFILESYSTEM = 0x00000040,
            FILEOPENDIALOGOPTIONS_ALLNONSTORAGEITEMS = 0x00000080,
            FILEOPENDIALOGOPTIONS_NOVALIDATE = 0x00000100,
            FILEOPENDIALOGOPTIONS_ALLOWMULTISELECT = 0x00000200,
            FILEOPENDIALOGOPTIONS_PATHMUSTEXIST = 0x00000800,
            FILEOPENDIALOGOPTIONS_FILEMUSTEXIST = 0x00001000,
            FILEOPENDIALOGOPTIONS_CREATEPROMPT = 0x00002000,
            FILEOPENDIALOGOPTIONS_SHAREAWARE = 0x00004000,
            FILEOPENDIALOGOPTIONS_NOREADONLYRETURN = 0x00008000,
            FILEOPENDIALOGOPTIONS_NOTESTFILECREATE = 0x00010000,
            FILEOPENDIALOGOPTIONS_HIDEMRUPLACES = 0x00020000,
            FILEOPENDIALOGOPTIONS_HIDEPINNEDPLACES = 0x00040000,
            FILEOPENDIALOGOPTIONS_NODEREFERENCELINKS = 0x00100000,
            FILEOPENDIALOGOPTIONS_DONTADDTORECENT = 0x02000000,
            FILEOPENDIALOGOPTIONS_FORCESHOWHIDDEN = 0x10000000,
            FILEOPENDIALOGOPTIONS_DEFAULTNOMINIMODE = 0x20000000,
            FILEOPENDIALOGOPTIONS_FORCEPREVIEWPANEON = 0x40000000,
        }
        /// <summary>
        /// Flags for IShellItemArray.GetPropertyStore. GPS_MASK_VALID 0xff covers the eight single
        /// bits from 0x01 through 0x80.
        /// </summary>
        [Flags]
        internal enum GETPROPERTYSTOREFLAGS : int {
            GPS_DEFAULT = 0,
            GPS_HANDLERPROPERTIESONLY = 0x1,
            GPS_READWRITE = 0x2,
            GPS_TEMPORARY = 0x4,
            GPS_FASTPROPERTIESONLY = 0x8,
            GPS_OPENSLOWITEM = 0x10,
            GPS_DELAYCREATION = 0x20,
            GPS_BESTEFFORT = 0x40,
            GPS_NO_OPLOCK = 0x80,
            GPS_MASK_VALID = 0xff,
        }
        [Flags]
        internal enum SFGAO : uint {
            /// <summary>
            /// A mask built from single bits: 0x177 is copy 0x1, move 0x2, link 0x4, rename 0x10,
            /// delete 0x20, property sheet 0x40 and drop target 0x100 added together.
            /// </summary>
            SFGAO_CAPABILITYMASK = 0x177,
            SFGAO_CANCOPY = 0x00000001,
            SFGAO_CANMOVE = 0x00000002,
            SFGAO_CANLINK = 0x00000004,
            SFGAO_STORAGE = 0x00000008,
            SFGAO_CANRENAME = 0x00000010,
            SFGAO_CANDELETE = 0x00000020,
            SFGAO_HASPROPSHEET = 0x00000040,
            SFGAO_DROPTARGET = 0x00000100,
            /// <summary>
            /// Several names here share a bit value, because the shell defines them as aliases or
            /// masks rather than separate flags.
            /// </summary>
            SFGAO_CONTENTSMASK = 0x80000000,
            SFGAO_HASSUBFOLDER = 0x80000000,
            SFGAO_VALIDATE = 0x01000000,
            SFGAO_REMOVABLE = 0x02000000,
            SFGAO_COMPRESSED = 0x04000000,
            SFGAO_BROWSABLE = 0x08000000,
            SFGAO_NONENUMERATED = 0x00100000,
            SFGAO_NEWCONTENT = 0x00200000,
            SFGAO_CANMONIKER = 0x00400000,
            SFGAO_HASSTORAGE = 0x00400000,
            SFGAO_STREAM = 0x00400000,
            SFGAO_STORAGEANCESTOR = 0x00800000,
            SFGAO_STORAGECAPMASK = 0x70C50008,
            SFGAO_ISSLOW = 0x00004000,
            SFGAO_GHOSTED = 0x00008000,
            SFGAO_LINK = 0x00010000,
            SFGAO_SHARE = 0x00020000,
            SFGAO_READONLY = 0x00040000,
            SFGAO_HIDDEN = 0x00080000,
            /// <summary>
            /// 0xFC000 is the sum of ISSLOW 0x4000, GHOSTED 0x8000, LINK 0x10000, SHARE 0x20000,
            /// READONLY 0x40000 and HIDDEN 0x80000.
            /// </summary>
            SFGAO_DISPLAYATTRMASK = 0x000FC000,
            SFGAO_SYSTEM = 0x00001000,
            SFGAO_ENCRYPTED = 0x00002000,
            SFGAO_FILESYSANCESTOR = 0x10000000,
            SFGAO_FOLDER = 0x20000000,
            SFGAO_FILESYSTEM = 0x40000000,
            SFGAO_PKEYSFGAOMASK = 0x81044000,
        }
        /// <summary>
        /// Return type of IShellItemFilter.GetEnumFlagsForItem. Bits combine with OR.
        /// </summary>
        [Flags]
        internal enum SHCONTF : int {
            SHCONTF_CHECKING_FOR_CHILDREN = 16,
            SHCONTF_FOLDERS = 32,
            SHCONTF_NONFOLDERS = 64,
            SHCONTF_INCLUDEHIDDEN = 128,
            SHCONTF_INIT_ON_FIRST_NEXT = 256,
            SHCONTF_NETPRINTERSRCH = 512,
            SHCONTF_SHAREABLE = 1024,
            SHCONTF_STORAGE = 2048,
            SHCONTF_NAVIGATION_ENUM = 4096,
            SHCONTF_FASTITEMS = 8192,
            SHCONTF_FLATLIST = 16384,
            SHCONTF_ENABLE_ASYNC = 32768,
            SHCONTF_INCLUDESUPERHIDDEN = 65536,
        }
        /// <summary>
        /// Flags for IShellFolder.GetDisplayNameOf, marshalled as U4. GetNameFromShellItem passes
        /// the caller's value straight through.
        /// </summary>
        [Flags]
        internal enum SHGDNF : uint {
            SHGDN_NORMAL = 0,
            SHGDN_INFOLDER = 1,
            SHGDN_FOREDITING = 4096,
            SHGDN_FORADDRESSBAR = 16384,
            /// <summary>
            /// This returns a name that can be parsed back, such as a file system or UNC path,
            /// which the filter above relies on.
            /// </summary>
            SHGDN_FORPARSING = 32768,
        }
        /// <summary>
        /// Tells IShellItemArray.GetAttributes how to merge attributes across items.
        /// SIATTRIBFLAGS_MASK 3 isolates the AND, OR or APPCOMPAT choice from the ALLITEMS bit.
        /// </summary>
        internal enum SIATTRIBFLAGS : int {
            SIATTRIBFLAGS_AND = 0x00000001,
            SIATTRIBFLAGS_OR = 0x00000002,
            SIATTRIBFLAGS_APPCOMPAT = 0x00000003,
            SIATTRIBFLAGS_MASK = 0x00000003,
            SIATTRIBFLAGS_ALLITEMS = 0x00004000,
        }
        /// <summary>
        /// Hint for IShellItem.Compare. SICHINT_DISPLAY is zero, so it applies when no other bit is
        /// set.
        /// </summary>
        [Flags]
        internal enum SICHINT : uint {
            SICHINT_DISPLAY = 0x00000000,
            SICHINT_CANONICAL = 0x10000000,
            SICHINT_ALLFIELDS = 0x80000000
        }
        /// <summary>
        /// Name forms for IShellItem.GetDisplayName. Each value is a complete code rather than a
        /// combinable bit, so the enum has no Flags attribute.
        /// </summary>
        internal enum SIGDN : uint {
            SIGDN_DESKTOPABSOLUTEEDITING = 0x8004c000,
            SIGDN_DESKTOPABSOLUTEPARSING = 0x80028000,
            SIGDN_FILESYSPATH = 0x80058000,
            SIGDN_NORMALDISPLAY = 0x00000000,
            SIGDN_PARENTRELATIVE = 0x80080001,
            SIGDN_PARENTRELATIVEEDITING = 0x80031001,
            SIGDN_PARENTRELATIVEFORADDRESSBAR = 0x8007c001,
            SIGDN_PARENTRELATIVEPARSING = 0x80018001,
            SIGDN_URL = 0x80068000,
        }
        /// <summary>
        /// Kinds of storage medium. The selection marshaler asks for TYMED_HGLOBAL alone, and
        /// STGMEDIUM.tymed reports which kind came back.
        /// </summary>
        [Flags]
        internal enum TYMED : int {
            TYMED_ENHMF = 64,
            TYMED_FILE = 2,
            TYMED_GDI = 16,
            TYMED_HGLOBAL = 1,
            TYMED_ISTORAGE = 8,
            TYMED_ISTREAM = 4,
            TYMED_MFPICT = 32,
            TYMED_NULL = 0,
        }
        #endregion Enums

        #region Structs
        /// <summary>
        /// One file type entry for SetFileTypes: a display name and a pattern such as *.txt;*.log.
        /// Both are marshalled as pointers to wide strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct COMDLG_FILTERSPEC {
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszName;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string pszSpec;
        }
        /// <summary>
        /// The three uplevel ints come first as a nested struct, then the downlevel int. This order
        /// matches the native field order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DSOP_FILTER_FLAGS {
            public DSOP_UPLEVEL_FILTER_FLAGS Uplevel;
            public DSOP_DOWNLEVEL_FILTER flDownlevel;
        }
        /// <summary>
        /// The field order and sequential layout must match the native DSOP_INIT_INFO exactly,
        /// because the whole struct is copied as a block with StructureToPtr.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DSOP_INIT_INFO {
            public uint cbSize;
            /// <summary>
            /// A string field makes the struct non-blittable, so StructureToPtr writes a separate
            /// native string and stores its pointer here.
            /// </summary>
            public string pwzTargetComputer;
            /// <summary>
            /// This count and the pointer after it are the pair ArrayToPtr writes from the Scopes
            /// array.
            /// </summary>
            public uint cDsScopeInfos;
            public System.IntPtr aDsScopeInfos;
            public DSOP_FLAG flOptions;
            /// <summary>
            /// This count and the pointer after it are the pair ArrayToPtr writes from
            /// AttributeNames.
            /// </summary>
            public uint cAttributesToFetch;
            public System.IntPtr apwzAttributeNames;
        }
        /// <summary>
        /// One scope offered by the picker. Entries lie end to end in the native array that
        /// aDsScopeInfos points to, and each one carries its own cbSize.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DSOP_SCOPE_INIT_INFO {
            public uint cbSize;
            public DSOP_SCOPE_TYPE flType;
            public DSOP_SCOPE_FLAG flScope;
            public DSOP_FILTER_FLAGS FilterFlags;
            public string pwzDcName;
            public string pwzADsPath;
            public int hr;
        }
        /// <summary>
        /// The three fields apply in all domain modes, mixed mode only and native mode only, in
        /// that order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DSOP_UPLEVEL_FILTER_FLAGS {
            public DSOP_FILTER flBothModes;
            public DSOP_FILTER flMixedModeOnly;
            public DSOP_FILTER flNativeModeOnly;
        }
        /// <summary>
        /// Laid out to match one native selection entry, so the list constructor can step through
        /// the trailing array by Marshal.SizeOf of this struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal struct DS_SELECTION {
            public string pwzName;
            public string pwzADsPath;
            public string pwzClass;
            public string pwzUPN;
            /// <summary>
            /// This points at a native VARIANT array that stays valid only while the selection
            /// list's global memory is locked.
            /// </summary>
            public System.IntPtr pvarFetchedAttributes;
            public DSOP_SCOPE_TYPE flScopeType;
        }
        /// <summary>
        /// The aDsSelection field stands for the first entry of a trailing array. Elements after it
        /// lie past the end of this managed struct and are read by offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct DS_SELECTION_LIST {
            /// <summary>
            /// Number of DS_SELECTION entries that start at aDsSelection.
            /// </summary>
            public uint cItems;
            /// <summary>
            /// Length of each entry's VARIANT array, passed to every DsObjectPickerSelection.
            /// </summary>
            public uint cFetchedAttributes;
            public DS_SELECTION aDsSelection;
        }
        [StructLayout(LayoutKind.Sequential)]
        internal struct FORMATETC {
            /// <summary>
            /// Clipboard format ids are 16-bit, so the field is marshalled as U2.
            /// </summary>
            [MarshalAs(UnmanagedType.U2)]
            public ushort cfFormat;
            /// <summary>
            /// Zero asks for data independent of any target device.
            /// </summary>
            public IntPtr ptd;
            [MarshalAs(UnmanagedType.U4)]
            public DVASPECT dwAspect;
            [MarshalAs(UnmanagedType.I4)]
            public int lindex;
            [MarshalAs(UnmanagedType.U4)]
            public TYMED tymed;
        }
        /// <summary>
        /// A format id plus a property id, passed by ref to GetPropertyDescriptionList.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct PROPERTYKEY {
            public Guid fmtid;
            public uint pid;
        }
        /// <summary>
        /// One advise connection as IEnumSTATDATA.Next returns it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct STATDATA {
            public FORMATETC formatetc;
            [MarshalAs(UnmanagedType.U4)]
            public ADVF grfAdvf;
            public IAdviseSink pAdvSink;
            [MarshalAs(UnmanagedType.U4)]
            public uint dwConnection;
        }
        /// <summary>
        /// The unionmember field holds the medium handle, here the HGLOBAL, and pUnkForRelease
        /// decides who frees it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct STGMEDIUM {
            /// <summary>
            /// ReleaseStgMedium reads this field to decide how to free unionmember.
            /// </summary>
            public TYMED tymed;
            /// <summary>
            /// Holds whichever handle or pointer tymed names. The selection marshaler reads it only
            /// as an HGLOBAL.
            /// </summary>
            public IntPtr unionmember;
            public IntPtr pUnkForRelease;
        }
        /// <summary>
        /// Which member of the STRRET union is valid: a task-allocated wide-string pointer, an
        /// offset into the ID list, or inline ANSI characters.
        /// </summary>
        internal enum STRRET_TYPE : uint {
            STRRET_WSTR = 0,
            STRRET_OFFSET = 1,
            STRRET_CSTR = 2,
        }
        /// <summary>
        /// Pack 8 aligns the union to pointer size on 64-bit, matching the native STRRET layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 8)]
        internal struct STRRET {
            /// <summary>
            /// Read first to learn which _STRRET member holds the name.
            /// </summary>
            public STRRET_TYPE uType;
            public _STRRET union;
        }
        /// <summary>
        /// The size of 260 covers the fixed inline char buffer of the native union. Without it
        /// GetDisplayNameOf would write past the managed struct when it returns the CSTR form.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 260)]
        internal struct _STRRET {
            /// <summary>
            /// All three members overlay offset 0, and uType decides which one is meaningful.
            /// </summary>
            [FieldOffset(0)]
            public IntPtr pOleStr;
            [FieldOffset(0)]
            public uint uOffset;
            [FieldOffset(0)]
            public IntPtr cStr;
        }
        #endregion Structs

        #region COM Classes

        /// <summary>
        /// The runtime forwards these extern members to the COM Pathname object by dispatch id. The
        /// ids must match the IADsPathname declaration.
        /// </summary>
        [ComImport, ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IADsPathname))]
        [Guid(CLSID_Pathname), TypeLibType(TypeLibTypeFlags.FCanCreate)]
        internal class PathnameClass : Pathname, IADsPathname {
            /// <summary>
            /// Set stores a path in the Pathname object. Retrieve, GetNumElements, GetElement and
            /// the leaf methods then work on that stored path.
            /// </summary>
            [DispId(2)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            public extern void Set([In, MarshalAs(UnmanagedType.BStr)] string bstrADsPath, [In, MarshalAs(UnmanagedType.I4)] ADS_SETTYPE_ENUM lnSetType);
            [DispId(3)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetDisplayType([In, MarshalAs(UnmanagedType.I4)] ADS_DISPLAY_ENUM lnDisplayType);
            /// <summary>
            /// The result is a BSTR in the chosen ADS_FORMAT_ENUM form. The runtime turns it into a
            /// managed string and frees the native one.
            /// </summary>
            [DispId(4)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.BStr)]
            public extern string Retrieve([In, MarshalAs(UnmanagedType.I4)] ADS_FORMAT_ENUM lnFormatType);
            [DispId(5)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.I4)]
            public extern int GetNumElements();
            /// <summary>
            /// Valid indexes run from 0 to one less than GetNumElements.
            /// </summary>
            [DispId(6)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.BStr)]
            public extern string GetElement([In, MarshalAs(UnmanagedType.I4)] int lnElementIndex);
            [DispId(7)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            public extern void AddLeafElement([In, MarshalAs(UnmanagedType.BStr)] string bstrLeafElement);
            [DispId(8)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            public extern void RemoveLeafElement();
            /// <summary>
            /// Returns a separate Pathname object holding a copy of the current path. Changes to
            /// one leave the other as it was.
            /// </summary>
            [DispId(9)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Interface)]
            public extern IADsPathname CopyPath();
            /// <summary>
            /// Escapes one path element given in bstrInStr. The reserved argument comes first in
            /// the native signature.
            /// </summary>
            [DispId(10)]
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.BStr)]
            public extern string GetEscapedElement([In, MarshalAs(UnmanagedType.I4)] int lnReserved, [In, MarshalAs(UnmanagedType.BStr)] string bstrInStr);
            /// <summary>
            /// Both accessors are marshalled as I4, the int base of ADS_ESCAPE_MODE_ENUM.
            /// </summary>
            [DispId(11)]
            public extern ADS_ESCAPE_MODE_ENUM EscapedMode {
                [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
                [SuppressUnmanagedCodeSecurity]
                [return: MarshalAs(UnmanagedType.I4)]
                get;
                [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
                [SuppressUnmanagedCodeSecurity]
                [param: In, MarshalAs(UnmanagedType.I4)]
                set;
            }
        }

        #endregion COM Classes

        #region COM Interfaces
        /// <summary>
        /// Lists IUnknown's methods explicitly. QueryInterface has no PreserveSig, so a failing
        /// HRESULT throws, while AddRef and Release return their counts unchanged through
        /// PreserveSig.
        /// </summary>
        [ComImport, Guid(NativeComInterfaces.IID_IUnknown)]
        [ComVisible(false)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IUnknown {
            /// <summary>
            /// The returned interface pointer already carries a reference that the caller must
            /// release.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            IntPtr QueryInterface([In] ref Guid riid);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.U4)]
            uint AddRef();
            [MethodImpl(MethodImplOptions.PreserveSig)]
            [return: MarshalAs(UnmanagedType.U4)]
            uint Release();
        }
        /// <summary>
        /// Method order must match the native vtable, since calls through an IUnknown-based
        /// interface go by slot. GetData is the only member this class's code calls.
        /// </summary>
        [ComImport(), Guid(NativeComInterfaces.IID_DataObject)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IDataObject {
            /// <summary>
            /// A failing HRESULT becomes an exception because PreserveSig is not set, and the
            /// selection marshaler catches it.
            /// </summary>
            void GetData([In, Out] ref FORMATETC pFormatetc, out STGMEDIUM pmedium);
            void GetDataHere([In, Out] ref FORMATETC pFormatetc, [In, Out] ref STGMEDIUM pmedium);
            void QueryGetData([In, Out] ref FORMATETC pFormatetc);
            void GetCanonicalFormatEtc([In, Out] ref FORMATETC pFormatetcIn, out FORMATETC pFormatetcOut);
            void SetData([In, Out] ref FORMATETC pFormatetc, [In, Out] ref STGMEDIUM pmedium, [MarshalAs(UnmanagedType.Bool), In] bool fRelease);
            IEnumFORMATETC EnumFormatEtc([In, MarshalAs(UnmanagedType.U4)] DATADIR dwDirection);
            void DAdvise([In, Out] ref FORMATETC pFormatetc, [In, MarshalAs(UnmanagedType.U4)] ADVF advf, [In] IAdviseSink pAdvSink, [MarshalAs(UnmanagedType.U4)] out uint pwdConnection);
            void DUnadvise([In, MarshalAs(UnmanagedType.U4)] uint dwConnection);
            IEnumSTATDATA EnumDAdvise();
        }
        /// <summary>
        /// Sink callbacks whose native methods return nothing. PreserveSig with void keeps the
        /// runtime from expecting an HRESULT.
        /// </summary>
        [ComImport, Guid(NativeComInterfaces.IID_AdviseSink)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IAdviseSink {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void OnDataChange([In, Out] ref FORMATETC pFormatetc, [In, Out] ref STGMEDIUM pStgmed);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void OnViewChange([In, MarshalAs(UnmanagedType.U4)] DVASPECT dwAspect, [In, MarshalAs(UnmanagedType.I4)] int lindex);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void OnRename([In] System.Runtime.InteropServices.ComTypes.IMoniker pmk);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void OnSave();
            [MethodImpl(MethodImplOptions.PreserveSig)]
            void OnClose();
        }
        [ComImport, Guid(NativeComInterfaces.IID_IEnumFORMATETC)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IEnumFORMATETC {
            /// <summary>
            /// Next returns S_FALSE when fewer than celt items were left, and pceltFetched then
            /// holds the real count.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int Next(int celt, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] FORMATETC[] rgelt, [MarshalAs(UnmanagedType.LPArray), Out] int[] pceltFetched);
            /// <summary>
            /// PreserveSig passes S_OK and S_FALSE from Skip and Reset through unchanged.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int Skip(int celt);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int Reset();
            /// <summary>
            /// Clone has no PreserveSig, so a failure throws and the new enumerator arrives through
            /// the out parameter.
            /// </summary>
            void Clone(out IEnumFORMATETC newEnum);
        }
        [ComImport, Guid(NativeComInterfaces.IID_IEnumSTATDATA)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IEnumSTATDATA {
            /// <summary>
            /// pceltFetched is an int array, so the fetched count comes back through its first
            /// element.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int Next(int celt, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] STATDATA[] rgelt, [Out, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0, SizeConst = 1)] int[] pceltFetched);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int Skip(int celt);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int Reset();
            void Clone(out IEnumSTATDATA newEnum);
        }

        /// <summary>
        /// Creatable class for the picker's Guid. Its extern methods are runtime stubs that call
        /// the native object with the custom marshalers applied.
        /// </summary>
        [ComImport, ClassInterface(ClassInterfaceType.None), ComDefaultInterface(typeof(IDsObjectPicker))]
        [Guid(CLSID_DsObjectPicker), TypeLibType(TypeLibTypeFlags.FCanCreate)]
        internal class DsObjectPickerClass : IDsObjectPicker {
            /// <summary>
            /// Arguments to Initialize go through the custom marshaler, which allocates the native
            /// DSOP_INIT_INFO for the call and frees it afterwards.
            /// </summary>
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            public extern void Initialize([In, Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Microsoft.Win32.NativeComInterfaces+DsObjectPickerInitializationInfo+CustomMarshaler")] DsObjectPickerInitializationInfo pInitInfo);
            /// <summary>
            /// The returned data object is turned into a managed selection list by the custom
            /// marshaler. A null result means no selection could be read.
            /// </summary>
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Microsoft.Win32.NativeComInterfaces+DsObjectPickerSelectionList+CustomMarshaler")]
            public extern DsObjectPickerSelectionList InvokeDialog([In, MarshalAs(UnmanagedType.SysUInt)] IntPtr hwndParent);
        }
        [ComImport, Guid(CLSID_DsObjectPicker)]
        [ClassInterface(ClassInterfaceType.None)]
        [ComDefaultInterface(typeof(IDsObjectPicker))]
        [TypeLibType(TypeLibTypeFlags.FCanCreate)]
        internal class DsObjectPickerCredentialsClass : IDsObjectPickerCredentials {
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            public extern void Initialize([In, Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Microsoft.Win32.NativeComInterfaces+DsObjectPickerInitializationInfo+CustomMarshaler")] DsObjectPickerInitializationInfo pInitInfo);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Microsoft.Win32.NativeComInterfaces+DsObjectPickerSelectionList+CustomMarshaler")]
            public extern DsObjectPickerSelectionList InvokeDialog([In, MarshalAs(UnmanagedType.SysUInt)] IntPtr hwndParent);
            /// <summary>
            /// Both strings are marshalled as temporary wide-string copies that exist only for the
            /// duration of the call.
            /// </summary>
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetCredentials([In, MarshalAs(UnmanagedType.LPWStr)] string szUserName, [In, MarshalAs(UnmanagedType.LPWStr)] string szPassword);
        }
        /// <summary>
        /// The CoClass lets code write "new IDsObjectPicker()", which creates the class named in
        /// the attribute.
        /// </summary>
        [ComImport, Guid(IID_IDsObjectPicker), CoClass(typeof(DsObjectPickerCredentialsClass))]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IDsObjectPicker {
            /// <summary>
            /// Runs the initialization marshaler for its argument before the call and its cleanup
            /// after. The picker needs this call before InvokeDialog.
            /// </summary>
            void Initialize([In, Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Microsoft.Win32.NativeComInterfaces+DsObjectPickerInitializationInfo+CustomMarshaler")] DsObjectPickerInitializationInfo pInitInfo);
            [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Microsoft.Win32.NativeComInterfaces+DsObjectPickerSelectionList+CustomMarshaler")]
            DsObjectPickerSelectionList InvokeDialog([In, MarshalAs(UnmanagedType.SysInt)] IntPtr hwndParent);
        }
        [ComImport, Guid(IID_IDsObjectPickerCredentials), CoClass(typeof(DsObjectPickerCredentialsClass))]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IDsObjectPickerCredentials : IDsObjectPicker {
            new void Initialize([In, Out, MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Microsoft.Win32.NativeComInterfaces+DsObjectPickerInitializationInfo+CustomMarshaler")] DsObjectPickerInitializationInfo pInitInfo);
            [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Microsoft.Win32.NativeComInterfaces+DsObjectPickerSelectionList+CustomMarshaler")]
            new DsObjectPickerSelectionList InvokeDialog([In, MarshalAs(UnmanagedType.SysInt)] IntPtr hwndParent);
            void SetCredentials([In, MarshalAs(UnmanagedType.LPWStr)] string szUserName, [In, MarshalAs(UnmanagedType.LPWStr)] string szPassword);
        }

        /// <summary>
        /// Show returns the raw HRESULT through PreserveSig, so callers read the outcome from the
        /// code instead of catching an exception.
        /// </summary>
        [ComImport]
        [Guid(NativeComInterfaces.IID_IModalWindow)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IModalWindow {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int Show([In, MarshalAs(UnmanagedType.SysInt)] IntPtr hwndParent);
        }
        /// <summary>
        /// After Show, the methods follow native vtable order. Moving one would make every later
        /// call land in the wrong slot.
        /// </summary>
        [ComImport]
        [Guid(NativeComInterfaces.IID_IFileDialog)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IFileDialog : IModalWindow {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            new int Show([In, MarshalAs(UnmanagedType.SysInt)] IntPtr hwndParent);
            /// <summary>
            /// SizeParamIndex 0 makes cFileTypes the number of entries copied. For example, 2 with
            /// a two-element array passes both.
            /// </summary>
            void SetFileTypes([In, MarshalAs(UnmanagedType.U4)] uint cFileTypes, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] COMDLG_FILTERSPEC[] rgFilterSpec);
            void SetFileTypeIndex([In, MarshalAs(UnmanagedType.U4)] uint iFileType);
            [return: MarshalAs(UnmanagedType.U4)]
            uint GetFileTypeIndex();
            /// <summary>
            /// The returned cookie is what Unadvise takes to stop the events.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            uint Advise([In, MarshalAs(UnmanagedType.Interface)] IFileDialogEvents pfde);
            void Unadvise([In, MarshalAs(UnmanagedType.U4)] uint dwCookie);
            void SetOptions([In, MarshalAs(UnmanagedType.U4)] FILEOPENDIALOGOPTIONS fos);
            [return: MarshalAs(UnmanagedType.U4)]
            FILEOPENDIALOGOPTIONS GetOptions();
            void SetDefaultFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            void SetFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            [return: MarshalAs(UnmanagedType.Interface)]
            IShellItem GetFolder();
            [return: MarshalAs(UnmanagedType.Interface)]
            IShellItem GetCurrentSelection();
            void SetFileName([In, MarshalAs(UnmanagedType.LPWStr)] string pszName);
            [return: MarshalAs(UnmanagedType.LPWStr)]
            string GetFileName();
            void SetTitle([In, MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
            void SetOkButtonLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszText);
            void SetFileNameLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
            [return: MarshalAs(UnmanagedType.Interface)]
            IShellItem GetResult();
            void AddPlace([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, [In, MarshalAs(UnmanagedType.I4)] FDAP fdap);
            void SetDefaultExtension([In, MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
            /// <summary>
            /// hr is marshalled as an error code. It ends the dialog and becomes the value Show
            /// returns.
            /// </summary>
            void Close([In, MarshalAs(UnmanagedType.Error)] int hr);
            /// <summary>
            /// The guid keys the dialog's persisted state, and ClearClientData erases that state.
            /// </summary>
            void SetClientGuid([In] ref Guid guid);
            void ClearClientData();
            /// <summary>
            /// ShellItemFilter in this class implements IShellItemFilter and can be passed here.
            /// </summary>
            void SetFilter([In, MarshalAs(UnmanagedType.Interface)] IShellItemFilter pFilter);
        }
        /// <summary>
        /// OnFileOk and OnFolderChanging return raw HRESULTs, so an implementation can refuse with
        /// a failure code. The others return nothing or answer through out parameters.
        /// </summary>
        [ComImport]
        [Guid(NativeComInterfaces.IID_IFileDialogEvents)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IFileDialogEvents {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int OnFileOk([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd);
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int OnFolderChanging([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd, [In, MarshalAs(UnmanagedType.Interface)] IShellItem psiFolder);
            void OnFolderChange([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd);
            void OnSelectionChange([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd);
            void OnShareViolation([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd, [In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, out FDE_SHAREVIOLATION_RESPONSE pResponse);
            void OnTypeChange([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd);
            void OnOverwrite([In, MarshalAs(UnmanagedType.Interface)] IFileDialog pfd, [In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, out FDE_OVERWRITE_RESPONSE pResponse);
        }
        /// <summary>
        /// Repeats every IFileDialog member with new, so GetResults and GetSelectedItems take the
        /// slots after SetFilter.
        /// </summary>
        [ComImport, Guid(NativeComInterfaces.IID_IFileOpenDialog), CoClass(typeof(FileOpenDialog))]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IFileOpenDialog : IFileDialog {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            new int Show([In, MarshalAs(UnmanagedType.SysInt)] IntPtr hwndParent);
            new void SetFileTypes([In, MarshalAs(UnmanagedType.U4)] uint cFileTypes, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] COMDLG_FILTERSPEC[] rgFilterSpec);
            new void SetFileTypeIndex([In, MarshalAs(UnmanagedType.U4)] uint iFileType);
            [return: MarshalAs(UnmanagedType.U4)]
            new uint GetFileTypeIndex();
            [return: MarshalAs(UnmanagedType.U4)]
            new uint Advise([In, MarshalAs(UnmanagedType.Interface)] IFileDialogEvents pfde);
            new void Unadvise([In, MarshalAs(UnmanagedType.U4)] uint dwCookie);
            new void SetOptions([In, MarshalAs(UnmanagedType.U4)] FILEOPENDIALOGOPTIONS fos);
            [return: MarshalAs(UnmanagedType.U4)]
            new FILEOPENDIALOGOPTIONS GetOptions();
            new void SetDefaultFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            new void SetFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            [return: MarshalAs(UnmanagedType.Interface)]
            new IShellItem GetFolder();
            [return: MarshalAs(UnmanagedType.Interface)]
            new IShellItem GetCurrentSelection();
            new void SetFileName([In, MarshalAs(UnmanagedType.LPWStr)] string pszName);
            [return: MarshalAs(UnmanagedType.LPWStr)]
            new string GetFileName();
            new void SetTitle([In, MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
            new void SetOkButtonLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszText);
            new void SetFileNameLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
            [return: MarshalAs(UnmanagedType.Interface)]
            new IShellItem GetResult();
            new void AddPlace([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, [In, MarshalAs(UnmanagedType.I4)] FDAP fdap);
            new void SetDefaultExtension([In, MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
            new void Close([In, MarshalAs(UnmanagedType.Error)] int hr);
            new void SetClientGuid([In] ref Guid guid);
            new void ClearClientData();
            new void SetFilter([In, MarshalAs(UnmanagedType.Interface)] IShellItemFilter pFilter);
            /// <summary>
            /// GetResults returns every chosen item, which matters with ALLOWMULTISELECT. GetResult
            /// returns a single item.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            IShellItemArray GetResults();
            [return: MarshalAs(UnmanagedType.Interface)]
            IShellItemArray GetSelectedItems();
        }
        /// <summary>
        /// Created by new IFileOpenDialog() through the CoClass link. Each extern member calls the
        /// native dialog's slot of the same name.
        /// </summary>
        [ComImport, Guid(CLSID_FileOpenDialog)]
        [ClassInterface(ClassInterfaceType.None)]
        [ComDefaultInterface(typeof(IFileOpenDialog))]
        [TypeLibType(TypeLibTypeFlags.FCanCreate)]
        internal class FileOpenDialog : IFileOpenDialog {
            /// <summary>
            /// PreserveSig here matches the interface declaration, so Show returns the HRESULT and
            /// does not throw.
            /// </summary>
            [MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern int Show([In, MarshalAs(UnmanagedType.SysInt)] IntPtr hwndParent);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetFileTypes([In, MarshalAs(UnmanagedType.U4)] uint cFileTypes, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] COMDLG_FILTERSPEC[] rgFilterSpec);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetFileTypeIndex([In, MarshalAs(UnmanagedType.U4)] uint iFileType);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.U4)]
            public extern uint GetFileTypeIndex();
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.U4)]
            public extern uint Advise([In, MarshalAs(UnmanagedType.Interface)] IFileDialogEvents pfde);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void Unadvise([In, MarshalAs(UnmanagedType.U4)] uint dwCookie);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetOptions([In, MarshalAs(UnmanagedType.U4)] FILEOPENDIALOGOPTIONS fos);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.U4)]
            public extern FILEOPENDIALOGOPTIONS GetOptions();
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetDefaultFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Interface)]
            public extern IShellItem GetFolder();
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Interface)]
            public extern IShellItem GetCurrentSelection();
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetFileName([In, MarshalAs(UnmanagedType.LPWStr)] string pszName);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.LPWStr)]
            public extern string GetFileName();
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetTitle([In, MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetOkButtonLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszText);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetFileNameLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Interface)]
            public extern IShellItem GetResult();
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void AddPlace([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, [In, MarshalAs(UnmanagedType.I4)] FDAP fdap);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetDefaultExtension([In, MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void Close([In, MarshalAs(UnmanagedType.Error)] int hr);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetClientGuid([In] ref Guid guid);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void ClearClientData();
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            public extern void SetFilter([In, MarshalAs(UnmanagedType.Interface)] IShellItemFilter pFilter);
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Interface)]
            public extern IShellItemArray GetResults();
            [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime | MethodCodeType.Native)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Interface)]
            public extern IShellItemArray GetSelectedItems();
        }
        /// <summary>
        /// Redeclares the IFileDialog members with new, here in out-parameter form, before adding
        /// the save-specific members, so those take the slots after SetFilter.
        /// </summary>
        [ComImport, Guid(NativeComInterfaces.IID_IFileSaveDialog)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IFileSaveDialog : IFileDialog {
            [MethodImpl(MethodImplOptions.PreserveSig)]
            new int Show([In] IntPtr parent);
            new void SetFileTypes([In] uint cFileTypes, [In] ref COMDLG_FILTERSPEC rgFilterSpec);
            new void SetFileTypeIndex([In] uint iFileType);
            new void GetFileTypeIndex(out uint piFileType);
            new void Advise([In, MarshalAs(UnmanagedType.Interface)] IFileDialogEvents pfde, out uint pdwCookie);
            new void Unadvise([In]uint dwCookie);
            new void SetOptions([In] FILEOPENDIALOGOPTIONS fos);
            new void GetOptions(out FILEOPENDIALOGOPTIONS pfos);
            new void SetDefaultFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            new void SetFolder([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            new void GetFolder([MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);
            new void GetCurrentSelection([MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);
            new void SetFileName([In, MarshalAs(UnmanagedType.LPWStr)] string pszName);
            new void GetFileName([MarshalAs(UnmanagedType.LPWStr)] out string pszName);
            new void SetTitle([In, MarshalAs(UnmanagedType.LPWStr)] string pszTitle);
            new void SetOkButtonLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszText);
            new void SetFileNameLabel([In, MarshalAs(UnmanagedType.LPWStr)] string pszLabel);
            new void GetResult([MarshalAs(UnmanagedType.Interface)] out IShellItem ppsi);
            new void AddPlace([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, FileDialogCustomPlace fdcp);
            new void SetDefaultExtension([In, MarshalAs(UnmanagedType.LPWStr)] string pszDefaultExtension);
            new void Close([MarshalAs(UnmanagedType.Error)] int hr);
            new void SetClientGuid([In] ref Guid guid);
            new void ClearClientData();
            new void SetFilter([MarshalAs(UnmanagedType.Interface)] IntPtr pFilter);
            void SetSaveAsItem([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            void SetProperties([In, MarshalAs(UnmanagedType.Interface)] IntPtr pStore);
            void SetCollectedProperties([In, MarshalAs(UnmanagedType.Interface)] IntPtr pList, [In] int fAppendDefault);
            void GetProperties([MarshalAs(UnmanagedType.Interface)] out IntPtr ppStore);
            void ApplyProperties([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi, [In, MarshalAs(UnmanagedType.Interface)] IntPtr pStore, [In, ComAliasName("ShellObjects.wireHWND")] ref IntPtr hwnd, [In, MarshalAs(UnmanagedType.Interface)] IntPtr pSink);
        }
        /// <summary>
        /// The only member is GetClassID, whose failures throw because PreserveSig is not set.
        /// </summary>
        [ComImport, Guid(NativeComInterfaces.IID_IPersist)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPersist {
            [return: MarshalAs(UnmanagedType.Struct)]
            Guid GetClassID();
        }
        /// <summary>
        /// GetClassID is redeclared with new to keep the IPersist slot ahead of SetIDList and
        /// GetIDList.
        /// </summary>
        [ComImport, Guid(IID_IPersistIDList)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IPersistIDList : IPersist {
            [return: MarshalAs(UnmanagedType.Struct)]
            new Guid GetClassID();

            void SetIDList([In, MarshalAs(UnmanagedType.SysInt)] IntPtr pidl);

            /// <summary>
            /// The returned ID list is fully qualified, starting from the desktop, and is allocated
            /// with the COM task allocator.
            /// </summary>
            [return: MarshalAs(UnmanagedType.SysInt)]
            IntPtr GetIDList(); // Returns  LPITEMIDLIST - The fully qualified PIDL.
        }
        /// <summary>
        /// GetDisplayNameOf is the member GetNameFromShellItem calls. The others keep their vtable
        /// slots and must stay in this order.
        /// </summary>
        [ComImport, Guid(NativeComInterfaces.IID_IShellFolder)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellFolder {
            void ParseDisplayName(
                [In] IntPtr hwnd,
                [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc,
                [In, MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName,
                [MarshalAs(UnmanagedType.U4)] out uint pchEaten,
                out IntPtr ppidl,
                [In, Out] ref uint pdwAttributes
            );
            void EnumObjects(
                IntPtr hwnd,
                ESHCONTF grfFlags,
                out IntPtr ppenumIDList // LPENUMIDLIST - IEnumIDList Address
            );
            void BindToObject(
                IntPtr pidl,
                IntPtr pbc,
                [In] ref Guid riid,
                out IntPtr ppv
            );
            void BindToStorage(
                IntPtr pidl,
                IntPtr pbc,
                [In] ref Guid riid,
                out IntPtr ppv
            );
            /// <summary>
            /// PreserveSig returns the raw value, which carries the comparison outcome and not just
            /// success or failure.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int CompareIDs(int lParam, IntPtr pidl1, IntPtr pidl2);
            void CreateViewObject(
                IntPtr hwndOwner,
                [In] ref Guid riid,
                out IntPtr ppv
            );
            /// <summary>
            /// rgfInOut is the mask of wanted attributes on input and holds the resulting
            /// attributes on output.
            /// </summary>
            void GetAttributesOf(
                uint cidl,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] IntPtr[] apidl,
                ref ESFGAO rgfInOut
            );
            void GetUIObjectOf(
                IntPtr hwndOwner,
                uint cidl,
                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] IntPtr[] apidl,
                [In] ref Guid riid,
                uint rgfReserved,
                out IntPtr ppv
            );
            /// <summary>
            /// pidl must be relative to this folder, which is why GetNameFromShellItem passes the
            /// child ID from SHBindToParent.
            /// </summary>
            void GetDisplayNameOf(
                [In, MarshalAs(UnmanagedType.SysInt)] IntPtr pidl,
                [In, MarshalAs(UnmanagedType.U4)] SHGDNF uFlags,
                [MarshalAs(UnmanagedType.Struct)] out STRRET pName
            );
            void SetNameOf(
                IntPtr hwnd,
                IntPtr pidl,
                string pszName,
                ESHCONTF uFlags,
                out IntPtr ppidlOut
            );
        }
        [ComImport, Guid(NativeComInterfaces.IID_IShellItem)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellItem {
            /// <summary>
            /// IidParameterIndex 2 tells the runtime that the returned object implements the
            /// interface named by riid.
            /// </summary>
            void BindToHandler(
                [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc,
                [In] ref Guid bhid,
                [In] ref Guid riid,
                [MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out object ppvOut
            );
            [return: MarshalAs(UnmanagedType.Interface)]
            IShellItem GetParent();
            [return: MarshalAs(UnmanagedType.LPWStr)]
            string GetDisplayName(
                [In, MarshalAs(UnmanagedType.I4)] SIGDN sigdnName
            );
            /// <summary>
            /// Without PreserveSig only failing HRESULTs throw. S_FALSE still counts as success and
            /// returns the attributes.
            /// </summary>
            [return: MarshalAs(UnmanagedType.U4)]
            SFGAO GetAttributes(
                [In, MarshalAs(UnmanagedType.U4)] SFGAO sfgaoMask
            );
            [return: MarshalAs(UnmanagedType.I4)]
            int Compare(
                [In, MarshalAs(UnmanagedType.Interface)] IShellItem psi,
                [In, MarshalAs(UnmanagedType.U4)] SICHINT hint
            );
        }
        /// <summary>
        /// GetCount and GetItemAt walk the items. For example, a count of 3 allows indexes 0 to 2.
        /// </summary>
        [ComImport, Guid(NativeComInterfaces.IID_IShellItemArray)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellItemArray {
            void BindToHandler(
                [In, MarshalAs(UnmanagedType.Interface)] System.Runtime.InteropServices.ComTypes.IBindCtx pbc,
                [In] ref Guid rbhid,
                [In] ref Guid riid,
                [MarshalAs(UnmanagedType.Interface, IidParameterIndex = 2)] out object ppvOut
            );
            void GetPropertyStore(
                [In, MarshalAs(UnmanagedType.I4)] GETPROPERTYSTOREFLAGS Flags, 
                [In] ref Guid riid,
                [MarshalAs(UnmanagedType.Interface, IidParameterIndex = 1)] out object ppv
            );
            void GetPropertyDescriptionList(
                [In] ref PROPERTYKEY keyType, 
                [In] ref Guid riid,
                [MarshalAs(UnmanagedType.Interface, IidParameterIndex = 1)] out object ppvOut
            );
            [return: MarshalAs(UnmanagedType.U4)]
            SFGAO GetAttributes(
                [In, MarshalAs(UnmanagedType.I4)] SIATTRIBFLAGS dwAttribFlags,
                [In, MarshalAs(UnmanagedType.U4)] SFGAO sfgaoMask
            );
            [return: MarshalAs(UnmanagedType.U4)]
            uint GetCount();
            [return: MarshalAs(UnmanagedType.Interface)]
            IShellItem GetItemAt(
                [In, MarshalAs(UnmanagedType.U4)] uint dwIndex
            );
            /// <summary>
            /// The enumerator comes back as a plain object and needs a cast before use.
            /// </summary>
            [return: MarshalAs(UnmanagedType.Interface)]
            object EnumItems();
        }
        [ComImport, Guid(NativeComInterfaces.IID_IShellItemFilter)]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        internal interface IShellItemFilter {
            /// <summary>
            /// PreserveSig passes S_OK and S_FALSE through unchanged, since both count as success
            /// and would otherwise look identical.
            /// </summary>
            [MethodImpl(MethodImplOptions.PreserveSig)]
            int IncludeItem([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
            /// <summary>
            /// The runtime converts an exception thrown by an implementation into the failing
            /// HRESULT returned to the shell.
            /// </summary>
            [return: MarshalAs(UnmanagedType.I4)]
            SHCONTF GetEnumFlagsForItem([In, MarshalAs(UnmanagedType.Interface)] IShellItem psi);
        }
        /// <summary>
        /// A dual interface, so calls go through the vtable while the DispIds stay available for
        /// late binding. Its properties are declared read-only.
        /// </summary>
        [ComImport]
        [Guid(NativeComInterfaces.IID_IADs)]
        [InterfaceType(ComInterfaceType.InterfaceIsDual)]
        internal interface IADs {
            [DispId(2)]
            string Name
            {
                [SuppressUnmanagedCodeSecurity]
                [return: MarshalAs(UnmanagedType.BStr)]
                get;
            }
            [DispId(3)]
            string Class
            {
                [SuppressUnmanagedCodeSecurity]
                [return: MarshalAs(UnmanagedType.BStr)]
                get;
            }
            [DispId(4)]
            string GUID
            {
                [SuppressUnmanagedCodeSecurity]
                [return: MarshalAs(UnmanagedType.BStr)]
                get;
            }
            [DispId(5)]
            string ADsPath
            {
                [SuppressUnmanagedCodeSecurity]
                [return: MarshalAs(UnmanagedType.BStr)]
                get;
            }
            [DispId(6)]
            string Parent
            {
                [SuppressUnmanagedCodeSecurity]
                [return: MarshalAs(UnmanagedType.BStr)]
                get;
            }
            [DispId(7)]
            string Schema
            {
                [SuppressUnmanagedCodeSecurity]
                [return: MarshalAs(UnmanagedType.BStr)]
                get;
            }
            [DispId(8)]
            [SuppressUnmanagedCodeSecurity]
            void GetInfo();
            [DispId(9)]
            [SuppressUnmanagedCodeSecurity]
            void SetInfo();
            /// <summary>
            /// Get returns one attribute value, converted from a VARIANT to an object. GetEx
            /// returns the values as an array even when the attribute holds one value.
            /// </summary>
            [DispId(10)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Struct)]
            object Get([In, MarshalAs(UnmanagedType.BStr)] string bstrName);
            /// <summary>
            /// Put stages a value on the object. SetInfo writes staged values to the directory.
            /// </summary>
            [DispId(11)]
            [SuppressUnmanagedCodeSecurity]
            void Put([In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In, MarshalAs(UnmanagedType.Struct)] object vProp);
            [DispId(12)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Struct)]
            object GetEx([In, MarshalAs(UnmanagedType.BStr)] string bstrName);
            [DispId(13)]
            [SuppressUnmanagedCodeSecurity]
            void PutEx([In, MarshalAs(UnmanagedType.U4)] int lnControlCode, [In, MarshalAs(UnmanagedType.BStr)] string bstrName, [In, MarshalAs(UnmanagedType.Struct)] object vProp);
            [DispId(14)]
            [SuppressUnmanagedCodeSecurity]
            void GetInfoEx([In, MarshalAs(UnmanagedType.Struct)] object vProperties, [In, MarshalAs(UnmanagedType.U4)] int lnReserved);
        }
        /// <summary>
        /// The DispIds 2 through 11 match those on PathnameClass, so the two declarations must
        /// change together.
        /// </summary>
        [ComImport]
        [Guid(NativeComInterfaces.IID_IADsPathname)]
        [InterfaceType(ComInterfaceType.InterfaceIsDual)]
        internal interface IADsPathname {
            [DispId(2)]
            [SuppressUnmanagedCodeSecurity]
            void Set([In, MarshalAs(UnmanagedType.BStr)] string bstrADsPath, [In, MarshalAs(UnmanagedType.I4)] ADS_SETTYPE_ENUM lnSetType);
            [DispId(3)]
            [SuppressUnmanagedCodeSecurity]
            void SetDisplayType([In, MarshalAs(UnmanagedType.I4)] ADS_DISPLAY_ENUM lnDisplayType);
            [DispId(4)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.BStr)]
            string Retrieve([In, MarshalAs(UnmanagedType.I4)] ADS_FORMAT_ENUM lnFormatType);
            [DispId(5)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.I4)]
            int GetNumElements();
            [DispId(6)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.BStr)]
            string GetElement([In, MarshalAs(UnmanagedType.I4)] int lnElementIndex);
            [DispId(7)]
            [SuppressUnmanagedCodeSecurity]
            void AddLeafElement([In, MarshalAs(UnmanagedType.BStr)] string bstrLeafElement);
            [DispId(8)]
            [SuppressUnmanagedCodeSecurity]
            void RemoveLeafElement();
            [DispId(9)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.Interface)]
            IADsPathname CopyPath();
            [DispId(10)]
            [SuppressUnmanagedCodeSecurity]
            [return: MarshalAs(UnmanagedType.BStr)]
            string GetEscapedElement([In, MarshalAs(UnmanagedType.I4)] int lnReserved, [In, MarshalAs(UnmanagedType.BStr)] string bstrInStr);
            [DispId(11)]
            ADS_ESCAPE_MODE_ENUM EscapedMode
            {
                [SuppressUnmanagedCodeSecurity]
                [return: MarshalAs(UnmanagedType.I4)]
                get;
                [SuppressUnmanagedCodeSecurity]
                [param: In, MarshalAs(UnmanagedType.I4)]
                set;
            }
            
        }
        /// <summary>
        /// An empty interface whose CoClass attribute lets code write new Pathname() to create
        /// PathnameClass and use it as IADsPathname.
        /// </summary>
        [ComImport, Guid(NativeComInterfaces.IID_IADsPathname), CoClass(typeof(PathnameClass))]
        internal interface Pathname : IADsPathname {
        }
        #endregion COM Interfaces
    }
}
