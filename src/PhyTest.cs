/*
 * Sets the shader float "_SnowValue" per sprite through property blocks, 0 on the first and 0.5 on
 * the second. An OnGUI button logs the remote setting "CurV".
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;

public class PhyTest : MonoBehaviour
{
    public string k;
    
    public SpriteRenderer sr1;
    public SpriteRenderer sr2;

    MaterialPropertyBlock b1;
    MaterialPropertyBlock b2;
    Dictionary<g_emEvent, int> TMap = new Dictionary<g_emEvent, int>();
    void Start()
    {
        b1 = new MaterialPropertyBlock();
        b2 = new MaterialPropertyBlock();

        // Reading each block first keeps any properties already set on the renderer when the block
        // is written back.
        sr1.GetPropertyBlock(b1);
        sr2.GetPropertyBlock(b2);

        b1.SetFloat("_SnowValue", 0);
        b2.SetFloat("_SnowValue", 0.5f);
        sr1.SetPropertyBlock(b1);
        sr2.SetPropertyBlock(b2);
    }

    void OnEnable()
    {

    }

    
    void Update()
    {
    }

    private void OnGUI()
    {
        if (GUILayout.Button("11"))
        {
            Debug.Log(RemoteSettings.GetFloat("CurV"));
        }
    }
}
