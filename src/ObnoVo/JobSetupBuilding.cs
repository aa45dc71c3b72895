using System.Collections.Generic;
using Newtonsoft.Json;

namespace ObnoVo
{
    /// <summary>
    /// 建造与安装: a Build command on a building site is built up with ToilBuild; a packed building
    /// is carried to its new place and set up there as JobMoveBuilding does.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class JobSetupBuilding : JobMoveBuilding
    {
        public JobSetupBuilding()
        {
        }

        private BuildingThing Site
        {
            get { return CMD == null || CMD is CommandMoveBuilding ? null : CMD.OwnerThing as BuildingThing; }
        }

        protected override bool OnCheckFaildCondition()
        {
            var site = Site;
            if (site == null)
            {
                return base.OnCheckFaildCondition();
            }
            return site.IsValid && site.BuildingState <= g_emBuildingState.Building_Op;
        }

        protected override List<ToilBase> GetToilList()
        {
            var site = Site;
            if (site == null)
            {
                return base.GetToilList();
            }
            List<ToilBase> TB_List = new List<ToilBase>();
            TB_List.Add(ToilGoto.GotoThing(site, g_emPathEndMode.Touch));
            TB_List.Add(new ToilBuild(site));
            return TB_List;
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Site == null)
            {
                base.OnLeaveJob(unit);
            }
            else if (Did)
            {
                CMD.FinishCommand();
            }
        }
    }
}
