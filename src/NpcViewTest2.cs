/*
 * Requests an NPC body from ResourceLoader using the inspector settings and four white color
 * pairs. Once the body is built, each renderer with a shared material is given a shader looked up
 * by name.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

using ObnoVo;

public class NpcViewTest2 : MonoBehaviour
{

    static Action<GameObject> bsl;

    public string Race = "Human";
    public g_emNpcBodyType BodyType = g_emNpcBodyType.Normal;
    public g_emNpcSex Sex = g_emNpcSex.Male;
    public int Hair = 1;
    public int Yifu = 1;
    public int Kuzi = 1;

    public bool cb;

    void Start()
    {
        // Each entry is a pair of colors passed to BuildNpcBodyAsync.
        List<Color[]> mats = new List<Color[]>()
        {
                    new Color[]{ Color.white, Color.white},
                    new Color[]{ Color.white, Color.white},
                    new Color[]{ Color.white, Color.white},
                    new Color[]{ Color.white, Color.white},
                };

        ResourceLoader.Inst.BuildNpcBodyAsync(Race, BodyType, Sex,Yifu,Kuzi, Hair,0, obj =>
        {
            foreach( Renderer r in obj.GetComponentsInChildren<Renderer>() )
            {
                // Assigning through r.material gives each renderer its own material instance, so
                // the shared asset keeps its shader; Shader.Find returns null if the shader is not
                // in the build.
                if(r.sharedMaterial != null)
                {
                    r.material.shader = Shader.Find("DORROTIX/NpcTempTest");
                }
            }

        }, mats,null,cb);
    }

    void Update()
    {

    }
}
