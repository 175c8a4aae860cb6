using System;
using System.IO;
using System.Linq;
using Xunit;

public class TMKGeneratorTests
{
    const string KEY = "0123456789ABCDEFFEDCBA9876543210";

    /// <summary>
    /// XORs two hex strings digit by digit in uppercase, up to the shorter length; 'F' with '0'
    /// gives F and 'F' with '1' gives E. XORing the result with a again gives b, which is how the
    /// component tests arrange for the app to rebuild KEY.
    /// </summary>
    static string Xor(string a, string b)
    {
        return string.Concat(a.Zip(b, (x, y) => (Convert.ToInt32(x.ToString(), 16) ^ Convert.ToInt32(y.ToString(), 16)).ToString("X")));
    }

    [Fact]
    public void StartFindsThePortSavesItAndEnablesTheButtons()
    {
        using (Gui gui = new Gui())
        {
            gui.Window("TMK Generator");
            // At startup the app writes a config file next to its executable that names USB and a
            // /dev/ttyUSB port.
            string[] cfg = File.ReadAllLines(Path.Combine(Gui.Root, "TMKGenerator/bin/Debug/net48/mposapi.cfg"));
            Assert.Contains("commType=usb", cfg);
            Assert.Contains(cfg, l => l.StartsWith("usbPort=/dev/ttyUSB"));
            gui.Click("Single Key Injection");
            // The input dialog opening shows the injection buttons were enabled.
            gui.Window("InputDialog");
        }
    }

    [Fact]
    public void WithoutThePortTheMessageShowsAndTheButtonsStayDisabled()
    {
        // A fresh, empty Mono registry path, so the app starts with no port remembered.
        string registry = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        using (Gui gui = new Gui("env MONO_REGISTRY_PATH=" + registry + " mono TMKGenerator/bin/Debug/net48/TMKGenerator.exe"))
        {
            gui.Click("OK");
            gui.Window("TMK Generator");
            gui.Click("Single Key Injection");
            // With no port found, the button opens no input dialog within the given wait.
            Assert.Null(gui.Find("InputDialog", 2));
        }
    }

    [Fact]
    public void SingleTmkIsWrittenAndItsCheckValueRead()
    {
        using (Gui gui = new Gui())
        {
            gui.Click("Single Key Injection");
            gui.Enter(KEY);
            gui.Window("Success");
            // This request differs from PedManager's own TMK request only in its first byte, 02
            // rather than 01.
            Assert.StartsWith("0200020110" + KEY, gui.Exchanges("PED_WRITE_KEY")[0].Split(' ')[1]);
            string[] kcv = gui.Exchanges("PED_GET_KCV")[0].Split(' ');
            // The check-value request begins 02 01, and its reply begins 08D7B4FB.
            Assert.StartsWith("0201", kcv[1]);
            Assert.Equal("08D7B4FB", kcv[4]);
        }
    }

    [Fact]
    public void SingleLmkErasesTheKeysBeforeItIsWritten()
    {
        using (Gui gui = new Gui())
        {
            gui.Click("Inject LMK");
            gui.Click("Single Key Injection");
            gui.Enter(KEY);
            gui.Window("Success");
            string[] lines = File.ReadAllLines(gui.log);
            // In the log, the erase must come before the key is written.
            Assert.True(Array.FindIndex(lines, l => l.StartsWith("PED_ERASE ")) < Array.FindIndex(lines, l => l.StartsWith("PED_WRITE_KEY ")));
            // For the LMK, the first and third bytes are 01 rather than 02.
            Assert.StartsWith("0100010110" + KEY, gui.Exchanges("PED_WRITE_KEY")[0].Split(' ')[1]);
            Assert.Equal("08D7B4FB", gui.Exchanges("PED_GET_KCV")[0].Split(' ')[4]);
        }
    }

    [Fact]
    public void TwoComponentsAreXoredIntoTheKey()
    {
        string c1 = new string('F', 32);
        using (Gui gui = new Gui())
        {
            gui.Click("Two Component Injection");
            gui.Enter(c1);
            gui.Window("Please Enter Second Component Value");
            gui.Enter(Xor(c1, KEY));
            gui.Window("Success");
            Assert.StartsWith("0200020110" + KEY, gui.Exchanges("PED_WRITE_KEY")[0].Split(' ')[1]);
        }
    }

    [Fact]
    public void ThreeComponentsAreXoredIntoTheKey()
    {
        string c1 = new string('1', 32), c2 = new string('2', 32);
        using (Gui gui = new Gui())
        {
            gui.Click("Three Component Injection");
            gui.Enter(c1);
            gui.Window("Please Enter Second Component Value");
            gui.Enter(c2);
            gui.Window("Please Enter Third Component Value");
            gui.Enter(Xor(Xor(c1, c2), KEY));
            gui.Window("Success");
            Assert.StartsWith("0200020110" + KEY, gui.Exchanges("PED_WRITE_KEY")[0].Split(' ')[1]);
        }
    }

    [Fact]
    public void DeleteAllKeysErasesThePadAndShowsAFailure()
    {
        string replies = Path.GetTempFileName();
        File.WriteAllLines(replies, new[] { "PED_ERASE 5", "PED_ERASE 0" });
        using (Gui gui = new Gui("stubs/usbserial/start-tmkgenerator.sh " + replies))
        {
            gui.Click("Delete All Keys");
            gui.Window("Failure");
            gui.Click("OK");
            gui.Click("Delete All Keys");
            // The second erase has an empty request and payload and result code 0; a beep follows
            // it.
            Assert.Equal("PED_ERASE  -> 0 ", gui.Exchanges("PED_ERASE", 2)[1]);
            gui.Exchanges("BASE_BEEP");
        }
        File.Delete(replies);
    }

    [Fact]
    public void InputDialogWantsThirtyTwoCharactersAndPreviewsTheCheckValue()
    {
        // The preview is the first six hex digits of the check value; a key whose two halves are
        // the same makes it throw.
        Assert.Equal("08D7B4", TMKGenerator.InputDialog.GetKCVDES(KEY));
        Assert.Throws<System.Security.Cryptography.CryptographicException>(() => TMKGenerator.InputDialog.GetKCVDES(KEY.Substring(0, 16) + KEY.Substring(0, 16)));
        using (Gui gui = new Gui())
        {
            gui.Click("Single Key Injection");
            gui.Type(KEY.Substring(0, 31));
            // The dialog shows a running count of the characters typed.
            gui.Window("31");
            gui.Click("OK");
            // OK with 31 characters shows a warning and leaves the dialog open.
            gui.Window("Please Enter a 32 Digit Value.!");
            gui.Window("InputDialog");
            gui.Type(KEY.Substring(31));
            gui.Window("32");
            gui.Window("Key Check Value is 08D7B4");
            gui.Click("Cancel");
            Assert.Null(gui.Find("InputDialog", 2));
            gui.Click("Single Key Injection");
            // Thirty-two characters that include the non-hex 'G' are rejected in the same way.
            gui.Type(KEY.Substring(1) + "G");
            gui.Window("32");
            gui.Click("OK");
            gui.Window("Please Enter a 32 Digit Value.!");
            gui.Click("Cancel");
            // No key was written by any of the rejected or cancelled entries.
            Assert.DoesNotContain("PED_WRITE_KEY", File.ReadAllText(gui.log));
        }
    }
}
