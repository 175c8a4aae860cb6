/*
 * Drives a contact smart-card reader through a single protocol object. Each method packs the slot
 * byte, plus any extra arguments, into a request and calls proto.sendRecv with a command type and
 * a preallocated reply buffer. It then checks the returned RespCode. On SDK_OK the reply buffer is
 * decoded into the result; any other status is raised as an IccException, and exceptions thrown by
 * sendRecv itself propagate unchanged. The class keeps no state besides the proto reference, so
 * call order is left to the caller.
 */
using System;

using com.jalrera.mposapi.comm;
using com.jalrera.mposapi.model;

namespace com.jalrera.mposapi
{
    /// <summary>
    /// Slot numbers 0 to 7 fill the low three bits of the slot byte, and the voltage, PPS, baud and
    /// protocol constants use the bits above them. One value can therefore be built with OR: SLOT1
    /// | 3V | NO_PPS = 0x01 | 0x10 | 0x00 = 0x11.
    /// </summary>
    public class IccManager
    {

        ///**½Ó´¥¿¨²Û**/  
        public const byte ICC_SLOT_BIT_SLOT0 = 0;  //±í·¶0²Û   
        public const byte ICC_SLOT_BIT_SLOT1 = 1;  //±í·¶1²Û	
        public const byte ICC_SLOT_BIT_SLOT2 = 2;  //±í·¶2²Û   
        public const byte ICC_SLOT_BIT_SLOT3 = 3;  //±í·¶3²Û   
        public const byte ICC_SLOT_BIT_SLOT4 = 4;  //±í·¶4²Û   
        public const byte ICC_SLOT_BIT_SLOT5 = 5;  //±í·¶5²Û   
        public const byte ICC_SLOT_BIT_SLOT6 = 6;  //±í·¶6²Û   
        public const byte ICC_SLOT_BIT_SLOT7 = 7;  //±í·¶7²Û

        ///**¹©µçµçÑ¹**/ 
        public const byte ICC_SLOT_BIT_1_8V = 0x08;   //1.8V   
        public const byte ICC_SLOT_BIT_3V = 0x10;   //3V   
        public const byte ICC_SLOT_BIT_5V = 0x18;   //5V

        ///**ÊÇ·ñ½øÐÐpps**/ 
        public const byte ICC_SLOT_BIT_NO_PPS = 0x00;   //²»½øÐÐpps¹ý³Ì   
        public const byte ICC_SLOT_BIT_PPS = 0x20;  //½øÐÐpps¹ý³Ì

        /// <summary>
        /// The zero-valued constants (NO_PPS, 9600, EMV) add no bits; leaving the matching bit
        /// clear selects that mode.
        /// </summary>
        public const byte ICC_SLOT_BIT_9600 = 0x00;   //0x00  ²»³¬9600²¨ÌØÂÊ½øÐÐÍ¨ÐÅ   
        public const byte ICC_SLOT_BIT_38400 = 0x40;  //0x40  ÔÊÐí³¬9600²¨ÌØÂÊ¹¤×÷£¬×ÖÐý·ÇITS¿¨±ØÐëÉèÖÃÎª0
        public const byte ICC_SLOT_BIT_EMV = 0x00;   //0x00  EMVÐ­Òé¹¦ÄÜ 
        public const byte ICC_SLOT_BIT_ISO7816_3 = 0x80;  //0x80  7816-3Ð­Òé×ÖÐý¹¤×÷

        /// <summary>
        /// Set once in the constructor from Proto.getInstance() and used for every request this
        /// manager sends.
        /// </summary>
        Proto proto;

        public IccManager()
        {
            proto = Proto.getInstance();
        }

        /**
         * ´ò¿ª½Ó´¥Ê½¿¨
         * @param slot ÒÔÉÏ²ÎÊýµÄ×éºÏ£¬ÈçICC_SLOT_BIT_SLOT1| ICC_SLOT_BIT_3V| ICC_SLOT_BIT_NO_PPS
         * @return ¸´Î»ÐÅÏ¢£¬ÈôÎª¿ÕÖµ£¬±íÊ¾¸Ã¿¨¸´Î»Ê§°Ü
         *Ê¾ÀýT=0Ð­Òé£ºME-9400PLUSµÄ¸´Î»ÐÅÏ¢Îª£ºFF66 00 0117200081BDAB57 0201 2210000EDE4E2CBD4B2780636B529000
         *			      ¸´Î»ÐÅÏ¢³¤¶ÈΪ1B£¬Ç°°ËÎ»ÖµÎª£ºFF66 00 0131C0400031C273668100
         *			      ºóÎåÎ»ÖµÎª£º  069000EE6F956AA16CE012768380E1
         *T=0¿¨Æ¬µÄATRÖµÎª£º3B15139481813282541D7504800200A1801000C553
         *Ê¾ÀýT=1Ð­Òé£ºME-9400PLUSµÄ¸´Î»ÐÅÏ¢Îª£ºFF66 00 0144a00000031010020000ff8061cfe8720141111b0d2eb015dd82189000
         *			     ¸´Î»ÐÅÏ¢³¤¶ÈÎª22£¬A0Ç°µÄÊý¾ÝÊÇ¿¨Æ¬¸´Î»¹ý³ÌÐÐ³ÌµÄÄÚÈÝ£¬ºóÃæµÄ²»ÖªµÀ˵ÁËÊ²Ã´	
         *T=1¿¨Æ¬µÄATRÖµÎª£º  3B15139481813282541D7504800200A1801000C553
         */
        public byte[] iccInit(byte slot) 
        {
            RespCode code = new RespCode();
            // The request is just the combined slot byte.
            byte[] sd = new byte[1] {slot};
            // In the reply, byte 0 is a length and the data follows it, so this buffer holds at
            // most 32 data bytes.
            byte[] atr = new byte[33];
            try 
            {
                proto.sendRecv(Cmd.CmdType.ICC_INIT, sd, code, atr);
            } 
            catch
            {
                throw;
            }
            if (code.code == BaseSystemException.SDK_OK) 
            {
                // Copies exactly atr[0] bytes starting at offset 1. A length of 0 gives an empty
                // array, and a length above 32 runs past the buffer, so Array.Copy throws an
                // ArgumentException.
                byte[] atr1=new byte[atr[0]];
                Array.Copy(atr,1,atr1,0,atr[0]);

                return atr1;
            } 
            else 
            {
                // The raw status is passed on, and IccException translates it into an ICC_ERR_*
                // code and message.
                throw new IccException(code.code);
            }
        }

        /**
         * ¹Ø±Õ½Ó´¥Ê½¿¨Æ¬
         * @param slot 0~7
         */
        public void iccClose(byte slot) 
        {
            RespCode code = new RespCode();
            byte[] sd = new byte[1] {slot};
            try 
            {
                // ICC_CLOSE returns no reply data, hence the empty receive buffer.
                proto.sendRecv(Cmd.CmdType.ICC_CLOSE, sd, code, new byte[0]);
            }
            catch 
            {
                throw;
            }
            if (code.code == BaseSystemException.SDK_OK) 
            {
                return;
            } 
            else 
            {
                throw new IccException(code.code);
            }
        }

        /**
         * ÉèÖÃÊÇ·ñÆôÓÃEMVÓ¦´ðµ÷ÓÃ¡£
	     * Èç¹û½Ó´¥Ê½¿¨¸´Î»Ê±Ê¹ÓÃÁËiccInit½Ó¿Ú£¬²¢ÇÒÊ¹ÓÃI_ICC_FLAG_ENHANCE¹¦ÄÜ£¬
	     * ÄÇÃ´ÔÚ·µ»Ø¸´Î»Ó¦´ðÖ®ºó£¬ÓÃ»§±ØÐëÊÖ¶¯µ÷ÓÃiccAutoRespÃüÁî£¬
	     * Ö¸Ê¾¿¿ÆÁÆ÷Æô¶¯EMVµÄ¿Õ¼ä³õÊ¼»¯¹¤×÷,¿¿ÆÁ½«³õÊ¼»¯ICC¿¡¡£
         * @param slot 
         * @param autoResp SDK_YES ×Ô¶¯³õÊ¼»¯EMV»·¾³£» SDK_NO Ê¹ÓÃÒòÎª×¢Èë¹«Ô¿¡¢×Ô¼Ò¸ø¿¨Æ¬·¢ÐÅÏ¢µÈÔÒò£¬ÐèÒªÊÖ¹¤³õÊ¼»¯»·¾³
         */
        public void iccAutoResp(byte slot, byte autoresp) 
        {
            RespCode code = new RespCode();
            // Two-byte request: the slot, then the autoresp byte exactly as the caller gave it.
            byte[] sd = new byte[2] {slot, autoresp};
            try 
            {
                proto.sendRecv(Cmd.CmdType.ICC_AUTO_RESP, sd, code, new byte[0]);
            }
            catch 
            {
                throw;
            }
            // On success there is nothing more to do; only a failure status has an effect, by
            // raising IccException.
            if (code.code == BaseSystemException.SDK_OK) 
            {
            } 
            else 
            {
                throw new IccException(code.code);
            }
        }

        /**
         * ¼¤»îÂß¼­¿¨ÉÏµÄÓ¦ÓÃ
 1. ¹¤×÷Ô­ÀíÊÇ£ºÓ¦ÓÃ³ÌÐò½«Ò»Ìõ´ø°üÍ·Ð­ÒéµÄÐÐ³ÌÍ¨¹ý´®¿Ú·¢Ë͸ø¿¿ÆÁÆ÷£¬¿¿ÆÁÆ÷ÅÐ¶ÏÐ­ÒéÍ·£¬
    ·¢ËÍ¸øÖ¸¶¨µÄ¿¨£¬²¢ÇÒ·µ»Ø¿¨Æ¬µÄÏìÓ¦Ö¸Áî¡£
 2. ¿¿ÆÁÆ÷»ñÈ¡ÃüÁîÀàÐÍ£¬¿¿ÆÁÆ÷²»¶ÔÊý¾ÝÄÚÈÝ×öÈÎºÎ´¦Àí£¬DatabufferÖÐ¡£Èç¹ûÊý¾Ý³¤¶È³¬¹ýÊµ¼Ê¿á´æ£¬
×÷±£»¤´¦Àí£»Í¬Ê±Ã»ÓÐÉÏÏÝ±£»¤´¦Àí£»ÓÉÓÚ¿¿ÆÁÊ×²¿´«¹ýÀ´µÄÊý¾Ý³¤¶ÈÂëÓÉÆäÏÂÃæµÄ³ÌÐò¿â×÷ÏñÓ¦µÄ
½âÊÍ´¦Àí¡£
 3. ¿¿ÆÁÆ÷ÅÐ¶ÏÊÇ¹ÜÀí¿¨Æ¬»¹ÊÇÂß¼­¿¨Æ¬£¬Èç¹ûÊÇ¹ÜÀí¿¨Æ¬£¬¶¯×÷ÏÞÓÚÉÏµç¡¢¸´Î»µÈ²Ù×÷
Èç¹ûÊÇÂß¼­¿¨Æ¬ÅÐ¶ÏÓ¦¸Ã×÷Âß¼­¿¨½»Á÷Ö¸ÁîÅÐ¶ÏipÖµÎªÊä³ö²ÎÊýµØÖ·¡£ ´«Èë²ÎÊý
@param slot 0~7
@param cmdAPDU ·¢ËÍµÄ10±¾ÔÎÄ×Ö½ÚÊý¾Ý¡£
@return ¿¿ÆÁÆ÷·µ»ØÐ§ÈÎ×Ö½ÚÊý¾Ý£¬ÈôÊý¾Ý³¤¶ÈÎª¿Õñìp±íÊ¾Ã»ÓÐÏìÓ¦Ð§ÈÎ×Ö½ÚÊý¾Ý£¬Ö»Èë´«ÏìÓ¦ÐÐÐ³Ì
         */
        public APDU_RESP iccIsoCommand(byte slot, APDU_SEND ApduSend) 
        {
            APDU_RESP ApduRecv=new APDU_RESP();
            RespCode code = new RespCode();
            byte[] iSendData;
            byte[] iRecvData;
            byte[] iSendBuffer;

            iSendData = ApduSend.serialToBuffer();
            // The request is the slot byte followed by the serialized APDU_SEND, so it is one byte
            // longer than the APDU.
            iSendBuffer = new byte[iSendData.Length + 1];
            iSendBuffer[0] = slot;
            Array.Copy(iSendData, 0, iSendBuffer, 1, iSendData.Length);

            // The reply buffer is a serialized empty APDU_RESP, so its length matches the layout
            // that serialFromBuffer later reads back from it.
            iRecvData = ApduRecv.serialToBuffer();
            try 
            {
                proto.sendRecv(Cmd.CmdType.ICC_ISOCOMMAND, iSendBuffer, code, iRecvData);
            }
            catch 
            {
                throw;
            }

            if (code.code == BaseSystemException.SDK_OK) 
            {
                // Parses the reply array back into the same APDU_RESP instance that sized it.
                ApduRecv.serialFromBuffer(iRecvData);
                return ApduRecv;
            }
            else
            {
                throw new IccException(code.code);
            }
        }

        /**
         * ¼ì²â¿¨ÊÇ·ñÔÚ×ù
         * @param slot 0~7
         * @return
         */
        public bool iccDetect(byte slot) 
        {
            RespCode code = new RespCode();
            byte[] sd = new byte[1] {slot};
            byte[] res = new byte[1];

            try 
            {
                proto.sendRecv(Cmd.CmdType.ICC_DETECT, sd, code, res);
            }
            catch 
            {
                throw;
            }
            if (code.code == BaseSystemException.SDK_OK) 
            {
                // A reply byte of 0 gives true; any other value gives false.
                if (res[0] == 0) 
                {
                    return true;
                }
                else 
                {
                    return false;
                }
            } 
            else 
            {
                throw new IccException(code.code);
            }
        }
    }
}
