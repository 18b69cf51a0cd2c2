// The messaging library's message levels.
namespace C7mMsgs
{
    public enum MsgTypeEnum
    {
        ErrorMsg = 1,
        Critical_ErrorMsg = 2,
        WarningMsg = 3,
        msgInformative = 4,
        // Diagnostics
        Diag1Msg = 5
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
