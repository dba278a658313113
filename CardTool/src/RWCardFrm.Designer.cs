namespace CardTool
{
    partial class RWCardFrm
    {
        private System.ComponentModel.IContainer components = null;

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
            System.Windows.Forms.DataGridViewCellStyle asciiRowsStyle = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(RWCardFrm));
            this.cardContentDg = new System.Windows.Forms.DataGridView();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.NbBlocksTb = new System.Windows.Forms.TextBox();
            this.SizeBlocksTb = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cardTypeTb = new System.Windows.Forms.TextBox();
            this.CardAsciiDg = new System.Windows.Forms.DataGridView();
            this.butRead = new System.Windows.Forms.Button();
            this.label4 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.ApduSentTb = new System.Windows.Forms.TextBox();
            this.ApduRecvTb = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.butPause = new System.Windows.Forms.Button();
            this.ButStart = new System.Windows.Forms.Button();
            this.SetKeysBut = new System.Windows.Forms.Button();
            this.richTextBoxHex = new System.Windows.Forms.RichTextBox();
            this.richTextBoxBlock = new System.Windows.Forms.RichTextBox();
            this.richTextBoxASCII = new System.Windows.Forms.RichTextBox();
            this.timerCard = new System.Windows.Forms.Timer(this.components);
            this.richTextBoxInfo = new System.Windows.Forms.RichTextBox();
            this.menu = new System.Windows.Forms.MenuStrip();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.quitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.cardToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.readToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.pauseToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.writeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.setKeysToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.status = new System.Windows.Forms.StatusStrip();
            this.toolStripLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.panelMain = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.cardContentDg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CardAsciiDg)).BeginInit();
            this.menu.SuspendLayout();
            this.status.SuspendLayout();
            this.panelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // cardContentDg
            // 
            this.cardContentDg.AllowUserToAddRows = false;
            this.cardContentDg.AllowUserToDeleteRows = false;
            this.cardContentDg.AllowUserToResizeColumns = false;
            this.cardContentDg.AllowUserToResizeRows = false;
            this.cardContentDg.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.cardContentDg.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.cardContentDg.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.cardContentDg.Location = new System.Drawing.Point(287, 97);
            this.cardContentDg.Name = "cardContentDg";
            this.cardContentDg.RowHeadersVisible = false;
            this.cardContentDg.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.cardContentDg.Size = new System.Drawing.Size(240, 432);
            this.cardContentDg.TabIndex = 0;
            this.cardContentDg.Visible = false;
            this.cardContentDg.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.cardContentDg_CellBeginEdit);
            this.cardContentDg.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.cardContentDg_CellEndEdit);
            // 
            // textBox1
            // 
            this.textBox1.Enabled = false;
            this.textBox1.ForeColor = System.Drawing.SystemColors.WindowText;
            this.textBox1.Location = new System.Drawing.Point(97, 59);
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(681, 20);
            this.textBox1.TabIndex = 1;
            this.textBox1.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(11, 13);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Number of blocks :";
            this.label1.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(11, 36);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(90, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Block size (byte) :";
            this.label2.Visible = false;
            // 
            // NbBlocksTb
            // 
            this.NbBlocksTb.Location = new System.Drawing.Point(113, 10);
            this.NbBlocksTb.Name = "NbBlocksTb";
            this.NbBlocksTb.ReadOnly = true;
            this.NbBlocksTb.Size = new System.Drawing.Size(47, 20);
            this.NbBlocksTb.TabIndex = 4;
            this.NbBlocksTb.Visible = false;
            // 
            // SizeBlocksTb
            // 
            this.SizeBlocksTb.Location = new System.Drawing.Point(113, 33);
            this.SizeBlocksTb.Name = "SizeBlocksTb";
            this.SizeBlocksTb.ReadOnly = true;
            this.SizeBlocksTb.Size = new System.Drawing.Size(47, 20);
            this.SizeBlocksTb.TabIndex = 5;
            this.SizeBlocksTb.Visible = false;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(11, 59);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(62, 13);
            this.label3.TabIndex = 6;
            this.label3.Text = "Card Type :";
            this.label3.Visible = false;
            // 
            // cardTypeTb
            // 
            this.cardTypeTb.Location = new System.Drawing.Point(113, 56);
            this.cardTypeTb.Name = "cardTypeTb";
            this.cardTypeTb.ReadOnly = true;
            this.cardTypeTb.Size = new System.Drawing.Size(249, 20);
            this.cardTypeTb.TabIndex = 7;
            this.cardTypeTb.Visible = false;
            // 
            // CardAsciiDg
            // 
            this.CardAsciiDg.AllowUserToAddRows = false;
            this.CardAsciiDg.AllowUserToDeleteRows = false;
            this.CardAsciiDg.AllowUserToResizeColumns = false;
            this.CardAsciiDg.AllowUserToResizeRows = false;
            this.CardAsciiDg.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.CardAsciiDg.BackgroundColor = System.Drawing.SystemColors.ControlLightLight;
            this.CardAsciiDg.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.CardAsciiDg.Location = new System.Drawing.Point(40, 97);
            this.CardAsciiDg.Name = "CardAsciiDg";
            this.CardAsciiDg.ReadOnly = true;
            this.CardAsciiDg.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.CardAsciiDg.RowHeadersVisible = false;
            asciiRowsStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.CardAsciiDg.RowsDefaultCellStyle = asciiRowsStyle;
            this.CardAsciiDg.ScrollBars = System.Windows.Forms.ScrollBars.None;
            this.CardAsciiDg.Size = new System.Drawing.Size(226, 432);
            this.CardAsciiDg.TabIndex = 8;
            this.CardAsciiDg.Visible = false;
            // 
            // butRead
            // 
            this.butRead.Location = new System.Drawing.Point(420, 66);
            this.butRead.Name = "butRead";
            this.butRead.Size = new System.Drawing.Size(107, 23);
            this.butRead.TabIndex = 10;
            this.butRead.Text = "Start Reading";
            this.butRead.UseVisualStyleBackColor = true;
            this.butRead.Visible = false;
            this.butRead.Click += new System.EventHandler(this.butRead_Click);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(250, 13);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(86, 13);
            this.label4.TabIndex = 11;
            this.label4.Text = "Last Apdu Sent :";
            this.label4.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(231, 33);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(105, 13);
            this.label5.TabIndex = 12;
            this.label5.Text = "Last Apdu received :";
            this.label5.Visible = false;
            // 
            // ApduSentTb
            // 
            this.ApduSentTb.Enabled = false;
            this.ApduSentTb.Location = new System.Drawing.Point(342, 10);
            this.ApduSentTb.Name = "ApduSentTb";
            this.ApduSentTb.ReadOnly = true;
            this.ApduSentTb.Size = new System.Drawing.Size(436, 20);
            this.ApduSentTb.TabIndex = 13;
            this.ApduSentTb.Visible = false;
            // 
            // ApduRecvTb
            // 
            this.ApduRecvTb.Enabled = false;
            this.ApduRecvTb.Location = new System.Drawing.Point(342, 33);
            this.ApduRecvTb.Name = "ApduRecvTb";
            this.ApduRecvTb.ReadOnly = true;
            this.ApduRecvTb.Size = new System.Drawing.Size(436, 20);
            this.ApduRecvTb.TabIndex = 14;
            this.ApduRecvTb.Visible = false;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(37, 62);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(55, 13);
            this.label6.TabIndex = 15;
            this.label6.Text = "Last Error:";
            this.label6.Visible = false;
            // 
            // butPause
            // 
            this.butPause.Image = CardTool.Properties.Resources.pause_icon3;
            this.butPause.Location = new System.Drawing.Point(83, 13);
            this.butPause.Name = "butPause";
            this.butPause.Size = new System.Drawing.Size(31, 32);
            this.butPause.TabIndex = 17;
            this.butPause.UseVisualStyleBackColor = true;
            this.butPause.Visible = false;
            this.butPause.Click += new System.EventHandler(this.butPause_Click);
            // 
            // ButStart
            // 
            this.ButStart.Image = CardTool.Properties.Resources.play_icon;
            this.ButStart.Location = new System.Drawing.Point(40, 13);
            this.ButStart.Name = "ButStart";
            this.ButStart.Size = new System.Drawing.Size(31, 32);
            this.ButStart.TabIndex = 16;
            this.ButStart.UseVisualStyleBackColor = true;
            this.ButStart.Visible = false;
            this.ButStart.Click += new System.EventHandler(this.ButStart_Click);
            // 
            // SetKeysBut
            // 
            this.SetKeysBut.Image = CardTool.Properties.Resources.key;
            this.SetKeysBut.Location = new System.Drawing.Point(150, 13);
            this.SetKeysBut.Name = "SetKeysBut";
            this.SetKeysBut.Size = new System.Drawing.Size(31, 32);
            this.SetKeysBut.TabIndex = 9;
            this.SetKeysBut.UseVisualStyleBackColor = true;
            this.SetKeysBut.Visible = false;
            this.SetKeysBut.Click += new System.EventHandler(this.SetKeysBut_Click);
            // 
            // richTextBoxHex
            // 
            this.richTextBoxHex.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxHex.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBoxHex.Location = new System.Drawing.Point(60, 3);
            this.richTextBoxHex.Name = "richTextBoxHex";
            this.richTextBoxHex.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Horizontal;
            this.richTextBoxHex.Size = new System.Drawing.Size(100, 245);
            this.richTextBoxHex.TabIndex = 18;
            this.richTextBoxHex.Text = "";
            this.richTextBoxHex.WordWrap = false;
            this.richTextBoxHex.KeyDown += new System.Windows.Forms.KeyEventHandler(this.richTextBoxHex_KeyDown);
            this.richTextBoxHex.KeyUp += new System.Windows.Forms.KeyEventHandler(this.richTextBoxHex_KeyUp);
            this.richTextBoxHex.TextChanged += new System.EventHandler(this.richTextBoxHex_TextChanged);
            this.richTextBoxHex.Click += new System.EventHandler(this.richTextBoxHex_Click);
            // 
            // richTextBoxBlock
            // 
            this.richTextBoxBlock.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxBlock.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBoxBlock.Location = new System.Drawing.Point(24, 3);
            this.richTextBoxBlock.Name = "richTextBoxBlock";
            this.richTextBoxBlock.ReadOnly = true;
            this.richTextBoxBlock.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Horizontal;
            this.richTextBoxBlock.Size = new System.Drawing.Size(30, 245);
            this.richTextBoxBlock.TabIndex = 19;
            this.richTextBoxBlock.Text = "";
            // 
            // richTextBoxASCII
            // 
            this.richTextBoxASCII.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxASCII.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBoxASCII.Location = new System.Drawing.Point(166, 3);
            this.richTextBoxASCII.Name = "richTextBoxASCII";
            this.richTextBoxASCII.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Horizontal;
            this.richTextBoxASCII.Size = new System.Drawing.Size(100, 245);
            this.richTextBoxASCII.TabIndex = 20;
            this.richTextBoxASCII.Text = "";
            this.richTextBoxASCII.WordWrap = false;
            this.richTextBoxASCII.KeyDown += new System.Windows.Forms.KeyEventHandler(this.richTextBoxASCII_KeyDown);
            this.richTextBoxASCII.KeyUp += new System.Windows.Forms.KeyEventHandler(this.richTextBoxASCII_KeyUp);
            this.richTextBoxASCII.TextChanged += new System.EventHandler(this.richTextBoxASCII_TextChanged);
            this.richTextBoxASCII.Click += new System.EventHandler(this.richTextBoxASCII_Click);
            // 
            // timerCard
            // 
            this.timerCard.Enabled = true;
            this.timerCard.Tick += new System.EventHandler(this.timerCard_Tick);
            // 
            // richTextBoxInfo
            // 
            this.richTextBoxInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.richTextBoxInfo.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.richTextBoxInfo.Location = new System.Drawing.Point(272, 3);
            this.richTextBoxInfo.Name = "richTextBoxInfo";
            this.richTextBoxInfo.ReadOnly = true;
            this.richTextBoxInfo.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Horizontal;
            this.richTextBoxInfo.Size = new System.Drawing.Size(255, 245);
            this.richTextBoxInfo.TabIndex = 21;
            this.richTextBoxInfo.Text = "";
            this.richTextBoxInfo.WordWrap = false;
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
            this.menu.TabIndex = 22;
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
            this.quitToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.quitToolStripMenuItem.Text = "Quit";
            this.quitToolStripMenuItem.Click += new System.EventHandler(this.quitToolStripMenuItem_Click);
            // 
            // cardToolStripMenuItem
            // 
            this.cardToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.readToolStripMenuItem,
            this.pauseToolStripMenuItem,
            this.writeToolStripMenuItem,
            this.setKeysToolStripMenuItem});
            this.cardToolStripMenuItem.Name = "cardToolStripMenuItem";
            this.cardToolStripMenuItem.Size = new System.Drawing.Size(42, 20);
            this.cardToolStripMenuItem.Text = "Card";
            // 
            // readToolStripMenuItem
            // 
            this.readToolStripMenuItem.Image = CardTool.Properties.Resources.play_icon;
            this.readToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.readToolStripMenuItem.Name = "readToolStripMenuItem";
            this.readToolStripMenuItem.Size = new System.Drawing.Size(150, 24);
            this.readToolStripMenuItem.Text = "Read";
            this.readToolStripMenuItem.Click += new System.EventHandler(this.readToolStripMenuItem_Click);
            // 
            // pauseToolStripMenuItem
            // 
            this.pauseToolStripMenuItem.Image = CardTool.Properties.Resources.pause_icon;
            this.pauseToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            this.pauseToolStripMenuItem.Size = new System.Drawing.Size(150, 24);
            this.pauseToolStripMenuItem.Text = "Pause";
            this.pauseToolStripMenuItem.Click += new System.EventHandler(this.pauseToolStripMenuItem_Click);
            // 
            // writeToolStripMenuItem
            // 
            this.writeToolStripMenuItem.Image = CardTool.Properties.Resources.rec_icon;
            this.writeToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.writeToolStripMenuItem.Name = "writeToolStripMenuItem";
            this.writeToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S)));
            this.writeToolStripMenuItem.Size = new System.Drawing.Size(150, 24);
            this.writeToolStripMenuItem.Text = "Write";
            this.writeToolStripMenuItem.Click += new System.EventHandler(this.writeToolStripMenuItem_Click);
            // 
            // setKeysToolStripMenuItem
            // 
            this.setKeysToolStripMenuItem.Image = CardTool.Properties.Resources.key;
            this.setKeysToolStripMenuItem.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.setKeysToolStripMenuItem.Name = "setKeysToolStripMenuItem";
            this.setKeysToolStripMenuItem.Size = new System.Drawing.Size(150, 24);
            this.setKeysToolStripMenuItem.Text = "Set keys";
            this.setKeysToolStripMenuItem.Click += new System.EventHandler(this.setKeysToolStripMenuItem_Click);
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
            this.status.TabIndex = 23;
            this.status.Text = "statusStrip1";
            // 
            // toolStripLabel
            // 
            this.toolStripLabel.Name = "toolStripLabel";
            this.toolStripLabel.Size = new System.Drawing.Size(10, 17);
            this.toolStripLabel.Text = " ";
            // 
            // panelMain
            // 
            this.panelMain.AutoScroll = true;
            this.panelMain.Controls.Add(this.richTextBoxASCII);
            this.panelMain.Controls.Add(this.richTextBoxHex);
            this.panelMain.Controls.Add(this.richTextBoxInfo);
            this.panelMain.Controls.Add(this.richTextBoxBlock);
            this.panelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelMain.Location = new System.Drawing.Point(0, 24);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(792, 520);
            this.panelMain.TabIndex = 0;
            this.panelMain.Resize += new System.EventHandler(this.panelMain_Resize);
            // 
            // RWCardFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ClientSize = new System.Drawing.Size(792, 566);
            this.Controls.Add(this.panelMain);
            this.Controls.Add(this.status);
            this.Controls.Add(this.butPause);
            this.Controls.Add(this.ButStart);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.ApduRecvTb);
            this.Controls.Add(this.ApduSentTb);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.butRead);
            this.Controls.Add(this.SetKeysBut);
            this.Controls.Add(this.CardAsciiDg);
            this.Controls.Add(this.cardTypeTb);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.SizeBlocksTb);
            this.Controls.Add(this.NbBlocksTb);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.cardContentDg);
            this.Controls.Add(this.menu);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menu;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RWCardFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Card Tool - Read/Write Card";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.RWCardFrm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.cardContentDg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.CardAsciiDg)).EndInit();
            this.menu.ResumeLayout(false);
            this.menu.PerformLayout();
            this.status.ResumeLayout(false);
            this.status.PerformLayout();
            this.panelMain.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.DataGridView cardContentDg;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox NbBlocksTb;
        private System.Windows.Forms.TextBox SizeBlocksTb;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox cardTypeTb;
        private System.Windows.Forms.DataGridView CardAsciiDg;
        private System.Windows.Forms.Button SetKeysBut;
        private System.Windows.Forms.Button butRead;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox ApduSentTb;
        private System.Windows.Forms.TextBox ApduRecvTb;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Button ButStart;
        private System.Windows.Forms.Button butPause;
        private System.Windows.Forms.RichTextBox richTextBoxHex;
        private System.Windows.Forms.RichTextBox richTextBoxBlock;
        private System.Windows.Forms.RichTextBox richTextBoxASCII;
        private System.Windows.Forms.Timer timerCard;
        private System.Windows.Forms.RichTextBox richTextBoxInfo;
        private System.Windows.Forms.MenuStrip menu;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem quitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem cardToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem readToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem pauseToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem writeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem setKeysToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
        private System.Windows.Forms.StatusStrip status;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.ToolStripStatusLabel toolStripLabel;
    }
}
