/*
  RW-Mifare_UL
*/
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Threading;
using System.Drawing.Printing;
using System.IO;
using System.Reflection.Emit;

namespace CardTool
{
	/// <summary>
	/// A simple viewer/writer for raw binary memory of a Mifare UL smart card.
	/// </summary>
	public class RWMifUlFrm : System.Windows.Forms.Form
	{

		#region Constants
		/// <summary>
		/// Height of a line in the RichTextBox used for memory display
		/// </summary>
		private const float ciLineHeight = 14.32F;
		#endregion

		#region Private Members
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MenuStrip menu;
		private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem cardToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem readToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem writeToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
		private System.Windows.Forms.StatusStrip status;
		private System.Windows.Forms.ToolStripStatusLabel toolStripLabel;

		private System.Windows.Forms.Timer timerCard;
		private System.Windows.Forms.Panel panelMain;
		private System.Windows.Forms.RichTextBox richTextBoxASCII;
		private System.Windows.Forms.RichTextBox richTextBoxHex;
		private System.Windows.Forms.RichTextBox richTextBoxInfo;
		private System.Windows.Forms.RichTextBox richTextBoxBlock;
		/// <summary>
		/// nb_blocks and sz_blocks set the layout used everywhere: one text line per page and
		/// sz_blocks bytes per line. cardContent therefore holds 44 * 4 = 176 bytes, and page n
		/// starts at byte n * sz_blocks, so page 5 starts at byte 20.
		/// </summary>
		private int nb_blocks = 44;  // block = page in mifare language 
		private int sz_blocks = 4;

		private System.Data.DataTable CardDataTable;
		private System.Data.DataTable CardAsciiTable;

		// Card content
		private byte[] cardContent;

		// control
		private string[] writable;
		/// <summary>
		/// Collects read and write messages for the info box. Read failures and write failures are
		/// appended to it, but a successful write replaces the whole text with its single message.
		/// </summary>
		private string InfoText = "";

		private int CurrentLine = -1;
		/// <summary>
		/// Index of the one text line (page) with unsaved edits, or -1 when there is none. While it
		/// is set, the TextChanged handlers ignore edits on any other line until this one is
		/// written or rolled back.
		/// </summary>
		private int CurrentLineChanged = -1;

		/// <summary>
		/// Gates both TextChanged handlers. It is cleared around every change the code makes to the
		/// boxes itself (loading, rollback, hex/ASCII mirroring). Without that, those changes would
		/// count as user edits and the mirroring would set off the other box's handler.
		/// </summary>
		private bool checkLine = false;
		/// <summary>
		/// Kept only so that its timer can be restarted when this form closes.
		/// </summary>
		private ReaderStatusFrm parentFrm;

		public byte[] BLANK_KEY = new byte[16];

		public byte[] TRANSPORT_KEY = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
		#endregion
		/// <summary>
		/// Thread within which the PC/SC status will be polled so that in the event the smart card
		/// is removed, the program does not block.
		/// </summary>
		private System.Threading.Thread StatusThread;
		/// <summary>
		/// Reader status as last polled
		/// </summary>
		public string StatusStr = "";
		#region Public Members

		/// <summary>
		/// Invoked on the UI thread by the polling worker once StatusStr has been filled in.
		/// </summary>
		public delegate void StatusThreadFinishedDelegate();
		public StatusThreadFinishedDelegate ThStatusDeleg;
		#endregion

		#region Constructor and Initialization

		/// <summary>
		/// Constructor for RWMifUlFrm class taking the reader status form that opened it
		/// </summary>
		/// <param name="parent"></param>
		public RWMifUlFrm(ReaderStatusFrm parent)
		{
			InitializeComponent();
			parentFrm = parent;
			// Sized to 176 bytes so the array exists before the first read. ReadFullCard replaces
			// it with an array of the length it actually fills.
			cardContent = new byte[sz_blocks * nb_blocks];
			// The wheel over any of the four boxes moves focus to the auto-scrolling panel. The
			// boxes are sized to their full content height, so the panel scrolls all four columns
			// together.
			richTextBoxASCII.MouseWheel += new MouseEventHandler(richTextBoxASCII_MouseWheel);
			richTextBoxHex.MouseWheel += new MouseEventHandler(richTextBoxHex_MouseWheel);
			richTextBoxBlock.MouseWheel += new MouseEventHandler(richTextBoxBlock_MouseWheel);
			richTextBoxInfo.MouseWheel += new MouseEventHandler(richTextBoxInfo_MouseWheel);
			ThStatusDeleg = new StatusThreadFinishedDelegate(onStatusDone);

			// Editing permission per page. "red" pages (0-2) are refused by the TextChanged
			// handlers. "orange" pages (3 and 40-43) need confirmation in write(). "green" pages
			// (4-39) are written directly.
			writable = new string[nb_blocks];

			writable[0] = "red"; writable[1] = "red"; writable[2] = "red"; writable[3] = "orange";
			for (int i = 4; i < 40; i++)
				writable[i] = "green";
			for (int i = 40; i < nb_blocks; i++)
				writable[i] = "orange";

			// The channel must be connected before StartReading, because ReadFullCard transmits
			// over it. RWMifUlFrm_FormClosing disconnects it.
			SpringCardPCSC.SCARD.DefaultCardChannel.Connect();

			StartReading();
		}

		/// <summary>
		/// Reads the card and repaints all columns with the edit handlers switched off, so filling
		/// the boxes is not taken for user edits. InfoText is not cleared here, so earlier messages
		/// stay and are shown again.
		/// </summary>
		private void StartReading()
		{
			checkLine = false;
			ReadFullCard();
			FullLoadDataTable();
			checkLine = true;
		}

		void richTextBoxInfo_MouseWheel(object sender, MouseEventArgs e)
		{
			panelMain.Focus();
		}

		void richTextBoxBlock_MouseWheel(object sender, MouseEventArgs e)
		{
			panelMain.Focus();
		}

		void richTextBoxHex_MouseWheel(object sender, MouseEventArgs e)
		{
			panelMain.Focus();
		}

		void richTextBoxASCII_MouseWheel(object sender, MouseEventArgs e)
		{
			panelMain.Focus();
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RWMifUlFrm));
			this.menu = new System.Windows.Forms.MenuStrip();
			this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.cardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.readToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.writeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.status = new System.Windows.Forms.StatusStrip();
			this.toolStripLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.timerCard = new System.Windows.Forms.Timer(this.components);
			this.panelMain = new System.Windows.Forms.Panel();
			this.richTextBoxASCII = new System.Windows.Forms.RichTextBox();
			this.richTextBoxHex = new System.Windows.Forms.RichTextBox();
			this.richTextBoxInfo = new System.Windows.Forms.RichTextBox();
			this.richTextBoxBlock = new System.Windows.Forms.RichTextBox();
			this.menu.SuspendLayout();
			this.status.SuspendLayout();
			this.panelMain.SuspendLayout();
			this.SuspendLayout();
			// 
			// menu
			// 
			this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.fileToolStripMenuItem,
				this.cardToolStripMenuItem,
				this.toolStripMenuItem1});
			this.menu.Location = new System.Drawing.Point(0, 0);
			this.menu.Name = "menu";
			this.menu.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
			this.menu.Size = new System.Drawing.Size(792, 24);
			this.menu.TabIndex = 23;
			this.menu.Text = "menuStrip1";
			// 
			// fileToolStripMenuItem
			// 
			this.fileToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.quitToolStripMenuItem});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new System.Drawing.Size(35, 20);
			this.fileToolStripMenuItem.Text = "File";
			// 
			// quitToolStripMenuItem
			// 
			this.quitToolStripMenuItem.Name = "quitToolStripMenuItem";
			this.quitToolStripMenuItem.Size = new System.Drawing.Size(105, 22);
			this.quitToolStripMenuItem.Text = "Quit";
			this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
			// 
			// cardToolStripMenuItem
			// 
			this.cardToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.readToolStripMenuItem,
				this.writeToolStripMenuItem});
			this.cardToolStripMenuItem.Name = "cardToolStripMenuItem";
			this.cardToolStripMenuItem.Size = new System.Drawing.Size(42, 20);
			this.cardToolStripMenuItem.Text = "Card";
			// 
			// readToolStripMenuItem
			// 
			this.readToolStripMenuItem.Image = global::CardTool.Properties.Resources.play_icon;
			this.readToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.readToolStripMenuItem.Name = "readToolStripMenuItem";
			this.readToolStripMenuItem.Size = new System.Drawing.Size(150, 24);
			this.readToolStripMenuItem.Text = "Read";
			this.readToolStripMenuItem.Click += new System.EventHandler(this.readToolStripMenuItem_Click);
			// 
			// writeToolStripMenuItem
			// 
			this.writeToolStripMenuItem.Image = global::CardTool.Properties.Resources.rec_icon;
			this.writeToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.writeToolStripMenuItem.Name = "writeToolStripMenuItem";
			this.writeToolStripMenuItem.ShortcutKeys = System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S;
			this.writeToolStripMenuItem.Size = new System.Drawing.Size(150, 24);
			this.writeToolStripMenuItem.Text = "Write";
			this.writeToolStripMenuItem.Click += new System.EventHandler(this.writeToolStripMenuItem_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.aboutToolStripMenuItem});
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(24, 20);
			this.toolStripMenuItem1.Text = "?";
			// 
			// aboutToolStripMenuItem
			// 
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new System.Drawing.Size(114, 22);
			this.aboutToolStripMenuItem.Text = "About";
			this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
			// 
			// status
			// 
			this.status.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStripLabel});
			this.status.Location = new System.Drawing.Point(0, 544);
			this.status.Name = "status";
			this.status.Size = new System.Drawing.Size(792, 22);
			this.status.SizingGrip = false;
			this.status.TabIndex = 25;
			this.status.Text = "statusStrip1";
			// 
			// toolStripLabel
			// 
			this.toolStripLabel.Name = "toolStripLabel";
			this.toolStripLabel.Size = new System.Drawing.Size(10, 17);
			this.toolStripLabel.Text = " ";
			// 
			// timerCard
			// 
			this.timerCard.Enabled = true;
			this.timerCard.Tick += new System.EventHandler(this.timerCard_Tick);
			// 
			// panelMain
			// 
			this.panelMain.AutoScroll = true;
			this.panelMain.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.panelMain.Controls.Add(this.richTextBoxASCII);
			this.panelMain.Controls.Add(this.richTextBoxHex);
			this.panelMain.Controls.Add(this.richTextBoxInfo);
			this.panelMain.Controls.Add(this.richTextBoxBlock);
			this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panelMain.Location = new System.Drawing.Point(0, 24);
			this.panelMain.Name = "panelMain";
			this.panelMain.Size = new System.Drawing.Size(792, 520);
			this.panelMain.TabIndex = 26;
			// 
			// richTextBoxASCII
			// 
			this.richTextBoxASCII.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBoxASCII.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.richTextBoxASCII.Location = new System.Drawing.Point(166, 3);
			this.richTextBoxASCII.Name = "richTextBoxASCII";
			this.richTextBoxASCII.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Horizontal;
			this.richTextBoxASCII.Size = new System.Drawing.Size(71, 500);
			this.richTextBoxASCII.TabIndex = 20;
			this.richTextBoxASCII.Text = "";
			this.richTextBoxASCII.WordWrap = false;
			this.richTextBoxASCII.KeyDown += new System.Windows.Forms.KeyEventHandler(this.richTextBoxASCII_KeyDown);
			this.richTextBoxASCII.KeyUp += new System.Windows.Forms.KeyEventHandler(this.richTextBoxASCII_KeyUp);
			this.richTextBoxASCII.TextChanged += new System.EventHandler(this.richTextBoxASCII_TextChanged);
			this.richTextBoxASCII.Click += new System.EventHandler(this.richTextBoxASCII_Click);
			// 
			// richTextBoxHex
			// 
			this.richTextBoxHex.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBoxHex.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.richTextBoxHex.Location = new System.Drawing.Point(60, 3);
			this.richTextBoxHex.Name = "richTextBoxHex";
			this.richTextBoxHex.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Horizontal;
			this.richTextBoxHex.Size = new System.Drawing.Size(100, 500);
			this.richTextBoxHex.TabIndex = 18;
			this.richTextBoxHex.Text = "";
			this.richTextBoxHex.WordWrap = false;
			this.richTextBoxHex.KeyDown += new System.Windows.Forms.KeyEventHandler(this.richTextBoxHex_KeyDown);
			this.richTextBoxHex.KeyUp += new System.Windows.Forms.KeyEventHandler(this.richTextBoxHex_KeyUp);
			this.richTextBoxHex.TextChanged += new System.EventHandler(this.richTextBoxHex_TextChanged);
			this.richTextBoxHex.Click += new System.EventHandler(this.richTextBoxHex_Click);
			// 
			// richTextBoxInfo
			// 
			this.richTextBoxInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBoxInfo.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.richTextBoxInfo.Location = new System.Drawing.Point(243, 3);
			this.richTextBoxInfo.Name = "richTextBoxInfo";
			this.richTextBoxInfo.ReadOnly = true;
			this.richTextBoxInfo.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Horizontal;
			this.richTextBoxInfo.Size = new System.Drawing.Size(376, 500);
			this.richTextBoxInfo.TabIndex = 21;
			this.richTextBoxInfo.Text = "";
			this.richTextBoxInfo.WordWrap = false;
			// 
			// richTextBoxBlock
			// 
			this.richTextBoxBlock.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.richTextBoxBlock.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.richTextBoxBlock.Location = new System.Drawing.Point(24, 3);
			this.richTextBoxBlock.Name = "richTextBoxBlock";
			this.richTextBoxBlock.ReadOnly = true;
			this.richTextBoxBlock.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Horizontal;
			this.richTextBoxBlock.Size = new System.Drawing.Size(30, 500);
			this.richTextBoxBlock.TabIndex = 19;
			this.richTextBoxBlock.Text = "";
			// 
			// RWMifUlFrm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(792, 566);
			this.Controls.Add(this.panelMain);
			this.Controls.Add(this.status);
			this.Controls.Add(this.menu);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.menu;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "RWMifUlFrm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Card Tool - Read/Write Mifare UL";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RWMifUlFrm_FormClosing);
			this.menu.ResumeLayout(false);
			this.menu.PerformLayout();
			this.status.ResumeLayout(false);
			this.status.PerformLayout();
			this.panelMain.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Read/Write
		private void ReadFullCard()
		{
			byte page;

			int position = 0;
			// temp starts zeroed, so any 16-byte chunk whose read fails stays all zeros in
			// cardContent.
			byte[] temp = new byte[cardContent.Length];

			// Each READ BINARY command (class 0xFF, INS 0xB0) asks for 16 bytes starting at the
			// given page. Stepping by four pages covers pages 0 to 43 in 11 commands, 176 bytes in
			// all. The 16 here must stay in step with sz_blocks.
			for (page = 0; page < nb_blocks; page += 4)
			{
				// P2 carries the start page and Le is 16; only a status word of 0x9000 counts as
				// success.
				SpringCardPCSC.RAPDU rapdu = SpringCardPCSC.SCARD.DefaultCardChannel.Transmit(new SpringCardPCSC.CAPDU(0xFF, 0xB0, 0x00, page, 16));

				// If no RAPDU, display error
				if (rapdu == null)
				{
					InfoText += "Failed to read Page " + page.ToString() + " (PC/SC error)\n";
				}
				else
				{
					// Full transaction was performed: check status   
					if (rapdu.SW != 0x9000)
						InfoText += "Failed to read Page " + page.ToString() + " (" + rapdu.SWString + ")\n";
					else
						// Data are in rapdu.data.Bytes array, as the data field has been requested 
						// (Le > 0 in the CAPDU)
						for (int i = 0; i < 16; i++)
							if ((position + i) < cardContent.Length)
								temp[position + i] = rapdu.data.Bytes[i];
				}
				// Advanced even when a read fails, so later chunks still land at their own page
				// offsets.
				position += 16;
			}
			// After 11 steps position is 11 * 16 = 176, the same length as before, so the page
			// offsets used by the rest of the form stay valid.
			cardContent = new byte[position];
			for (int k = 0; k < position; k++)
				cardContent[k] = temp[k];
		}

		private bool WriteBlock(byte page, byte[] block_content)
		{
			// Only four-byte pages are sent; any other length is dropped without a message. The
			// result tells whether the card took the page.
			if (block_content.Length == 4)
			{
				// UPDATE BINARY (class 0xFF, INS 0xD6) with the page number as P2 and the four
				// bytes as data.
				SpringCardPCSC.RAPDU rapdu = SpringCardPCSC.SCARD.DefaultCardChannel.Transmit(new SpringCardPCSC.CAPDU(0xFF, 0xD6, 0x00, page, block_content));

				// If no RAPDU, display error   
				if (rapdu == null)
				{
					InfoText += "Failed to write Page " + page.ToString() + " (PC/SC error)\n";
					return false;
				}

				// Full transaction was performed: check status   
				if (rapdu.SW != 0x9000)
					InfoText += "Failed to write Page " + page.ToString() + " (" + rapdu.SWString + ")\n";
				else
					InfoText = "Page " + page.ToString() + " written\n";
				return rapdu.SW == 0x9000;
			}
			return false;
		}
		#endregion

		#region Utility Methods
		/// <summary>
		/// Writes the single pending line after checking it. With nothing pending it only shows a
		/// message; "orange" pages need confirmation first.
		/// </summary>
		private void write()
		{
			//If nothing has changed, don't bother :-)
			if (CurrentLineChanged == -1)
			{
				MessageBox.Show("Nothing to write");
				return;
			}
			//If block is dangerous, warn user before writing
			if (writable[CurrentLineChanged] == "orange")
			{
				// Any answer other than Cancel goes ahead with the write.
				if (MessageBox.Show("It is not recommended that you write data on this block.\n" +
					"Make sure that you have fully understood card documentation before writing.\n" +
					"Continue anyway?", "Warning", MessageBoxButtons.OKCancel) != DialogResult.Cancel)
					WriteLine(CurrentLineChanged);
				else
				{
					// The page not written shows the card's bytes again.
					RollBackLineHex(richTextBoxHex, CurrentLineChanged);
					RollBackLineAscii(richTextBoxASCII, CurrentLineChanged);
				}
			}
			else
				WriteLine(CurrentLineChanged);

			// This is cleared whether the page was written or the warning was cancelled and the page
			// rolled back.
			CurrentLineChanged = -1;
		}

		/// <summary>
		/// Write line to the card
		/// </summary>
		/// <param name="line"></param>
		public void WriteLine(int line)
		{
			// Parses the pending hex line back into bytes. For example, "01 A2 FF 00" splits on
			// spaces into four tokens, giving {0x01, 0xA2, 0xFF, 0x00}. Only the first sz_blocks
			// tokens are read, so the trailing space left by ASCII mirroring does no harm.
			byte[] newLine = new byte[sz_blocks];
			char[] c = { '\n' };
			// GetLine selects the line in the hex box as a side effect, so the selection moves.
			string[] words = GetLine(richTextBoxHex, line).Split(c);
			string str = words[0];
			char[] c2 = { ' ' };
			string[] sep_words = str.Split(c2);
			for (int j = 0; j < sz_blocks; j++)
			{
				newLine[j] = Convert.ToByte(Int32.Parse(sep_words[j], System.Globalization.NumberStyles.HexNumber));
			}
			// The text line index is the page number, because each line shows exactly one page.
			bool written = WriteBlock((byte)line, newLine);
			// InfoText is appended as it stands. After a success it holds just that one message;
			// after a failure it still holds earlier messages as well.
			richTextBoxInfo.Text += InfoText;
			richTextBoxInfo.Select(richTextBoxInfo.Text.Length, 0);
			richTextBoxInfo.ScrollToCaret();
			CurrentLine = -1;
			//update cardContent array
			for (int k = 0; k < sz_blocks && written; k++)
			{
				// cardContent takes the parsed bytes once the card has taken them, so it tracks
				// the card.
				cardContent[(line * sz_blocks) + k] = newLine[k];
			}
		}

		/// <summary>
		/// Reload the TextBox
		/// </summary>

		public void FullLoadDataTable()
		{
			// Rebuilds the three display columns from cardContent: decimal page numbers, "XX XX XX
			// XX" hex and four ASCII characters per line.
			int i, j;
			int index = 0;
			CardDataTable = new DataTable();
			CardAsciiTable = new DataTable();

			// Makes every box tall enough for all 44 lines, so the boxes themselves never scroll
			// vertically and the panel does the scrolling.
			int rtfHeight = (int)(ciLineHeight * nb_blocks);

			richTextBoxASCII.Size = new Size(richTextBoxASCII.Size.Width, rtfHeight);
			richTextBoxHex.Size = new Size(richTextBoxHex.Size.Width, rtfHeight);
			richTextBoxBlock.Size = new Size(richTextBoxBlock.Size.Width, rtfHeight);
			richTextBoxInfo.Size = new Size(richTextBoxInfo.Size.Width, rtfHeight);

			richTextBoxBlock.Clear();
			richTextBoxASCII.Clear();
			richTextBoxHex.Clear();
			for (i = 0; i < nb_blocks; i++)
			{
				richTextBoxBlock.AppendText(i.ToString());
				for (j = 0; j < sz_blocks; j++)
				{
					// Stops filling a line if cardContent is shorter than nb_blocks * sz_blocks.
					if (index >= cardContent.Length)
						break;

					richTextBoxHex.AppendText(String.Format("{0:X02}", cardContent[index]));

					if (j < sz_blocks - 1)
						richTextBoxHex.AppendText(" ");
					richTextBoxASCII.AppendText(byteToAscii(cardContent[index]));
					index++;
				}

				// No newline follows the last line, so each box has exactly nb_blocks lines. The
				// last-line branch in GetLine and the rollback methods relies on this.
				if (i < nb_blocks - 1)
				{
					richTextBoxBlock.AppendText("\n");
					richTextBoxASCII.AppendText("\n");
					richTextBoxHex.AppendText("\n");
				}
			}
			// Replaces the info box with the accumulated InfoText.
			richTextBoxInfo.Text = InfoText;
			checkLine = true;
			panelMain.Focus();
		}

		private void richTextBoxHex_TextChanged(System.Object sender, System.EventArgs e)
		{
			// The caret is saved before anything else, because the mirroring selects text and must
			// put the caret back where the user was typing.
			int cursorPosition = richTextBoxHex.SelectionStart;
			if (checkLine)
			{
				// Only the first edited line, or further edits on that same line, are checked and
				// mirrored.
				if (CurrentLineChanged == -1 || CurrentLineChanged == richTextBoxHex.GetLineFromCharIndex(richTextBoxHex.SelectionStart))
				{
					CurrentLineChanged = richTextBoxHex.GetLineFromCharIndex(richTextBoxHex.SelectionStart);
					toolStripLabel.Text = "You are modifying line " + CurrentLineChanged.ToString();
					// A "red" page is restored from cardContent at once and nothing is left
					// pending.
					if (writable[richTextBoxHex.GetLineFromCharIndex(richTextBoxHex.SelectionStart)] == "red")
					{
						MessageBox.Show("Data from this line cannot be changed.");
						RollBackLineHex(richTextBoxHex, CurrentLineChanged);
						CurrentLineChanged = -1;
					}
					else
						LineFromHexTbToAsciiTb(CurrentLineChanged, cursorPosition);
				}
			}
		}

		private void checkHex(int cursor)
		{
			richTextBoxHex.Select(cursor, 1);
		}

		private string GetLine(RichTextBox Tb, int Line)
		{
			int start = Tb.GetFirstCharIndexFromLine(Line);
			int length;
			if (Line != nb_blocks - 1)
				length = Tb.GetFirstCharIndexFromLine(Line + 1) - Tb.GetFirstCharIndexFromLine(Line) - 1;
			else
				length = Tb.Text.Length - Tb.GetFirstCharIndexFromLine(Line);
			Tb.Select(start, length);
			return Tb.SelectedText;
		}

		/// <summary>
		/// Puts the card's bytes for Line back into the hex box, in loaded form with no trailing
		/// space. Line positions are taken from richTextBoxHex itself, which is the box every
		/// caller passes.
		/// </summary>
		private void RollBackLineHex(RichTextBox Tb, int Line)
		{
			int start = Tb.GetFirstCharIndexFromLine(Line);
			int length;

			if (Line != nb_blocks - 1)
				length = richTextBoxHex.GetFirstCharIndexFromLine(Line + 1) - richTextBoxHex.GetFirstCharIndexFromLine(Line) - 1;
			else
				length = richTextBoxHex.Text.Length - richTextBoxHex.GetFirstCharIndexFromLine(Line);

			Tb.Select(start, length);
			string contenuHexa = "";
			for (int i = 0; i < sz_blocks; i++)
			{
				contenuHexa += String.Format("{0:X02}", cardContent[(Line * sz_blocks) + i]);
				if (i < sz_blocks - 1)
					contenuHexa = contenuHexa + " ";
			}
			// Cleared so the replacement is not seen as a new edit.
			checkLine = false;
			Tb.SelectedText = contenuHexa;
			checkLine = true;
		}

		/// <summary>
		/// ASCII counterpart of RollBackLineHex. Positions come from richTextBoxASCII, which is
		/// what every caller passes.
		/// </summary>
		private void RollBackLineAscii(RichTextBox Tb, int Line)
		{
			int start = Tb.GetFirstCharIndexFromLine(Line);

			int length;
			if (Line != nb_blocks - 1)
				length = richTextBoxASCII.GetFirstCharIndexFromLine(Line + 1) - richTextBoxASCII.GetFirstCharIndexFromLine(Line) - 1;
			else
				length = richTextBoxASCII.Text.Length - richTextBoxASCII.GetFirstCharIndexFromLine(Line);

			Tb.Select(start, length);
			string contenuASCII = "";
			for (int i = 0; i < sz_blocks; i++)
			{
				contenuASCII += byteToAscii(cardContent[(Line * sz_blocks) + i]);
			}
			checkLine = false;
			Tb.SelectedText = contenuASCII;
			checkLine = true;
		}

		/// <summary>
		/// Create a Line of ASCII From one line of HexTextBox
		/// </summary>
		/// <param name="Line"></param>
		private void LineFromHexTbToAsciiTb(int Line, int cursorPosition)
		{
			string contenuHexa;
			string contenuASCII = "";
			// Reads the edited hex line and rebuilds the matching ASCII line from it.
			contenuHexa = GetLine(richTextBoxHex, Line);
			char[] c = { ' ' };
			// For example, "41 42  44" splits into "41", "42", "", "44", and the ASCII line
			// becomes "AB  D". The empty token shows as two spaces.
			string[] TabOfHexaString = contenuHexa.Split(c);
			for (int i = 0; i < sz_blocks; i++)
			{
				if (TabOfHexaString[i] != "")
					contenuASCII += byteToAscii(Convert.ToByte(Int32.Parse(TabOfHexaString[i], System.Globalization.NumberStyles.HexNumber)));
				else
					contenuASCII += "  ";
			}
			int length;
			if (Line != nb_blocks - 1)
				length = richTextBoxASCII.GetFirstCharIndexFromLine(Line + 1) - richTextBoxASCII.GetFirstCharIndexFromLine(Line) - 1;
			else
				length = richTextBoxASCII.Text.Length - richTextBoxASCII.GetFirstCharIndexFromLine(Line);

			richTextBoxASCII.Select(richTextBoxASCII.GetFirstCharIndexFromLine(Line), length);
			checkLine = false;
			richTextBoxASCII.SelectedText = contenuASCII;
			checkLine = true;
			// GetLine moved the hex selection, so the caret saved by the TextChanged handler is
			// put back.
			richTextBoxHex.DeselectAll();
			richTextBoxHex.SelectionStart = cursorPosition;
		}

		/// <summary>
		/// Create line of HEXA from on line of ASCII 
		/// </summary>
		/// <param name="Line"></param>
		private void LineFromAsciiTbToHexTb(int Line, int cursorPosition)
		{
			string contenuASCII;
			string contenuHexa = "";
			// Both lines are needed: the ASCII line gives the new characters, and the hex line
			// gives the bytes to keep under characters that did not really change.
			contenuASCII = GetLine(richTextBoxASCII, Line);
			// For example, hex "00 41 42 43" with ASCII edited to "ZABC": 'Z' does not match
			// byteToAscii(0x00) = ".", so it becomes 5A, while A, B and C keep 41, 42 and 43,
			// giving "5A 41 42 43 ".
			string[] TabOfHexaString = GetLine(richTextBoxHex, Line).Split(' ');
			for (int i = 0; i < sz_blocks; i++)
			{
				// Every byte gets a trailing space, the last one too, so the rebuilt hex line is
				// one character longer than a loaded one; WriteLine parses only the first four
				// tokens. The cast keeps only the low eight bits of each character. A character
				// that still shows the byte of the hex line, such as the dot of a non-printable
				// byte, keeps that byte.
				byte value = (byte)contenuASCII[i];
				byte old = TabOfHexaString[i] != "" ? Convert.ToByte(Int32.Parse(TabOfHexaString[i], System.Globalization.NumberStyles.HexNumber)) : value;
				if (byteToAscii(old) == contenuASCII[i].ToString())
					value = old;
				contenuHexa += String.Format("{0:X02}", value);
				contenuHexa = contenuHexa + " ";
			}

			int length;
			if (Line != nb_blocks - 1)
				length = richTextBoxHex.GetFirstCharIndexFromLine(Line + 1) - richTextBoxHex.GetFirstCharIndexFromLine(Line) - 1;
			else
				length = richTextBoxHex.Text.Length - richTextBoxHex.GetFirstCharIndexFromLine(Line);
			richTextBoxHex.Select(richTextBoxHex.GetFirstCharIndexFromLine(Line), length);
			checkLine = false;
			richTextBoxHex.SelectedText = contenuHexa;
			checkLine = true;
			richTextBoxASCII.DeselectAll();
			richTextBoxASCII.SelectionStart = cursorPosition;
		}

		private void richTextBoxASCII_TextChanged(System.Object sender, System.EventArgs e)
		{
			// ASCII counterpart of richTextBoxHex_TextChanged. It uses the same
			// single-pending-line rule and the same "red" refusal, then mirrors the line into the
			// hex box.
			int cursorPosition = richTextBoxASCII.SelectionStart;
			if (checkLine)
			{
				if (CurrentLineChanged == -1 || CurrentLineChanged == richTextBoxASCII.GetLineFromCharIndex(richTextBoxASCII.SelectionStart))
				{
					CurrentLineChanged = richTextBoxASCII.GetLineFromCharIndex(richTextBoxASCII.SelectionStart);
					toolStripLabel.Text = "You are modifying line " + CurrentLineChanged.ToString();
					if (writable[richTextBoxASCII.GetLineFromCharIndex(richTextBoxASCII.SelectionStart)] == "red")
					{
						MessageBox.Show("Data from this line cannot be changed.");
						RollBackLineAscii(richTextBoxASCII, CurrentLineChanged);
						CurrentLineChanged = -1;
					}
					else
						LineFromAsciiTbToHexTb(CurrentLineChanged, cursorPosition);
				}
			}
		}

		private void richTextBoxHex_Click(object sender, System.EventArgs e)
		{
			// A click that lands on a space or at a line end is moved onto the hex digit before
			// it.
			skipSpacesBack(richTextBoxHex, false);
		}

		/// <summary>
		/// Selects the character at the caret. If that is the newline, or a space when spaces are
		/// not allowed, it selects the character one place back instead. For example, in "01 02"
		/// with the caret at index 2 (the space), index 1 ('1') ends up selected. It steps back
		/// only once.
		/// </summary>
		private void skipSpacesBack(RichTextBox Tb, bool spaceAllowed)
		{
			int selectionStart = Tb.SelectionStart;
			SelectOneChar(Tb);
			if (Tb.SelectedText == Convert.ToChar(10).ToString())
				Tb.Select(selectionStart - 1, 1);
			if (!spaceAllowed && Tb.SelectedText == " ")
				Tb.Select(selectionStart - 1, 1);
		}

		/// <summary>
		/// Same as skipSpacesBack, but steps one place forward over a newline or a disallowed
		/// space.
		/// </summary>
		private void skipSpacesFw(RichTextBox Tb, bool spaceAllowed)
		{
			int selectionStart = Tb.SelectionStart;
			SelectOneChar(Tb);
			if (Tb.SelectedText == Convert.ToChar(10).ToString())
				Tb.Select(selectionStart + 1, 1);
			if (!spaceAllowed && Tb.SelectedText == " ")
				Tb.Select(selectionStart + 1, 1);
		}

		private void richTextBoxHex_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int cursorPosition = richTextBoxHex.SelectionStart;
			// Left is moved by hand so the caret can skip back over spaces. At index 0 this branch
			// is skipped and the key falls into the filter below, which suppresses it.
			if (e.KeyCode == Keys.Left && cursorPosition > 0)
			{
				richTextBoxHex.SelectionStart = cursorPosition - 1;
				skipSpacesBack(richTextBoxHex, false);
			}
			else
				if ((e.KeyCode != Keys.Right) && (e.KeyCode != Keys.Up) && (e.KeyCode != Keys.Down) &&
					(e.KeyCode != Keys.A) && (e.KeyCode != Keys.B) && (e.KeyCode != Keys.C) && (e.KeyCode != Keys.D) &&
					(e.KeyCode != Keys.E) && (e.KeyCode != Keys.F) && (e.KeyCode != Keys.D0) && (e.KeyCode != Keys.D1) &&
					(e.KeyCode != Keys.D2) && (e.KeyCode != Keys.D3) && (e.KeyCode != Keys.D4) && (e.KeyCode != Keys.D5) &&
					(e.KeyCode != Keys.D6) && (e.KeyCode != Keys.D7) && (e.KeyCode != Keys.D8) && (e.KeyCode != Keys.D9) &&
					(e.KeyCode != Keys.NumPad0) && (e.KeyCode != Keys.NumPad1) && (e.KeyCode != Keys.NumPad2) && (e.KeyCode != Keys.NumPad3) &&
					(e.KeyCode != Keys.NumPad4) && (e.KeyCode != Keys.NumPad5) && (e.KeyCode != Keys.NumPad6) && (e.KeyCode != Keys.NumPad7) &&
					(e.KeyCode != Keys.NumPad8) && (e.KeyCode != Keys.NumPad9))
					e.SuppressKeyPress = true;
		}

		private void richTextBoxHex_KeyUp(System.Object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// At the very start there is no character to step back over.
			if (((e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Up)) && richTextBoxHex.SelectionStart > 0)
				richTextBoxHex.SelectionStart -= 1;

			// After any key the caret is moved off a space or newline onto the next digit.
			skipSpacesFw(richTextBoxHex, false);

			int cursorMemory = richTextBoxHex.SelectionStart;
			// When the caret has left a line with unsaved edits, the user must either write that
			// line or have it rolled back in both boxes.
			if (checkLine)
				if (CurrentLineChanged != -1)
					if (CurrentLineChanged != richTextBoxHex.GetLineFromCharIndex(richTextBoxHex.SelectionStart))
					{
						string strMessage = "You haven't recorded line " + CurrentLineChanged.ToString() + "\nWould you like to write it to card ?";
						if (MessageBox.Show(strMessage, "Record", MessageBoxButtons.YesNo) == DialogResult.No)
						{
							RollBackLineHex(richTextBoxHex, CurrentLineChanged);
							RollBackLineAscii(richTextBoxASCII, CurrentLineChanged);
						}
						else
							write();
						// Cleared here as well because the rollback path does not go through
						// write().
						CurrentLineChanged = -1;
						// The rollback or write moved the selection, so the caret is put back
						// where the key left it.
						richTextBoxHex.SelectionStart = cursorMemory;
						SelectOneChar(richTextBoxHex);
					}
		}

		private void richTextBoxASCII_Click(object sender, System.EventArgs e)
		{
			// Spaces are allowed here because a space is a real printable byte (0x20) in the ASCII
			// column.
			skipSpacesBack(richTextBoxASCII, true);
		}

		private void SelectOneChar(RichTextBox Tb)
		{
			// At the end of the text there is no character after the caret, so the last one is
			// selected instead.
			int cursorMemory = Tb.SelectionStart;
			if (cursorMemory == Tb.Text.Length)
				cursorMemory--;
			Tb.DeselectAll();
			Tb.Select(cursorMemory, 1);
		}

		private void richTextBoxASCII_KeyUp(System.Object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Same caret handling and pending-line prompt as richTextBoxHex_KeyUp, applied from
			// the ASCII box.
			if (((e.KeyCode == Keys.Down) || (e.KeyCode == Keys.Up)) && richTextBoxASCII.SelectionStart > 0)
				richTextBoxASCII.SelectionStart -= 1;
			skipSpacesFw(richTextBoxASCII, true);

			int cursorMemory = richTextBoxASCII.SelectionStart;
			if (checkLine)
				if (CurrentLineChanged != -1)
					if (CurrentLineChanged != richTextBoxASCII.GetLineFromCharIndex(richTextBoxASCII.SelectionStart))
					{

						string strMessage = "You haven't recorded line " + CurrentLineChanged.ToString() + "\nWould you like to write it to card ?";
						if (MessageBox.Show(strMessage, "Record", MessageBoxButtons.YesNo) == DialogResult.No)
						{
							RollBackLineHex(richTextBoxHex, CurrentLineChanged);
							RollBackLineAscii(richTextBoxASCII, CurrentLineChanged);
						}
						else
							write();
						CurrentLineChanged = -1;
						richTextBoxASCII.SelectionStart = cursorMemory;
						SelectOneChar(richTextBoxASCII);
					}
		}

		private void richTextBoxASCII_KeyDown(System.Object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int cursorPosition = richTextBoxASCII.SelectionStart;
			// With Backspace and Delete suppressed, characters cannot be removed from the line
			// with those keys.
			if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
				e.SuppressKeyPress = true;
			if (e.KeyCode == Keys.Left && cursorPosition > 0)
			{
				richTextBoxASCII.SelectionStart = cursorPosition - 1;
				skipSpacesBack(richTextBoxASCII, true);
			}
		}

		private byte[] createByteArrayFromStr(string StrIn)
		{
			// Drops "0x" prefixes and all spaces, then cuts the rest into two-character tokens.
			// For example, "0x01 0xA2" becomes "01A2", then "01 A2 ", and finally {0x01, 0xA2}.
			string strInTemp = StrIn.Replace("0x", "").Replace(" ", "");  // enleve les 0x et les espaces
			if (!strInTemp.Contains(" "))  // ajoute des spaces si il n'y en a pas
			{
				string strAdd = "";
				for (int i = 0; i < strInTemp.Length; i += 2)
					strAdd = strAdd + strInTemp.Substring(i, 2) + " ";
				strInTemp = strAdd;
			}

			char[] c = { ' ' };
			string strtmp = strInTemp;
			// The trailing space added by the loop above is removed, so Split does not produce an
			// empty last token.
			if (strInTemp.EndsWith(" "))
				strtmp = strInTemp.Substring(0, strInTemp.Length - 1);
			string[] listOfBytesStr = strtmp.Split(c);
			byte[] retVal = new byte[listOfBytesStr.Length];
			for (int i = 0; i < listOfBytesStr.Length; i++)
				retVal[i] = Convert.ToByte(Int32.Parse(listOfBytesStr[i], System.Globalization.NumberStyles.HexNumber));
			return retVal;
		}

		private string createStrFromByteArray(byte[] byteArray)
		{
			// Joins bytes as two-digit hex separated by single spaces, with no trailing space. For
			// example, {0x01, 0xA2} gives "01 A2", and an empty array gives "".
			string strTemp = "";
			if (byteArray.Length > 0)
			{
				for (int i = 0; i < byteArray.Length - 1; i++)
				{
					strTemp += String.Format("{0:X02}", byteArray[i]) + " ";
				}
				strTemp += String.Format("{0:X02}", byteArray[byteArray.Length - 1]);
			}
			return strTemp;
		}

		private byte[] createByteArrayFromAsciiStr(string StrIn)
		{
			// Each character becomes its low eight bits, so one byte per character.
			byte[] byteArray = new byte[StrIn.Length];
			for (int i = 0; i < StrIn.Length; i++)
			{
				byteArray[i] = (byte)StrIn[i];
			}
			return byteArray;
		}

		private string createAsciiStrFromByteArray(byte[] byteArray)
		{
			// Maps each byte through byteToAscii. For example, {0x41, 0x00} gives "A.".
			string strTemp = "";

			if (byteArray.Length > 0)
			{
				for (int i = 0; i < byteArray.Length; i++)
				{
					strTemp += byteToAscii(byteArray[i]);
				}
			}
			return strTemp;
		}
		#endregion

		#region converters
		/// <summary>
		/// Convert a byte to an ASCII character.
		/// </summary>
		/// <param name="value">byte to be converted</param>
		/// <returns>ASCII character </returns>
		public string byteToAscii(byte value)
		{
			// Bytes 0x20 to 0x7F show as themselves, for example 0x41 as "A"; all others show as
			// ".", as does 0x2E itself. Converting an ASCII line back to hex keeps the byte under
			// each unchanged character, so a "." typed over a printable byte becomes 0x2E.
			if (value < 0x20 || value > 0x7f)
				return ".";
			else
				return Convert.ToChar(value).ToString();
		}
		/// <summary>
		/// Converts a byte to it's corresponding ASCII character if byte is in the range[0x20, 0x7f].  Otherwise converts the byte to it's 
		/// two digit hex string.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public string byteToString(byte value)
		{
			// Output width varies: 0x41 gives "A" but 0x0A gives "0A".
			if (value < 0x20 || value > 0x7f)
				return string.Format("{0:X02}", value);
			else
				return Convert.ToChar(value).ToString();
		}
		/// <summary>
		/// Converts a byte to it's corresponding two digit hex string.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public string byteToStringHex(byte value)
		{
			// For example, 0x0A gives "0x0A".
			return "0x" + string.Format("{0:X02}", value);
		}
		#endregion

		#region Event Handling Methods
		/// <summary>
		/// Display the About RW-Mifare_UL dialog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void aboutToolStripMenuItem_Click(object sender, System.EventArgs e)
		{
			// Shown modeless, so this form stays usable while the box is open.
			AboutBoxFrm about = new AboutBoxFrm();
			about.Show();
		}

		/// <summary>
		/// Calls StartReading() when the Card --> Read menu item is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void readToolStripMenuItem_Click(object sender, EventArgs e)
		{
			StartReading();
		}

		/// <summary>
		/// Closes RW-Mifare_UL when the File-->Quit menu item is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void quitToolStripMenuItem_Click(object sender, EventArgs e)
		{
			// Close raises FormClosing, which disconnects the card channel and restarts the
			// parent's timer.
			Close();
			base.Dispose();
		}

		/// <summary>
		/// Calls write() when the Card-->Write menu item is clicked.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void writeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			write();
		}
		#endregion

		#region Timer Logic

		/// <summary>
		/// Polls the PC/SC status of the reader in a thread independent of the UI thread.
		/// </summary>
		public void ThStatusProc()
		{
			// Runs on a worker thread, so the reader query cannot block the UI. Only the text
			// before the first comma is kept for onStatusDone to test.
			StatusStr = SpringCardPCSC.SCARD.DefaultReader.StatusAsString;

			if (StatusStr.Contains(","))
				StatusStr = StatusStr.Remove(StatusStr.IndexOf(','));

			try
			{
				// Invoke runs onStatusDone on the UI thread and waits for it. Any exception here,
				// for example once the form's handle is gone, is dropped so the worker just ends.
				this.Invoke(ThStatusDeleg);
			}
			catch (Exception)
			{ }
		}
		/// <summary>
		/// Start "StatusThread" when "timerCard" Ticks. "statusStrip" is updated when "StatusThread" completes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void timerCard_Tick(object sender, EventArgs e)
		{
			// With no Interval set, the timer uses its default of 100 ms, so a fresh polling
			// thread starts on every tick.
			StatusThread = new System.Threading.Thread(new System.Threading.ThreadStart(ThStatusProc));
			StatusThread.Start();
		}



		/// <summary>
		/// Handle UI updates that must be performed once the card status has been determined.
		/// This is a separate method because .NET requires that UI object updates happen
		/// within the same thread that the UI was created within...this is the UI thread!
		/// </summary>
		public void onStatusDone()
		{
			String str;

			str = StatusStr;

			// An empty status or one containing "EMPTY" is treated as the card having left the
			// reader.
			if (str == "")
			{
				CardRemoved();
			}
			if (str.Contains("EMPTY"))
			{
				CardRemoved();
			}
		}
		/// <summary>
		/// Action to be performed when the card is removed
		/// </summary>
		public void CardRemoved()
		{
			// The timer is stopped before the modal message. Ticks still arrive while a message
			// box is open, so without this each poll would report the removal again.
			timerCard.Enabled = false;
			MessageBox.Show("Card has been removed.\nRead/Write operations disabled.");
			// Both editable columns become read-only so nothing more can be typed after the card
			// is gone.
			richTextBoxHex.ReadOnly = true;
			richTextBoxASCII.ReadOnly = true;
			toolStripLabel.Text = "CARD HAS BEEN REMOVED. READ/WRITE OPERATIONS DISABLED.";
		}

		private void RWMifUlFrm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Releases the channel opened in the constructor and hands status polling back to the
			// parent form.
			SpringCardPCSC.SCARD.DefaultCardChannel.Disconnect();
			parentFrm.Restart_Timer();
		}
		#endregion


	}

}
