using com.jalrera.mposapi;
using com.jalrera.mposapi.model;
using Xunit;

public class PedTests
{
    const string KEY = "0123456789ABCDEFFEDCBA9876543210";

    /// <summary>
    /// Turns a hex string into bytes, two characters per byte, so "0A0B" gives {0x0A, 0x0B}; an odd
    /// final character is dropped by the halving, and a non-hex pair makes Convert.ToByte throw.
    /// </summary>
    static byte[] Bytes(string hex)
    {
        byte[] b = new byte[hex.Length / 2];
        for (int i = 0; i < b.Length; i++)
            b[i] = System.Convert.ToByte(hex.Substring(2 * i, 2), 16);
        return b;
    }

    [Fact]
    public void KeysAreWrittenCheckedAndErased()
    {
        using (Terminal t = new Terminal("PED_GET_VER 0 0556312E3030"))
        {
            PedManager ped = new PedManager();
            ST_KEY_INFO key = new ST_KEY_INFO();
            key.ucSrcKeyType = PedManager.PED_TLK;
            key.ucDstKeyType = PedManager.PED_TMK;
            key.ucDstKeyIdx = 1;
            key.iDstKeyLen = 16;
            System.Array.Copy(Bytes(KEY), key.aucDstKeyValue, 16);
            ped.pedWriteKey(key, new ST_KCV_INFO());
            // The request ends its header with 0x10, the 16-byte key length, right before the key
            // bytes; the byte before that matches the destination index 1.
            Assert.StartsWith("0100020110" + KEY, t.Request("PED_WRITE_KEY"));

            ST_KCV_INFO kcv = new ST_KCV_INFO();
            ped.pedGetKcv(PedManager.PED_TMK, 1, kcv);
            // Only the first four check-value bytes are compared, as eight hex characters.
            Assert.Equal("08D7B4FB", Terminal.Hex(kcv.aucCheckBuf).Substring(0, 8));

            ped.pedErase();
            // Once the keys are erased, reading the same TMK check value must fail with the error
            // code one below PED_ERR_START.
            PedException e = Assert.Throws<PedException>(() => ped.pedGetKcv(PedManager.PED_TMK, 1, new ST_KCV_INFO()));
            Assert.Equal(PedException.PED_ERR_START - 1, e.exceptionCode);

            ped.pedSetKeyTag(Bytes("0102030405"));
            Assert.Equal("0102030405", t.Request("PED_SET_KEY_TAG"));
            ped.pedWriteTIK(1, 2, 16, Bytes(KEY), Bytes("FFFF9876543210E00000"), new ST_KCV_INFO());
            // Group 1, index 2 and length 0x10 come first, then the 16 key bytes and the 10-byte
            // KSN.
            Assert.StartsWith("010210" + KEY + "FFFF9876543210E00000", t.Request("PED_WRITE_TIK"));
            ST_RSA_KEY rsa = new ST_RSA_KEY();
            rsa.iModulusLen = 1024;
            rsa.aucModulus[0] = 0xC5;
            ped.pedWriteRsaKey(3, rsa);
            string rsaRequest = t.Request("PED_WRITE_RSA_KEY");
            // The RSA request is 1161 bytes, so its hex form is twice that; it starts with index
            // 03 and 1024 as the 4-byte big-endian 00000400.
            Assert.Equal(2 * 1161, rsaRequest.Length);
            Assert.Equal("0300000400", rsaRequest.Substring(0, 10));
            // The first modulus byte sits at byte offset 389, so its hex offset is 2 * 389.
            Assert.Equal("C5", rsaRequest.Substring(2 * (1 + 388), 2));
            // The scripted version reply is a length byte 05 followed by the five characters of
            // "V1.00".
            Assert.Equal("V1.00", ped.pedGetVer());
            ped.pedSetFunctionKey(5);
            Assert.Equal("05", t.Request("PED_SET_FUNCKEY"));
        }
    }

    [Fact]
    public void CryptoCallsFrameTheirDataAndReturnTheResults()
    {
        // Each reply line gives the command name, the result code 0 and the reply payload in hex.
        using (Terminal t = new Terminal(
            "PED_MS_GET_MAC 0 A1A2A3A4A5A6A7A8",
            "PED_MS_CALC_DES 0 0010" + new string('B', 32),
            "PED_MS_GET_PIN 0 C1C2C3C4C5C6C7C8",
            "PED_ICC_VERIFY_PLAIN_PIN 0 9000",
            "PED_ICC_VERIFY_CIPHER_PIN 0 6983",
            "PED_RSA_RECOVER 0 01020304" + new string('E', 256)))
        {
            PedManager ped = new PedManager();
            Assert.Equal("A1A2A3A4A5A6A7A8", Terminal.Hex(ped.pedGetMac(4, Bytes("00112233445566778899AABBCCDDEEFF"), 16, PedManager.PED_MAC_MODE_ANSIX9_19)));
            // Key index 04, a 2-byte length 0x0010 for 16 bytes, the data, then the MAC mode sent
            // as 02.
            Assert.Equal("04001000112233445566778899AABBCCDDEEFF02", t.Request("PED_MS_GET_MAC"));

            Assert.Equal(new string('B', 32), Terminal.Hex(ped.pedCalcDES(5, Bytes("00112233445566778899AABBCC"), 13, PedManager.PED_ENCRYPT)));
            // The 13 data bytes are zero-padded to 16, so the length field is 0010; the encrypt
            // flag 01 comes last. The reply's own 0010 length prefix is stripped, leaving the 16
            // B-bytes.
            Assert.Equal("05001000112233445566778899AABBCC00000001", t.Request("PED_MS_CALC_DES"));

            Assert.Equal("C1C2C3C4C5C6C7C8", Terminal.Hex(ped.pedGetPinBlock(3, "4,6", Bytes("123456789012"), PedManager.PED_PINBLOCK_ISO9564_0, 30000)));
            // Key index, the length 03 and ASCII "4,6", the PAN length 06 and its bytes, mode 00,
            // then 30000 as the 4-byte 00007530.
            Assert.Equal("0303342C36" + "06123456789012" + "00" + "00007530", t.Request("PED_MS_GET_PIN"));

            Assert.Equal("9000", Terminal.Hex(ped.pedVerifyPlainPin(1, "4", 0, -1)));
            // A timeout of -1 goes out as FFFFFFFF, and the 9000 status reply is returned as it
            // is.
            Assert.Equal("01013400FFFFFFFF", t.Request("PED_ICC_VERIFY_PLAIN_PIN"));
            // The configured receive timeout still reads 10000 after the call.
            Assert.Equal(10000, ConfigManager.getInstance().receiveTimeout);

            RSA_PINKEY pinKey = new RSA_PINKEY();
            pinKey.iModulusLen = 128;
            pinKey.aucIccRandom[7] = 0x99;
            Assert.Equal("6983", Terminal.Hex(ped.pedVerifyCipherPin(1, "4", pinKey, 0, 1000)));
            string cipherRequest = t.Request("PED_ICC_VERIFY_CIPHER_PIN");
            Assert.Equal(2 * 285, cipherRequest.Length);
            // The request is 285 bytes; its last six are the final ICC random byte 99, mode 00 and
            // 1000 as 000003E8.
            Assert.Equal("99" + "00" + "000003E8", cipherRequest.Substring(2 * 279));

            byte[] plain = new byte[4];
            byte[] keyInfo = new byte[128];
            // The reply is split by the caller's buffers: the first 4 bytes fill plain, the next
            // 128 fill keyInfo, and the output object carries the same data.
            PedManager.RsaRecoverOutput recovered = ped.pedRsaRecover(2, Bytes("0A0B0C0D"), plain, keyInfo);
            // Key index 02, the 4-byte length 00000004, then the data.
            Assert.Equal("02000000040A0B0C0D", t.Request("PED_RSA_RECOVER"));
            Assert.Equal("01020304", Terminal.Hex(plain));
            Assert.Equal(0xEE, keyInfo[127]);
            Assert.Equal("01020304", Terminal.Hex(recovered.pucData));
            Assert.Equal(0xEE, recovered.pucKeyInfo[127]);
        }
    }

    [Fact]
    public void DukptCallsSendTheGroupAndSplitKsnFromResult()
    {
        // A 10-byte KSN, which every DUKPT reply below appends after its result.
        const string KSN = "FFFF9876543210E00001";
        using (Terminal t = new Terminal(
            "PED_DUKPT_GET_KSN 0 " + KSN,
            "PED_DUKPT_GET_PIN 0 D1D2D3D4D5D6D7D8" + KSN,
            "PED_DUKPT_GET_MAC 0 E1E2E3E4E5E6E7E8" + KSN,
            "PED_DUKPT_DES 0 0008F1F2F3F4F5F6F7F8" + KSN))
        {
            PedManager ped = new PedManager();
            Assert.Equal(KSN, Terminal.Hex(ped.pedGetDukptKSN(1)));
            Assert.Equal("01", t.Request("PED_DUKPT_GET_KSN"));
            ped.pedDukptIncreaseKsn(2);
            Assert.Equal("02", t.Request("PED_DUKPT_INCREASE_KSN"));

            byte[] ksn = new byte[10], pinBlock = new byte[8];
            PedManager.PinDukptOutput pin = ped.pedGetPinDukpt(1, "4", Bytes("123456789012"), ksn, pinBlock, 0, 1000);
            Assert.Equal("010134" + "06123456789012" + "00" + "000003E8", t.Request("PED_DUKPT_GET_PIN"));
            Assert.Equal("D1D2D3D4D5D6D7D8", Terminal.Hex(pinBlock));
            Assert.Equal(KSN, Terminal.Hex(ksn));
            // The reply's leading 8 bytes go to the PIN block and the trailing 10 to the KSN, both
            // into the caller's arrays and into the output.
            Assert.Equal("D1D2D3D4D5D6D7D8" + KSN, Terminal.Hex(pin.pinBlockOut) + Terminal.Hex(pin.ksnOut));

            byte[] mac = new byte[8];
            PedManager.MacDukptOutput macOut = ped.pedGetMacDukpt(1, Bytes("0011223344556677"), 8, mac, ksn, PedManager.PED_MAC_MODE_1);
            // Group 01, the 2-byte length 0008, the data, then mode 01.
            Assert.Equal("0100080011223344556677" + "01", t.Request("PED_DUKPT_GET_MAC"));
            Assert.Equal("E1E2E3E4E5E6E7E8", Terminal.Hex(mac));
            Assert.Equal("E1E2E3E4E5E6E7E8" + KSN, Terminal.Hex(macOut.macOut) + Terminal.Hex(macOut.ksnOut));

            byte[] data = new byte[8];
            PedManager.DukptDesOutput des = ped.pedDukptDes(1, PedManager.PED_DUKPT_DES_WITH_DES_KEY, new byte[8], 8, Bytes("0011223344556677"), data, ksn, PedManager.PED_DUKPT_DES_CBC_ENCRYPTION);
            // Group, key variant 01, the 8-byte zero IV, length 0008, the data, then CBC-encrypt
            // mode 03; the reply's 0008 prefix is stripped before the 8 data bytes.
            Assert.Equal("0101" + "0000000000000000" + "0008" + "0011223344556677" + "03", t.Request("PED_DUKPT_DES"));
            Assert.Equal("F1F2F3F4F5F6F7F8", Terminal.Hex(data));
            Assert.Equal(KSN, Terminal.Hex(ksn));
            Assert.Equal("F1F2F3F4F5F6F7F8" + KSN, Terminal.Hex(des.dataOut) + Terminal.Hex(des.ksnOut));
        }
    }
}
