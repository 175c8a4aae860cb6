/*
 * Sends contactless card reader commands and decodes their replies. Each public method packs its
 * arguments into a request byte array and passes it to proto.sendRecv along with a RespCode and a
 * preallocated response buffer. Transport exceptions from sendRecv are rethrown unchanged. Most
 * nonzero response codes become a PiccException, but piccDetect accepts code 3 and piccRemove
 * accepts code 6 as ordinary outcomes. piccDetect also throws ProtoException when the lengths
 * inside its response are inconsistent.
 */
using System;
using com.jalrera.mposapi.model;
using com.jalrera.mposapi.comm;

namespace com.jalrera.mposapi
{
    public class PiccManager
    {
        /// <summary>
        /// LED selector values for piccLight's first argument; each one is a distinct bit.
        /// </summary>
        public const byte PICC_LIGHT_RED = 0x01;

        public const byte PICC_LIGHT_GREEN = 0x02;

        public const byte PICC_LIGHT_YELLOW = 0x04;

        public const byte PICC_LIGHT_BLUE = 0x08;

        /// <summary>
        /// Mode bytes that piccDetect sends as its single request byte; the last three are ASCII
        /// letters rather than small integers.
        /// </summary>
        public const byte PICC_DETECT_MODE_ISO14443 = 0x00;

        public const byte PICC_DETECT_MODE_EMV = 0x01;

        public const byte PICC_DETECT_MODE_TYPE_A_ONLY = (byte)'A';

        public const byte PICC_DETECT_MODE_TYPE_B_ONLY = (byte)'B';

        public const byte PICC_DETECT_MODE_TYPE_M1_ONLY = (byte)'M';

        /// <summary>
        /// Card type letters to compare against the byte that piccDetect copies into CardType[0].
        /// </summary>
        public const byte PICC_CARD_TYPE_A = (byte)'A';

        public const byte PICC_CARD_TYPE_B = (byte)'B';

        public const byte PICC_CARD_TYPE_M = (byte)'M';

        /// <summary>
        /// Mode letters for piccRemove's first request byte.
        /// </summary>
        public const byte PICC_REMOVE_MODE_HALT = (byte)'H';

        public const byte PICC_REMOVE_MODE_REMOVE = (byte)'R';

        public const byte PICC_REMOVE_MODE_EMV = (byte)'E';

        public const byte PICC_M1_OPERATE_INC_VALUE = (byte)'+';

        public const byte PICC_M1_OPERATE_DEC_VALUE = (byte)'-';

        public const byte PICC_M1_OPERATE_BACKUP = (byte)'>';

        /// <summary>
        /// Transport for every command, taken once in the constructor from Proto.getInstance().
        /// </summary>
        private Proto proto;

        /// <summary>
        /// Holds card fields in parsed form. The array constructor keeps only element 0 of CardType
        /// and CID, so those arrays must not be empty. It stores the SerialNo and Other arrays by
        /// reference rather than copying them.
        /// </summary>
        public class PiccCardInfo
        {
            public byte CardType;
            public byte[] SerialInfo;
            public byte CID;
            public byte[] Other;

            public PiccCardInfo(byte[] CardType, byte[] SerialNo, byte[] CID, byte[] Other)
            {

                this.CardType = CardType[0];
                this.SerialInfo = SerialNo; 
                this.CID = CID[0];
                this.Other = Other;
            }

            public PiccCardInfo() { }
        }

        public PiccManager()
        {
            proto = Proto.getInstance();
        }

        public void piccOpen()
        {
            RespCode respCode = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.PICC_OPEN, new byte[0], respCode, new byte[0]);
            }
            catch
            {
                throw;
            }
            
            // Zero is the only success code here; any other value is wrapped in a PiccException.
            if (respCode.code == 0)
            {
                return;
            }
            else
            {
                throw new PiccException(respCode.code);
            }

        }


        /// <summary>
        /// Mode 'w'/'W' writes picc_para to the reader, and 'R'/'r' reads the reader's settings
        /// back into picc_para. A null picc_para is replaced by a new default instance, whose
        /// serialized length sizes both the request and the response. Any other mode byte sends the
        /// one-byte read request but returns picc_para unchanged.
        /// </summary>
        public PICC_PARA piccSetup(byte mode, PICC_PARA picc_para)
        {
            RespCode respCode = new RespCode();

            if (picc_para == null)
            {
                picc_para = new PICC_PARA();
            }
            byte[] para =  picc_para.serialToBuffer();
            byte[] req;
            byte[] rsp;
            if (mode == (byte)'w' || mode == (byte)'W')
            {
                // The write request is the mode byte, a 2-byte big-endian length and then the
                // serialized parameters. For a 300-byte block, req[1] = 1 and req[2] = 44.
                req = new byte[3 + para.Length];
                req[1] = (byte)(para.Length / 256);
                req[2] = (byte)(para.Length % 256);
                Array.Copy(para, 0, req, 3, para.Length);
                rsp = new byte[0];
            }
            else
            {
                req = new byte[1];
                // A read reply is expected as two leading bytes followed by the parameter block,
                // which is why the copy below starts at offset 2.
                rsp = new byte[2 + para.Length];
            }
            req[0] = mode;

            try
            {
                proto.sendRecv(Cmd.CmdType.PICC_SETUP, req, respCode, rsp);
            }
            catch
            {
                throw;
            }
            
            if (respCode.code == 0)
            {      
                //fetch the setup paramteres.
                if (mode == (byte)'R' || mode == (byte)'r')
                {
                    byte[] paraBuf = new byte[para.Length];
                    Array.Copy(rsp, 2, paraBuf, 0, para.Length);
                    picc_para.serialFromBuffer(paraBuf);
                    return picc_para;
                }
                return picc_para;
            }
            else
            {
                throw new PiccException(respCode.code);
            }

        }

        /// <summary>
        /// Sends the mode byte and copies response fields into the caller's arrays; any array may
        /// be null to skip that field. The returned PiccCardInfo comes from the parameterless
        /// constructor and is not filled here, so results reach the caller only through the arrays.
        /// </summary>
        public PiccCardInfo piccDetect(byte Mode, byte[] CardType, byte[] SerialNo, byte[] CID, byte[] Other)
        {
            RespCode respCode = new RespCode();
            byte[] req = new byte[1];
            req[0] = Mode;
            byte[] rsp = new byte[1024];
            PiccCardInfo cardInfo = new PiccCardInfo();

            try
            {
                int rspLen = proto.sendRecv(Cmd.CmdType.PICC_DETECT, req, respCode, rsp);

                
                if (respCode.code == 0)
                {
                    //fetch the info;
                    if (CardType != null)
                    {
                        CardType[0] = rsp[0];
                    }
                    // Response layout: rsp[0] is the card type, rsp[1] is the serial length n,
                    // then come n serial bytes, one CID byte, and the rest as Other. With n = 4
                    // and rspLen = 12, SerialNo gets 5 bytes (length byte first), CID is rsp[6],
                    // and Other gets rsp[7..11], 5 bytes.
                    if (rspLen < 0 || rspLen > rsp.Length)
                    {
                        throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                    }
                    if (SerialNo != null)
                    {
                        // The serial must fit both inside the received data and inside SerialNo,
                        // which needs room for the length byte plus n bytes.
                        if (2 + rsp[1] > rspLen || 1 + rsp[1] > SerialNo.Length)
                        {
                            throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                        }
                        Array.Copy(rsp, 1, SerialNo, 0, 1 + rsp[1]);
                    }
                    if (CID != null)
                    {
                        CID[0] = rsp[2 + rsp[1]];
                    }
                    if (Other != null)
                    {
                        int otherLen = rspLen - (2 + rsp[1] + 1);
                        if (otherLen < 0 || otherLen > Other.Length)
                        {
                            throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                        }
                        Array.Copy(rsp, 2 + rsp[1] + 1, Other, 0, otherLen);
                    }
                    return cardInfo;
                }
                else if (respCode.code == 3)
                {
                    // Code 3 returns normally without writing to any of the caller's arrays.
                    return cardInfo;
                }
                else
                {
                    throw new PiccException(respCode.code);
                }

            }
            catch
            {
                throw;
            }

        }

        /// <summary>
        /// Prefixes the CID byte to the serialized APDU_SEND. The response buffer is sized by
        /// serializing a fresh APDU_RESP, so sendRecv fills a buffer with exactly that layout,
        /// which is then deserialized.
        /// </summary>
        public APDU_RESP piccIsoCommand(byte cid, APDU_SEND ApduSend)
        {
            APDU_RESP ApduResp = new APDU_RESP();
            RespCode respCode = new RespCode();
            byte[] req = ApduSend.serialToBuffer();
            byte[] apduSendBuf = new byte[1 + req.Length];
            apduSendBuf[0] = cid;
            Array.Copy(req, 0, apduSendBuf, 1, req.Length);

            byte[] apduRplBuf = ApduResp.serialToBuffer();
            try
            {
                proto.sendRecv(Cmd.CmdType.PICC_ISOCOMMAND, apduSendBuf, respCode, apduRplBuf);
            }
            catch
            {
                throw;
            }
            
            if (respCode.code == 0)
            {
                ApduResp.serialFromBuffer(apduRplBuf);
                return ApduResp;
            }
            else
            {
                throw new PiccException(respCode.code);
            }
        }

        /// <summary>
        /// Returns true on code 0 and false on code 6; every other nonzero code throws.
        /// </summary>
        public bool piccRemove(byte mode, byte cid)
        {
            RespCode respCode = new RespCode();
            byte[] req = new byte[2];
            req[0] = mode;
            req[1] = cid;

            try
            {
                proto.sendRecv(Cmd.CmdType.PICC_REMOVE, req, respCode, new byte[0]);
            }
            catch
            {
                throw;
            }
            
            if (respCode.code == 0)
            {
                return true;
            }
            else if (respCode.code == 6)
            {
                return false;
            }
            else
            {
                throw new PiccException(respCode.code);
            }
        }

        public void piccClose()
        {
            RespCode respCode = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.PICC_CLOSE, new byte[0], respCode, new byte[0]);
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
                throw new PiccException(respCode.code);
            }

        }

        /// <summary>
        /// Sends the LED selector and the on/off byte unchanged as a two-byte request.
        /// </summary>
        public void piccLight(byte ucLedIndex, byte ucOnOff)
        {
            RespCode respCode = new RespCode();
            byte[] req = new byte[2];
            req[0] = ucLedIndex;
            req[1] = ucOnOff;

            try
            {
                proto.sendRecv(Cmd.CmdType.PICC_LIGHT, req, respCode, new byte[0]);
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
                throw new PiccException(respCode.code);
            }
        }

    }
}
