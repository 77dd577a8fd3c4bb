using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MobileLaptopRemote.Tests
{
	// Drives the form as a user does: controls found by name, their values set, their events raised.
	public sealed class MobileLaptopRemote2Tests : IDisposable
	{
		/// <summary>
		/// The serial port nxt.py is told to serve. ConnectBluetooth selects it, and ComPort + 1 is
		/// used as a port that has nothing behind it.
		/// </summary>
		private const int ComPort = 14;
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a fresh form, which Dispose
		/// closes.
		/// </summary>
		private readonly MobileLaptopRemote2 form = new MobileLaptopRemote2();

		public MobileLaptopRemote2Tests()
		{
			// Show creates the window handle, which the form needs before received datagrams can
			// be passed to it through Invoke.
			form.Show();
		}

		public void Dispose()
		{
			form.Close();
		}

		[Fact]
		public void RelayedDriveSendsEachButtonOverUdp()
		{
			// The listener is bound before the master is activated, so datagrams sent before
			// Receive is called wait in its queue.
			using(UdpClient target = Listener(2412)) {
				Find<RadioButton>("radioButtonModeRelayed").Checked = true;
				Find<TextBox>("textBoxIP").Text = "0.0.0.0"; // no address to send to
				Find<Button>("buttonIPmaster").PerformClick();
				// A rejected address only writes the exception to the box and leaves Pilot
				// disabled.
				Assert.Contains("ArgumentException", Box);
				Assert.False(Find<GroupBox>("groupBoxPilot").Enabled);
				ActivateMaster(2412);
				Assert.True(Find<GroupBox>("groupBoxPilot").Enabled);
				Press("buttonFront");
				Press("buttonStop");
				Release("buttonStop");
				foreach(string message in new string[] { "<Front/>", "<Stop>", "</Stop>" }) {
					Assert.Equal(message, Receive(target));
					// Adding the trailing NewLine makes the check fail if anything follows the
					// message on its line.
					Assert.Contains(" @ 127.0.0.1 → " + message + Environment.NewLine, Box);
				}
			}
		}

		[Fact]
		public void DirectDriveWritesOneNxtMessagePerButton()
		{
			using(Nxt nxt = new Nxt()) {
				Find<NumericUpDown>("numericUpDownBluetoothPort").Value = ComPort + 1; // no such port
				Find<Button>("buttonBluetooth").PerformClick();
				Assert.Contains("IOException", Box);
				Assert.False(Find<GroupBox>("groupBoxPilot").Enabled);
				ConnectBluetooth();
				Assert.True(Find<GroupBox>("groupBoxPilot").Enabled);
				foreach(string button in new string[] { "buttonFrontLeft", "buttonFront", "buttonFrontRight", "buttonBackLeft", "buttonBack", "buttonBackRight", "buttonStop" })
					Press(button);
				Release("buttonStop");
				// The expected writes in button order: FrontLeft writes 7, Front 8, FrontRight 9,
				// BackLeft 1, Back 2, BackRight 3, and pressing Stop writes 5. Only releasing Stop
				// writes another, 0.
				foreach(int value in new int[] { 7, 8, 9, 1, 2, 3, 5, 0 })
					Assert.Equal("mailbox 1: " + value, nxt.NextLine());
				// A second click on the connected button disconnects, so the button text and the
				// Pilot state go back to what they were at the start.
				Find<Button>("buttonBluetooth").PerformClick();
				Assert.Equal("Connect", Find<Button>("buttonBluetooth").Text);
				Assert.False(Find<GroupBox>("groupBoxPilot").Enabled);
			}
		}

		[Fact]
		public void SlaveAnswersEachDatagramAndPlaysCommandsOnTheNxt()
		{
			using(Nxt nxt = new Nxt())
			using(UdpClient sender = new UdpClient("127.0.0.1", 2413)) {
				ConnectBluetooth();
				using(Socket other = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp)) {
					// ExclusiveAddressUse keeps the form from binding the same port, so Listen
					// fails with a SocketException.
					other.ExclusiveAddressUse = true;
					other.Bind(new IPEndPoint(IPAddress.Any, 2413));
					Listen(2413); // the port is taken
				}
				Assert.Contains("SocketException", Box);
				Listen(2413);
				foreach(string message in new string[] { "<Jump/>", "<Back/>" }) {
					Assert.Equal("<ok/>", Exchange(sender, message));
					WaitFor(() => Box.Contains(" @ 127.0.0.1 ← " + message + Environment.NewLine));
				}
				// The first line read is 2, for <Back/>, so <Jump/> was answered with <ok/> but
				// wrote nothing to the NXT.
				Assert.Equal("mailbox 1: 2", nxt.NextLine());
			}
		}

		[Fact]
		public void SlavePassesCommandsOnOverUdpAndOnlyWritesThemWhilePilotIsDisabled()
		{
			using(UdpClient target = Listener(2414))
			using(UdpClient sender = new UdpClient("127.0.0.1", 2415)) {
				Listen(2415);
				// Direct mode, no Bluetooth link: Pilot disabled, so the command is written to the box only
				Assert.Equal("<ok/>", Exchange(sender, "<FrontLeft/>"));
				WaitFor(() => Box.Contains(" ← <FrontLeft/>"));
				// Once the master is active, Pilot is enabled, and the slave sends each command it
				// receives on to port 2414.
				ActivateMaster(2414);
				Assert.Equal("<ok/>", Exchange(sender, "<BackRight/>"));
				WaitFor(() => Box.Contains(" → <BackRight/>"));
				Assert.Equal("<BackRight/>", Receive(target));
			}
		}

		[Fact]
		public void ChoosingAModeClosesTheOtherLink()
		{
			using(new Nxt()) {
				ConnectBluetooth();
				// Choosing relayed mode drops the Bluetooth link, as the button text going back to
				// Connect shows.
				Find<RadioButton>("radioButtonModeRelayed").Checked = true;
				Assert.Equal("Connect", Find<Button>("buttonBluetooth").Text);
				Assert.False(Find<GroupBox>("groupBoxPilot").Enabled);
				Assert.False(Find<GroupBox>("groupBoxBluetooth").Enabled);
				Assert.True(Find<GroupBox>("groupBoxIPmaster").Enabled);
				ActivateMaster(2416);
				Assert.False(Find<GroupBox>("groupBoxIPtransport").Enabled);
				Find<RadioButton>("radioButtonModeDirect").Checked = true;
				Assert.Equal("Activate", Find<Button>("buttonIPmaster").Text);
				Assert.False(Find<GroupBox>("groupBoxPilot").Enabled);
				Assert.False(Find<GroupBox>("groupBoxIPmaster").Enabled);
				Assert.True(Find<GroupBox>("groupBoxBluetooth").Enabled);
				Assert.True(Find<NumericUpDown>("numericUpDownBluetoothPort").Enabled);
				Assert.True(Find<GroupBox>("groupBoxIPtransport").Enabled);
			}
		}

		[Fact]
		public void FailedSendIsWrittenToTheBoxAndTheProgramGoesOn()
		{
			ActivateMaster(2417); // nothing listens there
			// A datagram refused by a closed port is usually reported on a later send, so the
			// second press is the one that shows the SocketException.
			Press("buttonFront");
			Press("buttonFront");
			Assert.Contains("SocketException", Box);
			Press("buttonBack");
			// EndsWith shows that the send after the failure went through and is the last line in
			// the box.
			Assert.EndsWith(" @ 127.0.0.1 → <Back/>" + Environment.NewLine, Box);
		}

		private string Box {
			get { return Find<TextBox>("textBoxMessagesReceived").Text; }
		}

		private T Find<T>(string name) where T : Control
		{
			// Find searches nested controls too. A wrong name throws at [0] instead of returning
			// null.
			return (T)form.Controls.Find(name, true)[0];
		}

		private void ConnectBluetooth()
		{
			Find<NumericUpDown>("numericUpDownBluetoothPort").Value = ComPort;
			Find<Button>("buttonBluetooth").PerformClick();
		}

		private void Listen(int port)
		{
			Find<NumericUpDown>("numericUpDownIPslave").Value = port;
			Find<Button>("buttonIPslave").PerformClick();
		}

		private void ActivateMaster(int port)
		{
			// Checking the relayed radio button first also drops any Bluetooth link, as
			// ChoosingAModeClosesTheOtherLink expects.
			Find<RadioButton>("radioButtonModeRelayed").Checked = true;
			Find<NumericUpDown>("numericUpDownIPMaster").Value = port;
			Find<TextBox>("textBoxIP").Text = "127.0.0.1";
			Find<Button>("buttonIPmaster").PerformClick();
		}

		private void Press(string button)
		{
			Raise("OnMouseDown", button);
		}

		private void Release(string button)
		{
			Raise("OnMouseUp", button);
		}

		private void Raise(string method, string button)
		{
			// OnMouseDown and OnMouseUp are protected on Control, so they are called through
			// reflection. This raises the button's MouseDown or MouseUp handlers, which
			// PerformClick would not do.
			typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
				.Invoke(Find<Button>(button), new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
		}

		private static UdpClient Listener(int port)
		{
			UdpClient listener = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
			// The timeout makes a missing datagram fail the test with an exception instead of
			// hanging it.
			listener.Client.ReceiveTimeout = 5000;
			return listener;
		}

		private static string Receive(UdpClient client)
		{
			IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
			// Receive fills remote with the sender's endpoint. Only the UTF-8 text is returned.
			return Encoding.UTF8.GetString(client.Receive(ref remote));
		}

		private static string Exchange(UdpClient client, string message)
		{
			// The client was built with a host and port, so it is connected, and Send needs no
			// endpoint. The reply comes back on the same socket.
			client.Client.ReceiveTimeout = 5000;
			byte[] bytes = Encoding.UTF8.GetBytes(message);
			client.Send(bytes, bytes.Length);
			return Receive(client);
		}

		// A received datagram reaches the form through Invoke: pump messages while waiting.
		private static void WaitFor(Func<bool> condition)
		{
			Stopwatch waited = Stopwatch.StartNew();
			while(!condition() && waited.ElapsedMilliseconds < 5000) {
				Application.DoEvents();
				Thread.Sleep(10);
			}
			// The condition is asserted once more after the loop, so a 5 second timeout fails the
			// test instead of passing silently.
			Assert.True(condition());
		}

		// The NXT stand-in (stubs/nxt.py), linked as COM14 in the current folder.
		private sealed class Nxt : IDisposable
		{
			private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
			private readonly Process process;

			public Nxt()
			{
				// The -u option turns off output buffering, so each line reaches
				// OutputDataReceived as soon as it is printed.
				ProcessStartInfo start = new ProcessStartInfo("python3", "-u \"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "nxt.py") + "\" " + ComPort);
				start.UseShellExecute = false;
				start.RedirectStandardOutput = true;
				process = Process.Start(start);
				// A null Data marks the end of the stream and is not queued.
				process.OutputDataReceived += (sender, e) => { if(e.Data != null) lines.Add(e.Data); };
				process.BeginOutputReadLine();
				// The constructor waits for the COM file to appear in the current folder, so a
				// connect right after construction finds the port.
				WaitFor(() => File.Exists("COM" + ComPort));
			}

			public string NextLine()
			{
				string line;
				// Lines come out in the order they were printed. Waiting more than 5 seconds fails
				// the test with the message shown.
				Assert.True(lines.TryTake(out line, 5000), "no line from the NXT stand-in");
				return line;
			}

			public void Dispose()
			{
				// kill is given the process id. Waiting for the process to exit means the next
				// test's Nxt can create the link again.
				Process.Start("kill", process.Id.ToString()).WaitForExit();
				process.WaitForExit();
			}
		}
	}
}
