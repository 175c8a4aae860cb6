/*
 * Exchanges framed commands with a device over the shared Comm link, including callbacks the
 * device sends while a command is running. sendRecv connects and sends the request through
 * sendCmdWaitAck until it is acknowledged, then calls processResponse repeatedly. A frame marked
 * CMD_PASSIVE goes to processPassiveCmd, which calls the matching emvCallbackHandler method and
 * sends the answer back the same way. The loop ends at the frame carrying the requested code.
 * Frames are STX, a type byte, the command code, a two-byte big-endian length, the data and an XOR
 * check byte, and received frames are answered with a single ACK or NAK byte.
 */
using System;
using com.jalrera.mposapi;
using com.jalrera.mposapi.model;

namespace com.jalrera.mposapi.comm
{
	public  class Proto
	{
		private const int TRIES = 3;

		private const byte STX = 2;

		private const byte ACK = 6;

		private const byte NAK = 21;

		private const byte CMD = 144;

		private const byte CMD_PASSIVE = 176;

		private const int ADDITIONAL_TIMEOUT_FOR_GETTING_HOLD_PWD = 60000;

		private Comm comm;

		/// <summary>
		/// Created on the first getInstance call and reused afterwards, so Comm and
		/// cfg.receiveTimeout are shared by every caller.
		/// </summary>
		private static Proto proto;

		/// <summary>
		/// While this is null, each callback is answered with a fixed default code, such as -7 or
		/// EmvManager.EMV_ONLINE_DENIAL, instead of a handler's result.
		/// </summary>
		public EmvCallbackHandler emvCallbackHandler;

		private enum RecvRespState
		{
			STATE_INITIAL, STATE_LEN_RECVED, STATE_DATA_RECVED, STATE_LRC_RECVED
		}

		private ConfigManager cfg;

		private Proto()
		{
			this.comm = Comm.getInstance();
			emvCallbackHandler = null;
			cfg = ConfigManager.getInstance();
		}

		public static Proto getInstance()
		{
			if (proto == null)
			{
				proto = new Proto();
			}
			return proto;
		}

		/// <summary>
		/// XOR of len bytes from offset: 0x90, 0x05, 0x00, 0x00 give 0x95. Both callers start at
		/// index 1, so STX is not covered.
		/// </summary>
		private byte lrc(byte[] data, int offset, int len)
		{
			byte ret = 0;
			int i;
			for (i = 0; i < len; i++)
			{
				ret ^= data[i + offset];
			}
			return ret;
		}

		/// <summary>
		/// Builds STX, type, code, two big-endian length bytes, the data and the check byte,
		/// data.Length + 6 bytes in all. A non-passive code 0x05 with no data goes out as 02 90 05
		/// 00 00 95.
		/// </summary>
		private void sendCmd(Cmd.CmdType cmd, byte[] data)
		{
			byte ec = Cmd.getCmdCode(cmd);
			byte[] buf = new byte[data.Length + 6];
			buf[0] = STX;
			if (Cmd.isCmdPassive(ec))
			{
				buf[1] = CMD_PASSIVE;
			}
			else
			{
				buf[1] = CMD;
			}
			buf[2] = Cmd.getCmdCode(cmd);
			buf[3] = (byte) (data.Length / 256);
			buf[4] = (byte) (data.Length % 256);
			System.Array.Copy(data, 0, buf, 5, data.Length);
			buf[data.Length + 5] = lrc(buf, 1, data.Length + 4);
			try
			{
				comm.send(buf);
			}
			catch{
				throw;
			}
		}

		/// <summary>
		/// Replies to a device callback with the handler's return value as four big-endian bytes at
		/// req[0..3], followed by any results the case appends. Cases that append nothing send just
		/// those 4 bytes.
		/// </summary>
		private void processPassiveCmd(Cmd.CmdType cmd, byte[] resp)
		{
			int returnVal = 0;
			byte[] req = new byte[4];
			switch (cmd)
			{
				case Cmd.CmdType.EMV_CALLBACK_WAIT_APP_SEL:
					{
						byte tryCtr = resp[0];
						byte appNum = resp[1];
						int appBuffSize = (new EMV_APPLIST()).serialToBuffer().Length;
						// This is checked against the buffer's full length, not the received
						// count. Each record is the size of a serialized EMV_APPLIST, 615 bytes,
						// so two apps need 2 + 1230 = 1232 bytes.
						if (2 + appNum * appBuffSize > resp.Length)
						{
							throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
						}
						EMV_APPLIST[] appList = new EMV_APPLIST[appNum];
					    for (int i = 0; i < appNum; i++)
						{
							appList[i] = new EMV_APPLIST();
							appList[i].serialFromBuffer(resp, 2 + i * appBuffSize);
						}
						if (emvCallbackHandler != null)
						{
							returnVal = emvCallbackHandler.onWaitAppSel(tryCtr, appNum, appList);
						}
						else
						{
							returnVal = -7;
						}
						break;
					}

				case Cmd.CmdType.EMV_CALLBACK_CAND_APP_SEL:
					{
						byte tryCtr = resp[0];
						byte appNum = resp[1];
						int appBuffSize = (new EMV_CANDLIST()).serialToBuffer().Length;
						if (2 + appNum * appBuffSize > resp.Length)
						{
							throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
						}
						EMV_CANDLIST[] candList = new EMV_CANDLIST[appNum];
						for (int i = 0; i < appNum; i++)
						{
							candList[i] = new EMV_CANDLIST();
							candList[i].serialFromBuffer(resp, 2 + i * appBuffSize);
						}
						if (emvCallbackHandler != null)
						{
							returnVal = emvCallbackHandler.onCandAppSel(tryCtr, appNum, candList);
						}
						else
						{
							returnVal = -7;
						}
						break;
					}

				case Cmd.CmdType.EMV_CALLBACK_INPUT_AMOUNT:
					{
						bool needIcTrans = resp[0] == 1;
						string[] amount = new string[2];
						// When a second amount is requested it starts as an empty string.
						// int.Parse throws on that, so the handler must fill in digits; an entry
						// left null is sent as 0.
						if (needIcTrans)
						{
							amount[1] = "";
						}
						if (emvCallbackHandler != null)
						{
							returnVal = emvCallbackHandler.onInputAmount(amount);
						}
						else
						{
							returnVal = -7;
						}
						// A non-zero return sends only the status. Otherwise "1500" is parsed as
						// decimal and written big-endian as 00 00 05 DC at req[4..7], with the
						// second amount at req[8..11] when it was requested.
						if (returnVal == 0)
						{
							if (needIcTrans)
							{
								int am = 0;
								req = new byte[12];
								if (amount[1] != null)
								{
									am = int.Parse(amount[1]);
								}
								req[8] = (byte) (am >> 24);
								req[9] = (byte) (am >> 16);
								req[10] = (byte) (am >> 8);
								req[11] = (byte) (am & 255);
							}
							else
							{
								req = new byte[8];
							}
							{
								int am = 0;
								if (amount[0] != null)
								{
									am = int.Parse(amount[0]);
								}
								req[4] = (byte) (am >> 24);
								req[5] = (byte) (am >> 16);
								req[6] = (byte) (am >> 8);
								req[7] = (byte) (am & 255);
							}
						}
						break;
					}

				case Cmd.CmdType.EMV_CALLBACK_GET_HOLDER_PWD:
					{
						byte type = resp[0];
						byte lastPin = 0;
						byte pinTryTimes = 0;
						byte isOnlinePinpad = 0;
						// When lastPin and isOnlinePinpad are both 0, cfg.receiveTimeout grows by
						// 60000 for the rest of this sendRecv call. VERIFY_PIN_OK removes the
						// extra time, and sendRecv's finally restores the saved value in any case.
						if (type == 2)
						{
							lastPin = resp[1];
							pinTryTimes = resp[2];
							isOnlinePinpad = resp[3];
							if ((lastPin == 0) && (isOnlinePinpad == 0))
							{
								cfg.receiveTimeout += ADDITIONAL_TIMEOUT_FOR_GETTING_HOLD_PWD;
							}
						}
						if (emvCallbackHandler != null)
						{
							returnVal = emvCallbackHandler.onGetHolderPwd(type, lastPin, pinTryTimes, isOnlinePinpad);
						}
						else
						{
							returnVal = -7;
						}
						break;
					}
				case Cmd.CmdType.EMV_CALLBACK_REFER_PROC:
					{
						if (emvCallbackHandler != null)
						{
							returnVal = emvCallbackHandler.onReferProc();
						}
						else
						{
							returnVal = EmvManager.EMV_REFER_DENIAL;
						}
						break;
					}

				case Cmd.CmdType.EMV_CALLBACK_ONLINE_PROC:
					{
						byte[] respCode = new byte[2];
						byte[] iat = new byte[10];
						byte[] rtData = new byte[20];
						byte[] iost9f5d = new byte[304];
						if (emvCallbackHandler != null)
						{
							returnVal = emvCallbackHandler.onOnlineProc(respCode, iat, rtData, iost9f5d);
						}
						else
						{
							returnVal = EmvManager.EMV_ONLINE_DENIAL;
						}
						// iat[0] is a one-byte length, and rtData and iost9f5d start with four
						// big-endian length bytes; each block is copied with its prefix after the
						// 2-byte respCode. With iatlen 8 and the other lengths 0, req is 23 bytes:
						// respCode at 4..5, iat at 6..14, then the two 4-byte lengths at 15..18
						// and 19..22. A length beyond its buffer makes Array.Copy throw.
						if (returnVal == 0)
						{
							int iatlen = iat[0];
							int rtDatalen = (rtData[0] << 24) + (rtData[1] << 16) + (rtData[2] << 8) + rtData[3];
							int iost9f5dlen = (iost9f5d[0] << 24) + (iost9f5d[1] << 16) + (iost9f5d[2] << 8) + iost9f5d[3];
							req = new byte[7 + iatlen + 4 + rtDatalen + 4 + iost9f5dlen];
							System.Array.Copy(respCode, 0, req, 4, 2);
							System.Array.Copy(iat, 0, req, 6, 1 + iatlen);
							System.Array.Copy(rtData, 0, req, 7 + iatlen, 4 + rtDatalen);
							System.Array.Copy(iost9f5d, 0, req, 7 + iatlen + 4 + rtDatalen, 4 + iost9f5dlen);
						}
						else
						{
							// Any non-zero return sends 15 bytes, with zeros after the status.
							req = new byte[15];
						}
						break;
					}

				case Cmd.CmdType.EMV_CALLBACK_ADVICE_PROC:
					{
						if (emvCallbackHandler != null)
						{
							emvCallbackHandler.onAdviceProc();
						}
						break;
					}

				case Cmd.CmdType.EMV_CALLBACK_VERIFY_PIN_OK:
					{
						if (emvCallbackHandler != null)
						{
							emvCallbackHandler.onVerifyPinOk();
							// Runs only when a handler is set. The check keeps the result above
							// zero.
							if (cfg.receiveTimeout > ADDITIONAL_TIMEOUT_FOR_GETTING_HOLD_PWD)
							{
								cfg.receiveTimeout = (cfg.receiveTimeout - ADDITIONAL_TIMEOUT_FOR_GETTING_HOLD_PWD);
							}
						}
						break;
					}

				case Cmd.CmdType.EMV_CALLBACK_UNKNOWN_TLV_DATA:
					{    

						short tagid = (short) ((resp[0] << 8) | ((resp[1]) & 255));
						int max_len = ((resp[2] << 24) | (resp[3] << 16) | (resp[4] << 8) | ((resp[5]) & 255));
						// The limit 0xFFFF - 4 = 65531 keeps the reply of 4 + max_len bytes within
						// the two-byte length field that sendCmd writes.
						if (max_len < 0 || max_len > 0xFFFF - 4)
						{
							throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
						}
					    byte[] data = new byte[max_len];
						
                        if (emvCallbackHandler != null)
                        {
                            returnVal = emvCallbackHandler.onUnknownTLVData(tagid, max_len, data);
                        }
                        else
                        {
                            returnVal = EmvManager.EMV_UNKNOWN_TAG_VALUE_IGNORED;
                        }
                        if (returnVal == 0)
                        {
                            // All max_len bytes are sent, however much of the buffer the handler
                            // filled.
                            req = new byte[4 + max_len];
                            System.Array.Copy(data, 0, req, 4, max_len);
                        }
					    break;
					}

				case Cmd.CmdType.EMV_CALLBACK_CERT_VERIFY:
					{
						if (emvCallbackHandler != null)
						{
							returnVal = emvCallbackHandler.onCertVerify();
						}
						else
						{
							returnVal = -1;
						}
						break;
					}

				case Cmd.CmdType.EMV_CALLBACK_SET_PARAM:
					{
						if (emvCallbackHandler != null)
						{
							returnVal = emvCallbackHandler.onSetParam();
						}
						else
						{
							returnVal = -1;
						}
						break;
					}

				default:
					throw new System.ApplicationException("Invalid passive cmd: " + cmd + "!");
			}

            // For returnVal -7 these bytes are FF FF FF F9.
            req[0] = (byte) (returnVal >> 24);
            req[1] = (byte) (returnVal >> 16);
            req[2] = (byte) (returnVal >> 8);
            req[3] = (byte) (returnVal & 255);
			sendCmdWaitAck(cmd, req);
		}

		/// <summary>
		/// Reads one frame and returns its payload length, minus the 4-byte status for CMD frames.
		/// rawResp holds 5 header bytes, up to resp.Length + 4 payload bytes and the check byte,
		/// hence resp.Length + 10. Passive frames are callbacks, so their code is not matched
		/// against cmd.
		/// </summary>
		private int processResponse(Cmd.CmdType cmd, RespCode respCode, byte[] resp)
		{
			RecvRespState state;
			byte[] rawResp = new byte[resp.Length + 10];
			int ret;
			int retLen = 0;
			int tries = TRIES;
			byte calcLrc;
			// With TRIES at 3 there are at most three reads. The first two failures are answered
			// with comm.reset and a NAK before the next read, and the third closes comm and
			// rethrows.
			while (tries-- > 0)
			{
				retLen = 0;
				state = RecvRespState.STATE_INITIAL;
				try
				{
					while (state == RecvRespState.STATE_INITIAL)
					{
						ret = comm.recv(rawResp, 0, 5);
						if (ret == 5)
						{
							if (rawResp[0] != STX)
							{
								throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
							}
							if ((rawResp[1] != CMD))
							{
								if (rawResp[1] != CMD_PASSIVE)
								{
									throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
								}
							}
							else if (rawResp[2] != Cmd.getCmdCode(cmd))
							{
								throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
							}
							retLen = ((rawResp[3] << 8) + ((rawResp[4]) & 255));
							state = RecvRespState.STATE_LEN_RECVED;
						}
						else
						{
							throw new ProtoException(ProtoException.PROTO_ERR_NO_ENOUGH_DATA);
						}
					}
					if (state == RecvRespState.STATE_LEN_RECVED)
					{
						// CMD payloads begin with the 4-byte status, so fewer than 4 bytes is too
						// short; passive payloads have no status.
						if (((rawResp[1] == CMD) && retLen < 4))
						{
							throw new ProtoException(ProtoException.PROTO_ERR_NO_ENOUGH_DATA);
						}
						int maxRetLen = (rawResp[1] == CMD) ? resp.Length + 4 : resp.Length;
						if (retLen > maxRetLen)
						{
							throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
						}
						ret = comm.recv(rawResp, 5, retLen);
						if (ret != retLen)
						{
							throw new ProtoException(ProtoException.PROTO_ERR_NO_ENOUGH_DATA);
						}
						state = RecvRespState.STATE_DATA_RECVED;
					}
					if (state == RecvRespState.STATE_DATA_RECVED)
					{
						ret = comm.recv(rawResp, 5 + retLen, 1);
						if (ret == 1)
						{
							calcLrc = lrc(rawResp, 1, 4 + retLen);
							if (rawResp[5 + retLen] != calcLrc)
							{
								throw new ProtoException(ProtoException.PROTO_ERR_CHKSUM);
							}
							if (rawResp[1] == CMD)
							{
								// The status is read big-endian from payload bytes 0..3, and the
								// remaining retLen - 4 bytes go to resp.
								respCode.setCode(((rawResp[5] << 24 | ((rawResp[6]) << 16) | ((rawResp[7]) << 8) | ((rawResp[8]) & 255))));
								System.Array.Copy(rawResp, 9, resp, 0, retLen - 4);
							}
							else
							{
								System.Array.Copy(rawResp, 5, resp, 0, retLen);
							}
							respCode.cmd = rawResp[1];
							respCode.subCmd = rawResp[2];
							state = RecvRespState.STATE_LRC_RECVED;
						}
						else
						{
							throw new ProtoException(ProtoException.PROTO_ERR_NO_ENOUGH_DATA);
						}
					}
					else
					{
						throw new System.ApplicationException("Invalid state, check you code!");
					}
				}
				catch{
					if (tries != 0)
					{
						byte [] req = new byte[1];
						req[0] = NAK;
						comm.reset();
						comm.send(req);
					}
					else
					{
						comm.close();
						throw;
					}
					continue;
				}
				break;
			}
			byte[] rsp = new byte[1];
			rsp[0] = ACK;
            comm.send(rsp);
			if (rawResp[1] == CMD)
			{
				return retLen - 4;
			}
			return retLen;
		}

		/// <summary>
		/// Sends the frame and waits for one byte: a NAK resends, up to three sends in all, then
		/// PROTO_ERR_NAKED is thrown. Any other byte, no byte or a send error closes comm and
		/// rethrows, and so does the NAKED throw, since it is raised inside the try.
		/// </summary>
		private void sendCmdWaitAck(Cmd.CmdType cmd, byte[] req)
		{
			comm.reset();
			int tries = TRIES;
			byte[] resp = new byte[1];
            while (tries-- > 0)
            {
                try
                {
                    sendCmd(cmd, req);
                    int ret = comm.recv(resp, 0, 1);
                    if (ret == 1)
                    {
                        if (resp[0] == NAK)
                        {
                            if (tries > 0)
                            {
                                continue;
                            }
                            else
                            {
                                throw new ProtoException(ProtoException.PROTO_ERR_NAKED);
                            }
                        }
                        else if (resp[0] != ACK)
                        {
                            throw new ProtoException(ProtoException.PROTO_ERR_DATA_FORMAT);
                        }
                        break;
                    }
                    else
                    {
                        throw new ProtoException(ProtoException.PROTO_ERR_NO_ENOUGH_DATA);
                    }
                }
                catch{
                    comm.close();
                    throw;
                }
            }     
		}

		/// <summary>
		/// Returns the final payload length. Passive payloads were written into the same resp
		/// earlier, so bytes past that length may be left over from a callback.
		/// </summary>
		public int sendRecv(Cmd.CmdType cmd, byte[] req, RespCode respCode, byte[] resp)
		{
			int oldRecvTimeout = cfg.receiveTimeout;
			try
			{
				comm.connect();
			}
			catch{
				throw;
			}
			try
			{
				// The ACK wait uses 2000, and the saved timeout is back in place before responses
				// are read.
				cfg.receiveTimeout = 2000;
				sendCmdWaitAck(cmd, req);
				cfg.receiveTimeout = oldRecvTimeout;
				int n = 0;
				// The value 255 makes the loop run at least once unless the command's own code is
				// 255. A CMD frame always carries the requested code, so the first one ends the
				// loop, while callbacks are answered and reading goes on.
				respCode.subCmd = 255;
				while (respCode.subCmd != Cmd.getCmdCode(cmd))
				{
					n = processResponse(cmd, respCode, resp);
					if (respCode.cmd == CMD_PASSIVE)
					{
						processPassiveCmd(Cmd.getCmdType(respCode.subCmd), resp);
					}
				}
				return n;
			}
			catch
			{
				comm.close();
				throw;
			}
			finally
			{
				cfg.receiveTimeout = oldRecvTimeout;
			}
		}
	}
}
