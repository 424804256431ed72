/*
 * Tests the terminal's output commands: clear, save, print preview, print, the edit menu and exit.
 * Each test starts a fresh form and fills the terminal with 200 numbered lines. Dialogs are
 * answered through Answer, set up before the click that opens them.
 */
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Windows.Forms;
using AVR_Terminal.Properties;
using Xunit;
using static AVR_Terminal.Tests.Helpers;

namespace AVR_Terminal.Tests
{
	public class OutputTests : IDisposable
	{
		private MainForm form;
		private RichTextBox terminal;

		public OutputTests()
		{
			form = StartProgram();
			terminal = Get<RichTextBox>(form, "rtextDisplay");
			terminal.AppendText(string.Join("\n", Enumerable.Range(1, 200).Select(i => "line " + i)));
		}

		public void Dispose()
		{
			// The exit test closes the form itself, so a disposed form is not closed again.
			if(!form.IsDisposed) {
				form.Close();
			}
		}

		private void Click(string item)
		{
			Get<ToolStripItem>(form, item).PerformClick();
		}

		[Fact]
		public void ClearEmptiesTerminal()
		{
			Click("toolClearButton");

			Assert.Equal("", Terminal(form));
		}

		[Fact]
		public void SaveWritesTerminalToChosenFile()
		{
			string file = Path.Combine(Path.GetTempPath(), "avr-output.rtf");
			File.Delete(file);
			Answer<Form>(dialog => {
				dialog.Controls.OfType<ComboBox>().First(box => box.Text == "untitled.avr.rtf").Text = file;
				dialog.Controls.OfType<Button>().First(button => button.Text == "Save").PerformClick();
			});
			Click("saveToolStripMenuItem");

			RichTextBox saved = new RichTextBox();
			saved.LoadFile(file);
			// The reloaded text can end with newlines the terminal lacks, so they are trimmed
			// before comparing.
			Assert.Equal(terminal.Text, saved.Text.TrimEnd('\n'));
		}

		[Fact]
		public void PrintPreviewShowsTerminalOnAsManyPagesAsItNeeds()
		{
			PrintDocument shown = null;
			Answer<PrintPreviewDialog>(dialog => { shown = dialog.Document; dialog.Close(); });
			Click("printPreviewToolStripMenuItem");

			Assert.Same(Get<PrintDocument>(form, "printDocument1"), shown);
			// The same document must give four pages for 200 lines and one page after the text
			// shrinks, so pages are counted from the text at print time.
			Assert.Equal(4, Pages(shown));
			terminal.Text = "line 1";
			Assert.Equal(1, Pages(shown));
		}

		private static int Pages(PrintDocument document)
		{
			// A preview controller renders pages in memory, so Print counts pages without sending
			// anything to a printer.
			PreviewPrintController preview = new PreviewPrintController();
			document.PrintController = preview;
			document.Print();
			return preview.GetPreviewPageInfo().Length;
		}

		[Fact]
		public void PrintPrintsTerminalWhenDialogSaysOk()
		{
			string pdfFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
			Directory.CreateDirectory(pdfFolder);
			// Counting the files first lets the wait notice the new PDF; the newest file by write
			// time is then taken as the printout.
			int before = Directory.GetFiles(pdfFolder).Length;
			Answer<Form>(dialog => dialog.Controls.OfType<Button>().First(button => button.Text == "OK").PerformClick());
			Click("printToolStripMenuItem");

			Assert.True(WaitFor(() => Directory.GetFiles(pdfFolder).Length > before, 60));
			string pdf = Directory.GetFiles(pdfFolder).OrderBy(File.GetLastWriteTime).Last();
			// Mono draws a printer's page 1.39 times too large: its first lines are on paper
			Assert.True(WaitFor(() => PdfText(pdf).StartsWith("line 1\nline 2\n")));
		}

		private static string PdfText(string pdf)
		{
			// With "-" as output the extracted text arrives on standard output. The stream is read
			// before WaitForExit, so a full pipe cannot stall the process.
			Process pdftotext = Process.Start(new ProcessStartInfo("pdftotext", "\"" + pdf + "\" -") { UseShellExecute = false, RedirectStandardOutput = true });
			string text = pdftotext.StandardOutput.ReadToEnd();
			pdftotext.WaitForExit();
			return text;
		}

		[Fact]
		public void EditMenuCopiesFromTerminalAndCutsAndPastesInInput()
		{
			TextBox input = Get<TextBox>(form, "textInput");
			terminal.Select(0, 6);
			Click("copyToolStripMenuItem");
			Click("pasteToolStripMenuItem");
			Assert.Equal("line 1", input.Text);

			input.Select(0, 4);
			Click("cutToolStripMenuItem");
			Assert.Equal(" 1", input.Text);
			Assert.Equal("line", Clipboard.GetText());
		}

		[Fact]
		public void ExitClosesPortAndServerAndSavesSettings()
		{
			Exception serverCrash = null;
			UnhandledExceptionEventHandler crashed = (sender, e) => serverCrash = (Exception)e.ExceptionObject;
			AppDomain.CurrentDomain.UnhandledException += crashed;
			int serverPort = int.Parse(Get<ToolStripTextBox>(form, "toolPort").Text);
			Click("toolConnectButton");
			Click("toolStartTCP");
			Assert.True(WaitFor(() => Get<ToolStripStatusLabel>(form, "statusLabelMain").Text == "Waiting connections."));
			// as at the first start: nothing saved yet
			foreach(string saved in Directory.GetFiles(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "user.config", SearchOption.AllDirectories).Where(file => file.Contains("AVR_Terminal.Tests"))) {
				// Removing saved user.config files leaves only defaults, so after Reload the MCU
				// set here can return only if exit saved it.
				File.Delete(saved);
			}
			Settings.Default.Reload();
			Settings.Default.MCU = "atmega328";

			Click("exitToolStripMenuItem");

			Assert.False(SerialPortOf().IsOpen);
			Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", serverPort));
			// The server thread must end on exit; an exception it throws while its socket closes
			// reaches the handler and fails the test.
			Assert.True(WaitFor(() => !Get<System.Threading.Thread>(form, "serverThread").IsAlive));
			AppDomain.CurrentDomain.UnhandledException -= crashed;
			Assert.Null(serverCrash);
			Settings.Default.Reload();
			Assert.Equal("atmega328", Settings.Default.MCU);
			Assert.Equal("127.0.0.1", Settings.Default.ServerIP);
		}
	}
}
