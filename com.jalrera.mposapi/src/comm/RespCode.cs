/*
 * Holds a status code that starts at OK (zero); callers hand it to a send-receive call, then
 * compare it with OK.
 */
namespace com.jalrera.mposapi.comm
{
	/// <summary>
	/// Response Packet
	/// </summary>
	public class RespCode
	{
		public const int OK = 0;
		public int code;
		public byte cmd;
		public byte subCmd;

		public RespCode()
		{
			this.code = 0;
		}

		public void setCode(int code)
		{
			this.code = code;
		}

		public int getCode()
		{
			return code;
		}

		public bool isOk()
		{
			return (code == OK);
		}
	}

}
