/*
 * Assembles an NPC from separately stored skinned-mesh parts and can bake them into one renderer.
 * BuildBody instantiates a base rig. For each part it loads a prefab from Resources and swaps it
 * in for the matching base renderer through ChangePart, which rebinds the part's bones onto the
 * base skeleton. Each group of parts shares one material copy whose mask alpha is moved into a
 * channel of its own. With combine set, Combine then merges every active skinned mesh under root
 * into one mesh, packs the main and mask textures into atlases and remaps the UVs into them.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;

public class NpcViewTestBH : MonoBehaviour
{
    /// <summary>
    /// Set by BuildBody; Combine gathers its renderers from here, so Combine needs BuildBody to
    /// have run first.
    /// </summary>
    private GameObject root;
  
    public string Race = "Human";
    public int BodyType = 1;
    public g_emNpcSex Sex = g_emNpcSex.Male;
    public int Hair = 1;
    public int Yifu = 1;
    public int Kuzi = 1;
    public bool combine = true;
    /// <summary>
    /// Upper-body suffixes: each must match a base renderer suffix and a child of the outfit
    /// prefab, and all of them share one material.
    /// </summary>
    List<string> UpPart = new List<string> { "clothes", "Larms", "Rarms" };
    /// <summary>
    /// Lower-body suffixes, handled like UpPart but with the second outfit id and a second shared
    /// material.
    /// </summary>
    List<string> DownPart = new List<string>() { "Lfoot1", "Lfoot2", "Rfoot1", "Rfoot2", "Llegs", "Rlegs", "trousers" };

    private void Start()
    {
        // Run as a coroutine because BuildBody waits on the asynchronous body load.
        StartCoroutine(BuildBody("Human", BodyType, Sex, Yifu, Kuzi, Hair));
    }

    /// <summary>
    /// Returns the text after the last underscore, e.g. "man001_clothes" gives "clothes"; a name
    /// without an underscore comes back whole, since LastIndexOf gives -1.
    /// </summary>
    private string GetName(string n)
    {
        return n.Substring(n.LastIndexOf('_') + 1);
    }

    private IEnumerator BuildBody(string race, int bodytype, g_emNpcSex sex, int Up = 0, int Down = 0, int hair = 1)
    {
        // Base renderers are keyed by name suffix; Dictionary.Add throws if two base renderers
        // share a suffix.
        var mapBaseRenderers = new Dictionary<string, SkinnedMeshRenderer>();
        var mapBones = new Dictionary<string, Transform>();

        root = Instantiate(Resources.Load(string.Format("Mod/Npc/{0}/Base", race))) as GameObject;
        foreach (var item in root.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            var n = GetName(item.name);
            mapBaseRenderers.Add(n, item);
        }
        foreach (var item in root.GetComponentsInChildren<Transform>())
        {
            // Only these transforms are kept; ChangePart looks up every bone of a new part here by
            // exact name.
            if (item.name.StartsWith("Bip") || item.name.StartsWith("Bone") || item.name == "point eyes")
            {
                mapBones.Add(item.name, item);
            }
        }

        
        // Created from the first upper part's material, then shared by all upper parts.
        Material dmat = null;
        foreach (var pt in UpPart)
        {
            var part = GetBodyPart(race, bodytype, sex, Up, pt).gameObject;
            var bp = ChangePart(mapBaseRenderers, mapBones, part, race, bodytype, sex);

            var render = bp.GetComponent<SkinnedMeshRenderer>();
            if (dmat == null)
            {
                dmat = new Material(render.sharedMaterial);
                dmat.name = "UpPart";
                // The loop moves mask alpha into red and clears the rest, so the upper group's
                // mask ends up in red only; the lower group uses green and the body group blue.
                var mask = render.sharedMaterial.GetTexture("_MaskTex") as Texture2D;
                if (mask != null)
                {
                    Texture2D m = new Texture2D(mask.width, mask.height);
                    Color[] cs = mask.GetPixels();

                    for (int i = 0; i < cs.Length; i++)
                    {
                        cs[i].r = cs[i].a;
                        cs[i].b = 0;
                        cs[i].g = 0;
                        cs[i].a = 0;
                    }
                    m.SetPixels(cs);
                    m.Apply();

                    dmat.SetTexture("_MaskTex", m);
                }

            }
            render.sharedMaterial = dmat;


        }
        Material umat = null;
        foreach (var pt in DownPart)
        {
            var part = GetBodyPart(race, bodytype, sex, Down, pt).gameObject;
            var bp = ChangePart(mapBaseRenderers, mapBones, part, race, bodytype, sex);
            var render = bp.GetComponent<SkinnedMeshRenderer>();
            if (umat == null)
            {
                // Unlike the upper group, the lower group also gets its own copy of the main
                // texture, rebuilt from the source pixels, which must be readable for GetPixels.
                umat = new Material(render.sharedMaterial) ;
                var tex = render.sharedMaterial.mainTexture as Texture2D;
                var mt = new Texture2D(tex.width, tex.height);
                mt.SetPixels(tex.GetPixels());
                mt.Apply();
                umat.mainTexture =  mt;
                var mask = render.sharedMaterial.GetTexture("_MaskTex") as Texture2D;
                if (mask != null)
                {
                    Texture2D m = new Texture2D(mask.width, mask.height);
                    Color[] cs = mask.GetPixels();

                    for (int i = 0; i < cs.Length; i++)
                    {
                        // Mask alpha moves to green for the lower group.
                        cs[i].g = cs[i].a;
                        cs[i].r = 0;
                        cs[i].b = 0;
                        cs[i].a = 0;
                    }
                    m.SetPixels(cs);
                    m.Apply();

                    umat.SetTexture("_MaskTex", m);
                }
            }
            render.sharedMaterial = umat;
        }
       
        Material bmat = null;

        // The only yield in BuildBody: everything above runs in the Start frame, everything below
        // after the body prefab has loaded. Example: race "Human", male, body type 1 loads
        // "Mod/Npc/Human/Man/Man001_body" and finds child "man001_body".
        var re = Resources.LoadAsync(string.Format("Mod/Npc/{0}/{1}/{1}{2:000}_body", race, sex == g_emNpcSex.Female ? "Lady" : "Man", bodytype));
        yield return re;
        var obj = re.asset as GameObject;         

        var bodypart = obj.transform.Find(string.Format("{0}{1:000}_body", sex == g_emNpcSex.Female ? "lady" : "man", bodytype)).gameObject;

        var body = ChangePart(mapBaseRenderers, mapBones, bodypart, race, bodytype, sex);
        var bodyrender = body.GetComponent<SkinnedMeshRenderer>();
        // The body material is copied once here and later shared by the hands and the head.
        bmat = new Material(bodyrender.sharedMaterial);
        var bodymask = bodyrender.sharedMaterial.GetTexture("_MaskTex") as Texture2D;
        if (bodymask != null)
        {
            Texture2D m = new Texture2D(bodymask.width, bodymask.height);
            Color[] cs = bodymask.GetPixels();

            for (int i = 0; i < cs.Length; i++)
            {
                // Mask alpha moves to blue for the body group.
                cs[i].b = cs[i].a;
                cs[i].r = 0;
                cs[i].g = 0;
                cs[i].a = 0;
            }
            m.SetPixels(cs);
            m.Apply();

            bmat.SetTexture("_MaskTex", m);
        }
        bodyrender.sharedMaterial = bmat;

        obj = Resources.Load(string.Format("Mod/Npc/{0}/{1}/{1}{2:000}_hand", race, sex == g_emNpcSex.Female ? "Lady" : "Man", bodytype)) as GameObject;
        // Only the left-hand child is taken from the hand prefab.
        bodypart = obj.transform.Find(string.Format("{0}{1:000}_Lhands", sex == g_emNpcSex.Female ? "lady" : "man", bodytype)).gameObject;

        body = ChangePart(mapBaseRenderers, mapBones, bodypart, race, bodytype, sex);
        bodyrender = body.GetComponent<SkinnedMeshRenderer>();
        bodyrender.sharedMaterial = bmat;

        // The head prefab path has no body type ("Man_head"), but the child is chosen by body
        // type, e.g. "man001_head".
        obj = Resources.Load(string.Format("Mod/Npc/{0}/{1}/{1}_head", race, sex == g_emNpcSex.Female ? "Lady" : "Man")) as GameObject;
        bodypart = obj.transform.Find(string.Format("{0}{1:000}_head", sex == g_emNpcSex.Female ? "lady" : "man", bodytype)).gameObject;

        body = ChangePart(mapBaseRenderers, mapBones, bodypart, race, bodytype, sex);
        bodyrender = body.GetComponent<SkinnedMeshRenderer>();
        bodyrender.sharedMaterial = bmat;

        Material hmat = null;
        obj = Resources.Load(string.Format("Mod/Npc/{0}/{1}/{1}_hair", race, sex == g_emNpcSex.Female ? "Lady" : "Man")) as GameObject;
        bodypart = obj.transform.Find(string.Format("{0}_hair{1:000}", sex == g_emNpcSex.Female ? "lady" : "man", hair)).gameObject;
        // The lookup key is forced to "hair" because the suffix of a child such as "man_hair001"
        // would be "hair001".
        body = ChangePart(mapBaseRenderers, mapBones,  bodypart, race, bodytype, sex, "hair");//可做区分
        bodyrender = body.GetComponent<SkinnedMeshRenderer>();
        hmat = new Material(bodyrender.sharedMaterial);
        bodymask = bodyrender.sharedMaterial.GetTexture("_MaskTex") as Texture2D;
        if (bodymask != null)
        {
            // This is an ARGB32 texture without mipmaps; the loop clears RGB but keeps alpha, so
            // the hair mask keeps only its alpha.
            Texture2D m = new Texture2D(bodymask.width, bodymask.height, TextureFormat.ARGB32, false);
            Color[] cs = bodymask.GetPixels();

            for (int i = 0; i < cs.Length; i++)
            {
                cs[i].g = 0;
                cs[i].r = 0;
                cs[i].b = 0;
            }
            m.SetPixels(cs);
            m.Apply();

            hmat.SetTexture("_MaskTex", m);
        }
        bodyrender.sharedMaterial = hmat;

        // Combine hides the source renderers and gives the merged renderer an instantiated copy of
        // the first material, so none of these four group materials is assigned to it when they
        // are destroyed.
        if (combine)
        {
            Combine(root.transform);

            Destroy(umat);
            Destroy(dmat);
            Destroy(bmat);
            Destroy(hmat);
        }
    }

    /// <summary>
    /// Replaces the base renderer found by name, or by the part's suffix, with a copy of part. The
    /// copy goes under the same parent at the same pose, takes same-named bones from the base
    /// skeleton and the base root bone, and then the base renderer's object is destroyed. A missing
    /// suffix or bone name throws KeyNotFoundException.
    /// </summary>
    GameObject ChangePart(Dictionary<string, SkinnedMeshRenderer> renders, Dictionary<string, Transform> bones, GameObject part, string race, int bodytype, g_emNpcSex sex, string name = null)
    {
        Debug.Log(name ?? GetName(part.name));
        var render = renders[name ?? GetName(part.name)];
        var body = Instantiate(part);      
        body.transform.SetParent(render.transform.parent);
        body.transform.SetPositionAndRotation( render.transform.position, render.transform.rotation);
        body.gameObject.SetActive(true);
        var bodyrender = body.GetComponent<SkinnedMeshRenderer>();
        var bodybonse = new List<Transform>();
        foreach (var item in bodyrender.bones)
        {
            Debug.Log(item.name);
            bodybonse.Add(bones[item.name]);
        }

        // Bones are replaced in their original order, since the mesh's bone weights index into
        // this array.
        bodyrender.bones = bodybonse.ToArray();
        bodyrender.rootBone = render.rootBone;
        // DestroyImmediate removes the old renderer at once; with the deferred Destroy, Combine
        // running in the same frame would still find it.
        DestroyImmediate(render.gameObject);
        return body;
    }

    /// <summary>
    /// Loads the outfit prefab and returns the named child. Example: Human, male, body type 1, id
    /// 2, part "clothes" loads "Mod/Npc/Human/Man/Man001_2" and finds child "man001_2_clothes". A
    /// missing child gives null, and the caller's .gameObject then throws.
    /// </summary>
    Transform GetBodyPart(string race, int bodytype, g_emNpcSex sex, int id, string part)
    {
        Debug.LogFormat("{0}-{1}", part, id);
        var obj = Resources.Load(string.Format("Mod/Npc/{0}/{1}/{1}{2:000}_{3}", race, sex == g_emNpcSex.Female ? "Lady" : "Man", bodytype, id)) as GameObject;
        return obj.transform.Find(string.Format("{0}{1:000}_{2}_{3}", sex == g_emNpcSex.Female ? "lady" : "man", bodytype, id, part));

    }

    /// <summary>
    /// 纹理合并
    /// </summary>
    /// <param name="transforms"></param>
    public void Combine(Transform[] transforms, bool useMask = false)
    {
        //计时
        float f = Time.realtimeSinceStartup;
        //用于合并的CombineInstance对象动态数组。
        //CombineInstance结构体封装了mesh和实例的变换矩阵    
        List<CombineInstance> combineInstanceArrays = new List<CombineInstance>();
        // A copy of the first usable renderer's material; it later carries both atlases on the
        // merged renderer.
        Material first = null;
        List<Transform> bones = new List<Transform>();
        List<Texture2D> tes = new List<Texture2D>();
        List<Texture2D> mtes = new List<Texture2D>();

        // Sums of all main-texture widths and heights, used to size the atlas.
        int wid = 0;
        int hei = 0;

        int uvcount = 0;
        List<Vector2[]> uvs = new List<Vector2[]>();
        foreach (SkinnedMeshRenderer item in root.GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            // Skipped renderers contribute no mesh, UVs, textures or bones.
            if (!item.enabled || !item.gameObject.activeSelf || item.sharedMaterial == null)
                continue;
            if (first == null)
            {
                first = Instantiate(item.sharedMaterial);   
            }

            // Each submesh becomes its own CombineInstance; no transform is set, because
            // CombineMeshes runs with useMatrices false and keeps each mesh's own vertex space.
            for (int i = 0; i < item.sharedMesh.subMeshCount; i++)
            {
                //作为CombineInstance数组的一个元素
                CombineInstance c;
                c = new CombineInstance();
                c.mesh = item.sharedMesh;
                c.subMeshIndex = i;
                combineInstanceArrays.Add(c);
                
            }
            // UVs are stored per renderer in the same order as tes, and rects[i] is later applied
            // to uvs[i], so this relies on every counted renderer having a main texture.
            uvs.Add(item.sharedMesh.uv);
            uvcount += item.sharedMesh.uv.Length;
            if (item.material.mainTexture != null)
            {
                Renderer renderer = item.GetComponent<Renderer>();
                tes.Add(renderer.sharedMaterial.mainTexture as Texture2D);
                mtes.Add(renderer.sharedMaterial.GetTexture("_MaskTex") as Texture2D);
                wid += renderer.sharedMaterial.mainTexture.width;
                hei += renderer.sharedMaterial.mainTexture.height;
            }
            foreach (var bone in item.bones)
            {


                // Each bone maps to the first transform with the same name; bones are appended
                // renderer by renderer.
                foreach (var t in transforms)
                {
                    if (t.name != bone.name)
                        continue;
                    bones.Add(t);
                    break;
                }
            }
            // The source is hidden so only the merged mesh draws, and a later Combine will skip
            // it.
            item.gameObject.SetActive(false);
        }

        SkinnedMeshRenderer r = root.gameObject.GetComponent<SkinnedMeshRenderer>();
        if (!r)
        {
            r = root.gameObject.AddComponent<SkinnedMeshRenderer>();
        }
        //创建新的mesh,并赋值我们刚刚创建的combineInstanceArray     
        r.sharedMesh = new Mesh();
        // mergeSubMeshes true yields a single submesh, so the one material first covers the whole
        // mesh.
        r.sharedMesh.CombineMeshes(combineInstanceArrays.ToArray(), true, false);

        //关联渲染这个mesh所需要的骨骼
        r.bones = bones.ToArray();

        r.material = first;
        // Example: main textures 512 and 256 wide sum to 768, which get2Pow raises to 1024.
        Texture2D texture = new Texture2D(get2Pow(wid), get2Pow(hei));
        // PackTextures with padding 0 returns each texture's rect in 0–1 atlas coordinates, in
        // input order.
        Rect[] rects = texture.PackTextures(tes.ToArray(), 0);
        Vector2[] newma = new Vector2[uvcount];
        Vector2[] newmat = new Vector2[uvcount];


        // The mask atlas is packed separately at the main atlas size, so its rects can differ from
        // the main ones.
        Texture2D mask = new Texture2D(texture.width, texture.height);
        Rect[] maskrects = mask.PackTextures(mtes.ToArray(), 0);

        var count = 0;
        //重新计算uv
        for (int i = 0; i < uvs.Count; i++)
        {
            foreach (var item in uvs[i])
            {
                // Each UV is moved into its texture's rect: with xMin 0.5, xMax 1 and u 0.2, Lerp
                // gives 0.6.
                newma[count].x = Mathf.Lerp(rects[i].xMin, rects[i].xMax, item.x);
                newma[count].y = Mathf.Lerp(rects[i].yMin, rects[i].yMax, item.y);
                count++;

            }
        }

        count = 0;
        // Mask UVs go through the same remap using the mask rects.
        for (int i = 0; i < uvs.Count; i++)
        {
            foreach (var item in uvs[i])
            {
                newmat[count].x = Mathf.Lerp(maskrects[i].xMin, maskrects[i].xMax, item.x);
                newmat[count].y = Mathf.Lerp(maskrects[i].yMin, maskrects[i].yMax, item.y);
                count++;
            }
        }

        r.material.mainTexture = texture;
        r.material.SetTexture("_MaskTex", mask);
        r.sharedMesh.uv = newma;

        Debug.Log("合并耗时 : " + (Time.realtimeSinceStartup - f) * 1000 + " ms");
    }

    /// <summary>
    /// 纹理合并
    /// </summary>
    /// <param name="root"></param>
    public void Combine(Transform root)
    {
        // Every transform under root, root included, becomes a bone-name candidate.
        Transform[] transforms = root.GetComponentsInChildren<Transform>();
        Combine(transforms, false);
    }

    /// <summary>
    /// Returns the smallest power of two strictly above the input, capped at 1024: 300 gives 512,
    /// 512 gives 1024, and 2000 gives 1024.
    /// </summary>
    public int get2Pow(int into)
    {
        int ret = 1;
        for (int i = 0; i < 10; i++)
        {
            ret = ret * 2;
            if (ret > into)
            {
                return ret;
            }
        }
        return ret;
    }

    private void Update()
    {
    }
}
