using com.jalrera.mposapi.comm;
using com.jalrera.mposapi.model;
using System;
using System.Text;

namespace com.jalrera.mposapi
{
    /**
     * PedManager is used for getting or writing PED key, getting ped version
     * and other Pin Encrypted functions.
     */
    public class PedManager
    {
        /**
         * Flag of PedManager.pedCalcDES, Decrypt
         */
        public const byte PED_DECRYPT = 0;
        /**
         * Flag of PedManager.pedCalcDES, Encrypt
         */
        public const byte PED_ENCRYPT = 1;

        /**
         * TLK(TLD) index, used by PedManager.pedWriteKey, PedManager.pedGetKcv
         */
        public const int PED_TLK = 1;
        /**
         * TMK index, used by PedManager.pedWriteKey, PedManager.pedGetKcv
         */
        public const int PED_TMK = 2;
        /**
         * TPK index, used by PedManager.pedWriteKey, PedManager.pedGetKcv
         */
        public const int PED_TPK = 3;
        /**
         * TAK index, used by PedManager.pedWriteKey, PedManager.pedGetKcv
         */
        public const int PED_TAK = 4;
        /**
         * TDK index, used by PedManager.pedWriteKey, PedManager.pedGetKcv
         */
        public const int PED_TDK = 5;
        /**
         * TIK index, used by PedManager.pedWriteKey, PedManager.pedGetKcv
         */
        public const int PED_TIK = 6;

        /**
         * ANSI MAC standard, used by PedManager.pedGetMac
         */
        public const byte PED_MAC_MODE_ANSIX9_9 = 0;
        /**
         * MAC standard, the last encrypting step of MAC process uses DES and TDEA, used by PedManager.pedGetMac
         */
        public const byte PED_MAC_MODE_1 = 1;
        /**
         * ANSI MAC standard, used by PedManager.pedGetMac
         */
        public const byte PED_MAC_MODE_ANSIX9_19 = 2;

        /**
         * ISO-9564-0 format, used by PedManager.pedGetPinBlock
         * / <see cref="PedManager.pedGetPinBlock(byte, string, byte[], byte, int)">
         */
        public const byte PED_PINBLOCK_ISO9564_0 = 0;
        /**
         * ISO-9564-1 format, used by PedManager.pedGetPinBlock
         * / <see cref="PedManager.pedGetPinBlock(byte, string, byte[], byte, int)">
         */
        public const byte PED_PINBLOCK_ISO9564_1 = 1;
        /**
         * ISO-9564-3 format, used by PedManager.pedGetPinBlock
         * / <see cref="PedManager.pedGetPinBlock(byte, string, byte[], byte, int)">
         */
        public const byte PED_PINBLOCK_ISO9564_3 = 2;
        /**
         * HK_EPS-BOCHK-BOC format, used by PedManager.pedGetPinBlock
         * / <see cref="PedManager.pedGetPinBlock(byte, string, byte[], byte, int)">
         */
        public const byte PED_PINBLOCK_HK_EPS = 3;

        /**
         * PedManager.pedWriteTIK, PedManager.pedGetDukptKSN, PedManager.pedDukptIncreaseKsn,
         * PedManager.pedGetPinBlock, PedManager.pedGetPinDukpt, PedManager.pedGetMac, 
         * PedManager.pedGetMacDukpt flag of DUKPT using MAC key
         */
        public const byte PED_DUKPT_DES_WITH_MAC_KEY = 0;
        /**
         * PedManager.pedWriteTIK, PedManager.pedGetDukptKSN, PedManager.pedDukptIncreaseKsn,
         * PedManager.pedGetPinBlock, PedManager.pedGetPinDukpt, PedManager.pedCalcDES flag
         * of DUKPT using DATA key
         */
        public const byte PED_DUKPT_DES_WITH_DES_KEY = 1;
        /**
         * PedManager.pedWriteTIK, PedManager.pedGetDukptKSN, PedManager.pedDukptIncreaseKsn,
         * PedManager.pedGetPinBlock, PedManager.pedGetPinDukpt flag of DUKPT using PIN key
         */
        public const byte PED_DUKPT_DES_WITH_PIN_KEY = 2;

        /**
         * PedManager.pedDukptDes
         */
        public const byte PED_DUKPT_DES_EBC_DECRYPTION = 0;
        /**
         * PedManager.pedDukptDes
         */
        public const byte PED_DUKPT_DES_EBC_ENCRYPTION = 1;
        /**
         * PedManager.pedDukptDes
         */
        public const byte PED_DUKPT_DES_CBC_DECRYPTION = 2;
        /**
         * PedManager.pedDukptDes
         */
        public const byte PED_DUKPT_DES_CBC_ENCRYPTION = 3;

        /// <summary>
        /// Shared protocol singleton; every call below goes through it, so commands from all
        /// PedManager instances use one channel.
        /// </summary>
        private Proto proto;

        public PedManager()
        {
            proto = Proto.getInstance();
        }

        /**
        *  This function is not used. the proceeding function flow is in MPOS.
        *
        @param KeyInfoIn see    PedManager.pedWriteKey
        @param KcvInfoIn see    PedManager.pedWriteKey
        @throws PedException   PedException
        */
        public void pedWriteKey(ST_KEY_INFO keyInfoIn, ST_KCV_INFO kcvInfoIn)
        {
            // The response code is filled in by sendRecv; a nonzero value becomes a PedException
            // after the call returns.
            RespCode code = new RespCode();

            // Clearing this flag chooses the serialized KCV layout used for key writing rather
            // than the one used by pedGetKcv.
            kcvInfoIn.isForGetKcv = false;
            byte[] b1 = keyInfoIn.serialToBuffer();
            byte[] b2 = kcvInfoIn.serialToBuffer();
            // The payload is the key info followed directly by the KCV info, with no length prefix
            // between them.
            byte[] b = new byte[b1.Length + b2.Length];
            Array.Copy(b1, 0, b, 0, b1.Length);
            Array.Copy(b2, 0, b, b1.Length, b2.Length);
            try
            {
                proto.sendRecv(Cmd.CmdType.PED_WRITE_KEY, b, code, new byte[0]);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
                return;

            throw new PedException(code.code);
        }

        /**
         *  Get MAC of a data block.
         *
         @param KeyIdx [IN]  TAK index
         @param DataIn [IN]  Input data
         @param DataInLen [IN]  Valid length of the data, which must be multiple of 8
         @param Mode [IN]  MAC algorithm. It can be the following values:
         PedManager.PED_MAC_MODE_ANSIX9_9,
         PedManager.PED_MAC_MODE_1,
         PedManager.PED_MAC_MODE_ANSIX9_19,
         @return The acquired MAC
         @throws PedException  PedException
        */
        public byte[] pedGetMac(byte KeyIdx, byte[] DataIn, int DataInLen, byte Mode)
        {
            RespCode code = new RespCode();

            // Layout: index(1) | length(2, big-endian) | data | mode(1). Example: 16 data bytes
            // gives 20 bytes, with length bytes 0x00 0x10.
            byte[] sendData = new byte[4 + DataInLen];
            sendData[0] = KeyIdx;
            // The length field is two bytes, so DataInLen above 65535 loses its high part while
            // the buffer still holds all the data.
            sendData[1] = (byte)(DataInLen / 256);
            sendData[2] = (byte)(DataInLen % 256);
            // DataIn must hold at least DataInLen bytes, or Array.Copy throws before anything is
            // sent.
            Array.Copy(DataIn, 0, sendData, 3, DataInLen);
            sendData[3 + DataInLen] = Mode;
            // The device replies with an 8-byte MAC.
            byte[] Out = new byte[8];

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_MS_GET_MAC, sendData, code, Out);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
                return Out;

            throw new PedException(code.code);
        }

        /**
         *  Use the key which is specified by KeyIdx to calculate DES
         *
         @param KeyIdx [IN]  DATA key index
         @param DataIn [IN]  Input data
         @param DataInLen [IN]  Valid length of the data
         @param Mode [IN]  Cipher mode: PedManager.PED_ENCRYPT, PedManager.PED_DECRYPT
         @return Calculated result, same length as DataIn
         @throws PedException  PedException
        */
        public byte[] pedCalcDES(byte KeyIdx, byte[] DataIn, int DataInLen, byte Mode)
        {
            RespCode code = new RespCode();

            // Rounds the length up to a whole 8-byte DES block. Example: 13 becomes 16, 16 stays
            // 16, and 0 stays 0.
            int outLen = (DataInLen + 7) / 8 * 8;
            byte[] sendData = new byte[4 + outLen];
            byte[] DataOut = new byte[outLen];
            sendData[0] = KeyIdx;
            sendData[1] = (byte)(outLen / 256);
            sendData[2] = (byte)(outLen % 256);
            // Only DataInLen bytes are copied; the padding up to outLen stays zero, so the device
            // sees zero-padded blocks.
            Array.Copy(DataIn, 0, sendData, 3, DataInLen);
            sendData[3 + outLen] = Mode;

            // The reply starts with a 2-byte length, then the result; those two leading bytes are
            // skipped when copying out.
            byte[] rev = new byte[2 + outLen];

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_MS_CALC_DES, sendData, code, rev);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
            {
                Array.Copy(rev, 2, DataOut, 0, outLen);
                return DataOut;
            }

            throw new PedException(code.code);
        }

        /**
         *  Verify the plain offline PIN of the IC card.
         *
         @param IccSlot [IN]  Slot of the IC card, only 1
         @param ExpPinLenIn [IN]  Acceptable length of PIN, such as "4569". 0 ~ 6 are available
         @param Mode [IN]  0 is supposed for displaying, '*' means one number, and others display like'#'
         @param TimeoutMs [IN]  Unit: millisecond. -1 refers to waiting until user's inputting or cancelling; 0 refers to none; other positive integer means timeout
         @return Offline PIN verifying result. 0x9000, OK
         @throws PedException PedException
        */
        public byte[] pedVerifyPlainPin(byte IccSlot, string ExpPinLenIn, byte Mode, int TimeoutMs)
        {
            byte[] Sw12 = new byte[2];
            RespCode code = new RespCode();

            // Layout: slot(1) | length(1) | PIN length list in ASCII | mode(1) | timeout(4,
            // big-endian).
            byte[] sendData = new byte[2 + ExpPinLenIn.Length + 1 + 4];
            sendData[0] = IccSlot;
            // The string length and the ASCII byte count match only for ASCII text; other
            // characters make them differ.
            sendData[1] = (byte)ExpPinLenIn.Length;
            Array.Copy(Encoding.ASCII.GetBytes(ExpPinLenIn), 0, sendData, 2, ExpPinLenIn.Length);
            sendData[2 + ExpPinLenIn.Length] = Mode;
            // The timeout is sent big-endian, so -1 goes out as four 0xFF bytes.
            sendData[2 + ExpPinLenIn.Length + 1] = (byte)(TimeoutMs >> 24);
            sendData[2 + ExpPinLenIn.Length + 2] = (byte)(TimeoutMs >> 16);
            sendData[2 + ExpPinLenIn.Length + 3] = (byte)(TimeoutMs >> 8);
            sendData[2 + ExpPinLenIn.Length + 4] = (byte)TimeoutMs;

            ConfigManager config = ConfigManager.getInstance();
            int receiveTimeout = config.receiveTimeout;
            // The receive wait is extended by the keypad timeout so the link does not time out
            // while the user types. A value of -1 makes it unlimited.
            config.receiveTimeout = TimeoutMs == -1 ? -1 : receiveTimeout + TimeoutMs;
            try
            {
                proto.sendRecv(Cmd.CmdType.PED_ICC_VERIFY_PLAIN_PIN, sendData, code, Sw12);
            }
            catch
            {
                throw;
            }
            finally
            {
                // Restored in finally so a failed or thrown call does not leave the longer timeout
                // in the shared config.
                config.receiveTimeout = receiveTimeout;
            }

            if (code.code == 0)
                return Sw12;

            throw new PedException(code.code);
        }

        /**
         *  Get KCV of specified key: TLK&TMK&TPK&TAK&TDK&TIK
         *
         @param KeyType [IN]  Key type
         @param KeyIdx [IN]  Key index
         @param KcvInfoInOut [OUT]  Got KCV informatioN
         @throws PedException  PedException
        */
        public void pedGetKcv(byte KeyType, byte KeyIdx, ST_KCV_INFO KcvInfoInOut)
        {
            RespCode code = new RespCode();

            // Setting this flag chooses the KCV layout for a query; the same object is then filled
            // from the 4-byte reply.
            KcvInfoInOut.isForGetKcv = true;
            byte[] b = KcvInfoInOut.serialToBuffer();
            byte[] sendData = new byte[2 + b.Length];
            sendData[0] = KeyType;
            sendData[1] = KeyIdx;
            Array.Copy(b, 0, sendData, 2, b.Length);

            byte[] rev = new byte[4];

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_GET_KCV, sendData, code, rev);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
            {
                KcvInfoInOut.serialFromBuffer(rev);
                return;
            }

            throw new PedException(code.code);
        }

        /**
         *  Get PED version
         *
         @return PED verion
         @throws PedException  PedException
        */
        public string pedGetVer()
        {
            // The reply is a length byte followed by at most 16 ASCII characters.
            byte[] rev = new byte[17];
            string PedVer = "";

            RespCode code = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_GET_VER, new byte[0], code, rev);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
            {
                // rev[0] gives the number of valid characters; a value above 16 would read past
                // the buffer.
                PedVer = Encoding.ASCII.GetString(rev, 1, rev[0]);
                return PedVer;
            }

            throw new PedException(code.code);
        }

        /**
         *  PED erasing
         *
         @throws PedException  PedException
        */
        public void pedErase()
        {
            RespCode code = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_ERASE, new byte[0], code, new byte[0]);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
                return;

            throw new PedException(code.code);
        }

        /**
         *  Set key tag GroupIdx, SrcKeyIdx, DesKeyIdx in one key operation sending to the device by only once communication
         *  Function Description: To set key tag GroupIdx, SrcKeyIdx, DesKeyIdx in one key operation sending to the device by only once communication. The key must be first input to device before this function is run correctly.
         *
         @param KeyTagIn Key tag data, 20 bytes in length, format same as the in char* KeyTagIn, GroupIdx(1B)| SrcKeyIdx(1B)| DataKeyIdx(1B)| PinKeyIdx(1B)|MacKeyIdx(1B)
         @throws PedException  PedException
        */
        public void pedSetKeyTag(byte[] KeyTagIn)
        {
            RespCode code = new RespCode();

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_SET_KEY_TAG, KeyTagIn, code, new byte[0]);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
                return;
            
            throw new PedException(code.code);
        }

        /**
         *  Write RSA Pin key to device via communication
         *
         @param RSAKeyIndex Save index of RSA key
         @param pstRsakeyIn RSA key
         @throws PedException PedException
        */
        public void pedWriteRsaKey(byte RSAKeyIndex, ST_RSA_KEY pstRsakeyIn)
        {
            RespCode code = new RespCode();

            byte[] b = pstRsakeyIn.serialToBuffer();
            byte[] sendData = new byte[1 + b.Length];
            sendData[0] = RSAKeyIndex;
            Array.Copy(b, 0, sendData, 1, b.Length);

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_WRITE_RSA_KEY, sendData, code, new byte[0]);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
                return;

            throw new PedException(code.code);
        }

        /// <summary>
        /// Holds the buffers for an RSA recover. The key info is always 128 bytes.
        /// </summary>
        public class RsaRecoverOutput
        {
            public byte[] pucData;
            public byte[] pucKeyInfo;

            public RsaRecoverOutput(int dataLen)
            {
                this.pucData = new byte[dataLen];
                this.pucKeyInfo = new byte[128];
            }
        }

        /**
         *  Do RSA recover operation
         *
         @param RSAKeyIndex [IN] Save index of RSA key
         @param pucDataIn   [IN] Ciphertext to be processed
         @param pucDataOut  [OUT] Clear text after being processed
         @param pucKeyInfoOut [OUT] Used for identifying the personal info of RSA key. Format is "id"+","+"cardnumber"
         @return  Refer the Return Codes part of this manual
         @throws PedException PedException
        */
        public RsaRecoverOutput pedRsaRecover(byte RSAKeyIndex, byte[] pucDataIn, byte[] pucDataOut, byte[] pucKeyInfoOut)
        {
            RespCode code = new RespCode();

            // Layout: index(1) | length(4, big-endian) | ciphertext.
            byte[] sendData = new byte[1 + 4 + pucDataIn.Length];
            sendData[0] = RSAKeyIndex;
            sendData[1] = (byte)(pucDataIn.Length >> 24);
            sendData[2] = (byte)(pucDataIn.Length >> 16);
            sendData[3] = (byte)(pucDataIn.Length >> 8);
            sendData[4] = (byte)(pucDataIn.Length & 0xFF);
            Array.Copy(pucDataIn, 0, sendData, 5, pucDataIn.Length);

            // The reply buffer holds up to 640 bytes: the recovered data followed by 128 bytes of
            // key info.
            byte[] data = new byte[640];
            RsaRecoverOutput rsaRecoverOutput = new RsaRecoverOutput(pucDataIn.Length);

            try
            {
                int recvLen = proto.sendRecv(Cmd.CmdType.PED_RSA_RECOVER, sendData, code, data);
                // The result is accepted only when the reply length is exactly the input length
                // plus 128. Any other length throws, even with response code 0.
                if (code.code == 0 && recvLen - 128 == pucDataIn.Length)
                {
                    // The result is written into the caller's pucDataOut and into the returned
                    // object, so pucDataOut must hold at least the input length.
                    Array.Copy(data, 0, pucDataOut, 0, pucDataIn.Length);
                    Array.Copy(data, 0, rsaRecoverOutput.pucData, 0, pucDataIn.Length);
                    Array.Copy(data, pucDataIn.Length, rsaRecoverOutput.pucKeyInfo, 0, 128);
                    if (pucKeyInfoOut != null)
                        Array.Copy(data, pucDataIn.Length, pucKeyInfoOut, 0, 128);
                    return rsaRecoverOutput;
                }
            }
            catch
            {
                throw;
            }
            
            throw new PedException(code.code);
        }

        /**
         *  This function is not used.
         */
        public void pedSetFunctionKey(byte ucKey)
        {
            RespCode code = new RespCode();

            byte[] sendData = new byte[1];
            sendData[0] = ucKey;

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_SET_FUNCKEY, sendData, code, new byte[0]);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
                return;

            throw new PedException(code.code);
        }

        /**
         *  Write the Transportation Initial Key
         *
         @param GroupIdx [IN]  Group of DUKPT index
         @param SrcKeyIdx [IN]  Index of the key used for encrypting, same as TMK index
         @param KeyLen [IN]  8 or 16
         @param KeyValueIn [IN]  Transportation Initial Key
         @param KsnIn [IN]  Corresponding KSN of the TIK, same as KSN of the TPK
         @param KcvInfoIn [IN]  Input KCV information
         @throws PedException  PedException
        */
        public void pedWriteTIK(byte GroupIdx, byte SrcKeyIdx, byte KeyLen, byte[] KeyValueIn, byte[] KsnIn, ST_KCV_INFO KcvInfoIn)
        {
            RespCode code = new RespCode();

            byte[] b = KcvInfoIn.serialToBuffer();
            // Layout: group(1) | source index(1) | key length(1) | key | KSN(10) | KCV info.
            byte[] sendData = new byte[3 + KeyLen + 10 + b.Length];
            sendData[0] = GroupIdx;
            sendData[1] = SrcKeyIdx;
            sendData[2] = KeyLen;
            Array.Copy(KeyValueIn, 0, sendData, 3, KeyLen);
            // The KSN is always 10 bytes; KsnIn shorter than that throws.
            Array.Copy(KsnIn, 0, sendData, 3 + KeyLen, 10);
            Array.Copy(b, 0, sendData, 3 + KeyLen + 10, b.Length);

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_WRITE_TIK, sendData, code, new byte[0]);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
                return;

            throw new PedException(code.code);
        }

        /**
         *  Get DUKPT KSN.
         *
         @param GroupIdx [IN]  Group of DUKPT index
         @return DUKPT KSN
         @throws PedException  PedException
        */
        public byte[] pedGetDukptKSN(byte GroupIdx)
        {
            // A DUKPT KSN is 10 bytes.
            byte[] rev = new byte[10];

            RespCode code = new RespCode();

            byte[] sendData = new byte[1];
            sendData[0] = GroupIdx;
            try
            {
                proto.sendRecv(Cmd.CmdType.PED_DUKPT_GET_KSN, sendData, code, rev);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
                return rev;

            throw new PedException(code.code);
        }

        /**
         *  Automatically increases KSN by PED module itself
         *
         @param GroupIdx [IN] Group of DUKPT index
         @throws PedException   PedException
        */
        public void pedDukptIncreaseKsn(byte GroupIdx)
        {
            RespCode code = new RespCode();

            byte[] sendData = new byte[1];
            sendData[0] = GroupIdx;

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_DUKPT_INCREASE_KSN, sendData, code, new byte[0]);
            }
            catch
            {
                throw;
            }

            if (code.code == 0)
                return;

            throw new PedException(code.code);
        }

        /**
         *  Get PIN data with internal TPK
         *
         @param KeyIdx [IN] TPK index
         @param ExpPinLenIn [IN] Acceptable length of PIN, 0 ~ 6 are available
         @param DataIn [IN] Card number, 12 bytes at most
         @param Mode [IN] Pin block mode, up to 4 formats are available PedManager.PED_PINBLOCK_ISO9564_0, PedManager.PED_PINBLOCK_ISO9564_1, PedManager.PED_PINBLOCK_ISO9564_3, PedManager.PED_PINBLOCK_HK_EPS
         @param TimeOutMs [IN] Unit: millisecond, -1 refers to waiting until user's inputting or cancelling; 0 refers to none; other positive integer means timeout
         @return PIN BLOCK
         @throws PedException  PedException
        */
        public byte[] pedGetPinBlock(byte KeyIdx, string ExpPinLenIn, byte[] DataIn, byte Mode, int TimeOutMs)
        {
            byte[] PinBlock = new byte[8];

            RespCode code = new RespCode();

            byte[] b1 = Encoding.ASCII.GetBytes(ExpPinLenIn);
            // Layout: index(1) | length(1) | PIN lengths | card-data length(1) | card data |
            // mode(1) | timeout(4).
            byte[] sendData = new byte[1 + 1 + b1.Length + 1 + DataIn.Length + 1 + 4];
            sendData[0] = KeyIdx;
            sendData[1] = (byte)ExpPinLenIn.Length;
            Array.Copy(b1, 0, sendData, 2, ExpPinLenIn.Length);
            // The card-data length takes one byte, so DataIn must stay under 256 bytes.
            sendData[2 + ExpPinLenIn.Length] = (byte)DataIn.Length;
            Array.Copy(DataIn, 0, sendData, 2 + ExpPinLenIn.Length + 1, DataIn.Length);
            sendData[2 + ExpPinLenIn.Length + 1 + DataIn.Length] = Mode;
            sendData[2 + ExpPinLenIn.Length + 1 + DataIn.Length + 1] = (byte)(TimeOutMs >> 24);
            sendData[2 + ExpPinLenIn.Length + 1 + DataIn.Length + 2] = (byte)(TimeOutMs >> 16);
            sendData[2 + ExpPinLenIn.Length + 1 + DataIn.Length + 3] = (byte)(TimeOutMs >> 8);
            sendData[2 + ExpPinLenIn.Length + 1 + DataIn.Length + 4] = (byte)TimeOutMs;

            ConfigManager config = ConfigManager.getInstance();
            int receiveTimeout = config.receiveTimeout;
            // Extends the link timeout by the PIN entry time; it is restored in finally.
            config.receiveTimeout = TimeOutMs == -1 ? -1 : receiveTimeout + TimeOutMs;
            try
            {
                proto.sendRecv(Cmd.CmdType.PED_MS_GET_PIN, sendData, code, PinBlock);
            }
            catch
            {
                throw;
            }
            finally
            {
                config.receiveTimeout = receiveTimeout;
            }

            if (code.code == 0)
                return PinBlock;

            throw new PedException(code.code);
        }

        public class PinDukptOutput
        {
            public byte[] pinBlockOut;
            public byte[] ksnOut;

            public PinDukptOutput()
            {
                this.pinBlockOut = new byte[8];
                this.ksnOut = new byte[10];
            }
        }

        /**
         *  Get PIN data with DUKPT algorithm
         *
         @param GroupIdx [IN] Group of DUKPT index
         @param ExpPinLenIn [IN] Acceptable length of PIN, 0 ~ 6 are available
         @param DataIn [IN] Card number, 12 bytes at most
         @param KsnOut [OUT] KSN of acquired TPK
         @param PinBlockOut [OUT] The encrypted PIN
         @param Mode [IN] Pin block mode, up to 4 formats are available PedManager.PED_PINBLOCK_ISO9564_0, PedManager.PED_PINBLOCK_ISO9564_1, PedManager.PED_PINBLOCK_ISO9564_3, PedManager.PED_PINBLOCK_HK_EPS
         @param TimeoutMs [IN] Unit: millisecond, -1 refers to waiting until user's inputting or cancelling; 0 refers to none; other positive integer means timeout
         @return
         @throws PedException PedException
        */
        public PinDukptOutput pedGetPinDukpt(byte GroupIdx, string ExpPinLenIn, byte[] DataIn, byte[] KsnOut, byte[] PinBlockOut, byte Mode, int TimeoutMs)
        {
            RespCode code = new RespCode();

            byte[] b1 = Encoding.ASCII.GetBytes(ExpPinLenIn);
            byte[] p = new byte[1 + 1 + b1.Length + 1 + DataIn.Length + 1 + 4];
            p[0] = GroupIdx;
            p[1] = (byte)(ExpPinLenIn.Length);
            Array.Copy(b1, 0, p, 2, ExpPinLenIn.Length);
            p[2 + ExpPinLenIn.Length] = (byte)DataIn.Length;
            Array.Copy(DataIn, 0, p, 2 + ExpPinLenIn.Length + 1, DataIn.Length);
            p[2 + ExpPinLenIn.Length + 1 + DataIn.Length] = Mode;
            p[2 + ExpPinLenIn.Length + 1 + DataIn.Length + 1] = (byte)(TimeoutMs >> 24);
            p[2 + ExpPinLenIn.Length + 1 + DataIn.Length + 2] = (byte)(TimeoutMs >> 16);
            p[2 + ExpPinLenIn.Length + 1 + DataIn.Length + 3] = (byte)(TimeoutMs >> 8);
            p[2 + ExpPinLenIn.Length + 1 + DataIn.Length + 4] = (byte)TimeoutMs;

            // The reply is an 8-byte PIN block followed by a 10-byte KSN.
            byte[] out1 = new byte[8 + 10];

            ConfigManager config = ConfigManager.getInstance();
            int receiveTimeout = config.receiveTimeout;
            config.receiveTimeout = TimeoutMs == -1 ? -1 : receiveTimeout + TimeoutMs;
            // The results go into the returned object and into the PinBlockOut and KsnOut
            // arguments.
            PinDukptOutput pinDukptOut = new PinDukptOutput();
            try
            {
                proto.sendRecv(Cmd.CmdType.PED_DUKPT_GET_PIN, p, code, out1);
            }
            catch
            {
                throw;
            }
            finally
            {
                config.receiveTimeout = receiveTimeout;
            }
            if (code.code == 0)
            {
                // PinBlockOut needs at least 8 bytes and KsnOut at least 10.
                Array.Copy(out1, 0, PinBlockOut, 0, 8);
                Array.Copy(out1, 8, KsnOut, 0, 10);
                Array.Copy(out1, 0, pinDukptOut.pinBlockOut, 0, 8);
                Array.Copy(out1, 8, pinDukptOut.ksnOut, 0, 10);
                return pinDukptOut;
            }

            throw new PedException(code.code);
        }

        public class MacDukptOutput
        {
            public byte[] macOut;
            public byte[] ksnOut;

            public MacDukptOutput()
            {
                this.macOut = new byte[8];
                this.ksnOut = new byte[10];
            }
        }

        /**
         *  Get the MAC value for the format data according to the data key by DUKPT algrithm
         *
         @param GroupIdx [IN] Group of DUKPT index
         @param DataIn [IN] Format data
         @param DataInLen [IN] Valid length of format data
         @param MacOut [OUT] Acquired MAC
         @param KsnOut [OUT] Acquired KSN
         @param Mode [IN] MAC generation algrithm, optional values: PedManager.PED_MAC_MODE_ANSIX9_9, PedManager.PED_MAC_MODE_1, PedManager.PED_MAC_MODE_ANSIX9_19
         @return
         @throws PedException PedException
        */
        public MacDukptOutput pedGetMacDukpt(byte GroupIdx, byte[] DataIn, short DataInLen, byte[] MacOut, byte[] KsnOut, byte Mode)
        {
            RespCode code = new RespCode();

            // Layout: group(1) | length(2, big-endian) | data | mode(1).
            byte[] sendData = new byte[1 + 2 + DataInLen + 1];

            sendData[0] = GroupIdx;
            sendData[1] = (byte)(DataInLen / 256);
            sendData[2] = (byte)(DataInLen % 256);

            Array.Copy(DataIn, 0, sendData, 3, DataInLen);
            sendData[3 + DataInLen] = Mode;

            byte[] revBuf = new byte[8 + 10];

            // The MAC and KSN are written into the returned object and into MacOut and KsnOut.
            MacDukptOutput macDukptOut = new MacDukptOutput();

            try
            {
                proto.sendRecv(Cmd.CmdType.PED_DUKPT_GET_MAC, sendData, code, revBuf);
            }
            catch
            {
                throw;
            }
            if (code.code == 0)
            {
                Array.Copy(revBuf, 0, MacOut, 0, 8);
                Array.Copy(revBuf, 8, KsnOut, 0, 10);
                Array.Copy(revBuf, 0, macDukptOut.macOut, 0, 8);
                Array.Copy(revBuf, 8, macDukptOut.ksnOut, 0, 10);
                return macDukptOut;
            }

            throw new PedException(code.code);
        }

        /**
         *  Verify Cipher PIN.
         *
         @param IccSlot [IN]  Slot ID of IC card. Only 1.
         @param ExpPinLenIn [IN] Acceptable length of PIN, such as "4569". 0 ~ 6 are available
         @param RsaPinKeyIn [IN] RSA PIN key
         @param Mode [IN] 0 is supposed for displaying, '*' means one number, and others display like '#'
         @param TimeoutMs [IN] Unit: millisecond. -1 refers to waiting until user's inputting or cancelling; 0 refers to none; other positive integer means timeout.
         @return  Offline PIN verifying result. 0x9000, OK.
         @throws PedException PedException
        */
        public byte[] pedVerifyCipherPin(byte IccSlot, string ExpPinLenIn, RSA_PINKEY RsaPinKeyIn, byte Mode, int TimeoutMs)
        {
            byte[] Sw12 = new byte[2];
            RespCode code = new RespCode();

            // 284 covers slot, length, serialized RSA PIN key, mode and timeout. It assumes the
            // key serializes to 277 bytes; a larger key overruns the buffer.
            byte[] sendData = new byte[284 + ExpPinLenIn.Length];
            sendData[0] = IccSlot;
            sendData[1] = (byte)ExpPinLenIn.Length;
            Array.Copy(Encoding.ASCII.GetBytes(ExpPinLenIn), 0, sendData, 2, ExpPinLenIn.Length);
            byte[] b1 = RsaPinKeyIn.serialToBuffer();
            Array.Copy(b1, 0, sendData, 2 + ExpPinLenIn.Length, b1.Length);
            sendData[2 + ExpPinLenIn.Length + b1.Length] = Mode;
            sendData[2 + ExpPinLenIn.Length + b1.Length + 1] = (byte)(TimeoutMs >> 24);
            sendData[2 + ExpPinLenIn.Length + b1.Length + 2] = (byte)(TimeoutMs >> 16);
            sendData[2 + ExpPinLenIn.Length + b1.Length + 3] = (byte)(TimeoutMs >> 8);
            sendData[2 + ExpPinLenIn.Length + b1.Length + 4] = (byte)TimeoutMs;

            ConfigManager config = ConfigManager.getInstance();
            int receiveTimeout = config.receiveTimeout;
            config.receiveTimeout = TimeoutMs == -1 ? -1 : receiveTimeout + TimeoutMs;
            try
            {
                proto.sendRecv(Cmd.CmdType.PED_ICC_VERIFY_CIPHER_PIN, sendData, code, Sw12);
            }
            catch
            {
                throw;
            }
            finally
            {
                config.receiveTimeout = receiveTimeout;
            }

            if (code.code == 0)
                return Sw12;

            throw new PedException(code.code);
        }

        public class DukptDesOutput
        {
            public byte[] dataOut;
            public byte[] ksnOut;

            public DukptDesOutput(int dataInLen)
            {
                this.dataOut = new byte[dataInLen];
                this.ksnOut = new byte[10];
            }
        }

        /**
         *  DUKPT DES calculating.
         *
         @param GroupIdx [IN] Group of DUKPT index is the DUKPT key group index supposed to used. Its range is defined by the regulation. Typically it belongs to [0, 3]
         @param KeyVarType [IN] PedManager.PED_DUKPT_DES_WITH_MAC_KEY, PedManager.PED_DUKPT_DES_WITH_DES_KEY
         @param pucIV [IN] Initial vector
         @param DataInLen [IN] Valid length of the data, which must be multiple of 8
         @param DataIn [IN] Data acquired to calculate DES
         @param DataOut [OUT] Calculated result
         @param KsnOut [OUT] The used KSN
         @param Mode [IN] The following modes are available
                      PED_DUKPT_DES_EBC_DECRYPTION, PED_DUKPT_DES_EBC_ENCRYPTION,
                      PED_DUKPT_DES_CBC_DECRYPTION, PED_DUKPT_DES_CBC_ENCRYPTION
         @return
         @throws PedException  PedException
        */
        public DukptDesOutput pedDukptDes(byte GroupIdx, byte KeyVarType, byte[] pucIV, short DataInLen, byte[] DataIn, byte[] DataOut, byte[] KsnOut, byte Mode)
        {
            RespCode code = new RespCode();

            // Layout: group(1) | key type(1) | IV(8) | length(2) | data | mode(1). The data
            // therefore starts at offset 12.
            byte[] sendData = new byte[1 + 1 + 8 + 2 + DataInLen + 1];

            sendData[0] = GroupIdx;
            sendData[1] = KeyVarType;
            Array.Copy(pucIV, 0, sendData, 2, 8);

            sendData[8 + 2] = (byte)(DataInLen / 256);
            sendData[8 + 3] = (byte)(DataInLen % 256);

            Array.Copy(DataIn, 0, sendData, 12, DataInLen);
            sendData[12 + DataInLen] = Mode;

            // The reply is a 2-byte length, the result rounded up to 8-byte blocks, then a 10-byte
            // KSN. Example: 13 bytes of data gives 2 + 16 + 10 = 28.
            byte[] revBuf = new byte[2 + (DataInLen + 7) / 8 * 8 + 10];

            DukptDesOutput dukptOut = new DukptDesOutput((DataInLen + 7) / 8 * 8);
            try
            {
                proto.sendRecv(Cmd.CmdType.PED_DUKPT_DES, sendData, code, revBuf);
            }
            catch
            {
                throw;
            }
            if (code.code == 0)
            {
                // The device reports the result length itself. DataOut must hold that many bytes,
                // and the KSN follows right after it.
                int datalen = revBuf[0] << 8 | (revBuf[1] & 0xFF);
                Array.Copy(revBuf, 2, DataOut, 0, datalen);
                Array.Copy(revBuf, 2 + datalen, KsnOut, 0, 10);
                Array.Copy(revBuf, 2, dukptOut.dataOut, 0, datalen);
                Array.Copy(revBuf, 2 + datalen, dukptOut.ksnOut, 0, 10);
                return dukptOut;
            }

            throw new PedException(code.code);
        }
    }
}
