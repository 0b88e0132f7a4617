using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.ComponentModel;

namespace Dorbefen.Toolkit
{
	/// <summary>
	/// Lets the user select a network print queue.
	/// </summary>
	[DefaultProperty("PrintQueue")]
	public class SelectPrintQueueDialog : CommonDialog
	{
		// Stores the name of the selected print queue.
		string _printQueue;

		// Stores the text on the approval button.
		string _selectButtonText;

		// Stores the label of the edit control.
		string _selectedPrinterText;

		// Stores the title of the dialog box.
		string _title;

		/// <summary>
		/// Gets the network print queue.
		/// </summary>
		/// <returns>The full parsing name of the selected print queue.</returns>
		public string PrintQueue
		{
			// This stays null until RunDialog records a selection, and Reset sets it back to null.
			get
			{
				return _printQueue;
			}
		}

		/// <summary>
		/// Gets or sets the caption text displayed on the approval button.
		/// </summary>
		public string SelectButtonText
		{
			get
			{
				return _selectButtonText;
			}
			set
			{
				_selectButtonText = value;
			}
		}

		/// <summary>
		/// Gets or sets the label displayed at top of the edit control.
		/// </summary>
		public string SelectedPrinterText
		{
			get
			{
				return _selectedPrinterText;
			}
			set
			{
				_selectedPrinterText = value;
			}
		}

		/// <summary>
		/// Gets or sets the title of the dialog box.
		/// </summary>
		/// <returns>The text to display in the title bar of the dialog box.</returns>
		public string Title
		{
			get
			{
				return _title;
			}
			set
			{
				_title = value;
			}
		}

		/// <summary>
		/// Creates a new instance of a <see cref="SelectPrintQueueDialog"/> class.
		/// </summary>
		public SelectPrintQueueDialog()
		{
		}

		/// <summary>
		/// Creates a new instance of a <see cref="SelectPrintQueueDialog"/> class.
		/// </summary>
		/// <param name="container">The container the dialog is added to.</param>
		public SelectPrintQueueDialog(System.ComponentModel.IContainer container)
		{
			// A null container throws here, before the dialog is used.
			container.Add(this);
		}

		/// <summary>
		/// Resets all dialog box options to their default values.
		/// </summary>
		public override void Reset()
		{
			// Clearing the result as well as the labels means a reused dialog never reports a
			// queue from an earlier run.
			_printQueue = null;
			_selectButtonText = null;
			_selectedPrinterText = null;
			_title = null;
		}

		/// <summary>
		/// Returns a value indicating whether the user clicked the OK button.
		/// </summary>
		/// <param name="hwndOwner">A handle to the owner window of the dialog box.</param>
		/// <returns>True if the dialog returns successfully; otherwise false.</returns>
		protected override bool RunDialog(IntPtr hwndOwner)
		{
			// HRESULT returned when the user cancels the dialog.
			const int ERROR_CANCELLED_HRESULT = unchecked((int)0x800704C7);

			// Create an instance of the FileOpenDialog class.
			NativeComInterfaces.IFileOpenDialog dialog = new NativeComInterfaces.FileOpenDialog();
			// Null values here are passed on to the native dialog unchanged, and the dialog then
			// shows its own default text.
			dialog.SetTitle(_title);
			dialog.SetOkButtonLabel(_selectButtonText);
			dialog.SetFileNameLabel(_selectedPrinterText);

			// Get the standard dialog options and append the new ones.
			NativeComInterfaces.FILEOPENDIALOGOPTIONS options = dialog.GetOptions() |
				NativeComInterfaces.FILEOPENDIALOGOPTIONS.FILEOPENDIALOGOPTIONS_ALLNONSTORAGEITEMS |
				NativeComInterfaces.FILEOPENDIALOGOPTIONS.FILEOPENDIALOGOPTIONS_DONTADDTORECENT;
			// Both flags are ORed onto the options the dialog already has, so its defaults are
			// kept. ALLNONSTORAGEITEMS lets the user pick shell items that are not files, such as
			// printers.
			dialog.SetOptions(options);

			// Get GUID from the IShellItem interface.
			var iid = typeof(NativeComInterfaces.IShellItem).GUID;

			// This receives the object created by SHCreateItemFromParsingName for the requested
			// interface.
			object obj;

			// ::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C} refers to our network devices.
			SafeNativeMethods.SHCreateItemFromParsingName("::{F02C1A0D-BE21-4350-88B0-7367FC96EF3C}",
				null, ref iid, out obj);

			// Could also pass in as the second parameter the IBindCtx.
			NativeComInterfaces.IShellItem folder = obj as NativeComInterfaces.IShellItem;

			// Set the folder if not null.
			if (folder != null)
			{
				// When the parsing name cannot be resolved, obj is not an IShellItem and the
				// dialog opens in its default folder.
				dialog.SetFolder(folder);
			}

			// Create an instance of the ShellItemFilter class this will filter out anything not a printer.
			NativeComInterfaces.ShellItemFilter filter = new NativeComInterfaces.ShellItemFilter();

			// Set the filter condition.
			dialog.SetFilter(filter);
			
			// Show the dialog.
			int result = dialog.Show(hwndOwner);
			// Show returns 0 (S_OK) only when the user confirmed a selection; any other value is
			// an HRESULT.
			if (result == 0)
			{
				// Get selected printer.
				NativeComInterfaces.IShellItemArray results = dialog.GetResults();
				// Results are read only after a successful Show. A null array falls through to the
				// final return false.
				if (results != null)
				{
					uint index = results.GetCount();
					// The loop counts down from the item count and decrements before each read, so
					// the first index is count - 1. When the count is 0 the body never runs and
					// the method returns false.
					while (index-- != 0)
					{
						// Get a pointer on the IShellItem interface.
						NativeComInterfaces.IShellItem item = results.GetItemAt(index);
						// The path of the first non-null item is stored and returned at once, so
						// the dialog returns after recording a single queue.
						if (item != null)
						{
							// Extract full path to printer.
							_printQueue = NativeComInterfaces.GetNameFromShellItem(item, NativeComInterfaces.SHGDNF.SHGDN_FORPARSING);

							// Work done.
							return true;
						}
					}
				}
			}
			else
			{
				// A cancel by the user is an expected outcome and yields false instead of an
				// exception.
				if (result == ERROR_CANCELLED_HRESULT)
				{
					return false;
				}
				else
				{
					// Evaluates or throws a failure code.
					throw Marshal.GetExceptionForHR(result);
				}
			}

			// This is reached when the dialog succeeded but no non-null item was found, so no
			// queue was recorded.
			return false;
		}
	}
}
