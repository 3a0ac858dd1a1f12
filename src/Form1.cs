/*
 * Every minute, a timer builds a byte buffer holding the current date and time and writes it to a
 * file, replacing the previous file. setTime fills TimeToSend, and MakeFrame wraps it with command
 * 0xA5 into a 20-byte record using set_value's hex digits. The tick handler then appends CRLF and
 * the FTP table. The path comes from the first command-line argument, or from a built-in default.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace GeneratoreAutomanticoDataOra {
	/// <summary>
	/// Descrizione di riepilogo per Form1.
	/// </summary>
	public class Form1 : System.Windows.Forms.Form {
		private System.Windows.Forms.Timer timerMinuti;
		private string path;
		/// <summary>
		/// setTime fills these seven fields and the tick handler reads them; the same array is
		/// reused on every tick.
		/// </summary>
		byte[] TimeToSend = new byte[7];
		private System.Windows.Forms.Label labelPath;
		private System.Windows.Forms.Label labelLastUpdate;

		byte[] SMS = { 0x02, 0x44, 0x39, 0x30, 0x31, 0x30, 0x31, 0x33, 0x33, 0x33, 0x33, 0x33, 0x31, 0x33, 0x37, 0x33, 0x30, 0x33, 0x30, 0x33, 0x32, 0x33, 0x31, 0x33, 0x30, 0x33, 0x32, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x30, 0x44, 0x38, 0x03 };
		byte[] FTP = { 0x02, 0x42, 0x36, 0x33, 0x32, 0x33, 0x31, 0x33, 0x32, 0x32, 0x45, 0x33, 0x32, 0x33, 0x33, 0x33, 0x37, 0x32, 0x45, 0x33, 0x31, 0x33, 0x38, 0x32, 0x45, 0x33, 0x36, 0x30, 0x30, 0x41, 0x30, 0x03, 0x0D, 0x0A, 0x02, 0x42, 0x34, 0x32, 0x34, 0x36, 0x33, 0x36, 0x44, 0x37, 0x30, 0x37, 0x34, 0x36, 0x33, 0x33, 0x32, 0x33, 0x30, 0x33, 0x32, 0x33, 0x32, 0x32, 0x33, 0x30, 0x30, 0x44, 0x38, 0x03, 0x0D, 0x0A, 0x02, 0x42, 0x32, 0x36, 0x36, 0x37, 0x34, 0x37, 0x30, 0x37, 0x35, 0x37, 0x33, 0x36, 0x35, 0x37, 0x32, 0x30, 0x30, 0x43, 0x31, 0x03 };
		
		private System.ComponentModel.IContainer components = null;

		public Form1(string[] args) {
			//
			// Necessaria per la gestione finestre di Windows Form
			//
			InitializeComponent();
			
			// With no arguments, args[0] throws IndexOutOfRangeException, which selects the
			// default path.
			try {
				path = args[0];
			}
			catch {
				path = @"d:\ftp\RTCUpdate\RTCUpdate.txt";
			}
			labelPath.Text = "Path: "+ path;

		}

		private void timerMinuti_Tick(object sender, EventArgs e) {
			// For seven data bytes, MakeFrame writes 20 bytes: STX, two command digits, 14 data
			// digits, two checksum digits and ETX. That leaves indexes 20 and 21 for CRLF, and the
			// FTP table starts at 22.
			byte[] tmpBuff = new byte[22 + FTP.Length];

			setTime(System.DateTime.Now);
			//Update Last Update Label
			labelLastUpdate.Text = "Last Update: " + System.DateTime.Now.ToShortDateString() + "  " + System.DateTime.Now.ToShortTimeString();

			//Invio la data e l'ora
			MakeFrame(TimeToSend, ref tmpBuff, 0xA5);
			tmpBuff[20] = 0x0D;
			tmpBuff[21] = 0x0A;
		
			//Invio la configurazione del FTP (Manda anche la config RTC)
			for (int i = 22; i < (FTP.Length + 22); i++)
				tmpBuff[i] = FTP[i - 22];
			//File Creation
			try {
				// The file is rebuilt every minute; any error while deleting or writing shows a
				// message box, and the next tick tries again.
				if (File.Exists(path))
					File.Delete(path);
				
				using(FileStream fw = File.Create(path)) {
					fw.Write(tmpBuff, 0, tmpBuff.Length);
				}
			}
			catch {
				MessageBox.Show("Errore durante la creazione del file! Verificare il percorso.");
			}
		}
		
		/// <summary>
		/// Writes STX, then the command and each data byte as two hex digits, then the XOR checksum
		/// of the command and data as two hex digits, then ETX. The caller's buffer must hold
		/// 2*dataTx.Length + 6 bytes.
		/// </summary>
		private void MakeFrame(byte[] dataTx, ref byte[] stream, byte cmd) {

			byte i;
			byte bcc = cmd;
			byte[] tmp =  new byte[2];

			byte ptrtx = 0;
			
				
			stream[ptrtx++] = 0x02;
					
			set_value(cmd, ref tmp);
			stream[ptrtx++] = tmp[0];
			stream[ptrtx++] = tmp[1];

			for (i=0;i<dataTx.Length;++i) 	{
				// The checksum XORs the command byte and the data bytes.
				bcc ^= dataTx[i];
				set_value(dataTx[i], ref tmp);
				stream[ptrtx++] = tmp[0];
				stream[ptrtx++] = tmp[1];
			}
			
			set_value(bcc, ref tmp);
			
			stream[ptrtx++] = tmp[0];
			stream[ptrtx++] = tmp[1];
			stream[ptrtx] =  0x03;
		} 

		/// <summary>
		/// Turns a byte into two uppercase ASCII hex digits, high nibble first: 0xA5 gives 10+55=65
		/// ('A') and 5+48=53 ('5').
		/// </summary>
		private void set_value(byte ch, ref byte[] buffer) {
			byte tmpc;
			tmpc = (byte)(ch >> 0x04);
			if (tmpc <= 9)    //carico il primo carattere
				buffer[0] = (byte)(tmpc + 48);
			else
				buffer[0] = (byte)(tmpc + 55);
			
			tmpc = (byte)(ch & 0x0f);
			if (tmpc <= 9)   //carico il secondo carattere
				buffer[1] = (byte)(tmpc + 48);
			else
				buffer[1] = (byte)(tmpc + 55);
		}

		private void setTime(DateTime dateTime) {
			TimeToSend[0] = (byte)dateTime.Day;
			TimeToSend[1] = (byte)dateTime.Month;
			// Keeps the last two decimal digits of the year, so 2024 becomes 24.
			TimeToSend[2] = System.Convert.ToByte(dateTime.Year.ToString().Substring(2));
			TimeToSend[3] = 0x01;
			TimeToSend[4] = (byte)dateTime.Hour;
			TimeToSend[5] = (byte)dateTime.Minute;
			TimeToSend[6] = (byte)dateTime.Second;

		}


		/// <summary>
		/// Pulire le risorse in uso.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Codice generato da Progettazione Windows Form
		/// <summary>
		/// Metodo necessario per il supporto della finestra di progettazione. Non modificare
		/// il contenuto del metodo con l'editor di codice.
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			this.timerMinuti = new System.Windows.Forms.Timer(this.components);
			this.labelPath = new System.Windows.Forms.Label();
			this.labelLastUpdate = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// timerMinuti
			// 
			this.timerMinuti.Enabled = true;
			this.timerMinuti.Interval = 60000;
			this.timerMinuti.Tick += new System.EventHandler(this.timerMinuti_Tick);
			// 
			// labelPath
			// 
			this.labelPath.AutoSize = true;
			this.labelPath.Location = new System.Drawing.Point(12, 19);
			this.labelPath.Name = "labelPath";
			this.labelPath.Size = new System.Drawing.Size(32, 13);
			this.labelPath.TabIndex = 0;
			this.labelPath.Text = "Path:";
			// 
			// labelLastUpdate
			// 
			this.labelLastUpdate.AutoSize = true;
			this.labelLastUpdate.Location = new System.Drawing.Point(12, 42);
			this.labelLastUpdate.Name = "labelLastUpdate";
			this.labelLastUpdate.Size = new System.Drawing.Size(68, 13);
			this.labelLastUpdate.TabIndex = 1;
			this.labelLastUpdate.Text = "Last Update:";
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(292, 64);
			this.Controls.Add(this.labelLastUpdate);
			this.Controls.Add(this.labelPath);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = "Form1";
			this.Text = "GeneratoreAutomaticoDataOra";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

	}
}
