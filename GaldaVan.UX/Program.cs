/*
 * Creates the shared Analytics object, then shows the splash screen modally and runs the main form
 * only on OK. Startup failures appear in a message box.
 */
using System;
using System.Windows.Forms;
using GaldaVan.Elite;

namespace GaldaVan.UX
{
	static class Program
	{
		/// <summary>
		/// Assigned before any form is created.
		/// </summary>
		internal static Analytics GaldaVan;
		[STAThread]
		static void Main()
		{
			try
			{
				GaldaVan = new Analytics();
				
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				SplashScreen splashScreen = new SplashScreen();
				// The main window opens only when the splash screen has loaded everything.
				if (splashScreen.ShowDialog() == DialogResult.OK)
				{
					Application.Run(new MainForm());
				}
			}
			catch (Exception exception)
			{
				MessageBox.Show(exception.ToString(), "Exception Report", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
