/*
 * Tests the form's TCP gateway end to end. Each test starts the server with the toolbar, connects
 * a plain loopback socket, and checks the greeting, the relay of lines to and from the serial
 * line, and shutdown. Received text builds up in one buffer that Connect empties, so Reads matches
 * against everything seen since the last connect.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using AVR_Terminal.Properties;
using Xunit;
using static AVR_Terminal.Tests.Helpers;

namespace AVR_Terminal.Tests
{
	public class GatewayTests : IDisposable
	{
		/// <summary>
		/// Written to the settings before the form starts, so the server listens on the port that
		/// Connect dials.
		/// </summary>
		private const int ServerPort = 2399;
		private MainForm form;
		private StringBuilder received = new StringBuilder();

		public GatewayTests()
		{
			Settings.Default.ServerPort = ServerPort;
			Settings.Default.ConnectMode = "Text";
			form = StartProgram();
		}

		public void Dispose()
		{
			Get<ToolStripButton>(form, "toolStopTCP").PerformClick();
			form.Close();
		}

		private void StartServer()
		{
			// Clearing the status first means the wait below can only see a fresh "Waiting
			// connections." and not one left from an earlier start.
			Get<ToolStripStatusLabel>(form, "statusLabelMain").Text = "";
			Get<ToolStripButton>(form, "toolStartTCP").PerformClick();
			Assert.True(WaitFor(() => Get<ToolStripStatusLabel>(form, "statusLabelMain").Text == "Waiting connections."));
		}

		/// <summary>Reads what the gateway sends, as ASCII, until it holds the text.</summary>
		private bool Reads(Socket client, string text)
		{
			return WaitFor(() => {
				// Only bytes already buffered are received, so Receive never blocks the message
				// pump that WaitFor keeps running.
				if(client.Available > 0) {
					byte[] data = new byte[client.Available];
					client.Receive(data);
					received.Append(Encoding.ASCII.GetString(data));
				}
				return received.ToString().Contains(text);
			});
		}

		private void Quit(Socket client)
		{
			client.Send(Encoding.ASCII.GetBytes("quit\r\n"));
			Assert.True(Reads(client, "Closing connection.\r\n"));
			// A socket that polls readable with nothing to read means the gateway closed its end,
			// which "quit" must cause.
			Assert.True(WaitFor(() => client.Poll(0, SelectMode.SelectRead) && client.Available == 0));
			client.Close();
		}

		private Socket Connect()
		{
			Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			client.Connect("127.0.0.1", ServerPort);
			received.Clear();
			return client;
		}

		[Fact]
		public void StartListensStopClosesAndStartWorksAgain()
		{
			Assert.False(Get<ToolStripButton>(form, "toolStopTCP").Enabled);
			StartServer();
			Assert.Equal("Online", Get<ToolStripStatusLabel>(form, "statusLabelState").Text);
			Quit(Connect());

			Get<ToolStripButton>(form, "toolStopTCP").PerformClick();
			Assert.Equal("Offline", Get<ToolStripStatusLabel>(form, "statusLabelState").Text);
			Assert.Throws<SocketException>(() => Connect());

			StartServer();
			Quit(Connect());
			Get<ToolStripButton>(form, "toolStopTCP").PerformClick();

			// a port that is no number
			Get<ToolStripTextBox>(form, "toolPort").Text = "23x";
			// Set by the Answer callback when the error box opens. A port text that is not a
			// number must fail the start with a box and leave the server offline.
			string message = null;
			Answer<Form>(box => { message = Get<string>(box, "msgbox_text"); box.Close(); });
			Get<ToolStripButton>(form, "toolStartTCP").PerformClick();
			Assert.True(WaitFor(() => message != null));
			Assert.StartsWith("Problem starting server: ", message);
			Assert.Equal("Offline", Get<ToolStripStatusLabel>(form, "statusLabelState").Text);
			Assert.True(Get<ToolStripButton>(form, "toolStartTCP").Enabled);
		}

		[Fact]
		public void ClientIsGreetedWithoutAvrAndQuitsOrDrops()
		{
			StartServer();
			Socket client = Connect();

			Assert.True(Reads(client, "An AVR is NOT connected to the serial port.\r\n"));
			Assert.Contains("Connected to CalreFen.example AVR Telnet Gateway v1.0.", received.ToString());
			Quit(client);

			client = Connect();
			Assert.True(Reads(client, "An AVR is NOT connected to the serial port.\r\n"));
			Assert.True(WaitFor(() => Get<bool>(form, "bTCPClientConnected")));
			client.Close();
			Assert.True(WaitFor(() => !Get<bool>(form, "bTCPClientConnected")));
		}

		[Fact]
		public void ClientTalksToAvr()
		{
			Get<ToolStripButton>(form, "toolConnectButton").PerformClick();
			StartServer();
			Socket client = Connect();
			// The serial port was connected before the server started, so the greeting must
			// announce readiness rather than a missing AVR.
			Assert.True(Reads(client, "Ready to accept commands. Type \"quit\" to disconnect.\r\n"));

			client.Send(Encoding.ASCII.GetBytes("led on\r\n"));
			Assert.True(WaitFor(() => Terminal(form).Contains("DEBUG>> recv from inet: 'led on\r\n'")));
			Assert.Equal("led on\r\n", AvrReceives(8));

			AvrSends(Encoding.ASCII.GetBytes("ok\r\n"));
			Assert.True(Reads(client, "ok\r\n"));
			Get<ToolStripButton>(form, "toolDisconnectButton").PerformClick();
			Quit(client);
		}
	}
}
