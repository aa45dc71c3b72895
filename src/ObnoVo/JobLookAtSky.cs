/*
 * Sends an NPC on a leisure activity of a given kind, optionally walking to a random nearby spot
 * first, and describes the activity for display. OnInit stores the kind, and GetToilList resolves
 * the fun object and queues the walk and the fun toil. OnToilBegin sets doing when the fun toil
 * starts, which lets GetDesc switch to the indoor text.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

using ObnoVo.SaveLoad;

namespace ObnoVo
{
    [JsonObject(MemberSerialization.OptIn)]
    public class JobLookAtSky : JobBase
    {
        [JsonProperty]
        g_emFunLookSkyType looktype;

        [JsonProperty]
        private bool doing;

        /// <summary>
        /// When left at 0, the fun object is looked up by the command's WorkParam1 instead.
        /// </summary>
        public int FunID;

        public JobLookAtSky()
        {
        }

        protected override void OnInit(params object[] objs)
        {
            doing = false;
            FunID = 0;
            looktype = (g_emFunLookSkyType)objs[0];
        }

        protected override bool OnCheckFaildCondition()
        {
            return true;
        }

        protected override List<ToilBase> GetToilList()
        {
            var TB_List = new List<ToilBase>();

            FunBase fun_obj = Worker.Fun.GetFunBase(FunID > 0 ? FunID : (int)CMD.WorkParam1);

            // Only a worker in normal health walks anywhere; otherwise the fun toil runs where it
            // stands.
            if (Worker.HealthState == g_emNpcHealthState.Normal)
            {
                var activity_scope = Worker.map.GetActivityScope();
                // Takes a random grid of the activity scope. The grid is dropped if the worker
                // cannot stay there, if sqrDistance from the worker exceeds 400, or if no path
                // reaches it.
                var goto_dest = activity_scope[World.RandomRange(0, activity_scope.Count)];
                if (!Worker.CheckKeyStayOK(goto_dest))
                {
                    goto_dest = 0;
                }
                if (goto_dest != 0
                    && GridMgr.Inst.sqrDistance(goto_dest, Worker.Key) <= 400
                    && Worker.map.CheckPath(Worker, goto_dest, g_emPathEndMode.OnPos, false, true) > 0)
                {
                    TB_List.Add(ToilGoto.GotoGrid(goto_dest, g_emPathEndMode.OnPos));
                }
            }

            TB_List.Add(new ToilGetFun(fun_obj, looktype).SetFlag("Doing"));

            return TB_List;
        }

        public override string GetDesc()
        {
            // While the fun toil runs inside a room, every kind except ReadBook shows the indoor
            // text. Before that toil starts, the kind's own text is shown.
            if (doing && Worker.AtRoom != null && looktype != g_emFunLookSkyType.ReadBook)
            {
                return TFMgr.Get("看天花板");
            }
            switch (looktype)
            {
                case g_emFunLookSkyType.SunRise:
                    return TFMgr.Get("晨观日出");
                case g_emFunLookSkyType.SunDown:
                    return TFMgr.Get("暮观日落");
                case g_emFunLookSkyType.Moon:
                    return TFMgr.Get("赏月");
                case g_emFunLookSkyType.Sky:
                    return TFMgr.Get("凝神望天");
                case g_emFunLookSkyType.Star:
                    return TFMgr.Get("夜观星象");
                case g_emFunLookSkyType.Cloud:
                    return TFMgr.Get("观云卷云舒");
                case g_emFunLookSkyType.Rain:
                    return TFMgr.Get("听雨");
                case g_emFunLookSkyType.Snow:
                    return TFMgr.Get("赏雪");
                case g_emFunLookSkyType.Room:
                    return TFMgr.Get("随便看看");
                case g_emFunLookSkyType.ReadBook:
                    return TFMgr.Get("读书品卷");
                case g_emFunLookSkyType.Dance:
                    return TFMgr.Get("翩然起舞");
            }
            // Kinds not listed fall back to a default text.
            return TFMgr.Get("发呆");
        }

        protected override void OnLeaveJob(KStateQUnit unit)
        {
            if (Did && CMD != null)
            {
            }
        }

        protected override void OnToilBegin(ToilBase toil)
        {
            if (toil.Flag == "Doing")
            {
                doing = true;
            }
        }

        protected override void OnEnterJob(KStateQUnit unit)
        {
        }

        protected override void OnToilFinish(ToilBase toil, g_emJobToilState state)
        {
        }
    }
}
