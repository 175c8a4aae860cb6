/*
 * Wraps contactless card-reader commands as blocking request/response calls, grouped into three
 * helpers (entry, pboc, integrate). Each helper asks Proto.getInstance for its link and owns a
 * 10240-byte response buffer. Each method packs its arguments into a byte payload, passes that
 * with a command type to sendRecv, and then checks respCode.code. A payload may be a
 * length-prefixed AID, a two-byte tag, a four-byte big-endian length, or a model object's
 * serialToBuffer output. A zero code means success, and the result is decoded from the buffer;
 * otherwise most methods throw EmvException, while a few return null or the raw code. Integrate
 * also keeps a polling timeout that transInit sets and waitCardStatus adds to the configured
 * receive timeout, so transInit must succeed first for the longer wait to apply.
 */
using System;
using com.jalrera.mposapi.comm;
using com.jalrera.mposapi.model;

namespace com.jalrera.mposapi
{
    /// <summary>
    /// Holds no state of its own beyond the three helper objects. The methods in this class never
    /// read the constants below; the helpers take and return raw ints.
    /// </summary>
    public class ClssManager
    {
        /// <summary>
        /// Kernel type codes from 0 to 8. Each fits the single kernType byte that Entry.addAidList
        /// appends to its payload, so none is changed by that byte cast.
        /// </summary>
        public const int CLSS_KERNTYPE_DEF = 0;
        public const int CLSS_KERNTYPE_JCB = 1;
        public const int CLSS_KERNTYPE_MC = 2;
        public const int CLSS_KERNTYPE_VIS = 3;
        public const int CLSS_KERNTYPE_PBOC = 4;
        public const int CLSS_KERNTYPE_AE = 5;
        public const int CLSS_KERNTYPE_ZIP = 6;
        public const int CLSS_KERNTYPE_FLASH = 7;
        public const int CLSS_KERNTYPE_RFU = 8;

        /// <summary>
        /// Small codes from 1 to 4. No method in this class accepts or returns them directly.
        /// </summary>
        public const int CLSS_VISA_MSD = 1;
        public const int CLSS_VISA_QVSDC = 2;
        public const int CLSS_VISA_VSDC = 3;
        public const int CLSS_VISA_CONTACT = 4;

        /// <summary>
        /// Each code fits in one byte, the same width as the value getCvmType reads from
        /// respBuffer[0], so a returned CVM type can be compared with these directly.
        /// </summary>
        public const int RD_CVM_NO = 0;
        public const int RD_CVM_SIG = 0x10;
        public const int RD_CVM_ONLINE_PIN = 0x11;
        public const int RD_CVM_OFFLINE_PIN = 0x12;
        public const int RD_CVM_CONSUMER_DEVICE = 0x1F;

        /// <summary>
        /// Public and assigned once in the constructor. Each helper fetches its own Proto
        /// reference, so replacing one field affects only that helper.
        /// </summary>
        public Entry entry;
        public Pboc pboc;
        public Integrate integrate;

        /// <summary>
        /// Builds all three helpers eagerly. Proto.getInstance is therefore called three times and
        /// ConfigManager.getInstance once, here rather than on first use.
        /// </summary>
        public ClssManager()
        {
            this.entry = new Entry();
            this.pboc = new Pboc();
            this.integrate = new Integrate();
        }

        /// <summary>
        /// Entry-stage commands. Every method writes its response into the same respBuffer, so each
        /// method parses or copies its result out before returning; otherwise the next call on this
        /// Entry would overwrite it.
        /// </summary>
        public class Entry
        {
            private Proto proto;
            /// <summary>
            /// Receives every response for this Entry. The decoders below read length fields from
            /// its first bytes and then copy from fixed offsets after them.
            /// </summary>
            private byte[] respBuffer = new byte[10240];

            public Entry()
            {
                this.proto = Proto.getInstance();
            }

            /// <summary>
            /// The response is one length byte followed by that many ASCII bytes. With
            /// respBuffer[0] = 5, the string is built from indices 1 to 5; a length byte of zero
            /// yields an empty string.
            /// </summary>
            public string readVerInfo()
            {
                RespCode respCode = new RespCode();
                try
                {
                    // sendRecv fills both respCode and respBuffer. Anything it throws is rethrown
                    // unchanged, so transport failures reach the caller as they are and not as
                    // EmvException.
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_READ_VER_INFO, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                // A zero code means success here and in every other method of this class; any
                // other value is the device's error code, which is carried in the thrown
                // EmvException.
                if (respCode.code == 0)
                {
                    return System.Text.Encoding.ASCII.GetString(this.respBuffer, 1, this.respBuffer[0]);
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// The payload is [AID length][AID bytes][selFlg][kernType]. A 7-byte AID gives a
            /// 10-byte payload: 7 at index 0, the AID at 1..7, selFlg at 8 and kernType at 9.
            /// selFlg and kernType keep only their low byte.
            /// </summary>
            public void addAidList(byte[] aid, int selFlg, int kernType)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[1 + aid.Length + 1 + 1];
                data[0] = (byte)aid.Length;
                Array.Copy(aid, 0, data, 1, aid.Length);
                data[1 + aid.Length] = (byte)selFlg;
                data[1 + aid.Length + 1] = (byte)kernType;
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_ADD_AID_LIST, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Identifies the AID the same way addAidList does, a length byte followed by the
            /// bytes, but without selFlg or kernType. A null aid fails on aid.Length before
            /// anything is sent.
            /// </summary>
            public void delAidList(byte[] aid)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[1 + aid.Length];
                data[0] = (byte)aid.Length;
                Array.Copy(aid, 0, data, 1, aid.Length);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_DEL_AID_LIST, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends an empty payload; the command type alone selects the action.
            /// </summary>
            public void delAllAidList()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_DEL_ALL_AID_LIST, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// The payload is exactly what preProcInfo.serialToBuffer produces, with no length
            /// prefix added, so the object's serialized layout defines the whole frame.
            /// </summary>
            public void setPreProcInfo(CLSS_PRE_PROC_INFO preProcInfo)
            {
                RespCode respCode = new RespCode();
                byte[] buf = preProcInfo.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_SET_PRE_PROC_INFO, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Uses the same length-prefixed AID payload as delAidList; only the command type
            /// differs.
            /// </summary>
            public void delPreProcInfo(byte[] aid)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[1 + aid.Length];
                data[0] = (byte)aid.Length;
                Array.Copy(aid, 0, data, 1, aid.Length);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_DEL_PRE_PROC_INFO, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// An empty payload, like delAllAidList, but under the pre-processing command type.
            /// </summary>
            public void delAllPreProcInfo()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_DEL_ALL_PRE_PROC_INFO, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends the serialized transaction parameters as the whole payload. The response body
            /// is ignored; only the code matters.
            /// </summary>
            public void preTransProc(CLSS_TRANS_PARAM transParam)
            {
                RespCode respCode = new RespCode();
                byte[] buf = transParam.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_PRE_TRANS_PROC, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// A two-byte payload: slot at index 0 and readLogFlag at index 1. Each is cut to its
            /// low byte, so 256 would be sent as 0.
            /// </summary>
            public void appSlt(int slot, int readLogFlag)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[2];
                data[0] = (byte)slot;
                data[1] = (byte)readLogFlag;
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_APPSLT, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Returns the response code instead of throwing, so a non-zero result comes back as a
            /// value. The caller's data array is written only on success and is left untouched
            /// otherwise.
            /// </summary>
            public int finalSelect(byte[] data)
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_FINAL_SELECT, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    data[0] = this.respBuffer[0];
                    // Copies respBuffer[1] itself plus the respBuffer[1] bytes after it. With
                    // respBuffer = [0x02, 0x03, a, b, c], data becomes [0x02, 0x03, a, b, c], with
                    // 4 bytes copied from index 1. data must therefore hold at least 2 +
                    // respBuffer[1] bytes, or Array.Copy throws.
                    Array.Copy(this.respBuffer, 1, data, 1, 1 + this.respBuffer[1]);
                }
                // Reached on both paths. Callers must test for zero before reading data.
                return respCode.code;
            }

            /// <summary>
            /// An empty payload; a failure code throws EmvException as usual.
            /// </summary>
            public void delCurCandApp()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_DEL_CUR_CAND_APP, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// On success, serialFromBuffer fills a new object from the start of respBuffer. The
            /// object's own layout decides how many bytes it reads.
            /// </summary>
            public CLSS_PRE_PROC_INTER_INFO getPreProcInterFlg()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_GET_PRE_PROC_INTER_FLG, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    CLSS_PRE_PROC_INTER_INFO preProcInterInfo = new CLSS_PRE_PROC_INTER_INFO();
                    preProcInterInfo.serialFromBuffer(this.respBuffer);
                    return preProcInterInfo;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// The response carries a four-byte big-endian length followed by that many data bytes;
            /// only the data bytes are returned.
            /// </summary>
            public byte[] getFinalSelectData()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_GET_FINAL_SELECT_DATA, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    // For example, bytes 00 00 01 2C decode to 300, and indices 4 through 303 are
                    // copied into a new 300-byte array. A length of zero returns an empty array.
                    int dataLen = (this.respBuffer[0] << 24) + (this.respBuffer[1] << 16) + (this.respBuffer[2] << 8) + this.respBuffer[3];
                    byte[] data = new byte[dataLen];
                    Array.Copy(this.respBuffer, 4, data, 0, dataLen);
                    return data;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Concatenates the two serialized objects, transaction parameters first and terminal
            /// AID list second, with no length prefix or separator between them. The order of the
            /// two copies therefore defines the payload.
            /// </summary>
            public void appSelectUnlockApp(CLSS_TRANS_PARAM transParam, CLSS_TM_AID_LIST termAid)
            {
                RespCode respCode = new RespCode();
                byte[] transBuf = transParam.serialToBuffer();
                byte[] termAidBuf = termAid.serialToBuffer();
                byte[] buf = new byte[transBuf.Length + termAidBuf.Length];
                Array.Copy(transBuf, 0, buf, 0, transBuf.Length);
                Array.Copy(termAidBuf, 0, buf, transBuf.Length, termAidBuf.Length);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_APP_SELECT_UNLOCK_APP, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Unlike finalSelect, a non-zero response code throws here. The returned value is the
            /// error word from the first four response bytes, read big-endian, so 00 00 00 0A
            /// returns 10.
            /// </summary>
            public int getErrorCode()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_GET_ERROR_CODE, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return (this.respBuffer[0] << 24) + (this.respBuffer[1] << 16) + (this.respBuffer[2] << 8) + this.respBuffer[3];
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// A one-byte payload, so only the low 8 bits of ver are sent.
            /// </summary>
            public void setMCVersion(int ver)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[1];
                data[0] = (byte)ver;
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_ENTRY_SET_MC_VERSION, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }
        }

        /// <summary>
        /// Commands under the PBOC command types. Like Entry, it owns a private respBuffer that
        /// each call overwrites, so every result is copied or parsed out before returning.
        /// </summary>
        public class Pboc
        {
            private Proto proto;
            private byte[] respBuffer = new byte[10240];

            public Pboc()
            {
                this.proto = Proto.getInstance();
            }

            /// <summary>
            /// Same length-prefixed ASCII decoding as Entry.readVerInfo, under the PBOC version
            /// command.
            /// </summary>
            public string readVerInfo()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_READ_VER_INFO, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return System.Text.Encoding.ASCII.GetString(this.respBuffer, 1, this.respBuffer[0]);
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// The tag is sent as two bytes, high then low: 0x9F26 becomes 0x9F, 0x26, and a
            /// one-byte tag such as 0x82 becomes 0x00, 0x82. On a non-zero code this method returns
            /// null rather than throwing, so callers must check for null.
            /// </summary>
            public byte[] getTLVData(int tag)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[2];
                data[0] = (byte)(tag / 256);
                data[1] = (byte)(tag % 256);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_TLV_DATA, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    // A four-byte big-endian length precedes the value bytes, the same layout
                    // getFinalSelectData reads.
                    int len = (this.respBuffer[0] << 24) + (this.respBuffer[1] << 16) + (this.respBuffer[2] << 8) + this.respBuffer[3];
                    byte[] value = new byte[len];
                    Array.Copy(this.respBuffer, 4, value, 0, len);
                    return value;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// The payload is [tag high][tag low][four-byte big-endian length][value]. A 3-byte
            /// value for tag 0x5F2A gives a 9-byte payload: 5F 2A 00 00 00 03 followed by the
            /// value.
            /// </summary>
            public void setTLVData(int tag, byte[] value)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[2 + 4 + value.Length];
                data[0] = (byte)(tag / 256);
                data[1] = (byte)(tag % 256);
                data[2] = (byte)(value.Length >> 24);
                data[3] = (byte)(value.Length >> 16);
                data[4] = (byte)(value.Length >> 8);
                data[5] = (byte)(value.Length & 0xff);
                Array.Copy(value, 0, data, 2 + 4, value.Length);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_SET_TLV_DATA, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Builds exactly the same tag, length and value payload as setTLVData; only the
            /// command type differs.
            /// </summary>
            public void setEMVUnknownTLVData(int tag, byte[] value)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[2 + 4 + value.Length];
                data[0] = (byte)(tag / 256);
                data[1] = (byte)(tag % 256);
                data[2] = (byte)(value.Length >> 24);
                data[3] = (byte)(value.Length >> 16);
                data[4] = (byte)(value.Length >> 8);
                data[5] = (byte)(value.Length & 0xff);
                Array.Copy(value, 0, data, 2 + 4, value.Length);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_SET_EMV_UNKNOWN_TLV_DATA, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Fills a new CLSS_READER_PARAM from the response with serialFromBuffer; a failure
            /// code throws instead of returning null.
            /// </summary>
            public CLSS_READER_PARAM getReaderParam()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_READER_PARAM, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    CLSS_READER_PARAM readerParam = new CLSS_READER_PARAM();
                    readerParam.serialFromBuffer(this.respBuffer);
                    return readerParam;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// The counterpart of getReaderParam: the object's serialToBuffer output is the whole
            /// payload.
            /// </summary>
            public void setReaderParam(CLSS_READER_PARAM readerParam)
            {
                RespCode respCode = new RespCode();
                byte[] buf = readerParam.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_SET_READER_PARAM, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends the serialized AID parameters as the whole payload.
            /// </summary>
            public void setAidParam(CLSS_PBOC_AID_PARAM aidParam)
            {
                RespCode respCode = new RespCode();
                byte[] buf = aidParam.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_SET_AID_PARAM, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends the serialized key object unchanged; its layout is defined by
            /// EMV_CAPK.serialToBuffer.
            /// </summary>
            public void addCAPK(EMV_CAPK capk)
            {
                RespCode respCode = new RespCode();
                byte[] buf = capk.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_ADD_CAPK, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// A six-byte payload: keyId at index 0, then exactly the first 5 bytes of rid. A rid
            /// shorter than 5 bytes makes Array.Copy throw before sending; bytes beyond the fifth
            /// are ignored.
            /// </summary>
            public void delCAPK(int keyId, byte[] rid)
            {
                RespCode respCode = new RespCode();
                byte[] buf = new byte[6];
                buf[0] = (byte)keyId;
                Array.Copy(rid, 0, buf, 1, 5);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_DEL_CAPK, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends only the one-byte keyId, with no RID. On a non-zero code it returns null
            /// instead of throwing, and the pre-allocated capk is discarded.
            /// </summary>
            public EMV_CAPK getCAPK(int keyId)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[1];
                data[0] = (byte)keyId;
                EMV_CAPK capk = new EMV_CAPK();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_CAPK, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    capk.serialFromBuffer(this.respBuffer);
                    return capk;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// An empty payload removes every key in one command.
            /// </summary>
            public void delAllCAPK()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_DEL_ALL_CAPK, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends the serialized revocation entry as the whole payload.
            /// </summary>
            public void addRevocList(EMV_REVOC_LIST revocList)
            {
                RespCode respCode = new RespCode();
                byte[] buf = revocList.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_ADD_REVOC_LIST, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Copies all of rid into a six-byte buffer at offset 1, so rid must be 5 bytes or
            /// fewer, or Array.Copy throws. A shorter rid leaves the trailing bytes as zero.
            /// </summary>
            public void delRevocList(int index, byte[] rid)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[6];
                data[0] = (byte)index;
                Array.Copy(rid, 0, data, 1, rid.Length);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_DEL_REVOC_LIST, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            public void delAllRevocList()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_DEL_ALL_REVOC_LIST, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Prefixes data with its length as four big-endian bytes: 300 bytes give 00 00 01 2C.
            /// This is the same prefix that Entry.getFinalSelectData strips from its response.
            /// </summary>
            public void setFinalSelectData(byte[] data)
            {
                RespCode respCode = new RespCode();
                byte[] buf = new byte[4 + data.Length];
                buf[0] = (byte)(data.Length >> 24);
                buf[1] = (byte)(data.Length >> 16);
                buf[2] = (byte)(data.Length >> 8);
                buf[3] = (byte)(data.Length & 0xff);
                Array.Copy(data, 0, buf, 4, data.Length);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_SET_FINAL_SELECT_DATA, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// The payload is the serialized transParam followed immediately by the serialized
            /// preProcInterInfo, with no length between them, so the two blocks must stay in this
            /// order.
            /// </summary>
            public void setTransData(CLSS_TRANS_PARAM transParam, CLSS_PRE_PROC_INTER_INFO preProcInterInfo)
            {
                RespCode respCode = new RespCode();
                byte[] buf = transParam.serialToBuffer();
                byte[] preProcInterBuf = preProcInterInfo.serialToBuffer();
                byte[] data = new byte[buf.Length + preProcInterBuf.Length];
                Array.Copy(buf, 0, data, 0, buf.Length);
                Array.Copy(preProcInterBuf, 0, data, buf.Length, preProcInterBuf.Length);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_SET_TRANS_DATA, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Copies the first two response bytes into result whatever the code, so result needs
            /// at least two elements. On a non-zero code, these are whatever respBuffer holds at
            /// that point. The code is returned rather than thrown.
            /// </summary>
            public int procTrans(byte[] result)
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_PROC_TRANS, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                Array.Copy(this.respBuffer, 0, result, 0, 2);
                return respCode.code;
            }

            /// <summary>
            /// Same pattern as procTrans: two bytes always go into result, and the raw code is
            /// returned for the caller to check.
            /// </summary>
            public int cardAuth(byte[] result)
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_CARD_AUTH, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                Array.Copy(this.respBuffer, 0, result, 0, 2);
                return respCode.code;
            }

            /// <summary>
            /// Returns the first response byte as a value from 0 to 255, which can be compared with
            /// the RD_CVM_ constants.
            /// </summary>
            public int getCvmType()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_CVM_TYPE, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return this.respBuffer[0];
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Decodes one length byte followed by that many ASCII bytes, as readVerInfo does.
            /// </summary>
            public string getTrack1MapData()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_TRACK1_MAP_DATA, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return System.Text.Encoding.ASCII.GetString(this.respBuffer, 1, this.respBuffer[0]);
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Same length-prefixed ASCII decoding as getTrack1MapData, under the track 2 command.
            /// </summary>
            public string getTrack2MapData()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_TRACK2_MAP_DATA, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return System.Text.Encoding.ASCII.GetString(this.respBuffer, 1, this.respBuffer[0]);
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// The response is a four-byte big-endian length followed by the data. Like getTLVData,
            /// a failure returns null instead of throwing.
            /// </summary>
            public byte[] getGPOData()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_GPO_DATA, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    int dataLen = (this.respBuffer[0] << 24) + (this.respBuffer[1] << 16) + (this.respBuffer[2] << 8) + this.respBuffer[3];
                    byte[] data = new byte[dataLen];
                    Array.Copy(this.respBuffer, 4, data, 0, dataLen);
                    return data;
                }
                else
                {
                    return null;
                }
            }

            /// <summary>
            /// On success, returns exactly the first two response bytes.
            /// </summary>
            public byte[] reSendLastCmd()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_RESEND_LAST_CMD, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    byte[] data = new byte[2];
                    Array.Copy(this.respBuffer, 0, data, 0, 2);
                    return data;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Uses the same two-byte tag payload and length-prefixed response as getTLVData, but a
            /// non-zero code throws EmvException instead of returning null.
            /// </summary>
            public byte[] getDataCmd(int tag)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[2];
                data[0] = (byte)(tag / 256);
                data[1] = (byte)(tag % 256);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_GET_DATA_CMD, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    int len = (this.respBuffer[0] << 24) + (this.respBuffer[1] << 16) + (this.respBuffer[2] << 8) + this.respBuffer[3];
                    byte[] value = new byte[len];
                    Array.Copy(this.respBuffer, 4, value, 0, len);
                    return value;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Returns the first response byte as an int from 0 to 255; a failure throws.
            /// </summary>
            public int procTransUnlockApp()
            {
                RespCode respCode = new RespCode();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_PBOC_PROC_TRANS_UNLOCK_APP, new byte[0], respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return this.respBuffer[0];
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }
        }

        /// <summary>
        /// The integrated transaction flow. Besides the response buffer, it keeps
        /// cardPollingTimeout, which links transInit to waitCardStatus.
        /// </summary>
        public class Integrate
        {
            private Proto proto;
            /// <summary>
            /// Its receiveTimeout field is raised by waitCardStatus for the duration of one call
            /// and restored afterwards.
            /// </summary>
            private ConfigManager cfg;
            /// <summary>
            /// Zero until transInit succeeds, so waitCardStatus adds nothing before then. It is
            /// never reset, so each later wait reuses the value from the last successful transInit.
            /// </summary>
            private int cardPollingTimeout;
            private byte[] respBuffer = new byte[10240];

            public Integrate()
            {
                this.proto = Proto.getInstance();
                this.cfg = ConfigManager.getInstance();
            }

            public void downloadCAPK(EMV_CAPK capk)
            {
                RespCode respCode = new RespCode();
                byte[] buf = capk.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_CAPK, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// The payload is one selFlag byte followed by the serialized preProcInfo, so the
            /// object's bytes start at index 1.
            /// </summary>
            public void downloadApp(int selFlag, CLSS_PRE_PROC_INFO preProcInfo)
            {
                RespCode respCode = new RespCode();
                byte[] buf = preProcInfo.serialToBuffer();
                byte[] data = new byte[1 + buf.Length];
                data[0] = (byte)selFlag;
                Array.Copy(buf, 0, data, 1, buf.Length);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_APP, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends the serialized reader parameters as the whole payload under the Visa reader
            /// command type.
            /// </summary>
            public void downloadVisaReaderParam(CLSS_READER_PARAM readerParam)
            {
                RespCode respCode = new RespCode();
                byte[] buf = readerParam.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_VISA_READER_PARAM, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Same shape as downloadVisaReaderParam, using the MC reader parameter object and
            /// command type.
            /// </summary>
            public void downloadMCReaderParam(CLSS_READER_PARAM_MC readerParamMC)
            {
                RespCode respCode = new RespCode();
                byte[] buf = readerParamMC.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_MC_READER_PARAM, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends the serialized MC AID parameters unchanged.
            /// </summary>
            public void downloadMCAidParam(CLSS_MC_AID_PARAM_MC mcAidParam)
            {
                RespCode respCode = new RespCode();
                byte[] buf = mcAidParam.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_MC_AID_PARAM, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends the serialized Visa AID parameters unchanged.
            /// </summary>
            public void downloadVisaAidParam(CLSS_VISA_AID_PARAM visaAidParam)
            {
                RespCode respCode = new RespCode();
                byte[] buf = visaAidParam.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_VISA_AID_PARAM, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends the serialized MC terminal configuration unchanged.
            /// </summary>
            public void downloadMCTermConfig(CLSS_TERM_CONFIG_MC termConfigMC)
            {
                RespCode respCode = new RespCode();
                byte[] buf = termConfigMC.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DOWNLOAD_MC_TERM_CONFIG, buf, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// An empty payload removes all keys in one command.
            /// </summary>
            public void deleteAllCAPK()
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[] { };
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DELETE_ALL_CAPK, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Uses the same six-byte layout as Pboc.delCAPK: keyId, then exactly 5 bytes of rid,
            /// which must be at least that long.
            /// </summary>
            public void deleteOneCAPK(int keyId, byte[] rid)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[6];
                data[0] = (byte)keyId;
                Array.Copy(rid, 0, data, 1, 5);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DELETE_ONE_CAPK, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// An empty payload; the command type alone selects the action.
            /// </summary>
            public void deleteAllAID()
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[] { };
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DELETE_ALL_AID, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// A length-prefixed AID payload, the same layout as Entry.delAidList.
            /// </summary>
            public void deleteOneAID(byte[] aid)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[1 + aid.Length];
                data[0] = (byte)aid.Length;
                Array.Copy(aid, 0, data, 1, aid.Length);
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_DELETE_ONE_AID, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends the serialized POSLOG and, on success, records the polling timeout that
            /// waitCardStatus will use.
            /// </summary>
            public void transInit(POSLOG poslog)
            {
                RespCode respCode = new RespCode();
                // A zero uiTimeOut is replaced with 500 on the caller's own object before
                // serialization, so both the device and the caller see 500 afterwards.
                if (poslog.uiTimeOut == 0) poslog.uiTimeOut = 500;
                byte[] data = poslog.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_TRANS_INIT, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    // Stored only after success, so a failed transInit keeps the previous value.
                    // For example, a uiTimeOut of 500 gives 50000, which waitCardStatus later adds
                    // to the receive timeout.
                    this.cardPollingTimeout = poslog.uiTimeOut * 100;
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// An empty payload. The response body is ignored, and only a non-zero code matters.
            /// </summary>
            public void transCancel()
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[] { };
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_TRANS_CANCEL, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    return;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Blocks until the device reports a card status, with the receive timeout temporarily
            /// extended by cardPollingTimeout.
            /// </summary>
            public int waitCardStatus()
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[] { };
                // Saved before the try block so that the finally block can restore exactly this
                // value.
                int originalTimeout = cfg.receiveTimeout;
                try
                {
                    // For example, a receiveTimeout of 5000 with a cardPollingTimeout of 50000
                    // gives 55000 for this one exchange.
                    cfg.receiveTimeout = originalTimeout + this.cardPollingTimeout;
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_WAIT_CARD_STATUS, data, respCode, this.respBuffer);
                    if (respCode.code == 0)
                    {
                        // The status is the first response byte, returned as 0 to 255.
                        return this.respBuffer[0];
                    }
                    else
                    {
                        throw new EmvException(respCode.code);
                    }
                }
                finally
                {
                    // Runs on success, on EmvException and on anything sendRecv throws, so the
                    // extended timeout never outlasts this call.
                    cfg.receiveTimeout = originalTimeout;
                }
            }

            /// <summary>
            /// Starts the transaction and returns the processing information decoded from the
            /// response.
            /// </summary>
            public SYS_PROC_INFO transStart()
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[] { };
                SYS_PROC_INFO sysProcInfo = new SYS_PROC_INFO();
                // Serializes a blank SYS_PROC_INFO only to get a buffer of the right size; its
                // contents are overwritten below.
                byte[] proc_info = sysProcInfo.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_TRANS_START, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    // Copies exactly as many bytes as SYS_PROC_INFO serializes to, then parses
                    // them back into the same object.
                    Array.Copy(this.respBuffer, 0, proc_info, 0, proc_info.Length);
                    sysProcInfo.serialFromBuffer(proc_info);
                    return sysProcInfo;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }

            /// <summary>
            /// Sends the script with a two-byte big-endian length prefix. A 300-byte script gives
            /// 0x01, 0x2C, and an empty script sends just 00 00.
            /// </summary>
            public SYS_PROC_INFO transWaveFinish(byte[] script)
            {
                RespCode respCode = new RespCode();
                byte[] data = new byte[2 + script.Length];
                data[0] = (byte)(script.Length / 256);
                data[1] = (byte)(script.Length % 256);
                Array.Copy(script, 0, data, 2, script.Length);
                SYS_PROC_INFO sysProcInfo = new SYS_PROC_INFO();
                byte[] proc_info = sysProcInfo.serialToBuffer();
                try
                {
                    this.proto.sendRecv(Cmd.CmdType.CLSS_INTEGRATE_TRASN_WAVE_FINISH, data, respCode, this.respBuffer);
                }
                catch
                {
                    throw;
                }
                if (respCode.code == 0)
                {
                    // Decodes the response the same way transStart does, using the blank object's
                    // serialized size as the copy length.
                    Array.Copy(this.respBuffer, 0, proc_info, 0, proc_info.Length);
                    sysProcInfo.serialFromBuffer(proc_info);
                    return sysProcInfo;
                }
                else
                {
                    throw new EmvException(respCode.code);
                }
            }
        }
    }
}
