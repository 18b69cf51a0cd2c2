// The messaging library's message levels. The files name one level by several names (they were
// written against two versions of the library); names for the same level share its value.
namespace C7mMsgs
{
    public enum MsgTypeEnum
    {
        // Errors
        ErrorMsg = 1,
        msgErrorMessage = 1,
        mtmError = 1,
        DBError = 1,
        cliiError = 1,
        E_STANDARD_VB_ERROR = 1,
        mtt_gerror = 1,
        Err = 1,
        ERROR = 1,
        mtError = 1,
        DBILDatabaseError = 1,
        MsgTypeError = 1,
        mtAlertModal = 1,
        msgTypeUsage = 1,
        vb6LogAndDisplay = 1,
        vb68_MSGBOX_DisplayLog_DisplayExclamation_ButtonsOk = 1,
        // Critical errors
        Critical_ErrorMsg = 2,
        msgCriticalError = 2,
        Fatal = 2,
        ERRMSGTYPE_CRITICALERROR = 2,
        // Warnings
        WarningMsg = 3,
        // Information
        msgInformative = 4,
        // Diagnostics
        Diag1Msg = 5,
        msgDebugMessage = 5,
        cliiDebug = 5
    }

    // The kind of error that Main.RaiseMsg also takes.
    public enum ErrorType
    {
        SystemError = 1
    }

    // Whatever reports messages to the calling program.
    public interface IRaiseMsg
    {
        void RaiseMsg(MsgTypeEnum lngMsgType, string strMsg);
    }
}
