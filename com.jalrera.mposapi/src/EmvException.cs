using System;

namespace com.jalrera.mposapi
{
	/// <summary>
	/// Wraps an EMV result code. The code is already one of EmvManager's constants, so it is kept
	/// as it is and its text comes from EmvManager.retCode2String.
	/// </summary>
	public class EmvException : Exception
	{
		public int exceptionCode;

		public EmvException(int code) : base(EmvManager.retCode2String(code) + string.Format("({0:d}, -0x{1:x})", code, -code))
		{
			exceptionCode = code;
		}
	}
}
