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
	}
}
