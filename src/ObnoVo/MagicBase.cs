using System.Collections.Generic;

namespace ObnoVo
{
    /// <summary>
    /// Class类神通的处理基类；变量以名字存取(bind为施法者，magic为神通名)
    /// 基类：目标格有效即可施放，施放时对所选目标下达def的CMD命令
    /// </summary>
    public class MagicBase
    {
        protected Dictionary<string, object> m_mapVars = new Dictionary<string, object>();

        public void Set(string key, object v)
        {
            m_mapVars[key] = v;
        }

        public T Get<T>(string key) where T : class
        {
            object v;
            m_mapVars.TryGetValue(key, out v);
            // Returns null for a missing key or a value of another type. Value types cannot be
            // read through this, since T must be a class.
            return v as T;
        }

        public virtual bool EnableCheck(Thing t)
        {
            return t != null && t.IsValid;
        }

        public virtual bool TargetCheck(int key, Thing t)
        {
            Thing bind = Get<Thing>("bind");
            // The key must be positive and a picked thing must be valid. When the caster is on a
            // map, an unwalkable grid passes only if a thing was picked.
            return key > 0 && (t == null || t.IsValid) && (bind == null || bind.map == null || bind.map.CheckGridWalkAble(key) || t != null);
        }

        public virtual void MagicEnter(List<int> keys, bool isthing)
        {
            Set("keys", keys);
            Set("isthing", isthing);
        }

        public virtual void MagicLeave(bool finish)
        {
            Set("finish", finish);
            List<int> keys = Get<List<int>>("keys");
            // keys is checked before isthing is unboxed. MagicEnter stores both together, so the
            // indexer is only reached after a cast began.
            if (!finish || keys == null || !(bool)m_mapVars["isthing"])
                return;
            MagicDef def = PracticeMgr.Instance.GetMagicDef(Get<string>("magic"));
            foreach (int id in keys)
                PracticeMgr.Instance.AddMagicMood(def, ThingMgr.Instance.FindThingByID(id) as Npc, Get<Thing>("bind") as Npc);
        }

        public virtual void Destory()
        {
            m_mapVars.Clear();
        }
    }
}
