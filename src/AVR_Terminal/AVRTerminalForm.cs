/*
 * A Windows Forms terminal that exchanges text with a device on a serial port and can relay that
 * traffic to a TCP client. Data arriving on the port is turned into strings on the port's event
 * thread, either raw text or per-byte hex or binary digits depending on connectionMode. Those
 * strings are queued in the shared stringArray and drained on the UI thread by DoConsoleUpdate,
 * which appends them to the display and, while a client is flagged connected, also sends them to
 * the latest accepted socket. A server thread binds, listens and accepts; each socket gets a
 * BackgroundWorker that forwards received lines to the serial port. Settings are read in InitData
 * after the controls exist and are saved when the form closes.
 */
using System;
using System.Data;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Collections;
using System.ComponentModel;
using System.Drawing.Text;
using System.Resources;
using AVR_Terminal.Properties;

namespace AVR_Terminal
{
	/// <summary>
	/// The Main Terminal form
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		// Constants
		private const int MAX_BUFF_SZ = 1024;
		// data members
        private static bool bReadToEndl = false;
        /// <summary>
        /// Shared between the static serial event handler, which runs on a port thread, and the UI
        /// handlers; created in InitData and reconfigured before each open.
        /// </summary>
        private static SerialPort serialPort = null;
        /// <summary>
        /// Listening socket created by ServerStart on the server thread; the stop button and form
        /// closing close it, which ends the blocking Accept loop.
        /// </summary>
        private static Socket socket;
        /// <summary>
        /// Holds only the most recently accepted client; DoConsoleUpdate echoes serial output to
        /// it, so a newer client replaces an older one here.
        /// </summary>
        private static Socket clientSocket = null;
        private Thread serverThread;
        /// <summary>
        /// Set by HandleTCPClient while its receive loop runs and read on the UI thread by
        /// DoConsoleUpdate; it is one flag for all clients.
        /// </summary>
        private static bool bTCPClientConnected = false;
        /// <summary>
        /// Read on the serial event thread to choose the rendering and written on the UI thread
        /// from settings or the mode menu.
        /// </summary>
        private static ConnectMode connectionMode;
        private static string buffer;
        /// <summary>
        /// Reused receive buffer for hex and binary modes, so at most MAX_BUFF_SZ bytes are
        /// rendered per event.
        /// </summary>
        private static byte[] bBuffer;
        /// <summary>
        /// Echo prefix for typed commands; InitData replaces it when a User setting exists.
        /// </summary>
        private static string prompt = "prompt> ";
        /// <summary>
        /// Queue of display strings: filled on the serial event thread and emptied on the UI thread
        /// by DoConsoleUpdate.
        /// </summary>
        private static ArrayList stringArray = null;
        /// <summary>
        /// Loaded from the Resources folder by LoadResourceFont; its first family is used for both
        /// text boxes.
        /// </summary>
        public static PrivateFontCollection pfc = null;
        
        /// <summary>
        /// Signature used to hand a string to ServerUpdateConsole or SetStatusBarText through
        /// Invoke from worker threads.
        /// </summary>
        protected delegate void ServerUpdateConsoleDelegate(string text);

        // Designer controls
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.StatusStrip statusBar;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem connectToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem disconnectToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.RichTextBox rtextDisplay;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.TextBox textInput;
        private System.Windows.Forms.ToolStripButton toolConnectButton;
        private System.Windows.Forms.ToolStripButton toolDisconnectButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton toolConfigureButton;
        private System.Windows.Forms.ToolStripMenuItem editToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pasteToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem preferencesToolStripMenuItem;
        private System.Windows.Forms.ToolStripComboBox comboCOMPort;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelMain;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelConnected;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelState;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton toolClearButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton toolPrefsButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem printToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripMenuItem cutToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem printPreviewToolStripMenuItem;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.PrintPreviewDialog printPreviewDialog1;
        private System.Windows.Forms.PrintDialog printDialog1;
        private System.Drawing.Printing.PrintDocument printDocument1;
        private string printText;
        private System.Windows.Forms.ToolStripButton toolUploadFirmware;
        private System.Windows.Forms.ImageList imagesStatus;
        private System.Windows.Forms.ToolStripStatusLabel toolLabelURL;
        private System.Windows.Forms.ToolStripDropDownButton toolMode;
        private System.Windows.Forms.ToolStripMenuItem toolConnectText;
        private System.Windows.Forms.ToolStripMenuItem toolConnectHex;
        private System.Windows.Forms.ToolStripMenuItem toolConnectBinary;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripButton toolScriptButton;
        private System.Windows.Forms.ToolStripStatusLabel statusLabelMode;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator11;
        private System.Windows.Forms.ToolStripComboBox toolBaud;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator12;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem convertSelectedToToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hexToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem binaryToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem textToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton toolStartTCP;
        private System.Windows.Forms.ToolStripButton toolStopTCP;
        private System.Windows.Forms.ToolStripTextBox toolIP;
        private System.Windows.Forms.ToolStripTextBox toolPort;

        ///////////////////////////////////////////////////////////////////////////////////////
		// Construction
        public MainForm()
		{
			// InitData writes to controls, so it must run after InitializeComponent has created
			// them.
			InitializeComponent();
			InitData();
			textInput.Focus();
		}
        
		
		
		#region Data Initialization & Menu Creation

		///////////////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Initialize data members
		/// </summary>
		public void InitData()
		{
			// Global data members initialization
			serialPort = new SerialPort();
			stringArray = new ArrayList();
			
			pfc = new PrivateFontCollection();
			
			bBuffer = new byte[MAX_BUFF_SZ];
			
			// load resources
			LoadResourceFont();
			
			// Connect stays disabled until ConfigSerialPort finds a saved port or the user picks
			// one; Stop TCP stays disabled until a server starts.
			toolConnectButton.Enabled = false;
			toolDisconnectButton.Enabled = false;
			toolStopTCP.Enabled = false;
			connectionMode = ConnectMode.Text;
			
			// Baud Rates
			int baud = Settings.Default.Baud;
			// Binds the hosted combo box to Program.baudRates, shows each item's Name and matches
			// SelectedValue against its Baud member, so the saved rate becomes the selected item.
			toolBaud.ComboBox.BindingContext = this.BindingContext;
			toolBaud.ComboBox.DataSource = Program.baudRates;
			toolBaud.ComboBox.DisplayMember = "Name";
			toolBaud.ComboBox.ValueMember = "Baud";
			toolBaud.ComboBox.SelectedValue = baud;
			
			// Load Fonts
			this.rtextDisplay.Font = new Font(pfc.Families[0], 9);
			this.textInput.Font = new Font(pfc.Families[0], 9);

			// Connection mode
			if(Settings.Default.ConnectMode == "Text") {
				statusLabelMode.Text = "Text";
				statusLabelMode.Image = Resources.ConnectionText;
				toolMode.Image = Resources.ConnectionText;
			}
			else if(Settings.Default.ConnectMode == "Hex") {
				statusLabelMode.Text = "Hex";
				statusLabelMode.Image = Resources.ConnectionHex;
				toolMode.Image = Resources.ConnectionHex;
			}
			else {
				statusLabelMode.Text = "Binary";
				statusLabelMode.Image = Resources.ConnectionBinary;
				toolMode.Image = Resources.ConnectionBinary;
			}
			// The label text is exactly an enum member name, so parsing it keeps connectionMode in
			// step with what the status bar shows.
			connectionMode = (ConnectMode)Enum.Parse(typeof(ConnectMode), statusLabelMode.Text);
			
			// Prompt
			if(Settings.Default.User != "")
			{
				prompt = Settings.Default.User;
				if(Settings.Default.MCU != "")
				{
					prompt += '@';
					prompt += Settings.Default.MCU;
					prompt += " $> ";
				}
			}
			
			// COM Port Combo Box
			comboCOMPort.Items.Clear();
			
			foreach(String port in SerialPort.GetPortNames()) {
				comboCOMPort.Items.Add(port);
			}
			
			// must done after comboCOMPort
			if(comboCOMPort.Items.Contains(Settings.Default.ComPort)) {
				comboCOMPort.Text = Settings.Default.ComPort;
			}
			
			// Only a warning; startup continues with an empty port list.
			if(comboCOMPort.Items.Count == 0) {
				System.Windows.Forms.MessageBox.Show("Couldn't find any COM ports!");
			}
			
			// ConfigSerialPort parses toolBaud.Text, so the baud binding above has to happen
			// first.
			ConfigSerialPort();

			this.toolIP.Text   = Settings.Default.ServerIP;
			this.toolPort.Text = Settings.Default.ServerPort.ToString();
		}
		///////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Configure serial port
		/// </summary>
		private void ConfigSerialPort()
		{
			// Int32.Parse throws FormatException if the displayed baud text is not a plain
			// integer.
			serialPort.BaudRate = Int32.Parse(toolBaud.Text);
			serialPort.Parity = Settings.Default.SerialParity;
			serialPort.StopBits = Settings.Default.SerialStopBits;
			serialPort.DataBits = Settings.Default.SerialDataBits;
			serialPort.Handshake = Handshake.None;

            // "NA" marks that no port was saved; Connect is then left as it was and the user gets
            // a hint instead.
            if (Settings.Default.ComPort != "NA")
            {
                serialPort.PortName = Settings.Default.ComPort;
                this.toolConnectButton.Enabled = true;
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("To get started select your COM port and Baud on the toolbar and hit Connect AVR");
            }
            
            // add delegate for the data received event
            serialPort.DataReceived += new SerialDataReceivedEventHandler(OnSerialDataReceived);
		}
		///////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Load any resources needed during runtime
		/// </summary>
		public void LoadResourceFont()
		{
			// The path is relative to the working directory; AddFontFile throws if the file is not
			// found, which aborts construction.
			pfc.AddFontFile("Resources/DejaVuSansMono.ttf");
			
		}
		#endregion
        
        #region Serial Port Event Handlers 
        ///////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Event handler for serial receive events
		/// </summary>
		/// <param name="sender">Object sender</param>
		/// <param name="args">Args for event</param>
		public static void OnSerialDataReceived(object sender, SerialDataReceivedEventArgs args)
        {
            // Plain Text
			if(connectionMode == ConnectMode.Text)
			{
			    // With a closed port nothing is read and nothing is queued.
			    if(serialPort.IsOpen) {
    				try {
                        // Line mode reads whole lines until the input buffer is empty; if ReadLine
                        // times out, lines already queued stay in stringArray and appear with the
                        // next update.
                        if (bReadToEndl)
                        {
                            while (serialPort.BytesToRead != 0)
                            {
                                buffer = serialPort.ReadLine();
                                stringArray.Add(buffer);
                            }
                        }
                        else // read what's there
                        {
                            // ReadExisting returns whatever is buffered now, so one device message
                            // can arrive split across several events.
                            buffer = serialPort.ReadExisting();
                            stringArray.Add(buffer);
                        }
    				    // Invoke is synchronous: this thread waits until the UI thread has drained
    				    // the queue, so no new strings are added while it is being read.
    				    Program.mainForm.Invoke(new EventHandler(DoConsoleUpdate));
    				} catch(TimeoutException) {
    				}
			    }
			}
			else if(connectionMode == ConnectMode.Hex)
			{
				// hex mode
				ReadBytesAsDigits(16, 2);
			}
			else 
			{
				// binary mode
				ReadBytesAsDigits(2, 8);
			}
        }
		/// <summary>
		/// Read the waiting bytes into bBuffer and queue them as digits of the given base
		/// </summary>
		private static void ReadBytesAsDigits(int toBase, int width)
		{
			// Each byte becomes a zero-padded digit group plus a space; for byte 10, base 16 with
			// width 2 gives "0a " and base 2 with width 8 gives "00001010 ".
			if(serialPort.IsOpen) {
				// Reads no more than is waiting and no more than the buffer holds; Read may return
				// fewer bytes, and anything beyond 1024 stays in the port's input buffer.
				int count = serialPort.Read(bBuffer, 0, Math.Min(serialPort.BytesToRead, MAX_BUFF_SZ));
				StringBuilder digits = new StringBuilder();
				for(int i = 0; i < count; i++) {
					digits.Append(Convert.ToString(bBuffer[i], toBase).PadLeft(width, '0') + " ");
				}
				// When nothing was read an empty string is queued and the display is unchanged.
				stringArray.Add(digits.ToString());
				Program.mainForm.Invoke(new EventHandler(DoConsoleUpdate));
			}
		}
        #endregion Serial Port Event Handlers
        
        #region Status Bar and Other GUI Mutators
        /// <summary>
        /// Update the status bar to print input string
        /// </summary>
        /// <param name="msg">Single string to print to the status bar</param>
        public void SetStatusBarText(string msg)
        {
   	        // Must run on the UI thread; ServerStart reaches it through Invoke.
   	        statusLabelMain.Text = msg;
        }
        /// <summary>
        /// Update the small online/offline picture
        /// </summary>
        /// <param name="status">The status state</param>
        public void SetStatusLabel(string status)
        {
            // Maps status words to imagesStatus indexes keyed in InitializeComponent (online 0,
            // offline 1, busy 2, away 3); any other word shows image 3 labelled Idle.
            if (status == "online")
            {
                this.statusLabelState.Image = imagesStatus.Images[0];
                this.statusLabelState.Text = "Online";
            }
            else if (status == "offline")
            {
                this.statusLabelState.Image = imagesStatus.Images[1];
                this.statusLabelState.Text = "Offline";
            }
            else if (status == "busy")
            {
                this.statusLabelState.Image = imagesStatus.Images[2];
                this.statusLabelState.Text = "Busy";
            }
            else
            {
                this.statusLabelState.Image = imagesStatus.Images[3];
                this.statusLabelState.Text = "Idle";
            }
            
        }
		/// <summary>
		/// Open the COM port of the computer
		/// </summary>
		/// <param name="open">True to open, False to close</param>
		private void OpenComPort(bool open)
		{
			// Open
			if(open)
			{
				// Only do this if the settings file has set the port name
				if(Settings.Default.ComPort != "NA")
				{
					// notify
					statusLabelMain.Text = "Connecting...";
					
					//Set port parameters from the settings
					this.ConfigSerialPort();
					
					// open port
					try {
						// ConfigSerialPort, called just above, reapplies baud, framing and port
						// name right before opening; if opening fails, the method returns with
						// buttons and labels unchanged so the user can retry.
						serialPort.Open();
					} catch(Exception e) {
						System.Windows.Forms.MessageBox.Show("Problem opening serial port: " + e.Message);
						return;
					}
					
					// button triggers
					toolConnectButton.Enabled = false;
					toolDisconnectButton.Enabled = true;
					
					// Labels
					statusLabelConnected.Text = "AVR";
					statusLabelConnected.Image = Resources.AVR;
					
					// The baud and port pickers stay locked while the port is open, so PortName is
					// never changed on an open port; closing unlocks them.
					toolBaud.Enabled = false;
					comboCOMPort.Enabled = false;
				}
				else
				{
					System.Windows.Forms.MessageBox.Show("Bad COM port settings");
				}
			}
			else // close
			{
				// notify
				statusLabelMain.Text = "Disconnecting...";
				
				// close port
				serialPort.Close();
				
				// buttons
				toolConnectButton.Enabled = true;
				toolDisconnectButton.Enabled = false;
				
				// image/text labels
				statusLabelConnected.Text = "PC";
				// Resets the connection label and buttons to the disconnected state regardless of
				// what happened during the session.
				statusLabelConnected.Image = Resources.computer_off;
				
				// menus
				toolBaud.Enabled = true;
				comboCOMPort.Enabled = true;
			}
		}
		///////////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Append console text to the rich box
		/// </summary>
		/// <param name="sender">Message Sender</param>
		/// <param name="e">Event Args</param>
		static void DoConsoleUpdate(object sender, EventArgs e)
		{
            // Runs on the UI thread. Strings are handled in arrival order; when a TCP client is
            // flagged, each string is sent to it before it is appended to the display.
            for (int i = 0; i < stringArray.Count; i++)
            {
                if (bTCPClientConnected)
                {
                    Program.mainForm.SendToSocket(clientSocket, stringArray[i].ToString());
                    Program.mainForm.rtextDisplay.AppendText(stringArray[i].ToString());
                }
                else
                {
                    Program.mainForm.rtextDisplay.AppendText(stringArray[i].ToString());
                }
                // Keeps the newest output in view after each append.
                Program.mainForm.rtextDisplay.ScrollToCaret();
            }
            // Empties the queue so the next event starts fresh.
            stringArray.Clear();
		}
        /// <summary>
        /// Target of Invoke from the TCP worker, so the display is only touched on the UI thread.
        /// </summary>
        private void ServerUpdateConsole(string text)
        {
            rtextDisplay.AppendText(text);
        }
		/// <summary>
		/// Takes a string and returns it in ASCII encoding
		/// </summary>
		/// <param name="str">String to convert to bytes</param>
		/// <returns>Byte array</returns>
		public static byte[] StrToByteArray(string str)
        {
            // Encoding.ASCII replaces characters outside the ASCII range with '?'.
            return Encoding.ASCII.GetBytes(str);
        }
		/// <summary>
		/// Sends data to the TCP/IP socket
		/// </summary>
		/// <param name="msg">The message to send</param>
        private void SendToSocket(Socket s, string msg)
		{
			// Blocking send of the ASCII bytes; s must still be connected or Socket.Send throws.
			s.Send(StrToByteArray(msg));
		}
		#endregion Status Bar and Other GUI Mutators

		#region TCP/IP Server
		/// <summary>
		/// Handles a TCP Client's connection
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void HandleTCPClient(object sender, DoWorkEventArgs e)
		{
			// Runs on a BackgroundWorker thread with the accepted socket as its argument. It
			// greets the client, then repeatedly gathers bytes until a newline or end of stream,
			// echoes them to the console and forwards them to the serial port. The loop stops when
			// the peer closes (Receive returns 0) or the gathered text contains "quit".
			Socket sock = (Socket)e.Argument;
			
			
			SendToSocket(sock, "\r\n\r\nConnected to CalreFen.example AVR Telnet Gateway v1.0.\r\n");
			if(serialPort.IsOpen) {
				SendToSocket(sock, "An AVR is connected to the serial port.\r\n");
				SendToSocket(sock, "Ready to accept commands. Type \"quit\" to disconnect.\r\n");
			} else {
				SendToSocket(sock, "An AVR is NOT connected to the serial port.\r\n");
			}
			// Turns on echoing of serial output to clientSocket until this session ends.
			bTCPClientConnected = true;
            string recvString = String.Empty;
            int bytesRead = 1;
            
			// "quit" is matched anywhere in the gathered text, and that text has already been
			// forwarded to the serial port before the check stops the loop.
			while(bytesRead > 0 && !recvString.Contains("quit"))
			{
			    recvString = String.Empty;
				
				byte[] buffer;
				// Reads accumulate until a newline arrives; for example "led " then "on\r\n" in
				// two reads gives "led on\r\n". Only bytesRead bytes of each fresh buffer are
				// decoded.
				do {
    				buffer = new byte[MAX_BUFF_SZ];
                	bytesRead = sock.Receive(buffer, SocketFlags.None);
               	    recvString += Encoding.ASCII.GetString(buffer, 0, bytesRead);
				}while (bytesRead > 0 && !recvString.Contains("\n"));

				// The console update is marshalled to the UI thread; the received text, line
				// ending included, then goes to the port unchanged.
				this.Invoke(new ServerUpdateConsoleDelegate(ServerUpdateConsole), "DEBUG>> recv from inet: '" + recvString + "'\n");

				if(serialPort.IsOpen)
				{
					serialPort.Write(recvString);
				}
			}
			
			// Echoing stops before the farewell, then both directions of the socket are shut down.
			bTCPClientConnected = false;
			SendToSocket(sock, "Closing connection.\r\n");
			sock.Shutdown(SocketShutdown.Both);
		}
		///////////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Start the TCP/IP Server
		/// </summary>
		public void ServerStart()
		{
			// Runs on serverThread. Each start creates a new IPv4 TCP socket, stored in the static
			// field so the stop button and form closing can close it.
			socket  = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			
			try {
				// "ANY" binds every local IPv4 address; otherwise toolIP must parse as an address
				// and toolPort as an integer, and a failure lands in the catch.
				if(toolIP.Text != "ANY")
				{
					socket.Bind(new IPEndPoint(IPAddress.Parse(toolIP.Text), Int32.Parse(toolPort.Text)));
				}
				else
				{
					socket.Bind(new IPEndPoint(IPAddress.Any, Int32.Parse(toolPort.Text)));
				}
			} catch(Exception e) {
				// back to offline, on the UI thread
				this.BeginInvoke((MethodInvoker)delegate {
					toolStopTCP_Click(this, EventArgs.Empty);
					System.Windows.Forms.MessageBox.Show("Problem starting server: " + e.Message);
				});
				return;
			}
			
			// Allows a backlog of one pending connection.
			socket.Listen(1);
			// Notify
			this.Invoke(new ServerUpdateConsoleDelegate(SetStatusBarText), "Waiting connections.");
			
			// Accept blocks; the loop only ends by an exception when the socket is closed or the
			// thread is aborted.
			while(true)
			{
				Socket newSock = socket.Accept();
				// Spawn a background worker
				
				BackgroundWorker workerTCP = new BackgroundWorker();
				// Each accepted socket gets its own worker, so several clients can be served, but
				// clientSocket ends up holding only the newest one.
				workerTCP.DoWork += new DoWorkEventHandler(this.HandleTCPClient);

				// Run with our new socket
				workerTCP.RunWorkerAsync(newSock);
				
				clientSocket = newSock;
			}
		}
		#endregion
		
		////////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// Setting port menu stuff
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void comboCOMPort_TextChanged(object sender, System.EventArgs e)
		{
			// Fires on any text change, including typing and the restore in InitData; the combo is
			// disabled while the port is open, so this never renames an open port.
			serialPort.PortName = comboCOMPort.Text;
			Settings.Default.ComPort = comboCOMPort.Text;
			toolConnectButton.Enabled = true;
		}
		protected override void Dispose( bool disposing )
		{
			// Designer components are released only on an explicit dispose, not from finalization.
			if ( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
        
        /// <summary>
        /// Creates every control, sets layout and text, loads images and the icon from the form's
        /// resources and wires the event handlers; layout is suspended while properties are set and
        /// resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
            this.statusBar = new System.Windows.Forms.StatusStrip();
            this.statusLabelMain = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabelConnected = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabelState = new System.Windows.Forms.ToolStripStatusLabel();
            this.statusLabelMode = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolLabelURL = new System.Windows.Forms.ToolStripStatusLabel();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.connectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.disconnectToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.printPreviewToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.printToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.editToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.preferencesToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.rtextDisplay = new System.Windows.Forms.RichTextBox();
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.convertSelectedToToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hexToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.binaryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.textToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.toolConnectButton = new System.Windows.Forms.ToolStripButton();
            this.toolDisconnectButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.toolConfigureButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.toolBaud = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.comboCOMPort = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.toolClearButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator12 = new System.Windows.Forms.ToolStripSeparator();
            this.toolStartTCP = new System.Windows.Forms.ToolStripButton();
            this.toolStopTCP = new System.Windows.Forms.ToolStripButton();
            this.toolIP = new System.Windows.Forms.ToolStripTextBox();
            this.toolPort = new System.Windows.Forms.ToolStripTextBox();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.toolMode = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolConnectText = new System.Windows.Forms.ToolStripMenuItem();
            this.toolConnectHex = new System.Windows.Forms.ToolStripMenuItem();
            this.toolConnectBinary = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.toolPrefsButton = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.toolScriptButton = new System.Windows.Forms.ToolStripButton();
            this.toolUploadFirmware = new System.Windows.Forms.ToolStripButton();
            this.textInput = new System.Windows.Forms.TextBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.printPreviewDialog1 = new System.Windows.Forms.PrintPreviewDialog();
            this.printDialog1 = new System.Windows.Forms.PrintDialog();
            this.printDocument1 = new System.Drawing.Printing.PrintDocument();
            this.imagesStatus = new System.Windows.Forms.ImageList(this.components);
            this.statusBar.SuspendLayout();
            this.menuStrip1.SuspendLayout();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.contextMenuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            
            statusBar.Items.AddRange(new ToolStripItem[] {
				this.statusLabelMain,
				this.statusLabelConnected,
				this.statusLabelState,
				this.statusLabelMode,
				this.toolLabelURL});
			statusBar.Location = new System.Drawing.Point(0, 552);
			statusBar.Name = "statusBar";
			statusBar.Size = new System.Drawing.Size(731, 24);
			statusBar.TabIndex = 0;
			statusBar.Text = "statusStrip1";
			// 
			// statusLabelMain
			// 
			this.statusLabelMain.AutoSize = false;
			this.statusLabelMain.BorderSides = ToolStripStatusLabelBorderSides.Right;
			this.statusLabelMain.Name = "statusLabelMain";
			this.statusLabelMain.Size = new System.Drawing.Size(250, 19);
			this.statusLabelMain.Text = "Not connected...";
			this.statusLabelMain.TextAlign = ContentAlignment.MiddleLeft;
			// 
			// statusLabelConnected
			// 
			this.statusLabelConnected.AutoSize = false;
			this.statusLabelConnected.BorderSides = ToolStripStatusLabelBorderSides.Right;
			this.statusLabelConnected.Image = ((Image)(resources.GetObject("statusLabelConnected.Image")));
			this.statusLabelConnected.ImageAlign = ContentAlignment.MiddleLeft;
			this.statusLabelConnected.Name = "statusLabelConnected";
			this.statusLabelConnected.Size = new System.Drawing.Size(60, 19);
			this.statusLabelConnected.Text = "ON";
			this.statusLabelConnected.TextAlign = ContentAlignment.MiddleRight;
			// 
			// statusLabelState
			// 
			this.statusLabelState.AutoSize = false;
			this.statusLabelState.BorderSides = ToolStripStatusLabelBorderSides.Right;
			this.statusLabelState.Image = ((Image)(resources.GetObject("statusLabelState.Image")));
			this.statusLabelState.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
			this.statusLabelState.Name = "statusLabelState";
			this.statusLabelState.Size = new System.Drawing.Size(80, 19);
			this.statusLabelState.Text = "Offline";
			// 
			// statusLabelMode
			// 
			this.statusLabelMode.AutoSize = false;
			this.statusLabelMode.BorderSides = ToolStripStatusLabelBorderSides.Right;
			this.statusLabelMode.Name = "statusLabelMode";
			this.statusLabelMode.Size = new System.Drawing.Size(80, 19);
			this.statusLabelMode.Text = "Mode";
			// 
			// toolLabelURL
			// 
			this.toolLabelURL.AutoToolTip = true;
			this.toolLabelURL.Image = ((Image)(resources.GetObject("toolLabelURL.Image")));
			this.toolLabelURL.IsLink = true;
			this.toolLabelURL.LinkBehavior = LinkBehavior.HoverUnderline;
			this.toolLabelURL.Name = "toolLabelURL";
			this.toolLabelURL.Size = new System.Drawing.Size(246, 19);
			this.toolLabelURL.Spring = true;
			this.toolLabelURL.Text = "http://www.CalreFens.example";
			this.toolLabelURL.TextImageRelation = TextImageRelation.TextBeforeImage;
			this.toolLabelURL.ToolTipText = "AVR Network Combat!";
			// 
			// menuStrip1
			// 
			menuStrip1.Items.AddRange(new ToolStripItem[] {
				this.fileToolStripMenuItem,
				this.editToolStripMenuItem});
			menuStrip1.Location = new System.Drawing.Point(0, 0);
			menuStrip1.Name = "menuStrip1";
			menuStrip1.Size = new System.Drawing.Size(731, 24);
			menuStrip1.TabIndex = 0;
			menuStrip1.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.connectToolStripMenuItem,
				this.disconnectToolStripMenuItem,
				this.toolStripSeparator8,
				this.saveToolStripMenuItem,
				this.toolStripSeparator1,
				this.printPreviewToolStripMenuItem,
				this.printToolStripMenuItem,
				this.toolStripSeparator7,
				this.exitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
			this.fileToolStripMenuItem.Text = "&File";
			// 
			// connectToolStripMenuItem
			// 
			this.connectToolStripMenuItem.Image = ((Image)(resources.GetObject("connectToolStripMenuItem.Image")));
			this.connectToolStripMenuItem.Name = "connectToolStripMenuItem";
			this.connectToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.connectToolStripMenuItem.Text = "&Connect";
			this.connectToolStripMenuItem.Click += new System.EventHandler(this.toolConnectButton_Click);
			// 
			// disconnectToolStripMenuItem
			// 
			this.disconnectToolStripMenuItem.Image = ((Image)(resources.GetObject("disconnectToolStripMenuItem.Image")));
			this.disconnectToolStripMenuItem.Name = "disconnectToolStripMenuItem";
			this.disconnectToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.disconnectToolStripMenuItem.Text = "&Disconnect";
			this.disconnectToolStripMenuItem.Click += new System.EventHandler(this.toolDisconnectButton_Click);
			// 
			// toolStripSeparator8
			// 
			this.toolStripSeparator8.Name = "toolStripSeparator8";
			this.toolStripSeparator8.Size = new System.Drawing.Size(149, 6);
			// 
			// saveToolStripMenuItem
			// 
			this.saveToolStripMenuItem.Image = ((Image)(resources.GetObject("saveToolStripMenuItem.Image")));
			this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
			this.saveToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.saveToolStripMenuItem.Text = "&Save...";
			this.saveToolStripMenuItem.ToolTipText = "Save output to a file...";
			this.saveToolStripMenuItem.Click += new System.EventHandler(this.saveToolStripMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(149, 6);
			// 
			// printPreviewToolStripMenuItem
			// 
			this.printPreviewToolStripMenuItem.Image = ((Image)(resources.GetObject("printPreviewToolStripMenuItem.Image")));
			this.printPreviewToolStripMenuItem.Name = "printPreviewToolStripMenuItem";
			this.printPreviewToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.printPreviewToolStripMenuItem.Text = "Print preview...";
			this.printPreviewToolStripMenuItem.Click += new System.EventHandler(this.printPreviewToolStripMenuItem_Click);
			// 
			// printToolStripMenuItem
			// 
			this.printToolStripMenuItem.Image = ((Image)(resources.GetObject("printToolStripMenuItem.Image")));
			this.printToolStripMenuItem.Name = "printToolStripMenuItem";
			this.printToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.printToolStripMenuItem.Text = "&Print...";
			this.printToolStripMenuItem.Click += new System.EventHandler(this.printToolStripMenuItem_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			this.toolStripSeparator7.Size = new System.Drawing.Size(149, 6);
			// 
			// exitToolStripMenuItem
			// 
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
			this.exitToolStripMenuItem.Text = "E&xit";
			this.exitToolStripMenuItem.Click += new System.EventHandler(this.exitToolStripMenuItem_Click);
			// 
			// editToolStripMenuItem
			// 
			editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.copyToolStripMenuItem,
				this.pasteToolStripMenuItem,
				this.cutToolStripMenuItem,
				this.toolStripSeparator3,
				this.preferencesToolStripMenuItem});
			this.editToolStripMenuItem.Name = "editToolStripMenuItem";
			this.editToolStripMenuItem.Size = new System.Drawing.Size(39, 20);
			this.editToolStripMenuItem.Text = "&Edit";
			// 
			// copyToolStripMenuItem
			// 
			this.copyToolStripMenuItem.Image = ((Image)(resources.GetObject("copyToolStripMenuItem.Image")));
			this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
			this.copyToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
			this.copyToolStripMenuItem.Text = "&Copy";
			this.copyToolStripMenuItem.Click += delegate { rtextDisplay.Copy(); };
			// 
			// pasteToolStripMenuItem
			// 
			this.pasteToolStripMenuItem.Image = ((Image)(resources.GetObject("pasteToolStripMenuItem.Image")));
			this.pasteToolStripMenuItem.Name = "pasteToolStripMenuItem";
			this.pasteToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
			this.pasteToolStripMenuItem.Text = "&Paste";
			this.pasteToolStripMenuItem.Click += delegate { textInput.Paste(); };
			// 
			// cutToolStripMenuItem
			// 
			this.cutToolStripMenuItem.Image = ((Image)(resources.GetObject("cutToolStripMenuItem.Image")));
			this.cutToolStripMenuItem.Name = "cutToolStripMenuItem";
			this.cutToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
			this.cutToolStripMenuItem.Text = "C&ut";
			this.cutToolStripMenuItem.Click += delegate { textInput.Cut(); };
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(132, 6);
			// 
			// preferencesToolStripMenuItem
			// 
			this.preferencesToolStripMenuItem.Image = ((Image)(resources.GetObject("preferencesToolStripMenuItem.Image")));
			this.preferencesToolStripMenuItem.Name = "preferencesToolStripMenuItem";
			this.preferencesToolStripMenuItem.Size = new System.Drawing.Size(135, 22);
			this.preferencesToolStripMenuItem.Text = "&Preferences";
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.Location = new System.Drawing.Point(0, 24);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.rtextDisplay);
			this.splitContainer1.Panel1.Controls.Add(this.toolStrip1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(textInput);
			this.splitContainer1.Size = new System.Drawing.Size(731, 528);
			this.splitContainer1.SplitterDistance = 496;
			this.splitContainer1.TabIndex = 0;
			// 
			// rtextDisplay
			// 
			this.rtextDisplay.BackColor = Color.Black;
			this.rtextDisplay.ContextMenuStrip = contextMenuStrip1;
			this.rtextDisplay.Cursor = Cursors.Arrow;
			this.rtextDisplay.Dock = System.Windows.Forms.DockStyle.Fill;
			this.rtextDisplay.Font = new Font("DejaVu Sans Mono", 9F, ((FontStyle)((System.Drawing.FontStyle.Bold))), GraphicsUnit.Point, ((byte)(0)));
			this.rtextDisplay.ForeColor = Color.LimeGreen;
			this.rtextDisplay.ImeMode = ImeMode.NoControl;
			this.rtextDisplay.Location = new System.Drawing.Point(0, 25);
			this.rtextDisplay.Name = "rtextDisplay";
			this.rtextDisplay.ReadOnly = true;
			this.rtextDisplay.Size = new System.Drawing.Size(731, 471);
			this.rtextDisplay.TabIndex = 0;
			this.rtextDisplay.Text = "";
			contextMenuStrip1.Items.AddRange(new ToolStripItem[] {
				this.convertSelectedToToolStripMenuItem});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new System.Drawing.Size(177, 26);
			this.convertSelectedToToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.hexToolStripMenuItem,
				this.binaryToolStripMenuItem,
				this.textToolStripMenuItem});
			this.convertSelectedToToolStripMenuItem.Name = "convertSelectedToToolStripMenuItem";
			this.convertSelectedToToolStripMenuItem.Size = new System.Drawing.Size(176, 22);
			this.convertSelectedToToolStripMenuItem.Text = "Convert selected to";
			// 
			// hexToolStripMenuItem
			// 
			this.hexToolStripMenuItem.Name = "hexToolStripMenuItem";
			this.hexToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.hexToolStripMenuItem.Text = "Hex";
			// 
			// binaryToolStripMenuItem
			// 
			this.binaryToolStripMenuItem.Name = "binaryToolStripMenuItem";
			this.binaryToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.binaryToolStripMenuItem.Text = "Binary";
			// 
			// textToolStripMenuItem
			// 
			this.textToolStripMenuItem.Name = "textToolStripMenuItem";
			this.textToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
			this.textToolStripMenuItem.Text = "Text";
			// 
			// toolStrip1
			// 
			toolStrip1.Items.AddRange(new ToolStripItem[] {
				this.toolConnectButton,
				this.toolDisconnectButton,
				this.toolStripSeparator2,
				this.toolConfigureButton,
				this.toolStripSeparator11,
				this.toolBaud,
				this.toolStripSeparator10,
				this.comboCOMPort,
				this.toolStripSeparator4,
				this.toolClearButton,
				this.toolStripSeparator12,
				this.toolStartTCP,
				this.toolStopTCP,
				this.toolIP,
				this.toolPort,
				this.toolStripSeparator9,
				this.toolMode,
				this.toolStripSeparator5,
				this.toolPrefsButton,
				this.toolStripSeparator6,
				this.toolScriptButton,
				this.toolUploadFirmware});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(731, 25);
			this.toolStrip1.TabIndex = 1;
			this.toolStrip1.Text = "toolStrip1";
			// 
			// toolConnectButton
			// 
			this.toolConnectButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolConnectButton.Image = ((Image)(resources.GetObject("toolConnectButton.Image")));
			this.toolConnectButton.ImageTransparentColor = Color.Magenta;
			this.toolConnectButton.Name = "toolConnectButton";
			this.toolConnectButton.Size = new System.Drawing.Size(23, 22);
			this.toolConnectButton.Text = "Connect to AVR";
			this.toolConnectButton.Click += new System.EventHandler(this.toolConnectButton_Click);
			// 
			// toolDisconnectButton
			// 
			this.toolDisconnectButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolDisconnectButton.Image = ((Image)(resources.GetObject("toolDisconnectButton.Image")));
			this.toolDisconnectButton.ImageTransparentColor = Color.Magenta;
			this.toolDisconnectButton.Name = "toolDisconnectButton";
			this.toolDisconnectButton.Size = new System.Drawing.Size(23, 22);
			this.toolDisconnectButton.Text = "Disconnect from AVR";
			this.toolDisconnectButton.Click += new System.EventHandler(this.toolDisconnectButton_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// toolConfigureButton
			// 
			this.toolConfigureButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolConfigureButton.Image = ((Image)(resources.GetObject("toolConfigureButton.Image")));
			this.toolConfigureButton.ImageTransparentColor = Color.Magenta;
			this.toolConfigureButton.Name = "toolConfigureButton";
			this.toolConfigureButton.Size = new System.Drawing.Size(23, 22);
			this.toolConfigureButton.Text = "Configure Terminal";
			this.toolConfigureButton.ToolTipText = "Configure Terminal";
			this.toolConfigureButton.Click += new System.EventHandler(this.toolConfigureButton_Click);
			// 
			// toolStripSeparator11
			// 
			this.toolStripSeparator11.Name = "toolStripSeparator11";
			this.toolStripSeparator11.Size = new System.Drawing.Size(6, 25);
			// 
			// toolBaud
			// 
			this.toolBaud.Name = "toolBaud";
			this.toolBaud.Size = new System.Drawing.Size(75, 25);
			this.toolBaud.ToolTipText = "Baud Rate";
			this.toolBaud.SelectedIndexChanged += new System.EventHandler(this.toolBaud_SelectedIndexChanged);
			// 
			// toolStripSeparator10
			// 
			this.toolStripSeparator10.Name = "toolStripSeparator10";
			this.toolStripSeparator10.Size = new System.Drawing.Size(6, 25);
			// 
			// comboCOMPort
			// 
			this.comboCOMPort.Name = "comboCOMPort";
			this.comboCOMPort.Size = new System.Drawing.Size(75, 25);
			this.comboCOMPort.Text = "COM Port";
			this.comboCOMPort.TextChanged += new System.EventHandler(this.comboCOMPort_TextChanged);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(6, 25);
			// 
			// toolClearButton
			// 
			this.toolClearButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolClearButton.Image = ((Image)(resources.GetObject("toolClearButton.Image")));
			this.toolClearButton.ImageTransparentColor = Color.Magenta;
			this.toolClearButton.Name = "toolClearButton";
			this.toolClearButton.Size = new System.Drawing.Size(23, 22);
			this.toolClearButton.Text = "Clear terminal";
			this.toolClearButton.ToolTipText = "Clear text from window";
			this.toolClearButton.Click += new System.EventHandler(this.toolClearButton_Click);
			// 
			// toolStripSeparator12
			// 
			this.toolStripSeparator12.Name = "toolStripSeparator12";
			this.toolStripSeparator12.Size = new System.Drawing.Size(6, 25);
			// 
			// toolStartTCP
			// 
			this.toolStartTCP.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStartTCP.Image = ((Image)(resources.GetObject("toolStartTCP.Image")));
			this.toolStartTCP.ImageTransparentColor = Color.Magenta;
			this.toolStartTCP.Name = "toolStartTCP";
			this.toolStartTCP.Size = new System.Drawing.Size(23, 22);
			this.toolStartTCP.ToolTipText = "Start TCP/IP Server";
			this.toolStartTCP.Click += new System.EventHandler(this.toolStartTCP_Click);
			// 
			// toolStopTCP
			// 
			this.toolStopTCP.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolStopTCP.Image = ((Image)(resources.GetObject("toolStopTCP.Image")));
			this.toolStopTCP.ImageTransparentColor = Color.Magenta;
			this.toolStopTCP.Name = "toolStopTCP";
			this.toolStopTCP.Size = new System.Drawing.Size(23, 22);
			this.toolStopTCP.ToolTipText = "Stop TCP/IP Server";
			this.toolStopTCP.Click += new System.EventHandler(this.toolStopTCP_Click);
			// 
			// toolIP
			// 
			this.toolIP.Name = "toolIP";
			this.toolIP.Size = new System.Drawing.Size(100, 25);
			this.toolIP.ToolTipText = "IP Address";
			// 
			// toolPort
			// 
			this.toolPort.Name = "toolPort";
			this.toolPort.Size = new System.Drawing.Size(40, 25);
			this.toolPort.ToolTipText = "TCP/IP Port";
			// 
			// toolStripSeparator9
			// 
			this.toolStripSeparator9.Name = "toolStripSeparator9";
			this.toolStripSeparator9.Size = new System.Drawing.Size(6, 25);
			// 
			// toolMode
			// 
			toolMode.DropDownItems.AddRange(new ToolStripItem[] {
				this.toolConnectText,
				this.toolConnectHex,
				this.toolConnectBinary});
			this.toolMode.Image = ((Image)(resources.GetObject("toolMode.Image")));
			this.toolMode.ImageTransparentColor = Color.Magenta;
			this.toolMode.Name = "toolMode";
			this.toolMode.Size = new System.Drawing.Size(132, 22);
			this.toolMode.Text = "Connection Mode";
			this.toolMode.ToolTipText = "Connection mode";
			this.toolMode.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolMode_DropDownItemClicked);
			// 
			// toolConnectText
			// 
			this.toolConnectText.Checked = true;
			this.toolConnectText.CheckOnClick = true;
			this.toolConnectText.CheckState = System.Windows.Forms.CheckState.Checked;
			this.toolConnectText.Image = ((Image)(resources.GetObject("toolConnectText.Image")));
			this.toolConnectText.Name = "toolConnectText";
			this.toolConnectText.Size = new System.Drawing.Size(107, 22);
			this.toolConnectText.Text = "Text";
			// 
			// toolConnectHex
			// 
			this.toolConnectHex.CheckOnClick = true;
			this.toolConnectHex.Image = ((Image)(resources.GetObject("toolConnectHex.Image")));
			this.toolConnectHex.Name = "toolConnectHex";
			this.toolConnectHex.Size = new System.Drawing.Size(107, 22);
			this.toolConnectHex.Text = "Hex";
			// 
			// toolConnectBinary
			// 
			this.toolConnectBinary.CheckOnClick = true;
			this.toolConnectBinary.Image = ((Image)(resources.GetObject("toolConnectBinary.Image")));
			this.toolConnectBinary.Name = "toolConnectBinary";
			this.toolConnectBinary.Size = new System.Drawing.Size(107, 22);
			this.toolConnectBinary.Text = "Binary";
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			this.toolStripSeparator5.Size = new System.Drawing.Size(6, 25);
			// 
			// toolPrefsButton
			// 
			this.toolPrefsButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolPrefsButton.Image = ((Image)(resources.GetObject("toolPrefsButton.Image")));
			this.toolPrefsButton.ImageTransparentColor = Color.Magenta;
			this.toolPrefsButton.Name = "toolPrefsButton";
			this.toolPrefsButton.Size = new System.Drawing.Size(23, 22);
			this.toolPrefsButton.Text = "toolConfigButton";
			this.toolPrefsButton.ToolTipText = "Configure preferences";
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			this.toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
			// 
			// toolScriptButton
			// 
			this.toolScriptButton.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolScriptButton.Image = ((Image)(resources.GetObject("toolScriptButton.Image")));
			this.toolScriptButton.ImageTransparentColor = Color.Magenta;
			this.toolScriptButton.Name = "toolScriptButton";
			this.toolScriptButton.Size = new System.Drawing.Size(23, 22);
			this.toolScriptButton.Text = "Droid Scripts";
			this.toolScriptButton.ToolTipText = "Droid Scripts";
			// 
			// toolUploadFirmware
			// 
			this.toolUploadFirmware.DisplayStyle = ToolStripItemDisplayStyle.Image;
			this.toolUploadFirmware.Image = ((Image)(resources.GetObject("toolUploadFirmware.Image")));
			this.toolUploadFirmware.ImageTransparentColor = Color.Magenta;
			this.toolUploadFirmware.Name = "toolUploadFirmware";
			this.toolUploadFirmware.Size = new System.Drawing.Size(23, 22);
			this.toolUploadFirmware.Text = "toolStripButton1";
			this.toolUploadFirmware.ToolTipText = "Upload firmware";
			// 
			// textInput
			// 
			this.textInput.AcceptsReturn = true;
			this.textInput.BackColor = Color.White;
			this.textInput.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textInput.Font = new Font("DejaVu Sans Mono", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
			this.textInput.ForeColor = Color.Black;
			this.textInput.Location = new System.Drawing.Point(0, 0);
			this.textInput.Margin = new System.Windows.Forms.Padding(6, 3, 3, 3);
			this.textInput.Name = "textInput";
			this.textInput.Size = new System.Drawing.Size(731, 23);
			this.textInput.TabIndex = 0;
			this.textInput.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.textInput_KeyPress);
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.FileName = "untitled.avr.rtf";
			this.saveFileDialog1.Filter = "AVR RTF Files|*.rtf|Text Files|*.txt|All Files|*.*";
			this.saveFileDialog1.SupportMultiDottedExtensions = true;
			this.saveFileDialog1.Title = "Save AVR Contents";
			// 
			// printPreviewDialog1
			// 
			this.printPreviewDialog1.AutoScrollMargin = new System.Drawing.Size(0, 0);
			this.printPreviewDialog1.AutoScrollMinSize = new System.Drawing.Size(0, 0);
			this.printPreviewDialog1.ClientSize = new System.Drawing.Size(400, 300);
			this.printPreviewDialog1.Enabled = true;
			this.printPreviewDialog1.Icon = ((Icon)(resources.GetObject("printPreviewDialog1.Icon")));
			this.printPreviewDialog1.Name = "printPreviewDialog1";
			this.printPreviewDialog1.Visible = false;
			// 
			// printDialog1
			// 
			this.printDialog1.UseEXDialog = true;
			this.printDialog1.Document = this.printDocument1;
			// 
			// printDocument1
			// 
			this.printDocument1.BeginPrint += new System.Drawing.Printing.PrintEventHandler(this.printDocument1_BeginPrint);
			this.printDocument1.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printDocument1_PrintPage);
			// 
			// imagesStatus
			// 
			this.imagesStatus.ImageStream = ((ImageListStreamer)(resources.GetObject("imagesStatus.ImageStream")));
			this.imagesStatus.TransparentColor = Color.Transparent;
			this.imagesStatus.Images.SetKeyName(0, "status_online.png");
			this.imagesStatus.Images.SetKeyName(1, "status_offline.png");
			this.imagesStatus.Images.SetKeyName(2, "status_busy.png");
			this.imagesStatus.Images.SetKeyName(3, "status_away.png");
			// 
			// MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(731, 576);
			this.Controls.Add(this.splitContainer1);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.menuStrip1);
			this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menuStrip1;
			this.Name = "MainForm";
			this.Text = "AVR Terminal v0.1 by J. Doe ";
			this.Load += new System.EventHandler(this.MainForm_Load);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.statusBar.ResumeLayout(false);
			this.statusBar.PerformLayout();
			this.menuStrip1.ResumeLayout(false);
			this.menuStrip1.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel1.PerformLayout();
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.Panel2.PerformLayout();
			this.splitContainer1.ResumeLayout(false);
			contextMenuStrip1.ResumeLayout(false);
			toolStrip1.ResumeLayout(false);
			toolStrip1.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
        }
        #region Event Handlers
        /// <summary>
        /// "NA" in the combo skips the open; the status text then reports whether the port really
        /// opened, for example "Connected @ 9600".
        /// </summary>
        private void toolConnectButton_Click(object sender, EventArgs e)
		{
			if (comboCOMPort.Text != "NA")
			{
				OpenComPort(true); 
			}
			statusLabelMain.Text = serialPort.IsOpen ? "Connected @ " + serialPort.BaudRate.ToString() : "Not connected...";
		}

		private void toolDisconnectButton_Click(object sender, EventArgs e)
		{
			// Closes the port and restores the disconnected buttons and labels before overwriting
			// the status text.
			OpenComPort(false);
			statusLabelMain.Text = "Disconnected";
		}

		private void MainForm_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
		    // close our port
			if(serialPort.IsOpen) {
				serialPort.Close();
			}
            // kill the server thread
			if(socket.IsBound) {
				socket.Close();
			}
			// save settings
			Settings.Default.Save();
		}

		/// <summary>
		/// Wired to FormClosing: closes the serial port, stops the server thread and closes the
		/// listening socket if one was bound, then saves settings such as the port, baud and mode
		/// chosen this session.
		/// </summary>
		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			if(serialPort.IsOpen) {
				serialPort.Close();
			}
			
            // kill the server thread
			if(socket != null && socket.IsBound) {
				serverThread.Abort();
				socket.Close();
			}
            
			// save settings
			Settings.Default.Save();
		}

		private void MainForm_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// Enter sends the typed line; Handled stops the TextBox from processing the key itself.
		/// Only the text is written, with no line ending added, and the box is cleared even when
		/// the port is closed, so text typed while disconnected is discarded.
		/// </summary>
		private void textInput_KeyPress(object sender, KeyPressEventArgs e)
		{
            // Carriage return
            if (e.KeyChar == '\r')
            {
                // we're typing a command
                e.Handled = true;

                if (serialPort.IsOpen)
                {
                    rtextDisplay.AppendText(prompt + textInput.Text + '\n');
                    serialPort.Write(textInput.Text);
                }
                // clear the input box
                textInput.Text = String.Empty;
            }
		}

		/// <summary>
		/// CheckOnClick has already checked the clicked item, so the other two are unchecked here.
		/// The choice is saved and shown, then parsed into connectionMode exactly as InitData does,
		/// taking effect on the next received data.
		/// </summary>
		private void toolMode_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if(e.ClickedItem.Text == "Text") {
				toolConnectHex.Checked = false;
				toolConnectBinary.Checked = false;
				Settings.Default.ConnectMode = "Text";
				statusLabelMode.Text = "Text";
				statusLabelMode.Image = Resources.ConnectionText;
				toolMode.Image = Resources.ConnectionText;
			} else if(e.ClickedItem.Text == "Hex") {
				toolConnectText.Checked = false;
				toolConnectBinary.Checked = false;
				Settings.Default.ConnectMode = "Hex";
				statusLabelMode.Text = "Hex";
				statusLabelMode.Image = Resources.ConnectionHex;
				toolMode.Image = Resources.ConnectionHex;
			} else {
				toolConnectText.Checked = false;
				toolConnectHex.Checked = false;
				Settings.Default.ConnectMode = "Binary";
				statusLabelMode.Text = "Binary";
				statusLabelMode.Image = Resources.ConnectionBinary;
				toolMode.Image = Resources.ConnectionBinary;
			}
			connectionMode = (ConnectMode)Enum.Parse(typeof(ConnectMode), statusLabelMode.Text);
		}

		private void printToolStripMenuItem_Click(object sender, EventArgs e)
		{
            if(printDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) printDocument1.Print();
		}

		private void printDocument1_BeginPrint(object sender, System.Drawing.Printing.PrintEventArgs e)
		{
			// Takes a snapshot of the display so pages are cut from a fixed copy even if new data
			// arrives while printing.
			printText = rtextDisplay.Text;
		}

		private void printDocument1_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			// as much of the text as fits on the page, the rest on the next ones
			int chars, lines;
			// MeasureString reports how many characters fit inside the margins; those are drawn
			// and removed, and HasMorePages requests another call while text remains. For example,
			// 5000 characters with 3000 fitting gives page one 3000 and page two the remaining
			// 2000.
			e.Graphics.MeasureString(printText, rtextDisplay.Font, e.MarginBounds.Size, StringFormat.GenericTypographic, out chars, out lines);
			e.Graphics.DrawString(printText.Substring(0, chars), rtextDisplay.Font, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);
			printText = printText.Substring(chars);
			e.HasMorePages = printText.Length > 0;
		}

		private void saveToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if(saveFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				// The single-argument SaveFile writes rich text format whatever extension was
				// chosen.
				rtextDisplay.SaveFile(saveFileDialog1.FileName);
			}
		}

		private void toolClearButton_Click(object sender, EventArgs e)
		{
		    rtextDisplay.Text = "";
		}

		private void exitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Close raises FormClosing, so OnFormClosing saves settings on this path too.
			this.Close();
		}

		private void toolConfigureButton_Click(object sender, EventArgs e)
		{
			ConfigTerminal configDialog = new ConfigTerminal();
			// Dialog values are copied into settings only on OK; ConfigSerialPort applies them to
			// the port on the next connect, while the colours apply at once.
			if(configDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
				Settings.Default.SerialDataBits = (int) configDialog.numDataBit.Value;
				Settings.Default.SerialFlow = (Handshake) configDialog.comboStopBit.SelectedItem;
				Settings.Default.SerialParity = (Parity) configDialog.comboParity.SelectedItem;
				Settings.Default.SerialStopBits = (StopBits) configDialog.comboStopBit.SelectedItem;
				rtextDisplay.BackColor = Settings.Default.BackgroundColor;
				rtextDisplay.ForeColor = Settings.Default.FontColor;
			}
		}

		private void toolBaud_SelectedIndexChanged(object sender, EventArgs e)
		{
			// SelectedItem is a BaudRate entry from Program.baudRates; the rate is applied to the
			// port immediately and persisted.
			serialPort.BaudRate = ((BaudRate)toolBaud.SelectedItem).Baud;
			Settings.Default.Baud = serialPort.BaudRate;
		}

		private void printPreviewToolStripMenuItem_Click(object sender, EventArgs e)
		{
            // A new preview dialog is created for each preview.
            printPreviewDialog1 = new PrintPreviewDialog();
			printPreviewDialog1.Document = printDocument1;
			printPreviewDialog1.ShowDialog();
		}

		private void toolStartTCP_Click(object sender, EventArgs e)
		{
			// The server runs on its own thread because Accept blocks; the toggled buttons allow
			// only one server at a time. Online is shown before binding completes, and a bind
			// failure reverts it through toolStopTCP_Click.
			serverThread = new Thread(new ThreadStart(this.ServerStart));
			toolStartTCP.Enabled = false;
			toolStopTCP.Enabled = true;
			serverThread.Start();
			SetStatusLabel("online");
		}

		private void toolStopTCP_Click(object sender, EventArgs e)
		{
			// Aborts the accept thread and closes the listening socket; sockets already handed to
			// workers are not touched here.
			serverThread.Abort();
			toolStartTCP.Enabled = true;
			toolStopTCP.Enabled = false;
			SetStatusLabel("offline");
			socket.Close();
		}
		#endregion
	}
}
