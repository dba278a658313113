/*
 * Edits eight authentication keys, four read keys with indexes 00 to 03 and four write keys with
 * indexes 10 to 13, each in its own text box. The constructor fills the boxes from a
 * NameValueCollection keyed by those index strings. OK checks each box with IsKeyString, puts ""
 * in place of any invalid text, and passes a new eight-entry collection to the parent RWCardFrm's
 * setKeys before closing. The KeyDown handlers share CheckKeyPressed to drop keystrokes outside
 * hex digits, X, space and backspace. Cancel closes without calling the parent.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Specialized;

namespace CardTool {
    public class KeysFrm : Form {
        private System.ComponentModel.IContainer components;
        private Label label1;
        private Label label2;
        private TextBox key00Tb;
        private TextBox key01Tb;
        private TextBox key02Tb;
        private TextBox key03Tb;
        private TextBox key10Tb;
        private TextBox key11Tb;
        private TextBox key12Tb;
        private TextBox key13Tb;
        private Button CancelBut;
        private Button OKBut;
        private Label label3;
        private Label label4;
        private Label label5;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label label9;
        private Label label10;
        /// <summary>
        /// Receives the edited keys through setKeys when OK is pressed.
        /// </summary>
        private RWCardFrm parentForm;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Read boxes sit above write boxes, and their tab order 2 to 9 follows the indexes 00 to
        /// 13.
        /// </summary>
        private void InitializeComponent() {
            label1 = new Label();
            label2 = new Label();
            key00Tb = new TextBox();
            key01Tb = new TextBox();
            key02Tb = new TextBox();
            key03Tb = new TextBox();
            key10Tb = new TextBox();
            key11Tb = new TextBox();
            key12Tb = new TextBox();
            key13Tb = new TextBox();
            CancelBut = new Button();
            OKBut = new Button();
            label3 = new Label();
            label4 = new Label();
            label5 = new Label();
            label6 = new Label();
            label7 = new Label();
            label8 = new Label();
            label9 = new Label();
            label10 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(11, 14);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(303, 13);
            label1.TabIndex = 0;
            label1.Text = "Read keys (these keys will be used first for reading operations):";
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(11, 151);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(297, 13);
            label2.TabIndex = 1;
            label2.Text = "Write keys (these keys will be used first for writing operations):";
            // 
            // key00Tb
            // 
            key00Tb.Location = new System.Drawing.Point(121, 39);
            key00Tb.Name = "key00Tb";
            key00Tb.Size = new System.Drawing.Size(148, 20);
            key00Tb.TabIndex = 2;
            key00Tb.KeyDown += new KeyEventHandler(key00Tb_KeyDown);
            // 
            // key01Tb
            // 
            key01Tb.Location = new System.Drawing.Point(121, 65);
            key01Tb.Name = "key01Tb";
            key01Tb.Size = new System.Drawing.Size(148, 20);
            key01Tb.TabIndex = 3;
            key01Tb.KeyDown += new KeyEventHandler(key01Tb_KeyDown);
            // 
            // key02Tb
            // 
            key02Tb.Location = new System.Drawing.Point(122, 91);
            key02Tb.Name = "key02Tb";
            key02Tb.Size = new System.Drawing.Size(147, 20);
            key02Tb.TabIndex = 4;
            key02Tb.KeyDown += new KeyEventHandler(key02Tb_KeyDown);
            // 
            // key03Tb
            // 
            key03Tb.Location = new System.Drawing.Point(122, 117);
            key03Tb.Name = "key03Tb";
            key03Tb.Size = new System.Drawing.Size(147, 20);
            key03Tb.TabIndex = 5;
            key03Tb.KeyDown += new KeyEventHandler(key03Tb_KeyDown);
            // 
            // key10Tb
            // 
            key10Tb.Location = new System.Drawing.Point(122, 172);
            key10Tb.Name = "key10Tb";
            key10Tb.Size = new System.Drawing.Size(147, 20);
            key10Tb.TabIndex = 6;
            key10Tb.KeyDown += new KeyEventHandler(key10Tb_KeyDown);
            // 
            // key11Tb
            // 
            key11Tb.Location = new System.Drawing.Point(122, 198);
            key11Tb.Name = "key11Tb";
            key11Tb.Size = new System.Drawing.Size(147, 20);
            key11Tb.TabIndex = 7;
            key11Tb.KeyDown += new KeyEventHandler(key11Tb_KeyDown);
            // 
            // key12Tb
            // 
            key12Tb.Location = new System.Drawing.Point(122, 224);
            key12Tb.Name = "key12Tb";
            key12Tb.Size = new System.Drawing.Size(147, 20);
            key12Tb.TabIndex = 8;
            key12Tb.KeyDown += new KeyEventHandler(key12Tb_KeyDown);
            // 
            // key13Tb
            // 
            key13Tb.Location = new System.Drawing.Point(122, 250);
            key13Tb.Name = "key13Tb";
            key13Tb.Size = new System.Drawing.Size(147, 20);
            key13Tb.TabIndex = 9;
            key13Tb.KeyDown += new KeyEventHandler(key13Tb_KeyDown);
            // 
            // CancelBut
            // 
            CancelBut.Location = new System.Drawing.Point(278, 289);
            CancelBut.Name = "CancelBut";
            CancelBut.Size = new System.Drawing.Size(75, 23);
            CancelBut.TabIndex = 10;
            CancelBut.Text = "Cancel";
            CancelBut.UseVisualStyleBackColor = true;
            CancelBut.Click += new EventHandler(CancelBut_Click);
            // 
            // OKBut
            // 
            OKBut.Location = new System.Drawing.Point(197, 289);
            OKBut.Name = "OKBut";
            OKBut.Size = new System.Drawing.Size(75, 23);
            OKBut.TabIndex = 11;
            OKBut.Text = "OK";
            OKBut.UseVisualStyleBackColor = true;
            OKBut.Click += new EventHandler(OKBut_Click);
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(47, 42);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(68, 13);
            label3.TabIndex = 12;
            label3.Text = "Key index 00";
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(47, 68);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(68, 13);
            label4.TabIndex = 13;
            label4.Text = "Key index 01";
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(47, 94);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(68, 13);
            label5.TabIndex = 14;
            label5.Text = "Key index 02";
            // 
            // label6
            // 
            label6.AutoSize = true;
            label6.Location = new System.Drawing.Point(45, 120);
            label6.Name = "label6";
            label6.Size = new System.Drawing.Size(68, 13);
            label6.TabIndex = 15;
            label6.Text = "Key index 03";
            // 
            // label7
            // 
            label7.AutoSize = true;
            label7.Location = new System.Drawing.Point(45, 175);
            label7.Name = "label7";
            label7.Size = new System.Drawing.Size(68, 13);
            label7.TabIndex = 16;
            label7.Text = "Key index 10";
            // 
            // label8
            // 
            label8.AutoSize = true;
            label8.Location = new System.Drawing.Point(45, 201);
            label8.Name = "label8";
            label8.Size = new System.Drawing.Size(68, 13);
            label8.TabIndex = 17;
            label8.Text = "Key index 11";
            // 
            // label9
            // 
            label9.AutoSize = true;
            label9.Location = new System.Drawing.Point(47, 227);
            label9.Name = "label9";
            label9.Size = new System.Drawing.Size(68, 13);
            label9.TabIndex = 18;
            label9.Text = "Key index 12";
            // 
            // label10
            // 
            label10.AutoSize = true;
            label10.Location = new System.Drawing.Point(47, 253);
            label10.Name = "label10";
            label10.Size = new System.Drawing.Size(68, 13);
            label10.TabIndex = 19;
            label10.Text = "Key index 13";
            // 
            // KeysFrm
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(365, 319);
            Controls.Add(label10);
            Controls.Add(label9);
            Controls.Add(label8);
            Controls.Add(label7);
            Controls.Add(label6);
            Controls.Add(label5);
            Controls.Add(label4);
            Controls.Add(label3);
            Controls.Add(OKBut);
            Controls.Add(CancelBut);
            Controls.Add(key13Tb);
            Controls.Add(key12Tb);
            Controls.Add(key11Tb);
            Controls.Add(key10Tb);
            Controls.Add(key03Tb);
            Controls.Add(key02Tb);
            Controls.Add(key01Tb);
            Controls.Add(key00Tb);
            Controls.Add(label2);
            Controls.Add(label1);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "KeysFrm";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Set Read/Write Authentication keys ";
            ResumeLayout(false);
            PerformLayout();

        }

        /// <summary>
        /// An index absent from keys_in yields null from the indexer, which shows as an empty box.
        /// </summary>
        public KeysFrm(RWCardFrm prtFrm, NameValueCollection keys_in) {
            parentForm = prtFrm;
            InitializeComponent();
            key00Tb.Text = keys_in["00"];
            key01Tb.Text = keys_in["01"];
            key02Tb.Text = keys_in["02"];
            key03Tb.Text = keys_in["03"];
            key10Tb.Text = keys_in["10"];
            key11Tb.Text = keys_in["11"];
            key12Tb.Text = keys_in["12"];
            key13Tb.Text = keys_in["13"];
        }

        /// <summary>
        /// setKeys is not called here, so the parent keeps whatever keys it had.
        /// </summary>
        private void CancelBut_Click(object sender, EventArgs e) {
            Close();
            Dispose();
        }

        private void OKBut_Click(object sender, EventArgs e) {
            // Each index is added exactly once, so the parent's indexer returns a single value
            // rather than a comma-joined list.
            NameValueCollection ret = new NameValueCollection();
            // The text is stored as typed, spaces and "0x" included, not in the stripped form
            // IsKeyString checks; for example "0xA0 0xA1 0xA2 0xA3 0xA4 0xA5" is passed on
            // unchanged.
            if (IsKeyString(key00Tb.Text)) {
                ret.Add("00", key00Tb.Text);
            } else {
                ret.Add("00", "");
            }
            if (IsKeyString(key01Tb.Text)) {
                ret.Add("01", key01Tb.Text);
            } else {
                ret.Add("01", "");
            }
            if (IsKeyString(key02Tb.Text)) {
                ret.Add("02", key02Tb.Text);
            } else {
                ret.Add("02", "");
            }
            if (IsKeyString(key03Tb.Text)) {
                ret.Add("03", key03Tb.Text);
            } else {
                ret.Add("03", "");
            }
            if (IsKeyString(key10Tb.Text)) {
                ret.Add("10", key10Tb.Text);
            } else {
                ret.Add("10", "");
            }
            if (IsKeyString(key11Tb.Text)) {
                ret.Add("11", key11Tb.Text);
            } else {
                ret.Add("11", "");
            }
            if (IsKeyString(key12Tb.Text)) {
                ret.Add("12", key12Tb.Text);
            } else {
                ret.Add("12", "");
            }
            if (IsKeyString(key13Tb.Text)) {
                ret.Add("13", key13Tb.Text);
            } else {
                ret.Add("13", "");
            }
            // All eight indexes are always present, with "" marking a box that was empty or
            // invalid.
            parentForm.setKeys(ret);
            Close();
            Dispose();
        }

        /// <summary>
        /// Returns true only when the stripped text is exactly twelve hex digits, meaning six
        /// bytes; the input string itself is not changed, and empty input returns false.
        /// </summary>
        private bool IsKeyString(string s) {
            // "0x" is stripped before "x"; the other order would leave a stray "0" per byte.
            // Example: "0xA0 0xA1 0xA2 0xA3 0xA4 0xA5" becomes "A0A1A2A3A4A5", 12 characters, so
            // it is accepted. Anything but twelve hex digits is refused.
            string tmp = s.Replace(" ","").Replace("0x","").Replace("x","");
            // The anchors force a whole-string match, so "A0A1A2A3A4A5A6" (fourteen digits) fails
            // just as eleven would.
            if (!System.Text.RegularExpressions.Regex.IsMatch(tmp, "^[0-9A-Fa-f]{12}$")) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Accepts X, Space, Backspace, A to F, top-row digits (KeyValue D0 to D9) and numpad
        /// digits (KeyCode NumPad0 to NumPad9). Every other key returns false.
        /// </summary>
        private bool CheckKeyPressed(KeyEventArgs e) {
            if (e.KeyCode != Keys.X && 
                e.KeyCode != Keys.Space &&
                e.KeyCode != Keys.Back &&
                e.KeyCode != Keys.A &&
                e.KeyCode != Keys.B &&
                e.KeyCode != Keys.C &&
                e.KeyCode != Keys.D &&
                e.KeyCode != Keys.E &&
                e.KeyCode != Keys.F) {
                    // Top-row digits are checked through KeyValue against the numeric range of D0
                    // to D9.
                    if (e.KeyValue < (int)Keys.D0 || e.KeyValue > (int)Keys.D9) {
                        // Numpad digits have their own key codes and are checked separately.
                        if (e.KeyCode < Keys.NumPad0 || e.KeyCode > Keys.NumPad9) {
                            return false;
                        }
                    }
            }
            return true;
        }

        /// <summary>
        /// Setting SuppressKeyPress stops the rejected character from reaching the box; the other
        /// seven handlers do the same for their own boxes.
        /// </summary>
        private void key01Tb_KeyDown(object sender, KeyEventArgs e) {
            if (!CheckKeyPressed(e)) {
                e.SuppressKeyPress = true;
            }
        }

        private void key00Tb_KeyDown(object sender, KeyEventArgs e) {
            if (!CheckKeyPressed(e)) {
                e.SuppressKeyPress = true;
            }
        }

        private void key02Tb_KeyDown(object sender, KeyEventArgs e) {
            if (!CheckKeyPressed(e)) {
                e.SuppressKeyPress = true;
            }
        }

        private void key03Tb_KeyDown(object sender, KeyEventArgs e) {
            if (!CheckKeyPressed(e)) {
                e.SuppressKeyPress = true;
            }
        }

        private void key10Tb_KeyDown(object sender, KeyEventArgs e) {
            if (!CheckKeyPressed(e)) {
                e.SuppressKeyPress = true;
            }
        }

        private void key11Tb_KeyDown(object sender, KeyEventArgs e) {
            if (!CheckKeyPressed(e)) {
                e.SuppressKeyPress = true;
            }
        }

        private void key12Tb_KeyDown(object sender, KeyEventArgs e) {
            if (!CheckKeyPressed(e)) {
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// Wired to key13Tb in InitializeComponent, like each handler to its own box.
        /// </summary>
        private void key13Tb_KeyDown(object sender, KeyEventArgs e) {
            if (!CheckKeyPressed(e)) {
                e.SuppressKeyPress = true;
            }
        }
    }
}
