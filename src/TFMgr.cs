/*
 * Translates source text through a table keyed by the text's hash, and returns the key itself when
 * no entry exists. Language is fixed to cn, and GetValue returns the key unchanged for cn before
 * any load, so the table is read only by a direct Init call. Init reads
 * Language/<lang>/CodeDictionary.txt through ModsMgr, from row 2 onward, and turns \n and \t
 * escapes into real characters in both keys and values.
 */
using System.Text;
using System.Collections.Generic;
using System;
using UnityEngine;
public class TFMgr
{
    public static TFMgr Instance = new TFMgr();
    private Dictionary<int, string> KV = new Dictionary<int, string>();

    public static string Get(string key)
    {
        return TFMgr.Instance.GetValue(key);
    }
    public void Init()
    {
        this.KV.Clear();

        string path = ModsMgr.Instance.GetFilePathOnly(string.Format("Language/{0}/CodeDictionary.txt", this.Language), false);
        if (!string.IsNullOrEmpty(path))
        {
            KTabObject res = KTabReader.Open(path, Encoding.UTF8, true);
            for (int i = 2; i <= res.Row; i++)
            {
                try
                {
                    string key = res.GetValue<string>(i, "Key", null);
                    string value = res.GetValue<string>(i, "Value", null);

                    key = key.Replace("\\n", "\n");
                    key = key.Replace("\\t", "\t");

                    value = value.Replace("\\n", "\n");
                    value = value.Replace("\\t", "\t");

                    // Keys are stored by GetHashCode, so a later row with the same key, or a
                    // different key with the same hash, replaces the earlier value.
                    KV[key.GetHashCode()] = value;
                }
                catch(Exception e)
                {
                    // A row that throws is logged and skipped, and the rows after it still load.
                    KLog.Err(e.ToString());
                }
            }
        }
        // Set even when the file is missing, so GetValue does not try the load again.
        init = true;
    }
    public string Language
    {
        get
        {
            return "cn";
        }
    }

    private bool init = false;
    public string GetValue(string key)
    {
        if(Language == "cn")
        {
            return key;
        }
        if (!init)
        {
            this.Init();
        }
        string value = null;
        if(this.KV.TryGetValue(key.GetHashCode(), out value))
        {
            return value;
        }
        return key;
    }
}
