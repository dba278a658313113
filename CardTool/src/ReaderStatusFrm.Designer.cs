namespace CardTool
{
    partial class ReaderStatusFrm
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ReaderStatusFrm));
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.ReaderNameTb = new System.Windows.Forms.TextBox();
            this.CardStatusTb = new System.Windows.Forms.TextBox();
            this.CardAtrTb = new System.Windows.Forms.TextBox();
            this.CardTypeTb = new System.Windows.Forms.TextBox();
            this.buttonRead = new System.Windows.Forms.Button();
            this.buttonChangeReader = new System.Windows.Forms.Button();
            this.timerStatus = new System.Windows.Forms.Timer(this.components);
            this.SubTypeTb = new System.Windows.Forms.TextBox();
            this.SubTypeLabel = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.CardUidTb = new System.Windows.Forms.TextBox();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.pictureBoxP = new System.Windows.Forms.PictureBox();
            this.pictureBoxC = new System.Windows.Forms.PictureBox();
            this.pictureBoxAbs = new System.Windows.Forms.PictureBox();
            this.pictureBoxAl = new System.Windows.Forms.PictureBox();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.aboutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxP)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxC)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAbs)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAl)).BeginInit();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.label1.Location = new System.Drawing.Point(12, 33);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(79, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Reader Name :";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.label2.Location = new System.Drawing.Point(12, 73);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = "Card Status :";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.label3.Location = new System.Drawing.Point(12, 113);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(60, 13);
            this.label3.TabIndex = 2;
            this.label3.Text = "Card ATR :";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.label4.Location = new System.Drawing.Point(12, 193);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(62, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Card Type :";
            // 
            // ReaderNameTb
            // 
            this.ReaderNameTb.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.ReaderNameTb.Location = new System.Drawing.Point(100, 30);
            this.ReaderNameTb.Name = "ReaderNameTb";
            this.ReaderNameTb.ReadOnly = true;
            this.ReaderNameTb.Size = new System.Drawing.Size(354, 20);
            this.ReaderNameTb.TabIndex = 4;
            // 
            // CardStatusTb
            // 
            this.CardStatusTb.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.CardStatusTb.Location = new System.Drawing.Point(135, 70);
            this.CardStatusTb.Name = "CardStatusTb";
            this.CardStatusTb.ReadOnly = true;
            this.CardStatusTb.Size = new System.Drawing.Size(319, 20);
            this.CardStatusTb.TabIndex = 5;
            // 
            // CardAtrTb
            // 
            this.CardAtrTb.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.CardAtrTb.Location = new System.Drawing.Point(100, 110);
            this.CardAtrTb.Name = "CardAtrTb";
            this.CardAtrTb.ReadOnly = true;
            this.CardAtrTb.Size = new System.Drawing.Size(354, 20);
            this.CardAtrTb.TabIndex = 6;
            // 
            // CardTypeTb
            // 
            this.CardTypeTb.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.CardTypeTb.Location = new System.Drawing.Point(99, 190);
            this.CardTypeTb.Name = "CardTypeTb";
            this.CardTypeTb.ReadOnly = true;
            this.CardTypeTb.Size = new System.Drawing.Size(354, 20);
            this.CardTypeTb.TabIndex = 7;
            // 
            // buttonRead
            // 
            this.buttonRead.Enabled = false;
            this.buttonRead.Location = new System.Drawing.Point(460, 245);
            this.buttonRead.Name = "buttonRead";
            this.buttonRead.Size = new System.Drawing.Size(96, 23);
            this.buttonRead.TabIndex = 8;
            this.buttonRead.Text = "Read Card";
            this.buttonRead.UseVisualStyleBackColor = true;
            this.buttonRead.Click += new System.EventHandler(this.buttonRead_Click);
            // 
            // buttonChangeReader
            // 
            this.buttonChangeReader.Location = new System.Drawing.Point(471, 28);
            this.buttonChangeReader.Name = "buttonChangeReader";
            this.buttonChangeReader.Size = new System.Drawing.Size(96, 23);
            this.buttonChangeReader.TabIndex = 9;
            this.buttonChangeReader.Text = "Change Reader";
            this.buttonChangeReader.UseVisualStyleBackColor = true;
            this.buttonChangeReader.Click += new System.EventHandler(this.buttonChangeReader_Click);
            // 
            // timerStatus
            // 
            this.timerStatus.Enabled = true;
            this.timerStatus.Tick += new System.EventHandler(this.timerStatus_Tick);
            // 
            // SubTypeTb
            // 
            this.SubTypeTb.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.SubTypeTb.Location = new System.Drawing.Point(100, 230);
            this.SubTypeTb.Name = "SubTypeTb";
            this.SubTypeTb.ReadOnly = true;
            this.SubTypeTb.Size = new System.Drawing.Size(354, 20);
            this.SubTypeTb.TabIndex = 22;
            this.SubTypeTb.Visible = false;
            // 
            // SubTypeLabel
            // 
            this.SubTypeLabel.AutoSize = true;
            this.SubTypeLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.SubTypeLabel.Location = new System.Drawing.Point(12, 233);
            this.SubTypeLabel.Name = "SubTypeLabel";
            this.SubTypeLabel.Size = new System.Drawing.Size(81, 13);
            this.SubTypeLabel.TabIndex = 21;
            this.SubTypeLabel.Text = "Card SubType :";
            this.SubTypeLabel.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.label5.Location = new System.Drawing.Point(12, 153);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(57, 13);
            this.label5.TabIndex = 23;
            this.label5.Text = "Card UID :";
            // 
            // CardUidTb
            // 
            this.CardUidTb.Location = new System.Drawing.Point(100, 150);
            this.CardUidTb.Name = "CardUidTb";
            this.CardUidTb.Size = new System.Drawing.Size(353, 20);
            this.CardUidTb.TabIndex = 24;
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(32, 19);
            // 
            // toolStripMenuItem2
            // 
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Size = new System.Drawing.Size(32, 19);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(32, 19);
            // 
            // pictureBoxP
            // 
            this.pictureBoxP.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pictureBoxP.BackgroundImage = global::CardTool.Properties.Resources.presentT;
            this.pictureBoxP.Location = new System.Drawing.Point(100, 72);
            this.pictureBoxP.Name = "pictureBoxP";
            this.pictureBoxP.Size = new System.Drawing.Size(21, 18);
            this.pictureBoxP.TabIndex = 20;
            this.pictureBoxP.TabStop = false;
            // 
            // pictureBoxC
            // 
            this.pictureBoxC.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pictureBoxC.BackgroundImage = global::CardTool.Properties.Resources.connectedT;
            this.pictureBoxC.Location = new System.Drawing.Point(100, 73);
            this.pictureBoxC.Name = "pictureBoxC";
            this.pictureBoxC.Size = new System.Drawing.Size(20, 17);
            this.pictureBoxC.TabIndex = 19;
            this.pictureBoxC.TabStop = false;
            // 
            // pictureBoxAbs
            // 
            this.pictureBoxAbs.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pictureBoxAbs.BackgroundImage = global::CardTool.Properties.Resources.absentT;
            this.pictureBoxAbs.Location = new System.Drawing.Point(100, 72);
            this.pictureBoxAbs.Name = "pictureBoxAbs";
            this.pictureBoxAbs.Size = new System.Drawing.Size(21, 18);
            this.pictureBoxAbs.TabIndex = 18;
            this.pictureBoxAbs.TabStop = false;
            // 
            // pictureBoxAl
            // 
            this.pictureBoxAl.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.pictureBoxAl.BackgroundImage = global::CardTool.Properties.Resources.alimenteT;
            this.pictureBoxAl.Location = new System.Drawing.Point(100, 73);
            this.pictureBoxAl.Name = "pictureBoxAl";
            this.pictureBoxAl.Size = new System.Drawing.Size(20, 17);
            this.pictureBoxAl.TabIndex = 17;
            this.pictureBoxAl.TabStop = false;
            // 
            // menuStrip1
            // 
            this.menuStrip1.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.menuStrip1.BackgroundImage = global::CardTool.Properties.Resources.footer2;
            this.menuStrip1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.menuStrip1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.menuStrip1.Size = new System.Drawing.Size(579, 24);
            this.menuStrip1.TabIndex = 25;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // aboutToolStripMenuItem
            // 
            this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            this.aboutToolStripMenuItem.Size = new System.Drawing.Size(24, 20);
            this.aboutToolStripMenuItem.Text = "?";
            this.aboutToolStripMenuItem.Click += new System.EventHandler(this.aboutToolStripMenuItem_Click);
            // 
            // ReaderStatusFrm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::CardTool.Properties.Resources.bg_reader_staus;
            this.ClientSize = new System.Drawing.Size(579, 291);
            this.Controls.Add(this.CardUidTb);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.SubTypeTb);
            this.Controls.Add(this.SubTypeLabel);
            this.Controls.Add(this.pictureBoxP);
            this.Controls.Add(this.pictureBoxC);
            this.Controls.Add(this.pictureBoxAbs);
            this.Controls.Add(this.pictureBoxAl);
            this.Controls.Add(this.buttonChangeReader);
            this.Controls.Add(this.buttonRead);
            this.Controls.Add(this.CardTypeTb);
            this.Controls.Add(this.CardAtrTb);
            this.Controls.Add(this.CardStatusTb);
            this.Controls.Add(this.ReaderNameTb);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.menuStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.menuStrip1;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ReaderStatusFrm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Cardmaker Card Tool - www.cardmaker.example";
            this.Shown += new System.EventHandler(this.ReaderStatusFrm_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxP)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxC)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAbs)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxAl)).EndInit();
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox ReaderNameTb;
        private System.Windows.Forms.TextBox CardStatusTb;
        private System.Windows.Forms.TextBox CardAtrTb;
        private System.Windows.Forms.TextBox CardTypeTb;
        private System.Windows.Forms.Button buttonRead;
        private System.Windows.Forms.Button buttonChangeReader;
        private System.Windows.Forms.Timer timerStatus;
        private System.Windows.Forms.PictureBox pictureBoxAl;
        private System.Windows.Forms.PictureBox pictureBoxAbs;
        private System.Windows.Forms.PictureBox pictureBoxC;
        private System.Windows.Forms.PictureBox pictureBoxP;
        private System.Windows.Forms.TextBox SubTypeTb;
        private System.Windows.Forms.Label SubTypeLabel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox CardUidTb;
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
        private System.Windows.Forms.ToolStripMenuItem aboutToolStripMenuItem;
    }
}
