using System;

namespace Dorbefen.Toolkit
{
	/// <summary>
	/// Lets the user select a network print queue.
	/// </summary>
	class Program
	{
		/// <summary>
		/// The shell dialogs are COM objects that require a single-threaded apartment, so Main must
		/// keep this attribute.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			// Show the print queue picker dialog.

			// Initialize the dialog object.
			SelectPrintQueueDialog dialog = new SelectPrintQueueDialog();
			// An ampersand marks the following letter as the keyboard access key for that control.
			dialog.SelectButtonText = "&Select";
			dialog.SelectedPrinterText = "&Printer";
			dialog.Title = "Please select the network printer you want to use and click Select to connect to it";

			// Show the dialog.
			if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
			{
				// Get the selected print queue.
				string queue = dialog.PrintQueue;
			}

			// The exit code is always 0, whether the user selected a printer or cancelled.
			return 0;
		}
	}
}
