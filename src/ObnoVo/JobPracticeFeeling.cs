/*
 * Runs one of two waiting rituals, chosen by isgod from the first init argument. In the normal
 * mode, the worker waits 20 seconds to be received. It is marked WaitReceive and registered as a
 * hot free point and in school data, and all of this is undone on leaving, where the worker is
 * also raised to disciple. In the isgod mode, the job cannot be interrupted, the worker watches
 * with a 120-second "ketou" action, and leaving calls BrokenNeck(false).
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobPracticeFeeling : JobBase
    {
        [JsonProperty]
        private bool isgod;
        
        public JobPracticeFeeling() : base()
        { }

        protected override void OnInit(params object[] objs)
        {
            isgod = false;
            if (objs.Length > 0)
                isgod = (bool)objs[0];
            // Only the isgod mode is protected from interruption.
            CantInterruptJob = isgod;
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            List<ToilBase> toilList = new List<ToilBase>();
            
            // The idle lasts 120 seconds in the isgod mode and 20 otherwise.
            toilList.Add(new ToilIdle(isgod ? 120 : 20 , false, TFMgr.Get("感悟天地"), "dazuo"));
            return toilList;
        }
        
        protected override void OnEnterJob(KStateQUnit unit)
        {
            if (!isgod)
            {
                // The flag, the hot free point at the worker's grid and the school counter are
                // each undone in OnLeaveJob.
                Worker.SetSpecialFlag(g_emNpcSpecailFlag.WaitReceive);
                Worker.map.AddHotFreePoint(Worker.Key);
                SchoolMgr.Instance.AddSchoolData(g_emSchoolData.WaitReceive);
            }
            else
            {
                Worker.AddSimpleActionCommand(120, "ketou", TFMgr.Get("观礼"));
            }
            base.OnEnterJob(unit);
        }
        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (!isgod)
            {
                Worker.SubSpecialFlag(g_emNpcSpecailFlag.WaitReceive);
                Worker.map.RemoveHotFreePoint(Worker.Key);
                Worker.PropertyMgr.Practice.Up2Disciple();
                // Passing -1 takes back the +1 added to the WaitReceive school data on entry.
                SchoolMgr.Instance.AddSchoolData(g_emSchoolData.WaitReceive, -1);
            }
            else
            {
                Worker.PropertyMgr.Practice.BrokenNeck(false);
            }
        }
        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
            
        }
    }
}
