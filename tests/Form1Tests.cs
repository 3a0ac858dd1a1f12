/*
 * Tests Form1 by calling its private timer handler and reading its private FTP bytes through
 * reflection. The form shows the path given as its first argument, or a fixed default when there
 * is none. Each tick replaces the target file with a 22-character time frame followed by the FTP
 * bytes. When the folder is missing, a tick shows one message and writes no file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace GeneratoreAutomanticoDataOra {
	public class Form1Tests {
		[Fact]
		public void StartShowsGivenPathElseDefault() {
			using (Form1 form = new Form1(new string[] { "/tmp/RTCUpdate.txt" })) {
				Assert.Equal("Path: /tmp/RTCUpdate.txt", form.Controls["labelPath"].Text);
			}
			using (Form1 form = new Form1(new string[0])) {
				Assert.Equal(@"Path: d:\ftp\RTCUpdate\RTCUpdate.txt", form.Controls["labelPath"].Text);
			}
		}

		[Fact]
		public void TickReplacesFileWithTimeFrameAndFtpFrames() {
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
			// The file already holds 500 bytes, so the length check below fails if the tick
			// appends instead of replacing.
			File.WriteAllBytes(path, new byte[500]);
			using (Form1 form = new Form1(new string[] { path })) {
				DateTime before = DateTime.Now;
				Tick(form);
				DateTime after = DateTime.Now;
				byte[] ftp = (byte[])typeof(Form1).GetField("FTP", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
				byte[] written = File.ReadAllBytes(path);
				File.Delete(path);

				List<string> frames = new List<string>();
				// The tick may cross a second boundary, so a frame for any whole second between
				// before and after is accepted.
				for (DateTime t = before.AddTicks(-(before.Ticks % TimeSpan.TicksPerSecond)); t <= after; t = t.AddSeconds(1))
					frames.Add(TimeFrame(t));
				Assert.Equal(22 + ftp.Length, written.Length);
				Assert.Contains(Encoding.ASCII.GetString(written, 0, 22), frames);
				Assert.Equal(ftp, written.Skip(22).ToArray());
				Assert.StartsWith("Last Update: " + after.ToShortDateString(), form.Controls["labelLastUpdate"].Text);
			}
		}

		[Fact]
		public void TickInMissingFolderShowsOneMessageAndWritesNothing() {
			string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "RTCUpdate.txt");
			int boxes = 0;
			using (Form1 form = new Form1(new string[] { path }))
			using (Timer closer = new Timer()) {
				closer.Interval = 300;
				closer.Tick += delegate {
					foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
						if (!(open is Form1)) {
							open.Close();
							boxes++;
						}
				};
				closer.Start();
				Tick(form);
			}
			Assert.Equal(1, boxes);
			Assert.False(File.Exists(path));
		}

		static void Tick(Form1 form) {
			typeof(Form1).GetMethod("timerMinuti_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
		}

		// STX, "A5", the seven data bytes and the BCC over the command and data bytes as hex, ETX, CR LF.
		static string TimeFrame(DateTime t) {
			// The frame is 1 + 2 + 14 + 2 + 1 + 2 = 22 characters, which is the prefix length
			// checked above.
			byte[] data = { (byte)t.Day, (byte)t.Month, (byte)(t.Year % 100), 0x01, (byte)t.Hour, (byte)t.Minute, (byte)t.Second };
			byte bcc = 0xA5;
			string hex = "A5";
			foreach (byte b in data) {
				bcc ^= b;
				hex += b.ToString("X2");
			}
			return "\x02" + hex + bcc.ToString("X2") + "\x03\r\n";
		}
	}
}
