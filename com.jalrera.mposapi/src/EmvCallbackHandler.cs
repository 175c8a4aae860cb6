using com.jalrera.mposapi.model;

namespace com.jalrera.mposapi
{
	/// <summary>
	/// APIs for callback handling.
	/// During terminal performing EMV transactions, such as apps to be selected, card holder' password to be input, 
	/// or online processing turned to be,etc, these APIs will be called immediately and freezing the terminal till 
	/// response from POS to this request.
	/// </summary>
	public interface EmvCallbackHandler
	{

		/// <summary>
		/// onCandAppSel
		/// </summary>
		/// <param name="tryCnt">can be tried count, if cancel, set it to zero</param>
		/// <param name="appNum">the count of candiate list</param>
		/// <param name="apps">candiate list</param>
		/// <returns>JCallBack.RET_SUCCEED for success, JCallBack.RET_XXX for fail</returns>
		int onCandAppSel(int tryCnt, int appNum, EMV_CANDLIST[] apps);

		/// <summary>
		/// onWaitAppSel
		/// </summary>
		/// <param name="tryCnt">can be tried count, if cancel, set it to zero</param>
		/// <param name="appNum">the count of candiate list</param>
		/// <param name="apps">candiate list</param>
		/// <returns>JCallBack.RET_SUCCEED for success, JCallBack.RET_XXX for fail</returns>
		int onWaitAppSel(int tryCnt, int appNum, EMV_APPLIST[] apps);

		/// <summary>
		/// Input Amount.
		///      
		/// This callback function is for the SDK to have the user choose different form of amounts. 
		/// amts[0] shall have a pattern as e.g. "Amt: $xxx.xx", meaning Amount;
		/// amts[1] shall have a pattern as e.g. "O Amt: $xxx.xx", meaning Other Amount;
		/// If there are some more amounts availabe, by convention only amts[2] has the option to have a different pattern.
		/// </summary>
		/// <param name="amts">An array of string. Refer to the pattern explanation above.</param>
		/// <returns>
		/// JCallBack.RET_EMV_USER_BACK -Response for entering EMV_MODE_BACK(Back to the Previous Step).
		/// Otherwise Success
		/// </returns>
		int onInputAmount(string[] amts);

		/// <summary>
		/// On Getting Card Holder's Password
		/// </summary>
		/// <param name="pinFlag">
		/// 0: no pin
		/// 1: plain text pin
		/// 2: encrypt pin
		/// </param>
		/// <param name="tryFlag">
		/// 0: first time
		/// 1: retry. You can prompt 'Incorrect PIN' on UI.See the value of ptrFlag.
		/// </param>
		/// <param name="remainCnt">the number of PIN tries remaining before the PIN is blocked</param>
		/// <param name="pinStatus">            
		/// JALRERA.EMV_PINSTA_BYPASS Bypass password input 
		/// JALRERA.EMV_PINSTA_INPUT Success for password input 
		/// JALRERA.EMV_PINSTA_NOPIN No need to input password 
		/// JALRERA.EMV_PINSTA_USEREXIT Exit password input 
		/// JALRERA.EMV_PINSTA_TIMEOUT Time out for password input, error
		/// </param>
		/// <returns>JCallBack.RET_SUCCEED for success, JCallBack.RET_XXX for fail</returns>
		int onGetHolderPwd(int pinFlag, int tryFlag, int remainCnt, int pinStatus);

		/// <summary>
		/// On refer procedure happened.This notify is from terminal.
		/// </summary>
		/// <returns>JCallBack.RET_SUCCEED for success, JCallBack.RET_XXX for fail</returns>
		int onReferProc();

		/// <summary>
		/// Request online processing after off-line data authentication.
		/// </summary>
		/// <param name="respCode">Response code from card issuer, 2 chars</param>
		/// <param name="authCode">Authorization code, less than 6 chars</param>
		/// <param name="authData">Authorization data,8 bytes binary</param>
		/// <param name="script">Script data,less than 128 bytes binary</param>
		/// <returns>JCallBack.RET_SUCCEED for success, JCallBack.RET_XXX for fail</returns>
		int onOnlineProc(byte[] respCode, byte[] authCode, byte[] authData, byte[] script);

		/// <summary>
		/// AdviceProc
		/// </summary>
		void onAdviceProc();

		/// <summary>
		/// This callback API helps MPOS SDK notify app developer in this particular event.
		/// </summary>
		void onVerifyPinOk();

		/// <summary>
		/// unknow TLV data.
		/// </summary>
		/// <param name="tag">TAG</param>
		/// <param name="len">Data Length</param>
		/// <param name="value">Data</param>
		/// <returns>else if return value not 0, this transaction will be terminated.</returns>
		int onUnknownTLVData(short tag, int len, byte[] value);

		/// <summary>
		/// Perform Cert Verify.
		/// </summary>       
		/// <returns>
		/// JCallBack.RET_EMV_CERT_AUTH_FAIL  Authorization failed
		/// JCallBack.RET_EMV_CERT_EXPIRED    Expired
		/// JCallBack.RET_EMV_CAPK_UNAVAILABLE Correct CAPK not found
		/// JCallBack.RET_EMV_CERT_ERROR      Certificate error
		/// JCallBack.RET_EMV_CERT_REVOKED    The certificate has been revoked
		/// JCallBack.RET_SUCCEED             Successful completion of processing
		/// JCallBack.RET_XXX                 Coress status are defined in JCallBack
		/// </returns>
		int onCertVerify();

		/// <summary>
		/// Set Callback function.
		/// </summary>
		/// <returns>JCallBack.RET_SUCCEED for success, JCallBack.RET_XXX for fail</returns>
		int onSetParam();
	}
}
