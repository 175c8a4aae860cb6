using System;

using System.Text;
using com.jalrera.mposapi.comm;


using com.jalrera.mposapi.model;





namespace com.jalrera.mposapi
{
	/// <summary>
	/// This class manage EMV process.
	/// </summary>
	public class EmvManager
	{
		/// <summary> ok. </summary>
		public const int EMV_OK = 0;
		/// <summary> ICC reset error. </summary>
		public const int ICC_RESET_ERR = -1;
		/// <summary> ICC command error. </summary>
		public const int ICC_CMD_ERR = -2;
		/// <summary> icc blocked. </summary>
		public const int ICC_BLOCK = -3;
		/// <summary> ICC response code error. </summary>
		public const int EMV_RSP_ERR = -4;
		/// <summary> app blocked. </summary>
		public const int EMV_APP_BLOCK = -5;
		/// <summary>  no app available. </summary>
		public const int EMV_NO_APP = -6;
		/// <summary> user canceled. </summary>
		public const int EMV_USER_CANCEL = -7;
		/// <summary> time out. </summary>
		public const int EMV_TIME_OUT = -8;
		/// <summary> card data error. </summary>
		public const int EMV_DATA_ERR = -9;
		/// <summary> transaction not accepted. </summary>
		public const int EMV_NOT_ACCEPT = -10;
		/// <summary> transaction denied. </summary>
		public const int EMV_DENIAL = -11;
		/// <summary> key expired. </summary>
		public const int EMV_KEY_EXP = -12;
		/// <summary> no available pinpad. </summary>
		public const int EMV_NO_PINPAD = -13;
		/// <summary> no pin code input. </summary>
		public const int EMV_NO_PASSWORD = -14;
		/// <summary> checksum error. </summary>
		public const int EMV_SUM_ERR = -15;
		/// <summary> tag not found. </summary>
		public const int EMV_NOT_FOUND = -16;
		/// <summary> no data. </summary>
		public const int EMV_NO_DATA = -17;
		/// <summary> overflow. </summary>
		public const int EMV_OVERFLOW = -18;
		/// <summary> no log entry. </summary>
		public const int NO_TRANS_LOG = -19;
		/// <summary> no record. </summary>
		public const int RECORD_NOTEXIST = -20;
		/// <summary> no log item. </summary>
		public const int LOGITEM_NOTEXIST = -21;
		/// <summary> ICC response code 6985. </summary>
		public const int ICC_RSP_6985 = -22;
		/// <summary> use contact interface. </summary>
		public const int CLSS_USE_CONTACT = -23;
		/// <summary> emv data error. </summary>
		public const int EMV_FILE_ERR = -24;
		/// <summary> terminte contactless transaction. </summary>
		public const int CLSS_TERMINATE = -25;
		/// <summary> contactless failed. </summary>
		public const int CLSS_FAILED = -26;
		/// <summary> contactless transaction declined. </summary>
		public const int CLSS_DECLINE = -27;

		/// <summary> parameter error. </summary>
		public const int EMV_PARAM_ERR = -30;
		/// <summary> ctls error. </summary>
		public const int CLSS_PARAM_ERR = EMV_PARAM_ERR;
		/// <summary>L2 error, default continue CL transaction, other contact interface. </summary>
		public const int CLSS_WAVE2_OVERSEA = -31;
		/// <summary>L2 error, card response TLV wrong format during DDA process. </summary>
		public const int CLSS_WAVE2_TERMINATED = -32;
		/// <summary>L2 error, different kernel with cards. </summary>
		public const int CLSS_WAVE2_US_CARD = -33;
		/// <summary>L2 error, .Not supported by PBOC. </summary>
		public const int CLSS_WAVE3_INS_CARD = -34;
		/// <summary>TIP: if flag is not seted as app not selected by default, please suggest user to reselect the app. </summary>
		public const int CLSS_RESELECT_APP = -35;
		/// <summary>transaction is forbidden. </summary>
		public const int CLSS_CARD_EXPIRED = -36;
		/// <summary> there's no ctls app in app lst, and PPSE selects failed(not SW = 9000). </summary>
		public const int EMV_NO_APP_PPSE_ERR = -37;
		/// <summary> FOR PAYPASS_ENTRYPOINT_SUPPORT. </summary>
		public const int CLSS_USE_VSDC = -38;
		/// <summary> For paypass card. </summary>
		public const int CLSS_CVMDECLINE = -39;
		/// <summary> クレジットカードやデビットカードではなく、リーダをICカードスロット処理するカードです. </summary>
		public const int CLSS_REFER_CONSUMER_DEVICE = -40;

		/// <summary> EMV script process flag. </summary>
		public const int EMV_SCRIPT_PROC_NORMAL = 0;
		/// <summary> EMV script process flag. </summary>
		public const int EMV_SCRIPT_PROC_UNIONPAY = 1;

		/// <summary> partial match flag. </summary>
		public const int EMV_APP_SEL_PARTIAL_MATCH = 0;
		/// <summary> exactly match flag. </summary>
		public const int EMV_APP_SEL_FULL_MATCH = 1;

		/// <summary> transaction result: ok. </summary>
		public const int EMV_TRANS_RESULT_OK = 0;
		/// <summary> transaction result: TRANSACTION NOT ACCEPTED. </summary>
		public const int EMV_TRANS_RESULT_NOT_ACCEPT = EMV_NOT_ACCEPT;
		/// <summary> transaction result: TRANSACTION DENIED. </summary>
		public const int EMV_TRANS_RESULT_DENIAL = EMV_DENIAL;

		/// <summary> AAC. </summary>
		public const int EMV_AC_AAC = 0;
		/// <summary> TC. </summary>
		public const int EMV_AC_TC = 1;
		/// <summary> ARQC. </summary>
		public const int EMV_AC_ARQC = 2;
		/// <summary> AAC (DENIAL BY TERMINAL). </summary>
		public const int EMV_AC_AAC_HOST = 3;

		/// <summary> transaction type: cash. </summary>
		public const int EMV_TRANS_TYPE_CASH = 0x01;
		/// <summary> transaction type: goods. </summary>
		public const int EMV_TRANS_TYPE_GOODS = 0x02;
		/// <summary> transaction type: service. </summary>
		public const int EMV_TRANS_TYPE_SERVICE = 0x04;
		/// <summary> transaction type: cashback. </summary>
		public const int EMV_TRANS_TYPE_CASHBACK = 0x08;
		/// <summary> transaction type: inquiry. </summary>
		public const int EMV_TRANS_TYPE_INQUIRY = 0x10;
		/// <summary> transaction type: transfer. </summary>
		public const int EMV_TRANS_TYPE_TRANSFER = 0x20;
		/// <summary> transaction type: payment. </summary>
		public const int EMV_TRANS_TYPE_PAYMENT = 0x40;
		/// <summary> transaction type: admin. </summary>
		public const int EMV_TRANS_TYPE_ADMIN = 0x80;
		/// <summary> transaction type: cash deposit. </summary>
		public const int EMV_TRANS_TYPE_CASHDEPOSIT = 0x90;

		/// <summary> config flag, support advice. </summary>
		public const int EMV_CONFIG_FLAG_BIT_SUPPORT_ADVICE = 1;
		/// <summary> config flag, final comfirm amount when finshed PIN input. </summary>
		public const int EMV_CONFIG_FLAG_BIT_CONFIRM_AMT_WHEN_NO_PIN = 2;
		/// <summary> config flag, support transaction log. </summary>
		public const int EMV_CONFIG_FLAG_BIT_SUPPORT_TRANSLOG = 4;

		/// <summary> PIN flag: no pin. </summary>
		public const int EMV_PIN_FLAG_NO_PIN_REQUIRED = 0;
		/// <summary> PIN flag: online pin. </summary>
		public const int EMV_PIN_FLAG_ONLINE = 1;
		/// <summary> PIN flag: offline pin(PIN_FLAG_PLAIN|PIN_FLAG_CIPHER). </summary>
		public const int EMV_PIN_FLAG_OFFLINE = 2;


		/// <summary> offline pin status: pinpad timeout. </summary>
		public const int EMV_OFFLINE_PIN_STATUS_PED_TIMEOUT = 1;
		/// <summary> offline pin status: pinpad wait. </summary>
		public const int EMV_OFFLINE_PIN_STATUS_PED_WAIT = 2;
		/// <summary> offline pin status: pinpad failed. </summary>
		public const int EMV_OFFLINE_PIN_STATUS_PED_FAIL = 3;

		/// <summary> refer to issuer flag: approve. </summary>
		public const int EMV_REFER_APPROVE = 0x01;
		/// <summary> refer to issuer flag: DENIAL. </summary>
		public const int EMV_REFER_DENIAL = 0x02;

		/// <summary> online result: approve. </summary>
		public const int EMV_ONLINE_APPROVE = 0;
		/// <summary> online result: FAILED. </summary>
		public const int EMV_ONLINE_FAILED = 1;
		/// <summary> online result: refer. </summary>
		public const int EMV_ONLINE_REFER = 2;
		/// <summary> online result: DENIAL. </summary>
		public const int EMV_ONLINE_DENIAL = 3;
		/// <summary> online result: ABORT. </summary>
		public const int EMV_ONLINE_ABORT = 4;

		/// <summary> unknown tag: provide default value. </summary>
		public const int EMV_UNKNOWN_TAG_VALUE_PROVIDED = 0;
		/// <summary> unknown tag: ignore. </summary>
		public const int EMV_UNKNOWN_TAG_VALUE_IGNORED = -1;

		/// <summary> cert verify: OK. </summary>
		public const int EMV_CERT_VERIFY_OK = 0;
		/// <summary> cert verify: ERROR. </summary>
		public const int EMV_CERT_VERIFY_ERR = 1;

		/// <summary> element attribute: format N. </summary>
		public const int EMV_ELEMENT_ATTR_N = 4;
		/// <summary> element attribute: format B. </summary>
		public const int EMV_ELEMENT_ATTR_B = 8;
		/// <summary> element attribute: format CN. </summary>
		public const int EMV_ELEMENT_ATTR_CN = 16;
		/// <summary> element attribute: format AN. </summary>
		public const int EMV_ELEMENT_ATTR_AN = 32;
		/// <summary> element attribute: format ANS. </summary>
		public const int EMV_ELEMENT_ATTR_ANS = 64;

		// element source
		/// <summary> evm element source: terminal. </summary>
		public const int EMV_SRC_TM = 0x01;
		/// <summary> emv element source: ICC. </summary>
		public const int EMV_SRC_ICC = 0x00;
		/// <summary> element source: issuer. </summary>
		public const int EMV_SRC_ISS = 0x02;

		/// <summary> For open kit only. </summary>
		private Proto proto;
		/// <summary> For open kit only. </summary>
		private ConfigManager cfg;

		/// <summary> For open kit only. </summary>
		private byte[] respBuffer = new byte[10240];

		/// <summary> For open kit only. </summary>
		public EmvManager()
		{
			// Both collaborators are shared instances, so every EmvManager sends commands over the
			// same link and changes the same receive timeout.
			proto = Proto.getInstance();
			cfg = ConfigManager.getInstance();
		}

		/// <summary>
		/// Set callback EmvCallbackHandler for client.
		/// </summary>
		/// <param name="handler">callback handler</param>
		public void setCallbackHandler(EmvCallbackHandler handler)
		{
			// The handler is stored on the shared protocol object, so setting it here replaces the
			// handler used by all EmvManager instances.
			proto.emvCallbackHandler = handler;
		}

		/// <summary>
		/// For open kit only.
		/// </summary>
		/// <param name="asc"> For open kit only.</param>
		/// <returns> For open kit only.</returns>
		private static byte[] str2Bcd(string asc)
		{
			// Odd-length input is padded with a leading '0' so every output byte gets two digits.
			// For example, "123" becomes "0123" and encodes as 0x01 0x23.
			int len = asc.Length;
			int mod = len % 2;
			if (mod != 0)
			{
				asc = "0" + asc;
				len = asc.Length;
			}
			byte[] abt = new byte[len];
			// A one-character string has already been padded to two characters here, so len is at
			// least 2 whenever asc is not empty. An empty string gives a zero-length result.
			if (len >= 2)
			{
				len = len / 2;
			}
			byte[] bbt = new byte[len];
			abt = System.Text.Encoding.ASCII.GetBytes(asc);
			for (int p = 0; p < asc.Length / 2; p++)
			{
				int j;
				int k;
				// Each pair of ASCII characters makes one byte, with the first character as the
				// high nibble. For example, "1A" gives (1 << 4) + 10 = 0x1A.
				if ((abt[2 * p] >= '0') && (abt[2 * p] <= '9'))
				{
					j = abt[2 * p] - '0';
				}
				else if ((abt[2 * p] >= 'a') && (abt[2 * p] <= 'z'))
				{
					j = abt[2 * p] - 'a' + 0x0a;
				}
				else
				{
					// Any character that is not a digit or a lowercase letter is treated as
					// uppercase. The caller must pass only hex or decimal digits, or the nibble
					// goes out of range and the byte is truncated by the unchecked cast.
					j = (abt[2 * p] - 'A') + 0x0a;
				}
				if ((abt[2 * p + 1] >= '0') && (abt[2 * p + 1] <= '9'))
				{
					k = abt[2 * p + 1] - '0';
				}
				else if ((abt[2 * p + 1] >= 'a') && (abt[2 * p + 1] <= 'z'))
				{
					k = abt[2 * p + 1] - 'a' + 0x0a;
				}
				else
				{
					k = (abt[2 * p + 1] - 'A') + 0x0a;
				}
				int a = (j << 4) + k;
				byte b = unchecked((byte)a);
				bbt[p] = b;
			}
			return bbt;
		}

		/// <summary>
		/// get return value description.
		/// </summary>
		/// <param name="retCode"> return code of method </param>
		public static string retCode2String(int retCode)
		{
			// Codes that are not listed give an empty string, not null.
			string returnDes = "";

			switch (retCode)
			{
				case EmvManager.EMV_OK:
				{
					returnDes = "ok";
					break;
				}
				case EmvManager.ICC_RESET_ERR:
				{
					returnDes = "icc reset error";
					break;
				}
				case EmvManager.ICC_CMD_ERR:
				{
					returnDes = "icc cmd error";
					break;
				}
				case EmvManager.ICC_BLOCK:
				{
					returnDes = "icc blocked";
					break;
				}
				case EmvManager.EMV_RSP_ERR:
				{
					returnDes = "icc response code error";
					break;
				}
				case EmvManager.EMV_APP_BLOCK:
				{
					returnDes = "app blocked";
					break;
				}
				case EmvManager.EMV_NO_APP:
				{
					returnDes = "no app";
					break;
				}
				case EmvManager.EMV_USER_CANCEL:
				{
					returnDes = "user cancel";
					break;
				}
				case EmvManager.EMV_TIME_OUT:
				{
					returnDes = "time out";
					break;
				}
				case EmvManager.EMV_DATA_ERR:
				{
					returnDes = "card data error";
					break;
				}
				case EmvManager.EMV_NOT_ACCEPT:
				{
					returnDes = "transaction not accepted";
					break;
				}
				case EmvManager.EMV_DENIAL:
				{
					returnDes = "transaction denied";
					break;
				}
				case EmvManager.EMV_KEY_EXP:
				{
					returnDes = "key expired";
					break;
				}
				case EmvManager.EMV_NO_PINPAD:
				{
					returnDes = "no pinpad";
					break;
				}
				case EmvManager.EMV_NO_PASSWORD:
				{
					returnDes = "no pin";
					break;
				}
				case EmvManager.EMV_SUM_ERR:
				{
					returnDes = "capk checksum error";
					break;
				}
				case EmvManager.EMV_NOT_FOUND:
				{
					returnDes = "data not found";
					break;
				}
				case EmvManager.EMV_NO_DATA:
				{
					returnDes = "no specified data";
					break;
				}
				case EmvManager.EMV_OVERFLOW:
				{
					returnDes = "data overflow";
					break;
				}
				case EmvManager.NO_TRANS_LOG:
				{
					returnDes = "no trans log entry";
					break;
				}
				case EmvManager.RECORD_NOTEXIST:
				{
					returnDes = "no record";
					break;
				}
				case EmvManager.LOGITEM_NOTEXIST:
				{
					returnDes = "no log item";
					break;
				}
				case EmvManager.ICC_RSP_6985:
				{
					returnDes = "icc response code 6985";
					break;
				}
				case EmvManager.CLSS_USE_CONTACT:
				{
					returnDes = "use contact interface";
					break;
				}
				case EmvManager.EMV_FILE_ERR:
				{
					returnDes = "emv file error";
					break;
				}
				case EmvManager.CLSS_TERMINATE:
				{
					returnDes = "clss transaction terminated";
					break;
				}
				case EmvManager.CLSS_FAILED:
				{
					returnDes = "clss transaction failed";
					break;
				}
				case EmvManager.CLSS_DECLINE:
				{
					returnDes = "clss transaction declined";
					break;
				}
				case EmvManager.EMV_PARAM_ERR:
				{
					returnDes = "param error";
					break;
				}
				case EmvManager.CLSS_WAVE2_OVERSEA:
				{
					returnDes = "CLSS_ERR_WAVE2_OVERSEA";
					break;
				}
				case EmvManager.CLSS_WAVE2_TERMINATED:
				{
					returnDes = "wave2 DDA response TLV format error";
					break;
				}
				case EmvManager.CLSS_WAVE2_US_CARD:
				{
					returnDes = "CLSS_ERR_WAVE2_US_CARD";
					break;
				}
				case EmvManager.CLSS_WAVE3_INS_CARD:
				{
					returnDes = "CLSS_ERR_WAVE3_INS_CARD";
					break;
				}
				case EmvManager.CLSS_RESELECT_APP:
				{
					returnDes = "need reselect app";
					break;
				}
				case EmvManager.CLSS_CARD_EXPIRED:
				{
					returnDes = "card expired";
					break;
				}
				case EmvManager.EMV_NO_APP_PPSE_ERR:
				{
					returnDes = "no app and PPSE sel error";
					break;
				}
				case EmvManager.CLSS_USE_VSDC:
				{
					returnDes = "use VSDC";
					break;
				}
				case EmvManager.CLSS_CVMDECLINE:
				{
					returnDes = "CVM result in decline for AE";
					break;
				}
				case EmvManager.CLSS_REFER_CONSUMER_DEVICE:
				{
					returnDes = "GPO response 6986";
					break;
				}
			}
			return returnDes;
		}

		/// <summary>
		/// Get emv parameter.
		/// </summary>
		/// <returns>TransParam object.</returns>
		public EMV_PARAM getParameter()
		{

			RespCode respCode = new RespCode();
			EMV_PARAM param = new EMV_PARAM();
			try
			{
				// All commands share one 10240-byte reply buffer per instance. Results are parsed
				// or copied out before the next command overwrites it, and the instance must not
				// be used from two threads at once.
				proto.sendRecv(Cmd.CmdType.EMV_GET_PARAM, new byte[0], respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				// The parameters are parsed only on success. Any other code is thrown as an
				// EmvException, unlike the getters that return null.
				param.serialFromBuffer(respBuffer);
				return param;
			}
			else
			{
				throw new EmvException(respCode.code);
			}

		}

		/// <summary>
		/// Set emv parameter.
		/// </summary>
		/// <param name="param">TransParam that carry parameter.</param>
		public void setParameter(EMV_PARAM param)
		{


			RespCode respCode = new RespCode();

			byte[] buffer = param.serialToBuffer();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_SET_PARAM, buffer, respCode, respBuffer);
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
		/// Get TLV data.
		/// </summary>
		/// <param name="tag">TLV tag.</param>
		/// <returns>tlv data if success; null if error.</returns>
		public DataModel.DataWithEncryptionMode getTLVData(int tag)
		{
			RespCode respCode = new RespCode();

			byte[] reqBuffer = new byte[2];
			// The tag is sent as two big-endian bytes, so only tags up to 0xFFFF fit. For example,
			// tag 0x9F26 is sent as 0x9F 0x26.
			reqBuffer[0] = (byte)(tag / 256);
			reqBuffer[1] = (byte)(tag % 256);
			proto.sendRecv(Cmd.CmdType.EMV_GET_TLV_DATA, reqBuffer, respCode, respBuffer);
			if (respCode.code == 0)
			{
				// The reply begins with a 4-byte big-endian length, and the value follows from
				// offset 4. The length is not checked against respBuffer, so a length larger than
				// the reply causes Array.Copy to throw.
				int dataLength = ((respBuffer[0] << 24) +
					(respBuffer[1] << 16) +
					(respBuffer[2] << 8) +
					respBuffer[3]);
				byte[] data = new byte[dataLength];
				System.Array.Copy(respBuffer, 4, data, 0, dataLength);
				return new DataModel.DataWithEncryptionMode(DataModel.EncryptionMode.CLEAR, data);
			}
			else if (respCode.code == DataModel.MPOS_RET_SENSITIVE_CIPHER_DUKPTDES)
			{
				int dataLength = ((respBuffer[0] << 24) +
					(respBuffer[1] << 16) +
					(respBuffer[2] << 8) +
					respBuffer[3]);
				byte[] data = new byte[dataLength];
				System.Array.Copy(respBuffer, 4, data, 0, dataLength);
				return new DataModel.DataWithEncryptionMode(DataModel.EncryptionMode.SENSITIVE_CIPHER_DUKPTDES, data);
			}
			else
			{
				return null;
			}

		}

		/// <summary>
		/// Set TLV data.
		/// </summary>
		/// <param name="tag">TLV tag.</param>
		/// <param name="value">TLV data.</param>
		public void setTLVData(int tag, byte[] value)
		{

			RespCode respCode = new RespCode();
			int valueLen = value.Length;
			// The request layout is a 2-byte tag, then a 4-byte big-endian length, then the value
			// bytes. A null value throws before anything is sent.
			byte[] reqBuffer = new byte[6 + valueLen];
			reqBuffer[0] = (byte)(tag / 256);
			reqBuffer[1] = (byte)(tag % 256);
			reqBuffer[2] = (byte)(valueLen >> 24);
			reqBuffer[3] = (byte)(valueLen >> 16);
			reqBuffer[4] = (byte)(valueLen >> 8);
			reqBuffer[5] = (byte)(valueLen & 0xFF);
			System.Array.Copy(value, 0, reqBuffer, 6, valueLen);
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_SET_TLV_DATA, reqBuffer, respCode, respBuffer);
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
		/// Retrieve script result.
		/// </summary>
		/// <returns>emv script result if success; null if error.</returns>
		public byte[] getScriptResult()
		{

			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_GET_SCRIPT_RESULT, new byte[0], respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				int dataLength = ((respBuffer[0] << 24) +
					(respBuffer[1] << 16) +
					(respBuffer[2] << 8) +
					respBuffer[3]);
				byte[] data = new byte[dataLength];
				System.Array.Copy(respBuffer, 4, data, 0, dataLength);
				return data;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Set PCI pin entry mode.
		/// </summary>
		/// <param name="timeout">timeout value in ms.</param>
		/// <param name="expPinLen">EXP pin length string, enumerate each one, split by ",". Such as "4,5,6".</param>
		public void setPCIModeParam(int timeout, string expPinLen)
		{

			RespCode respCode = new RespCode();

			byte[] data = Encoding.ASCII.GetBytes(expPinLen);
			// The request layout is a 4-byte big-endian timeout, then a 1-byte length, then the
			// ASCII list of allowed PIN lengths. The length field holds at most 255, so a longer
			// list string is truncated in the length byte.
			byte[] buffer = new byte[5 + data.Length];
			buffer[0] = (byte)(timeout >> 24);
			buffer[1] = (byte)(timeout >> 16);
			buffer[2] = (byte)(timeout >> 8);
			buffer[3] = (byte)(timeout & 0xFF);
			buffer[4] = (byte)(data.Length);
			System.Array.Copy(data, 0, buffer, 5, data.Length);

			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_SET_PCI_MODE_PARAM, buffer, respCode, respBuffer);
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
		/// Read version information of emv lib.
		/// </summary>
		/// <returns>version string.</returns>
		public string readVerInfo()
		{
			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_READ_VER_INFO, new byte[0], respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				// The version reply is length-prefixed, with byte 0 holding the character count.
				return Encoding.ASCII.GetString(respBuffer, 1, respBuffer[0]);
			}
			else
			{
				throw new EmvException(respCode.code);
			}
		}

		/// <summary>
		/// Clear transaction log.
		/// </summary>
		public void clearTransLog()
		{


			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_CLEAR_TRANS_LOG, new byte[0], respCode, respBuffer);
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
		/// Add IC Te tag.
		/// </summary>
		/// <param name="attr"> see <seealso cref="EMV_ELEMENT_ATTR"/> </param>
		public void addIccTag(EMV_ELEMENT_ATTR[] attr)
		{

			RespCode respCode = new RespCode();
			// A null array sends nothing and returns quietly. An empty array throws when reading
			// attr[0].
			if (attr == null)
			{
				return;
			}
			int num = attr.Length;
			// Every element is assumed to serialize to the same size as the first. The count is
			// sent in one byte, so it must stay at or below 255.
			int attrLen = attr[0].serialToBuffer().Length;
			byte[] buffer = new byte[1 + (num * attrLen)];
			buffer[0] = (byte)(num);
			for (int i = 0;i < num;i++)
			{
				byte[] temp = attr[i].serialToBuffer();
				System.Array.Copy(temp, 0, buffer, 1 + (i * attrLen), attrLen);
			}
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_ADD_ICC_TAG, buffer, respCode, respBuffer);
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
		/// Set script process method.
		/// </summary>
		/// <param name="method"> see <seealso cref="EMV_SCRIPT_PROC_NORMAL"/>,<seealso cref="EMV_SCRIPT_PROC_UNIONPAY"/> </param>
		public void setScriptProcMethod(int method)
		{

			RespCode respCode = new RespCode();

			byte[] buffer = new byte[1];
			buffer[0] = (byte)method;
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_SET_SCRIPT_PROC_METHOD, buffer, respCode, respBuffer);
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
		/// Add CAPK parameter of key-index and rid.
		/// </summary>
		/// <param name="capk"> CAPK object </param>
		public void addCAPK(EMV_CAPK capk)
		{

			RespCode respCode = new RespCode();

			byte[] buffer = capk.serialToBuffer();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_ADD_CAPK, buffer, respCode, respBuffer);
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
		/// Delete CAPK parameter of key-index and rid
		/// </summary>
		/// <param name="keyId"> key index </param>
		/// <param name="rid"> rid </param>
		public void delCAPK(int keyId, byte[] rid)
		{

			RespCode respCode = new RespCode();

			// The layout is a 1-byte key index followed by a 5-byte RID, and rid must have at
			// least 5 bytes.
			byte[] buffer = new byte[6];
			buffer[0] = (byte)(keyId);
			System.Array.Copy(rid, 0, buffer, 1, 5);
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_DEL_CAPK, buffer, respCode, respBuffer);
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
		/// Get CAPK at given key-index.
		/// </summary>
		/// <param name="keyId"> CAPK key Id </param>
		/// <returns>CAPK object</returns>
		public EMV_CAPK getCAPK(int keyId)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = new byte[1];
			buffer[0] = (byte)(keyId);
			EMV_CAPK capk = new EMV_CAPK();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_GET_CAPK, buffer, respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				// A failed lookup returns null instead of throwing.
				capk.serialFromBuffer(respBuffer);
				return capk;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Check CAPK.
		/// </summary>
		/// <param name="keyId"> CAPK keyId. </param>
		/// <param name="rid"> CAPK rid. </param>
		/// <returns><code>true</code> if check success; <code>false</code> if check error.</returns>
		public bool checkCAPK(byte[] keyId, byte[] rid)
		{

			RespCode respCode = new RespCode();
			// On a failed check, the reply carries the key index of the problem key in byte 0 and
			// its 5-byte RID after it. These are copied into whichever output arrays are not null;
			// rid needs room for 5 bytes.
			proto.sendRecv(Cmd.CmdType.EMV_CHECK_CAPK, new byte[0], respCode, respBuffer);
			if (respCode.code == 0)
			{
				return true;
			}
			else
			{
				if (keyId != null)
				{
					keyId[0] = respBuffer[0];
				}
				if (rid != null)
				{
					System.Array.Copy(respBuffer, 1, rid, 0, 5);
				}
				return false;
			}
		}

		/// <summary>
		/// Add emv application.
		/// </summary>
		/// <param name="app"> EMV_APPLIST object </param>
		public void addApp(EMV_APPLIST app)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = app.serialToBuffer();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_ADD_APP, buffer, respCode, respBuffer);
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
		/// Get emv application at given index.
		/// </summary>
		/// <param name="index"> application index </param>
		/// <returns>EMV_APPLIST object</returns>
		public EMV_APPLIST getApp(int index)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = new byte[1];
			buffer[0] = (byte)(index);
			EMV_APPLIST app = new EMV_APPLIST();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_GET_APP, buffer, respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				// Parsing starts at offset 0 of the reply.
				app.serialFromBuffer(respBuffer, 0);
				return app;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Delete application at given aid.
		/// </summary>
		/// <param name="aid"> application aid</param>
		public void delApp(byte[] aid)
		{

			RespCode respCode = new RespCode();

			// The AID is sent with a 1-byte length prefix, so it must be 255 bytes or fewer.
			byte[] buffer = new byte[1 + aid.Length];
			buffer[0] = (byte)(aid.Length);
			System.Array.Copy(aid, 0, buffer, 1, aid.Length);
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_DEL_APP, buffer, respCode, respBuffer);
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
		/// Get final selected application parameter.
		/// </summary>
		/// <returns>EMV_APPLIST object.</returns>
		public EMV_APPLIST getFinalAppPara()
		{


			RespCode respCode = new RespCode();
			EMV_APPLIST app = new EMV_APPLIST();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_GET_FINAL_APP_PARA, new byte[0], respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				app.serialFromBuffer(respBuffer, 0);
				return app;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Modify final selected application parameter.
		/// </summary>
		/// <param name="app"> EMV_APPLIST object. </param>
		public void modFinalAppPara(EMV_APPLIST app)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = app.serialToBuffer();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_MOD_FINAL_APP_PARA, buffer, respCode, respBuffer);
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
		/// Get candidate's labels and priorities, including parital match candidate.
		/// This method is only available after App selection
		/// </summary>
		/// <returns> array of application label list or null. </returns>
		public EMV_APPLABEL_LIST[] getLabelList()
		{

			RespCode respCode = new RespCode();

			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_GET_LABEL_LIST, new byte[0], respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				// Byte 0 holds the number of labels. The entries follow back to back, each the
				// size of a default-serialized EMV_APPLABEL_LIST.
				int itemNum = respBuffer[0];
				EMV_APPLABEL_LIST[] appList = new EMV_APPLABEL_LIST[itemNum];
				int itemLen = new EMV_APPLABEL_LIST().serialToBuffer().Length;
				for (int i = 0;i < itemNum;i++)
				{
					appList[i] = new EMV_APPLABEL_LIST();
					appList[i].serialFromBuffer(respBuffer, 1 + (i * itemLen));
				}
				return appList;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Add revocation list.
		/// </summary>
		/// <param name="revocList"> revocation list object </param>
		public void addRevocList(EMV_REVOC_LIST revocList)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = revocList.serialToBuffer();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_ADD_REVOC_LIST, buffer, respCode, respBuffer);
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
		/// Delete revocation list.
		/// </summary>
		/// <param name="index"> CAPK index </param>
		/// <param name="rid"> CAPK rid </param>
		public void delRevocList(int index, byte[] rid)
		{


			RespCode respCode = new RespCode();

			byte[] buffer = new byte[6];
			buffer[0] = (byte)index;
			// The whole rid is copied after the index byte. Anything other than 5 bytes either
			// leaves trailing zeros in the buffer or overflows the 6-byte buffer.
			System.Array.Copy(rid, 0, buffer, 1, rid.Length);
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_DEL_REVOC_LIST, buffer, respCode, respBuffer);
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
		/// Delete all revocation lists.
		/// </summary>
		public void delAllRevocList()
		{


			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_DEL_ALL_REVOC_LIST, new byte[0], respCode, respBuffer);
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
		/// Init tlv data.
		/// </summary>
		public void initTLVData()
		{

			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_INIT_TLV_DATA, new byte[0], respCode, respBuffer);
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
		/// Select emv application.
		/// </summary>
		/// <param name="slot"> see <seealso cref="CardReader"/> </param>
		/// <param name="transNo"> see <seealso cref="EmvCallbackHandler"/> </param>
		/// <returns>EMV_OK if select successful; ERR_CODE if select failed.</returns>
		public int appSelect(int slot, int transNo)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = new byte[5];
			// The slot is sent as one byte, followed by transNo as a 4-byte big-endian value.
			buffer[0] = (byte)slot;
			buffer[1] = (byte)(transNo >> 24);
			buffer[2] = (byte)(transNo >> 16);
			buffer[3] = (byte)(transNo >> 8);
			buffer[4] = (byte)(transNo & 0xFF);
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_APP_SELECT, buffer, respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			// The device code is returned as it is rather than thrown, because non-zero results
			// here are normal outcomes of selection.
			return respCode.code;
		}

		/// <summary>
		/// Read applicatoin data.
		/// </summary>
		public void readAppData()
		{

			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_READ_APP_DATA, new byte[0], respCode, respBuffer);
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
		/// Do card authentication.
		/// </summary>
		/// <returns>see <seealso cref="EMV_AC_AAC"/>, <seealso cref="EMV_AC_ARQC"/>, <seealso cref="EMV_AC_TC"/></returns>
		public int cardAuth()
		{

			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_CARD_AUTH, new byte[0], respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			// The code is returned rather than thrown, since it carries the cryptogram type (AAC,
			// TC or ARQC) and not just success or failure.
			return respCode.code;
		}

		/// <summary>
		/// Process emv transaction (read application data included).
		/// </summary>
		/// <returns>transaction result. see <seealso cref="EMV_AC_TC"/>, <seealso cref="EMV_AC_ARQC"/>, <seealso cref="EMV_AC_AAC"/></returns>
		public int procTrans()
		{


			RespCode respCode = new RespCode();
			// The receive timeout is saved before the call and restored in finally, so any change
			// made while waiting for this long-running command does not carry over to later
			// commands. The restore also happens when the call throws.
			int savedRcvTimeout = cfg.receiveTimeout;
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_PROC_TRANS, new byte[0], respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			finally
			{
				cfg.receiveTimeout = savedRcvTimeout;
			}
			// The code is the transaction result rather than an error, so it is returned instead
			// of thrown.
			return respCode.code;
		}

		/// <summary>
		/// Select emv application for log only.
		/// Select app from candidate list, and read app data to get transation log element. 
		/// This method is used for VISA qVSDC scenario: online transaction get approve or denial, after
		/// interact with card try to retrieve transaction log element.
		/// </summary>
		/// <param name="slot"> see <seealso cref="CardReader"/> </param>
		/// <param name="flag"> unused.</param>
		/// <returns>emvError. see <seealso cref="EMV_OK"/></returns>
		public int appSelectForLog(int slot, int flag)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = new byte[2];
			buffer[0] = (byte)slot;
			buffer[1] = (byte)flag;
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_APP_SELECT_FOR_LOG, buffer, respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			// The flag byte is passed through to the device exactly as given.
			return respCode.code;
		}

		/// <summary>
		/// get MCK(Mastercard Contactless Kernel) parameter.
		/// </summary>
		/// <returns> EMV_MCK_PARAM object </returns>
		public EMV_MCK_PARAM getMCKParam()
		{

			RespCode respCode = new RespCode();
			EMV_MCK_PARAM param = new EMV_MCK_PARAM();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_GET_MCK_PARAM, new byte[0], respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				param.serialFromBuffer(respBuffer);
				return param;
			}
			else
			{
				throw new EmvException(respCode.code);
			}
		}

		/// <summary>
		/// set MCK(Mastercard Contactless Kernel) parameter </summary>
		/// <param name="mckParam"> MCK(Mastercard Contactless Kernel) parameter object </param>
		public void setMCKParam(EMV_MCK_PARAM mckParam)
		{

			RespCode respCode = new RespCode();

			byte[] buffer = mckParam.serialToBuffer();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_SET_MCK_PARAM, buffer, respCode, respBuffer);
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
		/// set end point terminal parameter object <seealso cref="EMV_TM_ECP_PARAM"/>.
		///  Only valid in ECP device </summary>
		/// <param name="tmEcpParam"> End point terminal parameter object </param>
		public void setTmECPParam(EMV_TM_ECP_PARAM tmEcpParam)
		{

			RespCode respCode = new RespCode();

			byte[] buffer = tmEcpParam.serialToBuffer();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_SET_TM_ECP_PARAM, buffer, respCode, respBuffer);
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
		/// read ECB balance </summary>
		/// <exception cref="EmvException"> </exception>
		/// <returns> ECB(Electronic Cash Balance) balance </returns>
		public int getCardEcbBalance()
		{

			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_GET_CARD_ECB_BALANCE, new byte[0], respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				// The balance arrives as a 4-byte big-endian integer. Values at 0x80000000 or
				// above come back negative in an int.
				int balance = ((respBuffer[0] << 24) + (respBuffer[1] << 16) + (respBuffer[2] << 8) + respBuffer[3]);
				return balance;
			}
			else
			{
				throw new EmvException(respCode.code);
			}
		}

		/// <summary>
		/// Start a transaction, waiting for ICC card event.
		/// </summary>
		/// <param name="authAmt"> authorized amount. 0 to 0xFFFFFFFF. 0 for no amount input.</param>
		/// <param name="cashBackAmt"> 
		/// 	 authorized cashback amount. 0 to 0xFFFFFFFF.
		/// 	 0 for no amount input. 0xFFFFFFFF for no cashback. </param>
		/// <returns> array of size 2, element at index 0 is emv result, element at index 1 is card medium. </returns>
		public int[] startTrans(int authAmt, int cashBackAmt)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = new byte[8];
			// Both amounts are sent as 4-byte big-endian values. Passing -1 encodes as 0xFFFFFFFF,
			// which stands for "no cashback".
			buffer[0] = (byte)((authAmt >> 24));
			buffer[1] = (byte)((authAmt >> 16));
			buffer[2] = (byte)((authAmt >> 8));
			buffer[3] = (byte)((authAmt & 0xFF));
			buffer[4] = (byte)((cashBackAmt >> 24));
			buffer[5] = (byte)((cashBackAmt >> 16));
			buffer[6] = (byte)((cashBackAmt >> 8));
			buffer[7] = (byte)((cashBackAmt & 0xFF));
			// The receive timeout is saved and restored around the card-wait call for the same
			// reason as in procTrans.
			int savedRcvTimeout = cfg.receiveTimeout;
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_START_TRANS, buffer, respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			finally
			{
				cfg.receiveTimeout = savedRcvTimeout;
			}
			int[] returnValue = new int[2];
			returnValue[0] = respCode.code;
			// Byte 0 of the reply holds the card medium. It is read even when the code shows an
			// error, so in that case it may be left over from an earlier reply.
			returnValue[1] = respBuffer[0];
			return returnValue;
		}

		/// <summary>
		/// Complete emv transaction by online process. </summary>
		/// <param name="commuStatus"> online result, see <see cref="EMV_ONLINE_ABORT"/> </param>
		/// <param name="script"> issuer script data </param>
		/// <returns> array of int, index 0 is EmvResult, index 1 is card medium </returns>
		public int[] completeTrans(int commuStatus, byte[] script)
		{


			RespCode respCode = new RespCode();
			// The script must not be null. Pass an empty array when there is no issuer script. The
			// layout is a 1-byte status, a 4-byte big-endian length, then the script bytes.
			int dataLen = script.Length;
			byte[] buffer = new byte[5 + dataLen];
			buffer[0] = (byte)commuStatus;
			buffer[1] = (byte)((dataLen >> 24));
			buffer[2] = (byte)((dataLen >> 16));
			buffer[3] = (byte)((dataLen >> 8));
			buffer[4] = (byte)((dataLen & 0xFF));
			System.Array.Copy(script, 0, buffer, 5, dataLen);
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_COMPLETE_TRANS, buffer, respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			int[] returnValue = new int[2];
			returnValue[0] = respCode.code;
			// As with startTrans, byte 0 is read as the card medium whatever the result code is.
			returnValue[1] = respBuffer[0];
			return returnValue;
		}

		/// <summary>
		/// set config flag. </summary>
		/// <param name="flag"> flag value <see cref="EMV_CONFIG_FLAG_BIT_SUPPORT_ADVICE"/>, <see cref="EMV_CONFIG_FLAG_BIT_CONFIRM_AMT_WHEN_NO_PIN"/>, <see cref="EMV_CONFIG_FLAG_BIT_SUPPORT_TRANSLOG"/> </param>
		public void setConfigFlag(int flag)
		{

			RespCode respCode = new RespCode();

			byte[] buffer = new byte[1];
			buffer[0] = (byte)flag;
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_SET_CONFIG_FLAG, buffer, respCode, respBuffer);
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
		/// switching into contactless interface.
		/// </summary>
		/// <param name="transParam"> contactless transaction parameter </param>
		/// <param name="selData"> PPSE and apps data</param>
		/// <param name="GPOData"> for card GPO data</param>
		public void switchClss(CLSS_TRANS_PARAM transParam, byte[] selData, byte[] GPOData)
		{

			RespCode respCode = new RespCode();

			byte[] transParamByte = transParam.serialToBuffer();
			// The layout is the serialized parameters, then selData with a 2-byte big-endian
			// length, then GPOData with a 2-byte big-endian length. Each data block must stay
			// under 65536 bytes, and neither may be null.
			byte[] buffer = new byte[transParamByte.Length + 2 + selData.Length + 2 + GPOData.Length];
			// serialize transParam
			System.Array.Copy(transParamByte, 0, buffer, 0, transParamByte.Length);
			// serialize selData
			buffer[transParamByte.Length] = (byte)(selData.Length / 256);
			buffer[transParamByte.Length + 1] = (byte)(selData.Length % 256);
			System.Array.Copy(selData, 0, buffer, transParamByte.Length + 2, selData.Length);
			// serialize GPOData
			buffer[transParamByte.Length + 2 + selData.Length] = (byte)(GPOData.Length / 256);
			buffer[transParamByte.Length + 2 + selData.Length + 1] = (byte)(GPOData.Length % 256);
			System.Array.Copy(GPOData, 0, buffer, transParamByte.Length + 2 + selData.Length + 2, GPOData.Length);
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_SWITCH_CLSS, buffer, respCode, respBuffer);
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
		/// Set amount of emv transaction </summary>
		/// <param name="authAmt"> authorized amount </param>
		/// <param name="cashBackAmt"> 
		/// 		authorized cashback amount </param>
		/// <exception cref="EmvException"> </exception>
		public void setAmount(string authAmt, string cashBackAmt)
		{

			RespCode respCode = new RespCode();
			// Amounts are sent as two 6-byte BCD fields, each right-aligned and zero-padded on the
			// left. For example, "1000" becomes 00 00 00 00 10 00. A string longer than 12 digits
			// makes the start offset negative, and Array.Copy throws.
			byte[] amtAuthBcd = str2Bcd(authAmt);
			byte[] amtCashBackBcd = str2Bcd(cashBackAmt);
			byte[] buffer = new byte[12];
			// The offsets are 6 - len and 12 - len, so each amount ends at byte 5 or byte 11 of
			// the buffer.
			System.Array.Copy(amtAuthBcd, 0, buffer, 6 - amtAuthBcd.Length, amtAuthBcd.Length);
			System.Array.Copy(amtCashBackBcd, 0, buffer, 12 - amtCashBackBcd.Length, amtCashBackBcd.Length);
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_SET_AMOUNT, buffer, respCode, respBuffer);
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
		/// Read record of Single Load(Mexico) transaction log
		/// </summary>
		/// <param name="recordNo"> record index to be read </param>
		/// <returns><code>true</code> read successful, <code>false</code> record is empty or read error</returns>
		public bool readSingleLoadLog(int recordNo)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = new byte[4];
			// The record number is sent as 4 big-endian bytes.
			buffer[0] = (byte)(recordNo >> 24);
			buffer[1] = (byte)(recordNo >> 16);
			buffer[2] = (byte)(recordNo >> 8);
			buffer[3] = (byte)(recordNo & 0xff);
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_READ_SINGLE_LOAD_LOG, buffer, respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			// Any non-zero code, whether the record is empty or the read failed, is reported as
			// false with no further detail.
			if (respCode.code == 0)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Get value of specified tag in the single load log.
		/// </summary>
		/// <param name="tag"> single load log tag. </param>
		/// <returns>Single Load Log data if success; null if error.</returns>
		public byte[] getSingleLoadLogItem(int tag)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = new byte[2];
			buffer[0] = (byte)(tag / 256);
			buffer[1] = (byte)(tag % 256);
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_GET_SINGLE_LOAD_LOG_ITEM, buffer, respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				// The reply is a 4-byte big-endian length followed by the item bytes, the same
				// layout as getTLVData.
				int dataLength = ((respBuffer[0] << 24) +
					(respBuffer[1] << 16) +
					(respBuffer[2] << 8) +
					respBuffer[3]);
				byte[] data = new byte[dataLength];
				System.Array.Copy(respBuffer, 4, data, 0, dataLength);
				return data;
			}
			return null;
		}

		/// <summary>
		/// Read all load lof of Single Load(Mexico) transaction.
		/// Return all the load log element in TLV format.
		/// </summary>
		/// <returns> All load log.</returns>
		public byte[] readAllLoadLogs()
		{

			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_READ_ALL_LOAD_LOGS, new byte[0], respCode, respBuffer);
			}
			catch
			{
				throw;
			}
			if (respCode.code == 0)
			{
				int dataLength = ((respBuffer[0] << 24) +
					(respBuffer[1] << 16) +
					(respBuffer[2] << 8) +
					respBuffer[3]);
				byte[] data = new byte[dataLength];
				System.Array.Copy(respBuffer, 4, data, 0, dataLength);
				return data;
			}
			return null;
		}

		/// <summary>
		/// delete all capk.
		/// </summary>
		public void delAllCAPK()
		{

			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_DEL_ALL_CAPK, new byte[0], respCode, respBuffer);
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
		/// delete all EMV application in race.
		/// </summary>
		public void delAllApp()
		{

			RespCode respCode = new RespCode();
			try
			{
				proto.sendRecv(Cmd.CmdType.EMV_DEL_ALL_APP, new byte[0], respCode, respBuffer);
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
		/// Retrieve emv transaction log element.
		/// </summary>
		/// <param name="tag"> tag of financial transaction log. </param>
		/// <returns>transaction log element data. value could be null if specified tag is not present in financial transaction log.</returns>
		public byte[] getLogItem(int tag)
		{


			RespCode respCode = new RespCode();
			byte[] buffer = new byte[2];
			buffer[0] = (byte)(tag / 256);
			buffer[1] = (byte)(tag % 256);
			// Unlike the other log methods, an exception thrown by the transport here propagates
			// directly, and a device error gives null.
			proto.sendRecv(Cmd.CmdType.EMV_GET_LOG_ITEM, buffer, respCode, respBuffer);
			if (respCode.code == 0)
			{
				// The reply is a 4-byte length prefix followed by the data.
				int dataLength = ((respBuffer[0] << 24) +
					(respBuffer[1] << 16) +
					(respBuffer[2] << 8) +
					respBuffer[3]);
				byte[] data = new byte[dataLength];
				System.Array.Copy(respBuffer, 4, data, 0, dataLength);
				return data;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Retrieve emv transaction log data.
		/// </summary>
		/// <returns>transaction log data. value could be null if no financial transaction log.</returns>
		public byte[] getLogData()
		{

			RespCode respCode = new RespCode();
			proto.sendRecv(Cmd.CmdType.EMV_GET_LOG_DATA, new byte[0], respCode, respBuffer);
			if (respCode.code == 0)
			{
				// The reply is a 4-byte big-endian length followed by the log bytes. A non-zero
				// code returns null.
				int dataLength = ((respBuffer[0] << 24) +
					(respBuffer[1] << 16) +
					(respBuffer[2] << 8) +
					respBuffer[3]);
				byte[] data = new byte[dataLength];
				System.Array.Copy(respBuffer, 4, data, 0, dataLength);
				return data;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// read record of specified index.
		/// </summary>
		/// <param name="recordNo"> record index to be read. </param>
		/// <returns><code>true</code> read success; <code>false</code> record is empty or read error.</returns>
		public bool readLogRecord(int recordNo)
		{

			RespCode respCode = new RespCode();
			byte[] buffer = new byte[4];
			buffer[0] = (byte)(recordNo >> 24);
			buffer[1] = (byte)(recordNo >> 16);
			buffer[2] = (byte)(recordNo >> 8);
			buffer[3] = (byte)(recordNo & 0xff);
			// Any non-zero code is reported as false.
			proto.sendRecv(Cmd.CmdType.EMV_READ_LOG_RECORD, buffer, respCode, respBuffer);
			if (respCode.code == 0)
			{
				return true;
			}
			return false;
		}

	}

}
