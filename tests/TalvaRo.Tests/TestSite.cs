using C7mMsgs;
using TalvaRo;

namespace TalvaRo.Tests;

// Main for the sample site, as a calling program creates it, with the messages it raised.
internal sealed class TestSite : IDisposable
{
    public const string SITE = "S1";
    public readonly Main Main = new Main();
    public readonly List<string> Msgs = new List<string>();

    public TestSite()
    {
        Main.MsgRaised += (MsgTypeEnum lngType, string strMsg) => { if (lngType != MsgTypeEnum.Diag1Msg) Msgs.Add(strMsg); };
    }

    public bool Raised(string strCode) => Msgs.Exists(m => m.Contains(strCode));

    public void Dispose() => Main.Teardown();
}
