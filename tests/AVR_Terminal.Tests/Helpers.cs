using System;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using AVR_Terminal;
using AVR_Terminal.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AVR_Terminal.Tests
{
	/// <summary>
	/// Starts the program's main form against the serial stand-in (stubs/avr-serial.sh)
	/// and reaches its controls as the user would.
	/// </summary>
	public static class Helpers
	{
		public const string Port = "/dev/ttyUSB0";
		public const string AvrEnd = "/tmp/avr";

		private static SerialPort avr;

		public static MainForm StartProgram()
		{
			// Opened once for the whole run and reused by every test.
			if(avr == null) {
				avr = new SerialPort(AvrEnd);
				avr.ReadTimeout = 5000;
				avr.Open();
			}
			// Drops bytes an earlier test wrote so they are not read as this test's output.
			avr.DiscardInBuffer();
			Settings.Default.ComPort = Port;
			Settings.Default.ServerIP = "127.0.0.1";
			// the pty that stands in for the line takes 8 data bits and no parity only
			Settings.Default.SerialDataBits = 8;
			Settings.Default.SerialParity = Parity.None;
			// a new process has no server socket yet
			typeof(MainForm).GetField("socket", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
			Program.mainForm = new MainForm();
			Program.mainForm.Show();
			// Lets the form finish its load handling before tests touch its controls.
			Application.DoEvents();
			return Program.mainForm;
		}

		public static T Get<T>(object owner, string name)
		{
			// A wrong name finds no field and throws NullReferenceException here.
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
		}

		public static string Terminal(MainForm form)
		{
			return Get<RichTextBox>(form, "rtextDisplay").Text;
		}

		/// <summary>Pumps the form's messages until the condition holds or the seconds pass.</summary>
		public static bool WaitFor(Func<bool> condition, int seconds = 10)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while(!condition() && DateTime.Now < end) {
				Application.DoEvents();
				Thread.Sleep(20);
			}
			// Checked again after the loop so a condition that turns true at the deadline still
			// counts.
			return condition();
		}

		/// <summary>Answers the next modal form of type T once it is open.</summary>
		public static void Answer<T>(Action<T> answer) where T : Form
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate {
				// The main form is left out because it is visible too and would match when T is
				// Form.
				T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible && f != Program.mainForm);
				if(dialog != null) {
					// Stopped before answering so a later tick cannot answer the same dialog
					// again.
					timer.Stop();
					answer(dialog);
				}
			};
			timer.Start();
		}

		/// <summary>Sends bytes as the AVR would, and has the program handle them.</summary>
		public static void AvrSends(params byte[] data)
		{
			avr.Write(data, 0, data.Length);
			// Waits until every byte reaches the program's port, then calls its handler directly
			// with null sender and args.
			WaitFor(() => SerialPortOf().BytesToRead >= data.Length);
			MainForm.OnSerialDataReceived(null, null);
		}

		/// <summary>Reads what the program wrote to the serial line, waiting up to 5 seconds.</summary>
		public static string AvrReceives(int count)
		{
			byte[] data = new byte[count];
			int read = 0;
			try {
				while(read < count) {
					// Read may return fewer bytes than asked, so it loops; each call waits up to 5
					// seconds.
					read += avr.Read(data, read, count - read);
				}
			} catch(TimeoutException) {
			}
			return Encoding.ASCII.GetString(data, 0, read);
		}

		public static SerialPort SerialPortOf()
		{
			return Get<SerialPort>(Program.mainForm, "serialPort");
		}
	}
}
