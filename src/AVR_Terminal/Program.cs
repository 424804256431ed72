using System;
using System.Collections;
using System.Windows.Forms;

namespace AVR_Terminal
{
	/// <summary>
	/// Serial connection display modes
	/// </summary>
	public enum ConnectMode { Text, Hex, Binary }

	/// <summary>
	/// A baud rate for the baud combo box
	/// </summary>
	public class BaudRate
	{
		private int baud;

		public BaudRate(int baud)
		{
			this.baud = baud;
		}

		public string Name
		{
			get { return baud.ToString(); }
		}

		public int Baud
		{
			get { return baud; }
		}
	}

	public static class Program
	{
		public static MainForm mainForm = null;
		public static ArrayList baudRates = new ArrayList(new BaudRate[] {
			new BaudRate(2400), new BaudRate(4800), new BaudRate(9600), new BaudRate(19200),
			new BaudRate(38400), new BaudRate(57600), new BaudRate(115200) });

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			mainForm = new MainForm();
			Application.Run(mainForm);
		}
	}
}
