using System.IO.Ports;
using System.Security.Cryptography;
using System.Windows.Forms;

#if true
using DvrRunTime;
#endif

using UinputMouse;
using NetFileLib;
using NetFileLib.Wcf.Server;
using AvsCommon;

namespace AvsLegacyServer
{
	public class AvsLegacyServerWindow : Form
	{
		public delegate void MessageDelegate(string str);
		public event MessageDelegate MessageReceived;
		public delegate bool ActionDelegate();
		public event ActionDelegate CreateSession;
		public delegate void AsyncRecordingDelegate(int channel, string fileName);
		public event AsyncRecordingDelegate StartRecord, StopRecord;
		public delegate void AsyncActionDelegate();
		public event AsyncActionDelegate KeepAlive;
		public event AsyncActionDelegate InitStartRecord, DeinitStartRecord;
		public event AsyncActionDelegate InitStopRecord, DeinitStopRecord;
		static private int WM_MYCOMMAND = 0x0400 + 1;

		private System.ComponentModel.Container components;

		private void DeInitEnvironment()
		{
			NetFileLib.Wcf.Server.FileTransferHost.sGet().StopFileService();
			if (components != null)
			{
				components.Dispose();
			}
		}

		protected int GetNumLegacyVideoChannels()
			{ return 4; }

		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					DeInitEnvironment();
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
			else
			{
				base.Dispose(disposing);
			}
		}
	}//cls
}//ns
