/*
 * Exercises the entry, pboc and integrate members of ClssManager against a scripted Terminal. Each
 * test fills model records with non-zero markers, lets the manager send them, then compares the
 * request hex with the record's own serialToBuffer output, so the request must carry the record
 * unchanged. Scripted replies use the same formats, often a 4-byte big-endian length before the
 * data, and the checks show how each manager strips or keeps that prefix.
 */
using com.jalrera.mposapi;
using com.jalrera.mposapi.model;
using Xunit;

public class ClssTests
{
    /// <summary>
    /// Hex form of AID below; requests carry it after a length byte 05 or a key index.
    /// </summary>
    const string RID = "A000000003";
    static readonly byte[] AID = { 0xA0, 0, 0, 0, 3 };

    static string Hex(byte[] b) { return Terminal.Hex(b); }

    [Fact]
    public void EntryPointSelectsTheApplication()
    {
        CLSS_PRE_PROC_INFO pre = new CLSS_PRE_PROC_INFO();
        // Non-zero markers such as 100000 and 5 make a field sent or read at the wrong offset show
        // up as a mismatch.
        pre.ulRdClssTxnLmt = 100000;
        CLSS_PRE_PROC_INTER_INFO inter = new CLSS_PRE_PROC_INTER_INFO();
        inter.ucAidLen = 5;
        CLSS_TRANS_PARAM trans = new CLSS_TRANS_PARAM();
        trans.ulAmntAuth = 1500;
        using (Terminal t = new Terminal(
            "CLSS_ENTRY_READ_VER_INFO 0 0456312E30",
            "CLSS_ENTRY_FINAL_SELECT 0 0203A1A2A3",
            "CLSS_ENTRY_GET_PRE_PROC_INTER_FLG 0 " + Hex(inter.serialToBuffer()),
            "CLSS_ENTRY_GET_FINAL_SELECT_DATA 0 000000026F00",
            "CLSS_ENTRY_GET_ERROR_CODE 0 FFFFFFE1"))
        {
            ClssManager.Entry entry = new ClssManager().entry;
            // The version reply 04 plus four bytes reads back as the four-character text V1.0.
            Assert.Equal("V1.0", entry.readVerInfo());
            entry.addAidList(AID, 1, ClssManager.CLSS_KERNTYPE_VIS);
            // 05 is the AID length, then the AID, then 01, then CLSS_KERNTYPE_VIS sent as 03.
            Assert.Equal("05" + RID + "0103", t.Request("CLSS_ENTRY_ADD_AID_LIST"));
            entry.delAidList(AID);
            Assert.Equal("05" + RID, t.Request("CLSS_ENTRY_DEL_AID_LIST"));
            entry.delAllAidList();
            entry.setPreProcInfo(pre);
            Assert.Equal(Hex(pre.serialToBuffer()), t.Request("CLSS_ENTRY_SET_PRE_PROC_INFO"));
            entry.delPreProcInfo(AID);
            entry.delAllPreProcInfo();
            entry.preTransProc(trans);
            Assert.Equal(Hex(trans.serialToBuffer()), t.Request("CLSS_ENTRY_PRE_TRANS_PROC"));
            entry.appSlt(0, 1);
            // appSlt(0, 1) sends each argument as one byte.
            Assert.Equal("0001", t.Request("CLSS_ENTRY_APPSLT"));
            byte[] selected = new byte[8];
            Assert.Equal(0, entry.finalSelect(selected));
            // finalSelect returns 0 and copies all five reply bytes into the start of the 8-byte
            // buffer, leaving the rest zero.
            Assert.Equal("0203A1A2A3000000", Hex(selected));
            entry.delCurCandApp();
            Assert.Equal(5, entry.getPreProcInterFlg().ucAidLen);
            // The reply 00000002 is a 4-byte big-endian length, so only 6F00 is returned.
            Assert.Equal("6F00", Hex(entry.getFinalSelectData()));
            CLSS_TM_AID_LIST aid = new CLSS_TM_AID_LIST();
            entry.appSelectUnlockApp(trans, aid);
            // The unlock request is the 19-byte transaction record followed at once by the AID
            // list record, with nothing between them.
            Assert.Equal(Hex(trans.serialToBuffer()) + Hex(aid.serialToBuffer()), t.Request("CLSS_ENTRY_APP_SELECT_UNLOCK_APP"));
            // FFFFFFE1 is read as a signed 32-bit int: 0x100000000 minus 0xFFFFFFE1 is 31, so -31.
            Assert.Equal(-31, entry.getErrorCode());
            entry.setMCVersion(3);
            Assert.Equal("03", t.Request("CLSS_ENTRY_SET_MC_VERSION"));
        }
    }

    [Fact]
    public void KernelProcessesTheTransaction()
    {
        CLSS_READER_PARAM reader = new CLSS_READER_PARAM();
        reader.ucTmType = 0x22;
        EMV_CAPK capk = new EMV_CAPK();
        capk.KeyID = 8;
        using (Terminal t = new Terminal(
            "CLSS_PBOC_READ_VER_INFO 0 0456312E30",
            "CLSS_PBOC_GET_TLV_DATA 0 000000029F26",
            "CLSS_PBOC_GET_READER_PARAM 0 " + Hex(reader.serialToBuffer()),
            "CLSS_PBOC_GET_CAPK 0 " + Hex(capk.serialToBuffer()),
            "CLSS_PBOC_PROC_TRANS 0 0102",
            "CLSS_PBOC_CARD_AUTH 0 0304",
            "CLSS_PBOC_GET_CVM_TYPE 0 11",
            "CLSS_PBOC_GET_TRACK1_MAP_DATA 0 03423132",
            "CLSS_PBOC_GET_TRACK2_MAP_DATA 0 023B31",
            "CLSS_PBOC_GET_GPO_DATA 0 0000000180",
            "CLSS_PBOC_RESEND_LAST_CMD 0 9000",
            "CLSS_PBOC_GET_DATA_CMD 0 0000000101",
            "CLSS_PBOC_PROC_TRANS_UNLOCK_APP 0 02"))
        {
            ClssManager.Pboc pboc = new ClssManager().pboc;
            Assert.Equal("V1.0", pboc.readVerInfo());
            Assert.Equal("9F26", Hex(pboc.getTLVData(0x9F26)));
            // The tag goes out as its two bytes, 9F26.
            Assert.Equal("9F26", t.Request("CLSS_PBOC_GET_TLV_DATA"));
            pboc.setTLVData(0x9F02, new byte[] { 0x10 });
            // Tag 9F02, then the value length 1 as four bytes, then the value 10.
            Assert.Equal("9F020000000110", t.Request("CLSS_PBOC_SET_TLV_DATA"));
            pboc.setEMVUnknownTLVData(0xDF01, new byte[] { 0x20 });
            Assert.Equal("DF010000000120", t.Request("CLSS_PBOC_SET_EMV_UNKNOWN_TLV_DATA"));
            pboc.setReaderParam(reader);
            Assert.Equal(Hex(reader.serialToBuffer()), t.Request("CLSS_PBOC_SET_READER_PARAM"));
            Assert.Equal(0x22, pboc.getReaderParam().ucTmType);
            CLSS_PBOC_AID_PARAM aidParam = new CLSS_PBOC_AID_PARAM();
            aidParam.ulTermFLmt = 0x100;
            pboc.setAidParam(aidParam);
            Assert.Equal(Hex(aidParam.serialToBuffer()), t.Request("CLSS_PBOC_SET_AID_PARAM"));
            pboc.addCAPK(capk);
            Assert.Equal(8, pboc.getCAPK(8).KeyID);
            pboc.delCAPK(8, AID);
            // Key index 08, then the five RID bytes.
            Assert.Equal("08" + RID, t.Request("CLSS_PBOC_DEL_CAPK"));
            pboc.delAllCAPK();
            pboc.addRevocList(new EMV_REVOC_LIST());
            pboc.delRevocList(8, AID);
            Assert.Equal("08" + RID, t.Request("CLSS_PBOC_DEL_REVOC_LIST"));
            pboc.delAllRevocList();
            pboc.setFinalSelectData(new byte[] { 0x6F, 0x01 });
            // Outgoing data carries the same 4-byte length prefix used in replies.
            Assert.Equal("000000026F01", t.Request("CLSS_PBOC_SET_FINAL_SELECT_DATA"));
            pboc.setTransData(new CLSS_TRANS_PARAM(), new CLSS_PRE_PROC_INTER_INFO());
            // Two hex digits per byte: the 19-byte transaction record plus a 38-byte record give
            // 114 characters.
            Assert.Equal(2 * (19 + 38), t.Request("CLSS_PBOC_SET_TRANS_DATA").Length);
            byte[] result = new byte[2];
            Assert.Equal(0, pboc.procTrans(result));
            // procTrans returns 0 and fills the caller's 2-byte buffer with the reply bytes.
            Assert.Equal("0102", Hex(result));
            Assert.Equal(0, pboc.cardAuth(result));
            Assert.Equal("0304", Hex(result));
            // The single reply byte 11 is expected to equal RD_CVM_ONLINE_PIN.
            Assert.Equal(ClssManager.RD_CVM_ONLINE_PIN, pboc.getCvmType());
            // Track replies are a length byte then text: 03 gives the three characters B12, and 02
            // gives ;1.
            Assert.Equal("B12", pboc.getTrack1MapData());
            Assert.Equal(";1", pboc.getTrack2MapData());
            // GPO and get-data replies carry a 4-byte length before the data, which is stripped.
            Assert.Equal("80", Hex(pboc.getGPOData()));
            // reSendLastCmd returns the reply bytes as they are, with no length prefix removed.
            Assert.Equal("9000", Hex(pboc.reSendLastCmd()));
            Assert.Equal("01", Hex(pboc.getDataCmd(0x9F36)));
            Assert.Equal("9F36", t.Request("CLSS_PBOC_GET_DATA_CMD"));
            // The single reply byte 02 is returned as the int 2.
            Assert.Equal(2, pboc.procTransUnlockApp());
        }
    }

    [Fact]
    public void IntegratedFlowRunsFromInitToFinish()
    {
        // Markers at scattered offsets show, after the round trips through transStart and
        // transWaveFinish, that each part of SYS_PROC_INFO is decoded in the right place.
        SYS_PROC_INFO info = new SYS_PROC_INFO();
        info.szTrack2[0] = (byte)';';
        info.iClssStatus = 0x9F26;
        info.stTranLog.ucTransType = 0x20;
        info.sPinBlock[7] = 0x77;
        POSLOG log = new POSLOG();
        using (Terminal t = new Terminal(
            "CLSS_INTEGRATE_WAIT_CARD_STATUS 0 01",
            "CLSS_INTEGRATE_TRANS_START 0 " + Hex(info.serialToBuffer()),
            "CLSS_INTEGRATE_TRASN_WAVE_FINISH 0 " + Hex(info.serialToBuffer())))
        {
            ClssManager.Integrate integrate = new ClssManager().integrate;
            EMV_CAPK capk = new EMV_CAPK();
            integrate.downloadCAPK(capk);
            Assert.Equal(Hex(capk.serialToBuffer()), t.Request("CLSS_INTEGRATE_DOWNLOAD_CAPK"));
            CLSS_PRE_PROC_INFO pre = new CLSS_PRE_PROC_INFO();
            integrate.downloadApp(1, pre);
            // The app index 01 precedes the pre-processing record.
            Assert.Equal("01" + Hex(pre.serialToBuffer()), t.Request("CLSS_INTEGRATE_DOWNLOAD_APP"));
            integrate.downloadVisaReaderParam(new CLSS_READER_PARAM());
            CLSS_READER_PARAM_MC mc = new CLSS_READER_PARAM_MC();
            mc.ucTmTypeFlg = 1;
            mc.ucTmType = 0x22;
            integrate.downloadMCReaderParam(mc);
            // The flag 1 and type 0x22 must appear at offsets 288 and 289 exactly as
            // serialToBuffer places them.
            Assert.Equal(Hex(mc.serialToBuffer()), t.Request("CLSS_INTEGRATE_DOWNLOAD_MC_READER_PARAM"));
            integrate.downloadMCAidParam(new CLSS_MC_AID_PARAM_MC());
            integrate.downloadVisaAidParam(new CLSS_VISA_AID_PARAM());
            integrate.downloadMCTermConfig(new CLSS_TERM_CONFIG_MC());
            integrate.deleteOneCAPK(8, AID);
            // Key index 08, then the RID, the same layout the pboc delete uses.
            Assert.Equal("08" + RID, t.Request("CLSS_INTEGRATE_DELETE_ONE_CAPK"));
            integrate.deleteAllCAPK();
            integrate.deleteOneAID(AID);
            // Deleting an AID sends its length 05 before the AID bytes.
            Assert.Equal("05" + RID, t.Request("CLSS_INTEGRATE_DELETE_ONE_AID"));
            integrate.deleteAllAID();

            integrate.transInit(log);
            // transInit sends the POSLOG record as serialized, and afterwards the passed object
            // holds uiTimeOut 500.
            Assert.Equal(Hex(log.serialToBuffer()), t.Request("CLSS_INTEGRATE_TRANS_INIT"));
            Assert.Equal(500, log.uiTimeOut);
            Assert.Equal(1, integrate.waitCardStatus());
            // After waitCardStatus the shared receiveTimeout is expected at 10000 ms; because the
            // ConfigManager is shared, that value carries into later calls and tests.
            Assert.Equal(10000, ConfigManager.getInstance().receiveTimeout);
            SYS_PROC_INFO started = integrate.transStart();
            Assert.Equal((byte)';', started.szTrack2[0]);
            Assert.Equal(0x9F26, started.iClssStatus);
            Assert.Equal(0x20, started.stTranLog.ucTransType);
            Assert.Equal(0x77, started.sPinBlock[7]);
            SYS_PROC_INFO finished = integrate.transWaveFinish(new byte[] { 0x71, 0x00 });
            // Wave finish sends the 2-byte big-endian length 0002 before the bytes 71 00.
            Assert.Equal("00027100", t.Request("CLSS_INTEGRATE_TRASN_WAVE_FINISH"));
            Assert.Equal(0x9F26, finished.iClssStatus);
            integrate.transCancel();
            t.Exchange("CLSS_INTEGRATE_TRANS_CANCEL");
        }
    }
}
