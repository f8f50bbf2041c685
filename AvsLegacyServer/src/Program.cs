/*
 * Runs the legacy server window as the application's main form until it closes.
 */
using System;
using System.Windows.Forms;

namespace AvsLegacyServer
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new AvsLegacyServerWindow());
		}
	}
}
