/*
 * Shows a dialog that lists the PC/SC readers from SCARD.Readers in a combo box and preselects the
 * first one, or the reader saved under a LocalMachine registry key if it is attached now. The
 * constructor fills the list before calling ReadRegister, so a saved name only wins if it matches
 * a listed entry. OK hands ReaderName to the calling ReaderStatusFrm and then writes the reader
 * and the auto-connect flag back to the same key. Closing the dialog any other way also closes the
 * parent when the dialog was built closable. Registry failures in either direction are swallowed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using SpringCardPCSC;
using Microsoft.Win32;

namespace CardTool
{
    /// <summary>
    /// Here we can choose the current smartcard reader
    /// </summary>
    public class ChooseReaderFrm : Form
    {
        /// <summary>
        /// The current reader name
        /// </summary>
        public string ReaderName = "";

        /// <summary>
        /// Connect when opening the software
        /// </summary>
        public bool connect;

        /// <summary>
        /// Set at the end of the constructor; both the OK handler and FormClosing call into it.
        /// </summary>
        public ReaderStatusFrm parentWnd;

        private System.ComponentModel.IContainer components;
        private ComboBox ReadercomboBox;
        private Button buttonReload;
        private Button buttonOK;
        private CheckBox checkBoxAuto;

        /// <summary>
        /// Constructor
        /// </summary>
        public ChooseReaderFrm(ReaderStatusFrm CallingWindow, bool Closable)
        {
            InitializeComponent();
            // Overwrites the field's initial true, so the caller decides whether a non-OK close
            // takes the parent down.
            canClose = Closable;
            // With this set, OK makes the form's DialogResult OK, which FormClosing checks to
            // spare the parent.
            buttonOK.DialogResult = DialogResult.OK;

            // After constructing the dialog, we list the readers
            string[] MyReaders = SCARD.Readers;

            for (int i = 0; i < MyReaders.Length; i++)
            {
                ReadercomboBox.Items.Add(MyReaders[i]);
            }

            if (MyReaders.Length > 0)
            {
                // Setting the index raises SelectedIndexChanged, which copies the first reader
                // into ReaderName; with no readers ReaderName stays "".
                ReadercomboBox.SelectedIndex = 0;
            }

            // Read the default reader in registry
            ReadRegister();
            // connect is set to true only by ReadRegister, so it stays false when no AutoConnect
            // value was found.
            checkBoxAuto.Checked = connect;

            parentWnd = CallingWindow;
        }

        /// <summary>
        /// Fired when choosing a reader in the combo box
        /// </summary>
        private void ReaderComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReaderName = ReadercomboBox.SelectedItem.ToString();
        }

        /// <summary>
        /// Read the last save reader name
        /// If the reader is available on the system, set it as the default
        /// </summary>
        public void ReadRegister()
        {
            // Any failure, including an absent key, lands in the empty catch and keeps the
            // selection the constructor already made.
            try
            {
                // If the Registry exist...
                RegistryKey CardToolRegistry = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\VeldaNix\CardTool");
                string[] valueNames = CardToolRegistry.GetValueNames();

                foreach (string valueName in valueNames)
                {
                    // This is a substring test, so every value name containing "Reader" is tried,
                    // and the last one that matches a listed reader wins.
                    if (valueName.Contains("Reader"))
                    {
                        if (ReadercomboBox.Items.Contains(CardToolRegistry.GetValue(valueName)))
                        {
                            ReadercomboBox.SelectedItem = CardToolRegistry.GetValue(valueName);
                            ReaderName = CardToolRegistry.GetValue(valueName).ToString();
                        }
                    }
                    // Only the presence of the value name counts, not its data; RegisterConfig
                    // deletes the value to turn the flag off.
                    if (valueName.Contains("AutoConnect"))
                    {
                        connect = true;
                    }
                }
                CardToolRegistry.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Fired when the OK button is pressed.
        /// Call the register function and close the dialog window
        /// Set the new reader to the parent 
        /// </summary>
        private void butOk_Click(object sender, EventArgs e)
        {
            // The parent gets the reader before the registry is written, so a failed write does
            // not affect the session.
            parentWnd.SetReader(ReaderName);
            RegisterConfig();
            Close();
            Dispose();
        }

        /// <summary>
        /// Register the choice of reader in the registry
        /// </summary>
        private void RegisterConfig()
        {
            try
            {
                // CreateSubKey opens the key or creates it; an exception, such as missing rights
                // under LocalMachine, is ignored.
                RegistryKey CardToolRegistry = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\VeldaNix\CardTool");
                CardToolRegistry.SetValue("Reader", ReaderName);

                if (checkBoxAuto.Checked)
                {
                    CardToolRegistry.SetValue("AutoConnect", "1");
                }
                else
                {
                    // Passing false makes deleting an absent value a no-op instead of an
                    // exception.
                    CardToolRegistry.DeleteValue("AutoConnect", false);
                }
                CardToolRegistry.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Refills the list without selecting an entry, so ReaderName keeps its previous value
        /// until the user picks again.
        /// </summary>
        private void buttonReload_Click(object sender, EventArgs e)
        {
            ReadercomboBox.Items.Clear();
            // List the readers again
            string[] MyReaders = SCARD.Readers;
            foreach (string s in MyReaders)
            {
                ReadercomboBox.Items.Add(s);
            }
        }

        bool canClose = true;
        /// <summary>
        /// Runs for every close, including OK, Dispose paths and the title-bar button; only a
        /// non-OK close with canClose true closes and disposes the parent.
        /// </summary>
        private void ChooseReaderFrm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closed without choosing a reader: close the parent window too
            if (DialogResult != DialogResult.OK && canClose)
            {
                parentWnd.Close();
                parentWnd.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-style layout that also wires the combo box, the OK and Reload clicks, and
        /// FormClosing.
        /// </summary>
        private void InitializeComponent()
        {
            ReadercomboBox = new ComboBox();
            buttonOK = new Button();
            checkBoxAuto = new CheckBox();
            buttonReload = new Button();
            SuspendLayout();
            // 
            // ReadercomboBox
            // 
            ReadercomboBox.FormattingEnabled = true;
            ReadercomboBox.Location = new System.Drawing.Point(12, 37);
            ReadercomboBox.Name = "ReadercomboBox";
            ReadercomboBox.Size = new System.Drawing.Size(350, 21);
            ReadercomboBox.TabIndex = 1;
            ReadercomboBox.SelectedIndexChanged += new EventHandler(ReaderComboBox_SelectedIndexChanged);
            // 
            // buttonOK
            // 
            buttonOK.Location = new System.Drawing.Point(168, 121);
            buttonOK.Name = "buttonOK";
            buttonOK.Size = new System.Drawing.Size(75, 23);
            buttonOK.TabIndex = 4;
            buttonOK.Text = "OK";
            buttonOK.UseVisualStyleBackColor = true;
            buttonOK.Click += new EventHandler(butOk_Click);
            // 
            // checkBoxAuto
            // 
            checkBoxAuto.AutoSize = true;
            checkBoxAuto.Location = new System.Drawing.Point(12, 76);
            checkBoxAuto.Name = "checkBoxAuto";
            checkBoxAuto.Size = new System.Drawing.Size(91, 17);
            checkBoxAuto.TabIndex = 5;
            checkBoxAuto.Text = "default reader";
            checkBoxAuto.UseVisualStyleBackColor = true;
            // 
            // buttonReload
            // 
            buttonReload.Image = CardTool.Properties.Resources.Reload;
            buttonReload.Location = new System.Drawing.Point(371, 35);
            buttonReload.Name = "buttonReload";
            buttonReload.Size = new System.Drawing.Size(25, 23);
            buttonReload.TabIndex = 3;
            buttonReload.UseVisualStyleBackColor = true;
            buttonReload.Click += new EventHandler(buttonReload_Click);
            // 
            // ChooseReaderFrm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.ControlLightLight;
            ClientSize = new System.Drawing.Size(408, 156);
            Controls.Add(checkBoxAuto);
            Controls.Add(buttonOK);
            Controls.Add(buttonReload);
            Controls.Add(ReadercomboBox);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "ChooseReaderFrm";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Card Tool - Choose a Reader";
            FormClosing += new FormClosingEventHandler(ChooseReaderFrm_FormClosing);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
