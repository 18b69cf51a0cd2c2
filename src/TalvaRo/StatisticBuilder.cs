using System.Diagnostics;
using C7mMsgs;

namespace TalvaRo
{
    /// <summary>
    /// Times one operation of a database class. StopTiming measures the time since StartTiming and,
    /// when it is given an IRaiseMsg, reports it under the Description.
    /// </summary>
    internal class StatisticBuilder
    {
        private readonly Stopwatch mobjWatch = new Stopwatch();
        private string mstrDescription;

        public string Description { get => mstrDescription; set => mstrDescription = value; }

        public void StartTiming(IRaiseMsg irm)
        {
            mobjWatch.Restart();
        }

        public void StopTiming(IRaiseMsg irm = null)
        {
            if (!mobjWatch.IsRunning) {return;}
            mobjWatch.Stop();
            if (irm != null) {irm.RaiseMsg(MsgTypeEnum.Diag1Msg, mstrDescription + ": " + mobjWatch.ElapsedMilliseconds + " ms");}
        }
    }
}
