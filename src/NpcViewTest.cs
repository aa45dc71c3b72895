/*
 * Replaces parts of a skinned character. Each object in TestPart takes the place of the child
 * renderer whose name has the same ending from the last underscore, and is bound to the
 * character's bones. Init must run before ChangePart, as Start ensures.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class NpcViewTest : MonoBehaviour {

    public GameObject root;
    public GameObject[] TestPart;

    Dictionary<string, SkinnedMeshRenderer> mapBaseRenderers = new Dictionary<string, SkinnedMeshRenderer>();
    Dictionary<string, Transform> mapBones = new Dictionary<string, Transform>();

    void Start () {
        Init();
        ChangePart();
    }

    void Init()
    {
        var rs = GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var v in rs)
        {
            // The key includes the underscore; a name without one makes Substring get -1 and
            // throw, and duplicate endings throw on Add.
            string n = GetName(v.name);
            Debug.Log(n);
            mapBaseRenderers.Add(n, v);
        }

        var ts = GetComponentsInChildren<Transform>();
        foreach (var v in ts)
        {
            // Only transforms whose names start with Bip or Bone count as bones; each part bone
            // must match one here by name, or the lookup in ChangePart throws.
            if (v.name.StartsWith("Bip") || v.name.StartsWith("Bone"))
                mapBones.Add(v.name, v);
        }
    }

    string GetName(string n)
    {
        return n.Substring(n.LastIndexOf('_'));
    }

    public void ChangePart()
    {
        foreach (var p in TestPart)
        {
            SkinnedMeshRenderer rd = mapBaseRenderers[GetName(p.name)];
            // Takes the base renderer's parent and pose, so the part sits where the base sat.
            p.transform.SetParent(rd.transform.parent);
            p.transform.SetPositionAndRotation(rd.transform.position, rd.transform.rotation);
            p.gameObject.SetActive(true);

            var mrd = p.GetComponent<SkinnedMeshRenderer>();
            List<Transform> btrans = new List<Transform>();
            foreach (var v in mrd.bones)
            {
                btrans.Add(mapBones[v.name]);
            }


            // Bone order is kept, so the bone indices in the part's mesh still line up.
            mrd.bones = btrans.ToArray();
            mrd.rootBone = rd.rootBone;

            rd.gameObject.SetActive(false);
        }

    }

	void Update () {
		
	}
}
