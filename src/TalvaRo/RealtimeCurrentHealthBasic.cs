/*
 * Plain holder for one health item: its name, a pass flag that stays false until it is set, and a
 * text value, with no checks on any of them.
 */
using CodeArchitects.VB6Library;

namespace TalvaRo
{
    [VB6Object("TalvaRo.RealtimeCurrentHealthBasic")]
    public class RealtimeCurrentHealthBasic
    {
        private string mItemName = "";
        private bool mIsOk;
        private string mItemValue = "";

        public string ItemName
        {
            get
            {
                return mItemName;
            }
            set
            {
                mItemName = value;
            }
        }

        public bool IsOk
        {
            get
            {
                return mIsOk;
            }
            set
            {
                mIsOk = value;
            }
        }

        public string ItemValue
        {
            get
            {
                return mItemValue;
            }
            set
            {
                mItemValue = value;
            }
        }
    }
}
