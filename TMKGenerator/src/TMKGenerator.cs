/*
 * Loads a 16-byte key into the device handled by PedManager, either as a TMK or as a TLK depending
 * on the radio buttons. At start-up the constructor searches the registry for the device's COM
 * port, saves it through ConfigManager and enables the controls only if a port is found. Each
 * injection button collects one, two or three 32-digit hex values through InputDialog. When there
 * are several components, they are combined by a bitwise XOR done on strings of binary digits
 * (HexToBinary, XORStrings, BinaryToHex). The result goes to InjectTMK or InjectTLK, which write
 * it with PedManager and show part of the key check value that the device reports.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using com.jalrera.mposapi.model;
using com.jalrera.mposapi;
using System.Collections.Generic;
using System.IO.Ports;
using Microsoft.Win32;
using System.Text.RegularExpressions;

namespace TMKGenerator
{
    public class TMKGenerator : Form
    {
        private string key;
        /// <summary>
        /// Shared with the injection catch blocks, which check usbPort to choose between a
        /// connection message and the exception text.
        /// </summary>
        private ConfigManager cfg;
        /// <summary>
        /// These hold the values entered in the last two- or three-component sequence. Each new
        /// entry is compared with the previous value to decide whether the sequence ends.
        /// </summary>
        private string C1, C2, C3;

        private System.ComponentModel.IContainer components;
        private Button btnSKI;
        private Button btn2C;
        private Button btn3C;
        private Button btnDelete;
        private RadioButton rbtnTMK;
        private RadioButton rbtnLMK;

        public TMKGenerator()
        {

            InitializeComponent();
            try
            {
                cfg = ConfigManager.getInstance();
                cfg.commType = "usb";
                // An empty string means no matching port was found. GetComPortByDevice swallows
                // its own errors and also returns an empty string in that case.
                cfg.usbPort = GetComPortByDevice();
                if (cfg.usbPort == "" || cfg.usbPort == null)
                    MessageBox.Show("Please Check The Device Connection...");
                else
                {
                    // The port is saved and the controls are enabled only on this path, since
                    // every control starts disabled.
                    cfg.save();
                    btnSKI.Enabled = true;
                    btn2C.Enabled = true;
                    btn3C.Enabled = true;
                    btnDelete.Enabled = true;
                    rbtnTMK.Enabled = true;
                    rbtnLMK.Enabled = true;

                }
            }
            catch (Exception)
            {
                // A failure from ConfigManager or save leaves every control disabled.
                MessageBox.Show("Please Check The Device Connection...");
            }

        }




        private void btnSKI_Click(object sender, EventArgs e)
        {
            InputDialog box = new InputDialog();
            if (rbtnTMK.Checked == true)
                box.lblComp.Text = "Please Enter the TMK Value";
            else if (rbtnLMK.Checked == true)
                box.lblComp.Text = "Please Enter the LMK Value";
            // Each click uses a new dialog, so compInput stays null if the user cancels.
            box.ShowDialog();
            if (box.compInput == null)
            {
                return;
            }
            else
                key = box.compInput;
            // If neither radio button is checked, nothing is injected. rbtnTMK starts checked.
            if (rbtnTMK.Checked == true)
                InjectTMK(key);

            else if (rbtnLMK.Checked == true)
                InjectTLK(key);

        }

        private void btn2C_Click(object sender, EventArgs e)
        {
            InputDialog box = new InputDialog();
            box.lblComp.Text = "Please Enter First Component Value";
            box.ShowDialog();
            if (box.compInput == null)
            {
                return;
            }
            else
                C1 = box.compInput;
            box.lblComp.Text = "Please Enter Second Component Value";
            box.ShowDialog();
            // The dialog is reused and compInput is not reset, so a cancel here leaves it equal to
            // C1 and the method returns. A second value identical to the first also ends the
            // method.
            if (box.compInput == null || box.compInput == C1)
                return;
            C2 = box.compInput;
            // Example: digits A and 3 combine to 9, because 1010 XOR 0011 is 1001.
            string xorResult = XORStrings(C1, C2);
            string finalKey = xorResult.ToUpper();

           if (rbtnTMK.Checked == true)
                InjectTMK(finalKey);

           else if (rbtnLMK.Checked == true)
                InjectTLK(finalKey);
        }


        private void btn3C_Click(object sender, EventArgs e)
        {
            InputDialog box = new InputDialog();

            box.lblComp.Text = "Please Enter First Component Value";
            box.ShowDialog();
            if (box.compInput == null)
                return;
            else
                C1 = box.compInput;
            box.lblComp.Text = "Please Enter Second Component Value";
            box.ShowDialog();
            if (box.compInput == null || box.compInput == C1)
                return;
            C2 = box.compInput;
            string xorResult = XORStrings(C1, C2);

            box.lblComp.Text = "Please Enter Third Component Value";
            box.ShowDialog();
            // Only C2 is compared here. A cancel, which leaves C2 in compInput, ends the method,
            // while a third value equal to C1 is accepted.
            if (box.compInput == null || box.compInput == C2)
                return;
            C3 = box.compInput;
            // XOR is associative, so the key is C1 XOR C2 XOR C3 however it is grouped.
            string FinalKey = XORStrings(xorResult, C3).ToUpper();

            if (rbtnTMK.Checked == true)
                InjectTMK(FinalKey);

            else if (rbtnLMK.Checked == true)
                InjectTLK(FinalKey);
        }

        private string HexToBinary(string hexStr)
        {
            // Uppercasing first lets lower-case digits match. Any other character hits the default
            // case and adds nothing, which shortens the output.
            string hexString = hexStr.ToUpper();
            string binaryVal = "";

            foreach (char digit in hexString)
            {
                switch (digit)
                {
                    case '0': binaryVal += "0000"; break;
                    case '1': binaryVal += "0001"; break;
                    case '2': binaryVal += "0010"; break;
                    case '3': binaryVal += "0011"; break;
                    case '4': binaryVal += "0100"; break;
                    case '5': binaryVal += "0101"; break;
                    case '6': binaryVal += "0110"; break;
                    case '7': binaryVal += "0111"; break;
                    case '8': binaryVal += "1000"; break;
                    case '9': binaryVal += "1001"; break;
                    case 'A': binaryVal += "1010"; break;
                    case 'B': binaryVal += "1011"; break;
                    case 'C': binaryVal += "1100"; break;
                    case 'D': binaryVal += "1101"; break;
                    case 'E': binaryVal += "1110"; break;
                    case 'F': binaryVal += "1111"; break;
                    default: break;
                }
            }

            return binaryVal;
        }
        private string BinaryToHex(string binString)
        {
            string hexVal = "";


            // The loop reads only whole groups of four bits; any leftover bits after the last full
            // group are ignored.
            for (int i = 0; i <= (binString.Length - 4); i = i + 4)
            {
                string newBinString = Convert.ToString(binString[i]) + (binString[i + 1]) +
                                      (binString[i + 2]) + (binString[i + 3]);

                switch (newBinString)
                {
                    case "0000": hexVal += "0"; break;
                    case "0001": hexVal += "1"; break;
                    case "0010": hexVal += "2"; break;
                    case "0011": hexVal += "3"; break;
                    case "0100": hexVal += "4"; break;
                    case "0101": hexVal += "5"; break;
                    case "0110": hexVal += "6"; break;
                    case "0111": hexVal += "7"; break;
                    case "1000": hexVal += "8"; break;
                    case "1001": hexVal += "9"; break;
                    case "1010": hexVal += "A"; break;
                    case "1011": hexVal += "B"; break;
                    case "1100": hexVal += "C"; break;
                    case "1101": hexVal += "D"; break;
                    case "1110": hexVal += "E"; break;
                    case "1111": hexVal += "F"; break;
                    default: break;
                }
            }

            return hexVal;
        }
        private string XORStrings(string s1, string s2)
        {
            string s1Bin = HexToBinary(s1);
            string s2Bin = HexToBinary(s2);
            string s1xor2 = "";

            // The loop runs over s1's bits, so s2 must have at least as many bits or the index
            // throws. Two 32-digit inputs give 128 bits and a 32-digit result.
            for (int i = 0; i < s1Bin.Length; ++i)
            {
                if (s1Bin[i] == s2Bin[i])
                {
                    s1xor2 += "0";
                }
                else
                {
                    s1xor2 += "1";
                }
            }

            return BinaryToHex(s1xor2);
        }

        /// <summary>
        /// Pairs digits into bytes the same way as InputDialog.hexTobyte, so a 32-digit key gives
        /// 16 bytes.
        /// </summary>
        private byte[] hexTobyte(string hex)
        {
            var bytesCount = hex.Length;
            var bytes = new byte[bytesCount / 2];
            for (int i = 0; i < bytesCount; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            return bytes;
        }

        public string GetComPortByDevice()
        {
            string port = string.Empty;
            try
            {
                // Gets the PortName values recorded in the registry for device IDs that match
                // these VID and PID strings.
                List<string> ports = GetPortByVendorProdID("1234", "0101");
                if (ports.Count > 0)
                {
                    // Keeping only names that GetPortNames currently lists drops other registry
                    // entries. When several names match, the last one in GetPortNames order wins.
                    string[] portList = SerialPort.GetPortNames();
                    foreach (string p in portList)
                    {
                        if (ports.Contains(p))
                        {
                            port = p;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            return port;
        }

        private List<string> GetPortByVendorProdID(string VID, string PID)
        {
            List<string> deviceList = new List<string>();
            try
            {
                // The '.' matches any single character between the two parts, and case is ignored,
                // so a name such as VID_1234&PID_0101 matches.
                string pattern = string.Format("^VID_{0}.PID_{1}", VID, PID);
                Regex _rx = new Regex(pattern, RegexOptions.IgnoreCase);
                RegistryKey rk1 = Registry.LocalMachine;
                RegistryKey rk2 = rk1.OpenSubKey("SYSTEM\\CurrentControlSet\\Enum");
                // The walk covers three levels: each enumerator key, each device key whose name
                // matches, and each instance key below it. For each instance it reads PortName
                // from the Device Parameters subkey.
                foreach (string s3 in rk2.GetSubKeyNames())
                {
                    RegistryKey rk3 = rk2.OpenSubKey(s3);
                    foreach (string s in rk3.GetSubKeyNames())
                    {
                        if (_rx.Match(s).Success)
                        {
                            RegistryKey rk4 = rk3.OpenSubKey(s);
                            foreach (string s2 in rk4.GetSubKeyNames())
                            {
                                RegistryKey rk5 = rk4.OpenSubKey(s2);
                                RegistryKey rk6 = rk5.OpenSubKey("Device Parameters");
                                deviceList.Add((string)rk6.GetValue("PortName"));
                                rk6.Close();
                                rk5.Close();
                            }
                            rk4.Close();
                        }
                    }
                    rk3.Close();
                }
                rk2.Close();
            }
            catch (Exception)
            {

            }
            // If any subkey is missing, OpenSubKey returns null and the next call throws. The
            // catch then ends the walk, and the ports gathered so far are returned.
            return deviceList;
        }


        private void InjectTMK(string key)
        {
            // Keys of any other length are refused. A combined key is 32 digits when its
            // components are.
            if (key.Length == 32)
            {
                PedManager pedManager = new PedManager();
                BaseSystemManager sysManager = new BaseSystemManager();
                ST_KEY_INFO stkeyInfo = new ST_KEY_INFO();
                ST_KCV_INFO stkcvInfo = new ST_KCV_INFO();

                try
                {
                    byte[] data = hexTobyte(key);

                    // The key is written as a TMK at destination index 1, from source index 0,
                    // with a length of 16 bytes.
                    stkeyInfo.ucSrcKeyIdx = 0x0;

                    stkeyInfo.ucDstKeyIdx = 0x01;

                    stkeyInfo.ucSrcKeyType = PedManager.PED_TMK;

                    stkeyInfo.ucDstKeyType = PedManager.PED_TMK;

                    stkeyInfo.iDstKeyLen = 16;

                    // Copies 16 bytes, which is the whole key for a 32-digit input.
                    Array.Copy(data, stkeyInfo.aucDstKeyValue, 16);

                    stkcvInfo.iCheckMode = 0;

                    pedManager.pedWriteKey(stkeyInfo, stkcvInfo);
                    // The beep comes after pedWriteKey, so it sounds only if the write returns
                    // without throwing.
                    sysManager.beep();

                    //Checking the Key check value after loading
                    ST_KCV_INFO kcvInfo = new ST_KCV_INFO();
                    kcvInfo.iCheckMode = 0;
                    kcvInfo.aucCheckBuf[0] = 16;
                    // Reads back the check value for the same key type and index that were just
                    // written.
                    pedManager.pedGetKcv(PedManager.PED_TMK, 0x01, kcvInfo);

                    // byteTohex formats only the first two bytes of the buffer, so the message
                    // shows four hex digits.
                    String kcvString = byteTohex(kcvInfo.aucCheckBuf);

                    MessageBox.Show(string.Format("Key Injection Successfull.!!!" + Environment.NewLine + "    KeyCheck is {0}", kcvString.ToUpper()), "Success");

                }
                catch (Exception ex)
                {
                    // An empty port means the device was never found, so a connection message
                    // replaces the exception text.
                    if (cfg.usbPort == "" || cfg.usbPort == null)
                        MessageBox.Show("Please Check The Device Connection...");
                    else
                        MessageBox.Show(ex.Message, "Failure", MessageBoxButtons.OK);
                }
                finally
                {
                    Close();
                }
            }
            else
                MessageBox.Show("Please Select the correct Key File", "Injection Failed");
        }

        /// <summary>
        /// Formats only KC[0] and KC[1], as lower-case hex, and the caller uppercases the result.
        /// KC must hold at least two bytes.
        /// </summary>
        private string byteTohex(byte[] KC)
        {
            var sBuilder = new System.Text.StringBuilder(KC.Length * 2);
            for (int i = 0; i < 2; i++)
            {
                sBuilder.AppendFormat("{0:x2}", KC[i]);
            }
            return sBuilder.ToString();

        }


        private void btnDelete_Click(object sender, EventArgs e)
        {
            PedManager pedManager = new PedManager();
            BaseSystemManager sysManager = new BaseSystemManager();

            try
            {
                // The beep follows only when the erase returns without throwing.
                pedManager.pedErase();
                sysManager.beep();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Failure", MessageBoxButtons.OK);
            }
        }

        private void InjectTLK(string key)
        {
            if (key.Length == 32)
            {
                PedManager pedManager = new PedManager();
                BaseSystemManager sysManager = new BaseSystemManager();
                ST_KEY_INFO stkeyInfo = new ST_KEY_INFO();
                ST_KCV_INFO stkcvInfo = new ST_KCV_INFO();

                try
                {
                    // Unlike InjectTMK, this path first calls pedErase, the same call behind the
                    // Delete All Keys button, before it writes the key.
                    pedManager.pedErase();
                    byte[] data = hexTobyte(key);

                    stkeyInfo.ucSrcKeyIdx = 0x0;

                    stkeyInfo.ucDstKeyIdx = 0x01;

                    // Uses the same fields as InjectTMK, except that both key types are PED_TLK.
                    stkeyInfo.ucSrcKeyType = PedManager.PED_TLK;

                    stkeyInfo.ucDstKeyType = PedManager.PED_TLK;

                    stkeyInfo.iDstKeyLen = 16;

                    Array.Copy(data, stkeyInfo.aucDstKeyValue, 16);

                    stkcvInfo.iCheckMode = 0;

                    pedManager.pedWriteKey(stkeyInfo, stkcvInfo);
                    sysManager.beep();

                    //Checking the Key check value after loading
                    ST_KCV_INFO kcvInfo = new ST_KCV_INFO();
                    kcvInfo.iCheckMode = 0;
                    kcvInfo.aucCheckBuf[0] = 16;
                    pedManager.pedGetKcv(PedManager.PED_TLK, 0x01, kcvInfo);

                    String kcvString = byteTohex(kcvInfo.aucCheckBuf);

                    MessageBox.Show(string.Format("Key Injection Successfull.!!!" + Environment.NewLine + "    KeyCheck is {0}", kcvString.ToUpper()), "Success");

                }
                catch (Exception ex)
                {
                    // As in InjectTMK, an empty port means the device was never found, so a
                    // connection message replaces the exception text.
                    if (cfg.usbPort == "" || cfg.usbPort == null)
                        MessageBox.Show("Please Check The Device Connection...");
                    else
                        MessageBox.Show(ex.Message, "Failure", MessageBoxButtons.OK);
                }

            }
            else
                MessageBox.Show("Please Enter the correct Key/Keys", "Injection Failed");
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
        /// All four buttons and both radio buttons start disabled until the constructor finds a
        /// port. Both radio buttons sit directly on this form, so checking one unchecks the other,
        /// and rbtnTMK starts checked.
        /// </summary>
        private void InitializeComponent()
        {
            btnSKI = new Button();
            btn2C = new Button();
            btn3C = new Button();
            btnDelete = new Button();
            rbtnTMK = new RadioButton();
            rbtnLMK = new RadioButton();
            SuspendLayout();

            btnSKI.Enabled = false;
            btnSKI.Location = new Point(68, 12);
            btnSKI.Name = "btnSKI";
            btnSKI.Size = new Size(188, 23);
            btnSKI.TabIndex = 0;
            btnSKI.Text = "Single Key Injection";
            btnSKI.UseVisualStyleBackColor = true;
            btnSKI.Click += new EventHandler(btnSKI_Click);

            btn2C.Enabled = false;
            btn2C.Location = new Point(68, 53);
            btn2C.Name = "btn2C";
            btn2C.Size = new Size(188, 23);
            btn2C.TabIndex = 1;
            btn2C.Text = "Two Component Injection";
            btn2C.UseVisualStyleBackColor = true;
            btn2C.Click += new EventHandler(btn2C_Click);

            btn3C.Enabled = false;
            btn3C.Location = new Point(68, 96);
            btn3C.Name = "btn3C";
            btn3C.Size = new Size(188, 23);
            btn3C.TabIndex = 2;
            btn3C.Text = "Three Component Injection";
            btn3C.UseVisualStyleBackColor = true;
            btn3C.Click += new EventHandler(btn3C_Click);

            btnDelete.Enabled = false;
            btnDelete.Location = new Point(68, 136);
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new Size(188, 23);
            btnDelete.TabIndex = 3;
            btnDelete.Text = "Delete All Keys";
            btnDelete.UseVisualStyleBackColor = true;
            btnDelete.Click += new EventHandler(btnDelete_Click);

            rbtnTMK.AutoSize = true;
            rbtnTMK.Checked = true;
            rbtnTMK.Enabled = false;
            rbtnTMK.Location = new Point(71, 178);
            rbtnTMK.Name = "rbtnTMK";
            rbtnTMK.Size = new Size(77, 17);
            rbtnTMK.TabIndex = 4;
            rbtnTMK.TabStop = true;
            rbtnTMK.Text = "Inject TMK";
            rbtnTMK.UseVisualStyleBackColor = true;

            rbtnLMK.AutoSize = true;
            rbtnLMK.Enabled = false;
            rbtnLMK.Location = new Point(174, 178);
            rbtnLMK.Name = "rbtnLMK";
            rbtnLMK.Size = new Size(76, 17);
            rbtnLMK.TabIndex = 5;
            rbtnLMK.Text = "Inject LMK";
            rbtnLMK.UseVisualStyleBackColor = true;

            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(327, 220);
            Controls.Add(rbtnLMK);
            Controls.Add(rbtnTMK);
            Controls.Add(btnDelete);
            Controls.Add(btn3C);
            Controls.Add(btn2C);
            Controls.Add(btnSKI);
            Name = "TMKGenerator";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "TMK Generator";
            ResumeLayout(false);
            PerformLayout();
        }

    }
}
