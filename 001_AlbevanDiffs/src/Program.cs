using System;
using System.Windows.Forms;

namespace Albevan.Diffs
{
	static class Program
	{
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			// Visual styles must be enabled before any form is created. Run returns when DifForm
			// closes.
			Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new DifForm());
		}
	}
}
