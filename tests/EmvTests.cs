/*
 * Runs EmvManager configuration, transaction and callback calls against a scripted Terminal,
 * checking each request's hex payload and what the calls return. Structures are compared through
 * serialToBuffer, so each model type's wire form is whatever it serializes to. A string with ">"
 * scripts a callback that the terminal raises while the named command runs, followed by the
 * callback's data. Answer returns the hex that went back for that callback. Handler records what
 * the callbacks receive and fills their out-buffers, so the answers can be checked byte by byte.
 */
using System.Text;
using com.jalrera.mposapi;
using com.jalrera.mposapi.model;
using Xunit;

public class EmvTests
{
    /// <summary>
    /// The five RID bytes A0 00 00 00 03 in hex, as they appear after the index or length byte in
    /// the delete requests.
    /// </summary>
    const string RID = "A000000003";

    static string Hex(byte[] b) { return Terminal.Hex(b); }

    /// <summary>
    /// The name's ASCII is copied into the fixed AppName array, so a name longer than that array
    /// makes CopyTo throw.
    /// </summary>
    static EMV_APPLIST App(string name)
    {
        EMV_APPLIST app = new EMV_APPLIST();
        Encoding.ASCII.GetBytes(name).CopyTo(app.AppName, 0);
        app.AidLen = 5;
        app.FloorLimit = 5000;
        return app;
    }

    [Fact]
    public void ConfigurationGoesOutAndComesBack()
    {
        EMV_PARAM param = new EMV_PARAM();
        param.TerminalType = 0x22;
        EMV_CAPK capk = new EMV_CAPK();
        capk.KeyID = 9;
        capk.ModulLen = 248;
        EMV_MCK_PARAM mck = new EMV_MCK_PARAM();
        mck.ucBypassPin = 1;
        EMV_APPLABEL_LIST label = new EMV_APPLABEL_LIST();
        label.ucAidLen = 7;
        using (Terminal t = new Terminal(
            "EMV_GET_PARAM 0 " + Hex(param.serialToBuffer()),
            "EMV_GET_TLV_DATA 0 000000020156",
            "EMV_GET_CAPK 0 " + Hex(capk.serialToBuffer()),
            "EMV_CHECK_CAPK -12 09" + RID,
            "EMV_GET_APP 0 " + Hex(App("VISA").serialToBuffer()),
            "EMV_GET_MCK_PARAM 0 " + Hex(mck.serialToBuffer()),
            "EMV_READ_VER_INFO 0 0456312E30",
            "EMV_GET_LABEL_LIST 0 02" + Hex(new EMV_APPLABEL_LIST().serialToBuffer()) + Hex(label.serialToBuffer()),
            "EMV_GET_LOG_ITEM 0 00000006000000001000",
            "EMV_READ_SINGLE_LOAD_LOG -21",
            "EMV_READ_ALL_LOAD_LOGS 0 000000039F0200"))
        {
            EmvManager emv = new EmvManager();
            // The EMV_GET_PARAM reply is scripted with the same serialized bytes, so TerminalType
            // 0x22 survives the round trip.
            emv.setParameter(param);
            Assert.Equal(Hex(param.serialToBuffer()), t.Request("EMV_SET_PARAM"));
            Assert.Equal(0x22, emv.getParameter().TerminalType);

            // The request is the two-byte tag 9F1A, a four-byte length 00000002, then the value.
            emv.setTLVData(0x9F1A, new byte[] { 0x01, 0x56 });
            Assert.Equal("9F1A000000020156", t.Request("EMV_SET_TLV_DATA"));
            DataModel.DataWithEncryptionMode tlv = emv.getTLVData(0x5F2A);
            Assert.Equal("5F2A", t.Request("EMV_GET_TLV_DATA"));
            Assert.Equal("0156", Hex(tlv.data));
            Assert.Equal(DataModel.EncryptionMode.CLEAR, tlv.encMode);
            emv.initTLVData();

            emv.addCAPK(capk);
            Assert.Equal(Hex(capk.serialToBuffer()), t.Request("EMV_ADD_CAPK"));
            Assert.Equal(248, emv.getCAPK(9).ModulLen);
            emv.delCAPK(9, new byte[] { 0xA0, 0, 0, 0, 3 });
            // Delete requests put key index 9 before the RID. delApp instead puts the RID's
            // length, 05, first.
            Assert.Equal("09" + RID, t.Request("EMV_DEL_CAPK"));
            byte[] keyId = new byte[1], rid = new byte[5];
            // The -12 result does not throw: checkCAPK returns false and still copies the reply's
            // key index and RID into the caller's buffers.
            Assert.False(emv.checkCAPK(keyId, rid));
            Assert.Equal(RID, Hex(rid));
            emv.delAllCAPK();

            emv.addApp(App("VISA"));
            Assert.Equal(Hex(App("VISA").serialToBuffer()), t.Request("EMV_ADD_APP"));
            EMV_APPLIST app = emv.getApp(0);
            Assert.Equal(5000, app.FloorLimit);
            Assert.Equal((byte)'V', app.AppName[0]);
            emv.delApp(new byte[] { 0xA0, 0, 0, 0, 3 });
            Assert.Equal("05" + RID, t.Request("EMV_DEL_APP"));
            emv.delAllApp();

            EMV_REVOC_LIST revoc = new EMV_REVOC_LIST();
            revoc.ucIndex = 9;
            emv.addRevocList(revoc);
            Assert.Equal(Hex(revoc.serialToBuffer()), t.Request("EMV_ADD_REVOC_LIST"));
            emv.delRevocList(9, new byte[] { 0xA0, 0, 0, 0, 3 });
            Assert.Equal("09" + RID, t.Request("EMV_DEL_REVOC_LIST"));
            emv.delAllRevocList();

            EMV_ELEMENT_ATTR attr = new EMV_ELEMENT_ATTR();
            attr.Tag = 0x5F24;
            emv.addIccTag(new[] { attr });
            // A tag list goes as a count byte, 01, followed by each serialized attribute.
            Assert.Equal("01" + Hex(attr.serialToBuffer()), t.Request("EMV_ADD_ICC_TAG"));
            emv.setScriptProcMethod(EmvManager.EMV_SCRIPT_PROC_UNIONPAY);
            Assert.Equal("01", t.Request("EMV_SET_SCRIPT_PROC_METHOD"));
            emv.setPCIModeParam(30000, "4,6");
            // 30000 ms is 0x00007530, followed by "4,6" behind its length byte 03.
            Assert.Equal("0000753003342C36", t.Request("EMV_SET_PCI_MODE_PARAM"));
            emv.setMCKParam(mck);
            Assert.Equal(Hex(mck.serialToBuffer()), t.Request("EMV_SET_MCK_PARAM"));
            Assert.Equal(1, emv.getMCKParam().ucBypassPin);
            EMV_TM_ECP_PARAM ecp = new EMV_TM_ECP_PARAM();
            ecp.ulECTTLVal = 100000;
            emv.setTmECPParam(ecp);
            Assert.Equal(Hex(ecp.serialToBuffer()), t.Request("EMV_SET_TM_ECP_PARAM"));
            emv.setConfigFlag(EmvManager.EMV_CONFIG_FLAG_BIT_SUPPORT_ADVICE | EmvManager.EMV_CONFIG_FLAG_BIT_SUPPORT_TRANSLOG);
            // The two flag bits together encode as 0x05.
            Assert.Equal("05", t.Request("EMV_SET_CONFIG_FLAG"));
            // The reply 04 56312E30 is a length byte followed by "V1.0".
            Assert.Equal("V1.0", emv.readVerInfo());

            // The label reply starts with count 02, then two serialized labels; the second carries
            // ucAidLen 7.
            EMV_APPLABEL_LIST[] labels = emv.getLabelList();
            Assert.Equal(2, labels.Length);
            Assert.Equal(7, labels[1].ucAidLen);

            // The log item reply is a four-byte length, 6, then the value, and only the value is
            // returned.
            Assert.Equal("000000001000", Hex(emv.getLogItem(0x9F02)));
            Assert.Equal("9F02", t.Request("EMV_GET_LOG_ITEM"));
            // Record and load-log numbers go out as four bytes. A 0 result gives true, and the -21
            // result gives false rather than an exception.
            Assert.True(emv.readLogRecord(1));
            Assert.Equal("00000001", t.Request("EMV_READ_LOG_RECORD"));
            emv.clearTransLog();
            Assert.False(emv.readSingleLoadLog(2));
            Assert.Equal("00000002", t.Request("EMV_READ_SINGLE_LOAD_LOG"));
            // The four-byte length 00000003 is dropped, and the three bytes after it are returned.
            Assert.Equal("9F0200", Hex(emv.readAllLoadLogs()));
        }
    }

    [Fact]
    public void TransactionStepsSendTheirDataAndReturnTheResults()
    {
        CLSS_TRANS_PARAM clss = new CLSS_TRANS_PARAM();
        clss.ulAmntAuth = 1000;
        // Start raises the amount callback with flag 00 and then ends with result 0 and data 01.
        // Card authentication and transaction processing reply with bare result codes 2 and 1.
        using (Terminal t = new Terminal(
            "EMV_START_TRANS > EMV_CALLBACK_INPUT_AMOUNT 00",
            "EMV_START_TRANS 0 01",
            "EMV_CARD_AUTH 2",
            "EMV_PROC_TRANS 1",
            "EMV_COMPLETE_TRANS 0 01"))
        {
            EmvManager emv = new EmvManager();
            Handler handler = new Handler();
            emv.setCallbackHandler(handler);
            try
            {
                emv.setAmount("1000", "0");
                // Each amount is six BCD bytes, so "1000" becomes 000000001000.
                Assert.Equal("000000001000000000000000", t.Request("EMV_SET_AMOUNT"));
                // startTrans returns the result code and the reply byte as {0, 1}. The amount 1000
                // goes as 000003E8 and -1 as FFFFFFFF.
                Assert.Equal(new[] { 0, 1 }, emv.startTrans(1000, -1));
                Assert.Equal("000003E8FFFFFFFF", t.Request("EMV_START_TRANS"));
                // With flag 00 the handler leaves amts[1] null, so the answer is result 0 followed
                // only by 1000 as 000003E8.
                Assert.Equal("00000000000003E8", t.Answer("EMV_START_TRANS", "EMV_CALLBACK_INPUT_AMOUNT"));
                Assert.Equal(EmvManager.EMV_OK, emv.appSelect(0, 7));
                Assert.Equal("0000000007", t.Request("EMV_APP_SELECT"));
                emv.readAppData();
                t.Exchange("EMV_READ_APP_DATA");
                // For these steps the bare result code is the return value: 2 maps to EMV_AC_ARQC
                // and 1 to EMV_AC_TC.
                Assert.Equal(EmvManager.EMV_AC_ARQC, emv.cardAuth());
                Assert.Equal(EmvManager.EMV_AC_TC, emv.procTrans());
                Assert.Equal(new[] { 0, 1 }, emv.completeTrans(EmvManager.EMV_ONLINE_APPROVE, new byte[] { 0x72, 0x00 }));
                // ONLINE_APPROVE goes as 00000000, followed by the script 7200 behind a two-byte
                // length.
                Assert.Equal("00000000027200", t.Request("EMV_COMPLETE_TRANS"));
                emv.switchClss(clss, new byte[] { 0x6F, 0x00 }, new byte[] { 0x77 });
                // The serialized CLSS parameters come first, then each byte array behind a
                // two-byte length: 0002 6F00 and 0001 77.
                Assert.Equal(Hex(clss.serialToBuffer()) + "00026F00" + "000177", t.Request("EMV_SWITCH_CLSS"));
            }
            finally
            {
                // The handler is cleared even when an assertion fails.
                emv.setCallbackHandler(null);
            }
        }
    }

    [Fact]
    public void CallbacksReachTheHandlerAndItsAnswersGoBack()
    {
        EMV_CANDLIST cand = new EMV_CANDLIST();
        cand.ucAidLen = 7;
        // WAIT_APP_SEL data is try count 03, app count 02 and two serialized apps. CAND_APP_SEL
        // works the same way, with 01 01 and one candidate.
        using (Terminal t = new Terminal(
            "EMV_APP_SELECT > EMV_CALLBACK_WAIT_APP_SEL 0302" + Hex(App("ONE").serialToBuffer()) + Hex(App("TWO").serialToBuffer()),
            "EMV_APP_SELECT > EMV_CALLBACK_CAND_APP_SEL 0101" + Hex(cand.serialToBuffer()),
            "EMV_PROC_TRANS > EMV_CALLBACK_INPUT_AMOUNT 01",
            "EMV_PROC_TRANS > EMV_CALLBACK_GET_HOLDER_PWD 02000300",
            "EMV_PROC_TRANS > EMV_CALLBACK_ONLINE_PROC",
            "EMV_PROC_TRANS > EMV_CALLBACK_UNKNOWN_TLV_DATA 9F5300000002",
            "EMV_PROC_TRANS > EMV_CALLBACK_REFER_PROC"))
        {
            EmvManager emv = new EmvManager();
            Handler handler = new Handler();
            emv.setCallbackHandler(handler);
            try
            {
                emv.appSelect(0, 1);
                // The handler's return value 1 goes back as four bytes, after it recorded "3 2
                // TWO" from the second app's name.
                Assert.Equal("00000001", t.Answer("EMV_APP_SELECT", "EMV_CALLBACK_WAIT_APP_SEL"));
                Assert.Equal("3 2 TWO", handler.appSel);
                Assert.Equal("00000000", t.Answer("EMV_APP_SELECT", "EMV_CALLBACK_CAND_APP_SEL"));
                Assert.Equal(7, handler.cand.ucAidLen);

                emv.procTrans();
                // Flag 01 gives amts[1] a value, so both 1000 (000003E8) and 200 (000000C8) go
                // back after result 0.
                Assert.Equal("00000000" + "000003E8" + "000000C8", t.Answer("EMV_PROC_TRANS", "EMV_CALLBACK_INPUT_AMOUNT"));
                // The PIN data 02 00 03 00 maps to pinFlag 2, tryFlag 0, remainCnt 3 and pinStatus
                // 0. receiveTimeout reads 70000 inside the callback and 10000 again after the
                // calls.
                Assert.Equal("2 0 3 0 70000", handler.pwd);
                // The answer carries result 0, respCode "00" as 3030, and each buffer cut to the
                // length the handler wrote into it.
                Assert.Equal("00000000" + "3030" + "03414243" + "00000002AABB" + "00000001CC", t.Answer("EMV_PROC_TRANS", "EMV_CALLBACK_ONLINE_PROC"));
                // Tag 9F53 and length 2 reach the handler, whose 0 result and value 5253 go back.
                Assert.Equal("00000000" + "5253", t.Answer("EMV_PROC_TRANS", "EMV_CALLBACK_UNKNOWN_TLV_DATA"));
                Assert.Equal("00000001", t.Answer("EMV_PROC_TRANS", "EMV_CALLBACK_REFER_PROC"));
                Assert.Equal(10000, ConfigManager.getInstance().receiveTimeout);
            }
            finally
            {
                emv.setCallbackHandler(null);
            }
        }
    }

    [Fact]
    public void WithoutAHandlerTheCallbacksGetTheirDefaultAnswers()
    {
        // Without a handler, app selection answers -7 (FFFFFFF9), referral 2, online processing 3
        // plus 11 zero bytes, and certificate check -1.
        using (Terminal t = new Terminal(
            "EMV_PROC_TRANS > EMV_CALLBACK_WAIT_APP_SEL 0300",
            "EMV_PROC_TRANS > EMV_CALLBACK_REFER_PROC",
            "EMV_PROC_TRANS > EMV_CALLBACK_ONLINE_PROC",
            "EMV_PROC_TRANS > EMV_CALLBACK_CERT_VERIFY"))
        {
            new EmvManager().procTrans();
            Assert.Equal("FFFFFFF9", t.Answer("EMV_PROC_TRANS", "EMV_CALLBACK_WAIT_APP_SEL"));
            Assert.Equal("00000002", t.Answer("EMV_PROC_TRANS", "EMV_CALLBACK_REFER_PROC"));
            Assert.Equal("00000003" + new string('0', 22), t.Answer("EMV_PROC_TRANS", "EMV_CALLBACK_ONLINE_PROC"));
            Assert.Equal("FFFFFFFF", t.Answer("EMV_PROC_TRANS", "EMV_CALLBACK_CERT_VERIFY"));
        }
    }

    /// <summary>
    /// Stores what the app-selection and PIN callbacks receive in public fields for the asserts,
    /// and answers the other callbacks with fixed values.
    /// </summary>
    class Handler : EmvCallbackHandler
    {
        public string appSel, pwd;
        public EMV_CANDLIST cand;

        public int onCandAppSel(int tryCnt, int appNum, EMV_CANDLIST[] apps)
        {
            cand = apps[0];
            return 0;
        }

        public int onWaitAppSel(int tryCnt, int appNum, EMV_APPLIST[] apps)
        {
            // Reads the first three name bytes of the second entry, so the array must hold at
            // least two apps.
            appSel = tryCnt + " " + appNum + " " + Encoding.ASCII.GetString(apps[1].AppName, 0, 3);
            return 1;
        }

        public int onInputAmount(string[] amts)
        {
            amts[0] = "1000";
            // amts[1] arrives null when the terminal asks for one amount only, so it is set only
            // when present.
            if (amts[1] != null)
                amts[1] = "200";
            return 0;
        }

        public int onGetHolderPwd(int pinFlag, int tryFlag, int remainCnt, int pinStatus)
        {
            pwd = pinFlag + " " + tryFlag + " " + remainCnt + " " + pinStatus + " " + ConfigManager.getInstance().receiveTimeout;
            return 0;
        }

        public int onReferProc() { return 1; }

        public int onOnlineProc(byte[] respCode, byte[] authCode, byte[] authData, byte[] script)
        {
            respCode[0] = respCode[1] = (byte)'0';
            // authCode[0] holds the length 3 ahead of ASCII "ABC". authData and script begin with
            // four-byte big-endian lengths, of which only the low byte is set.
            authCode[0] = 3;
            Encoding.ASCII.GetBytes("ABC").CopyTo(authCode, 1);
            authData[3] = 2;
            authData[4] = 0xAA;
            authData[5] = 0xBB;
            script[3] = 1;
            script[4] = 0xCC;
            return 0;
        }

        public void onAdviceProc() { }

        public void onVerifyPinOk() { }

        public int onUnknownTLVData(short tag, int len, byte[] value)
        {
            value[0] = 0x52;
            value[1] = 0x53;
            // The short tag 0x9F53 is negative, so it is cast to ushort before the comparison.
            return (ushort)tag == 0x9F53 && len == 2 ? 0 : -1;
        }

        public int onCertVerify() { return 0; }

        public int onSetParam() { return 0; }
    }
}
