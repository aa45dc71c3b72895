/*
 * Requests an NPC body from ResourceLoader using the inspector settings and three color pairs
 * parsed from hex strings, then moves the built object to this object's position.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

using ObnoVo;

public class NpcViewTest3 : MonoBehaviour {

    static Action<GameObject> bsl;

    public string Race = "Human";
    public g_emNpcBodyType BodyType = g_emNpcBodyType.Normal;
    public g_emNpcSex Sex = g_emNpcSex.Male;
    public int Hair = 1;
    public int Yifu = 1;
    public int Kuzi = 1;

    public bool cb;

    public string up1;
    public string up2;

    public string down1;
    public string down2;

    public string skin = "54422FFF";

    Color GetColor(string txt)
    {
        // A leading # may be omitted; it is added before parsing.
        if (!txt.StartsWith("#"))
            txt = "#" + txt;
        Color c = Color.clear;
        // The success flag is ignored, so an unparsable string still returns whatever
        // TryParseHtmlString leaves in c.
        ColorUtility.TryParseHtmlString(txt, out c);
        return c;
    }

    void Start () {
        // Pairs for the top, the bottom and the skin, in that order, with white filling the skin
        // pair's second slot.
        List<Color[]> mats = new List<Color[]>()
        {
                    new Color[] { GetColor(up1), GetColor(up2) },
                    new Color[] { GetColor(down1), GetColor(down2) },
                    new Color[] { GetColor(skin), Color.white },
                };

        ResourceLoader.Inst.BuildNpcBodyAsync(Race, BodyType, Sex, Yifu, Kuzi, Hair, 1, obj =>
        {
            obj.transform.position = this.transform.position;

        }, mats,null,cb);
    }

    void Update()
    {

    }
}
