using System.Diagnostics;
using C7mMsgs;

namespace TalvaRo
{
    /// <summary>
    /// Times one operation of a database class. StopTiming measures the time since StartTiming and,
    /// when it is given an IRaiseMsg, reports the last and the average time under the Description.
    /// </summary>
    internal class StatisticBuilder
    {
        private readonly Stopwatch mobjWatch = new Stopwatch();
        private int mlngCount;
        private long mlngTotalMs;

        public string Description { get; set; }

        public void StartTiming(IRaiseMsg irm)
        {
            mobjWatch.Restart();
        }

        public void StopTiming(IRaiseMsg irm = null)
        {
            if (!mobjWatch.IsRunning) {return;}
            mobjWatch.Stop();
            mlngCount++;
            mlngTotalMs += mobjWatch.ElapsedMilliseconds;
            if (irm != null) {irm.RaiseMsg(MsgTypeEnum.Diag1Msg, Description + ": " + mobjWatch.ElapsedMilliseconds + " ms; " + mlngCount + " calls averaging " + (mlngTotalMs / mlngCount) + " ms");}
        }
    }
}
