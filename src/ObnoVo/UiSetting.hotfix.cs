/*
 * Holds per-window settings (layer and resource path) keyed by window ID. Init refills dictSetting
 * from the FrameList table, and GetWndSetting prefers those entries, falling back to
 * dictStaticSetting.
 */
using System.Collections.Generic;

namespace ObnoVo
{
    public class WndSetting
    {
        public string eWndID;
        public int eLayer;
        public string szRes;
    }

    public class UiSetting : IManagerModule
    {
        public static WndSetting GetWndSetting(string eWndID)
        {
            if (dictSetting.ContainsKey(eWndID))
            {
                return dictSetting[eWndID];
            }
            else
            {
                // An ID absent from both dictionaries makes the indexer throw
                // KeyNotFoundException.
                return dictStaticSetting[eWndID];
            }
            
        }

        public override void Destroy()
        {

        }

        public override void Init()
        {
            dictSetting.Clear();
            KTabObject cOps = KTabReader.Open("Settings/Ui/FrameList.txt", null, false);
            // Data rows run from 2 through cOps.Row inclusive; rows without an ID are skipped, and
            // a repeated ID overwrites the earlier row.
            for (int i = 2; i <= cOps.Row; ++i)
            {
                string eWndID = cOps.GetValue<string>(i, "WndID", null);
                int eOpenLayer = cOps.GetValue<int>(i, "Layer", 0);
                string szRescName = cOps.GetValue<string>(i, "Resource", null);
                if (string.IsNullOrEmpty(eWndID))
                    continue;
                dictSetting[eWndID] = new WndSetting() { eLayer = eOpenLayer, eWndID = eWndID, szRes = szRescName };
            }
        }

        private static Dictionary<string, WndSetting> dictStaticSetting = new Dictionary<string, WndSetting>();

        private static Dictionary<string, WndSetting> dictSetting = new Dictionary<string, WndSetting>();
    }
}
