/*
 * Starts the application, running Form1 with the command-line arguments.
 */
using System;
using System.Windows.Forms;

namespace GeneratoreAutomanticoDataOra {
	public static class Program {
		[STAThread]
		public static void Main(string[] args) {
			Application.Run(new Form1(args));
		}
	}
}
