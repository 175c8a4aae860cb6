/*
 * Shows a modal prompt that collects one 32-digit hex value and previews a key check value for it.
 * As the user types, txtComp_TextChanged updates the character count and, at 32 characters, calls
 * GetKCVDES. GetKCVDES parses the hex with hexTobyte, builds a Triple DES encryptor in CreateDES,
 * encrypts a zero block and formats the result with ByteArrayToString. btnOk_Click validates the
 * text and stores it in compInput, which callers read after ShowDialog returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace TMKGenerator
{
    public class InputDialog : Form
    {
        /// <summary>
        /// Null until OK accepts a value. It is never reset, so after a later Cancel it still holds
        /// the last accepted value.
        /// </summary>
        public string compInput;

        private System.ComponentModel.IContainer components;
        private TextBox txtComp;
        private Button btnOk;
        public Label lblComp;
        public Label lblError;
        private Button btnCancel;
        private Label lblCount;

        public InputDialog()
        {
            InitializeComponent();
            txtComp.Focus();

        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // The value must be 32 hex digits before compInput is set.
            if (txtComp.TextLength != 32 || txtComp.Text ==  null || !txtComp.Text.All(Uri.IsHexDigit))
            {
                lblError.Text = "Please Enter a 32 Digit Value.!";
                return;
            }
            // Clearing the box lets the same dialog be shown again for the next value. Clear also
            // raises txtComp_TextChanged, which resets the error and count labels.
            compInput = txtComp.Text;
            txtComp.Clear();
            txtComp.Focus();
            // A form shown with ShowDialog is hidden rather than disposed when closed, so callers
            // can show this instance again.
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void txtComp_TextChanged(object sender, EventArgs e)
        {
            // Any earlier error or check value is wiped on every edit.
            lblError.Text = string.Empty;
            string ET = txtComp.Text;
            lblCount.Text = ET.Length.ToString();
            if(ET.Length == 32)
            {
                // Shows a live preview as soon as the 32nd character is typed, or why there is none.
                try
                {
                    lblError.Text = "Key Check Value is " + GetKCVDES(ET);
                }
                catch (Exception ex)
                {
                    // Convert.ToByte throws on non-hex characters, and the provider rejects keys
                    // it judges weak, so the exception's message appears instead of a value.
                    lblError.Text = ex.Message;
                }
            }


        }

        /// <summary>
        /// Encrypts one block of eight zero bytes under the key and returns the first six hex
        /// digits of the ciphertext.
        /// </summary>
        public static string GetKCVDES(string _key)
        {
            // create a key check value plaintext (this is the ANSX.9.24-1998 standard of eight nulls)   
            byte[] _Input = new byte[8];
            // create a triple-DES object   
            TripleDES _TripleDES = CreateDES(_key);
            // create a trip-DES encryptor from the key   
            using (MemoryStream msEncrypt = new MemoryStream())
            {
                // With the provider's default padding, the eight input bytes produce sixteen
                // output bytes. Because the IV is all zeros, the first eight bytes match a plain
                // encryption of the zero block, and only those bytes feed the six digits that are
                // kept.
                using (CryptoStream _CryptoStream = new CryptoStream(msEncrypt,
                    _TripleDES.CreateEncryptor(),
                    CryptoStreamMode.Write))
                {
                    // write the data to be encrypted   
                    _CryptoStream.Write(_Input, 0, _Input.Length);
                    // CryptoStream.FlushFinalBlock flushes the final block through   
                    // the encryptor and call CryptoStream.Clear, ensuring that both   
                    // the encryption and hashing are complete.   
                    _CryptoStream.FlushFinalBlock();
                    // Remove(6) keeps characters 0 to 5, the first three bytes. For example,
                    // output beginning 8C A6 4D gives 8CA64D.
                    return ByteArrayToString(msEncrypt.ToArray()).Remove(6);
                }
            }
        }

        /// <summary>
        /// A 32-digit key gives 16 bytes, which the provider uses as a two-key Triple DES key.
        /// </summary>
        static TripleDES CreateDES(string key)
        {
            TripleDES desCryptoProvider = new TripleDESCryptoServiceProvider();
            try
            {
                desCryptoProvider.Key = hexTobyte(key);
                // BlockSize is 64 bits, so the IV is eight zero bytes.
                desCryptoProvider.IV = new byte[desCryptoProvider.BlockSize / 8];
            }
            catch (Exception)
            {
                throw;
            }
            return desCryptoProvider;
        }
        /// <summary>
        /// Turns each pair of digits into one byte, so "0A1F" gives {0x0A, 0x1F}. An odd length
        /// makes the last Substring throw.
        /// </summary>
        private static byte[] hexTobyte(string hex)
        {
            var bytesCount = hex.Length;
            var bytes = new byte[bytesCount / 2];
            for (int i = 0; i < bytesCount; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        /// <summary>
        /// Writes each byte as two hex digits and uppercases the result, so {0x0A, 0xFF} gives
        /// "0AFF".
        /// </summary>
        public static string ByteArrayToString(byte[] ba)
        {
            System.Text.StringBuilder hex = new System.Text.StringBuilder(ba.Length * 2);
            foreach (byte b in ba)
            {
                hex.AppendFormat("{0:x2}", b);
            }
            return hex.ToString().ToUpper();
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
        /// MaxLength caps the input at 32 characters, and ShortcutsEnabled false turns off the text
        /// box's shortcut keys and context menu.
        /// </summary>
        private void InitializeComponent()
        {
            txtComp = new TextBox();
            lblComp = new Label();
            btnOk = new Button();
            lblError = new Label();
            btnCancel = new Button();
            lblCount = new Label();
            SuspendLayout();

            txtComp.Location = new Point(37, 50);
            txtComp.MaxLength = 32;
            txtComp.Name = "txtComp";
            txtComp.ShortcutsEnabled = false;
            txtComp.Size = new Size(311, 20);
            txtComp.TabIndex = 0;
            txtComp.TextChanged += new EventHandler(txtComp_TextChanged);

            lblComp.AutoSize = true;
            lblComp.Font = new Font("Microsoft Sans Serif", 11F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            lblComp.Location = new Point(70, 19);
            lblComp.Name = "lblComp";
            lblComp.Size = new Size(238, 18);
            lblComp.TabIndex = 1;
            lblComp.Text = "Please Enter the Component Value";

            btnOk.Location = new Point(89, 93);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(75, 23);
            btnOk.TabIndex = 2;
            btnOk.Text = "OK";
            btnOk.UseVisualStyleBackColor = true;
            btnOk.Click += new EventHandler(btnOk_Click);

            lblError.AutoSize = true;
            lblError.ForeColor = Color.Red;
            lblError.Location = new Point(115, 130);
            lblError.Name = "lblError";
            lblError.Size = new Size(0, 13);
            lblError.TabIndex = 3;
            lblError.TextAlign = ContentAlignment.MiddleCenter;

            btnCancel.Location = new Point(211, 93);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 23);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(btnCancel_Click);

            lblCount.AutoSize = true;
            lblCount.ForeColor = Color.Green;
            lblCount.Location = new Point(354, 53);
            lblCount.Name = "lblCount";
            lblCount.Size = new Size(0, 13);
            lblCount.TabIndex = 5;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(390, 152);
            Controls.Add(lblCount);
            Controls.Add(btnCancel);
            Controls.Add(lblError);
            Controls.Add(btnOk);
            Controls.Add(lblComp);
            Controls.Add(txtComp);
            Name = "InputDialog";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "InputDialog";
            ResumeLayout(false);
            PerformLayout();
        }

    }
}
