/*
 * Loads prefabs from Resources, pools their instances, fetches HTTP text, and assembles NPC bodies
 * from part prefabs. Spawned objects are named "path|ex" and tagged CacheObject. Recycle parks
 * them under a hidden holder for that key in cacheMap, and the spawn methods hand back a parked
 * child before loading a new one. Body building runs as a coroutine: it instantiates a race's base
 * rig, swaps each base slot for a part mesh rebound to the base bones, and tints mask textures
 * with the given colors. It can then merge every active part into one skinned mesh with a texture
 * atlas. The singleton Inst must exist, and Start must have run before pooled spawns, because the
 * pool root is created there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;

public class ResourceLoader : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy. The static Destroy forwards through it, so it
        /// must be set whenever that is called.
        /// </summary>
        public static ResourceLoader Inst
        {
            get;
            private set;
        }
    
        /// <summary>
        /// Hidden root under which every holder sits. It is created in Start, so spawn calls made
        /// before Start reach a null root.
        /// </summary>
        private GameObject cacheroot;

        /// <summary>
        /// Maps a pool key to its holder. Spawns use "path|ex" as the key and recycling uses the
        /// object's name, which spawns set to the same string. Holders are made inactive, so parked
        /// children are inactive in the hierarchy.
        /// </summary>
        private Dictionary<string, GameObject> cacheMap = new Dictionary<string, GameObject>();

        /// <summary>
        /// Slot names of the parts built with the Up id and one shared material; BuildBody loads
        /// them in this order.
        /// </summary>
        private List<string> UpPart = new List<string>() { "clothes", "Larms", "Rarms" };
        /// <summary>
        /// Slot names built with the Down id; they share one material tinted by the second color
        /// pair.
        /// </summary>
        private List<string> DownPart = new List<string>() { "Lfoot1", "Lfoot2", "Rfoot1", "Rfoot2", "Llegs", "Rlegs", "trousers" };

        private void Awake()
        {
            Inst = this;
        }

        void Start()
        {
            cacheroot = new GameObject("_ObjCache");
        }

        private void OnDestroy()
        {
            Inst = null;
        }

        public void GetHTTPText(string url, Action<string> Callback)
        {
            StartCoroutine(_GetHTTPText(url, Callback));
        }
        /// <summary>
        /// Waits for the download to finish, then passes the response text to the callback, which
        /// must not be null.
        /// </summary>
        private IEnumerator _GetHTTPText(string url, Action<string> Callback)
        {
            WWW w = new WWW(url);
            yield return w;
            Callback(w.text);
        }

    /// <summary>
    /// On a pool hit the callback runs synchronously before this returns. Otherwise the holder is
    /// made if needed and loading finishes on a later frame. Example: path "Mod/Npc/a" with ex ""
    /// gives the key "Mod/Npc/a|".
    /// </summary>
    public void NewGameObjectAsync(string path, Action<GameObject> Callback, string ex = "")
    {
        GameObject obj = null;
        if (cacheMap.TryGetValue(path + "|" + ex, out obj))
        {
            if (obj.transform.childCount > 0)
            {
                // Unparenting takes the object out of the inactive holder, so it becomes active in
                // the hierarchy again if its own active flag is set.
                GameObject rs = obj.transform.GetChild(0).gameObject;
                rs.transform.SetParent(null);
                if (Callback != null)
                {
                    Callback(rs);
                }
                return;
            }
        }
        // A holder is made on the first miss so that Recycle later finds the key; an existing
        // empty holder is reused.
        if (obj == null)
        {
            obj = new GameObject("_subroot");
            obj.transform.SetParent(cacheroot.transform);
            cacheMap[path + "|" + ex] = obj;
            obj.SetActive(false);
        }
        StartCoroutine(_NewGameObjectAsync(path, Callback, ex));
    }

    private IEnumerator _NewGameObjectAsync(string path, Action<GameObject> Callback, string ex = "")
    {
        GameObject root = null;
        cacheMap.TryGetValue(path, out root);
        // On a miss the prefab is loaded asynchronously every time; the pool only saves work once
        // instances come back through Recycle.
        ResourceRequest load = Resources.LoadAsync(path);
        yield return load;
        GException.G_Assert(load.asset != null, path);
        GameObject rs = Instantiate(load.asset) as GameObject;
        // The name and tag are what Recycle later uses to file this instance under its key.
        rs.name = path + "|" + ex;
        rs.tag = "CacheObject";
        if (Callback != null)
        {
            Callback(rs);
        }
        yield break;
    }

        public GameObject NewGameObject(string path, string ex = "")
        {
            return NewGameObject(path, Vector3.zero, Quaternion.identity, ex);
        }

        /// <summary>
        /// Tests existence through a full synchronous load, so the asset is loaded as a side
        /// effect.
        /// </summary>
        public bool CheckPath(string path)
        {
            return Load(path) != null;
        }

        /// <summary>
        /// Synchronous counterpart of NewGameObjectAsync that also places the object. A pooled
        /// instance is moved to the given pose, and a new one is instantiated there.
        /// </summary>
        public GameObject NewGameObject(string path, Vector3 position, Quaternion rotation, string ex = "")
        {
            GameObject obj = null;
            if (cacheMap.TryGetValue(path + "|" + ex, out obj))
            {
                if (obj.transform.childCount > 0)
                {
                    
                    GameObject rs = obj.transform.GetChild(0).gameObject;
                    rs.transform.SetParent(null);
                    rs.transform.SetPositionAndRotation(position, rotation);
                  
                    return rs;
                }
            }
            // The holder is made even when the load below fails and null is returned.
            if (obj == null)
            {
                obj = new GameObject("_subroot");
                obj.transform.SetParent(cacheroot.transform);
                cacheMap[path + "|" + ex] = obj;
                obj.SetActive(false);
            }

            // On a miss the prefab is loaded synchronously; a path with no asset returns null.
            var tmp = Load(path);
            if (tmp == null)
            {
                return null; 
            }
            GameObject rs1 = Instantiate(tmp, position, rotation) as GameObject;
            rs1.name = path + "|" + ex;
            rs1.tag = "CacheObject";
            return rs1;
        }

        /// <summary>
        /// Drop-in for Object.Destroy: null is ignored and anything else goes through Recycle with
        /// the same delay.
        /// </summary>
        public static void Destroy(GameObject obj, float t = 0)
        {
            if (obj == null)
            {
                return;
            }
            Inst.Recycle(obj, t);
        }

        public void Recycle(GameObject obj, float t = 0)
        {
            if (obj == null)
            {
                return;
            }
            // Only objects tagged by the spawn methods are pooled; others are destroyed as usual
            // after t seconds.
            if (!obj.CompareTag("CacheObject"))
            {
                UnityEngine.Object.Destroy(obj, t);
                return;
            }
            // A delay of exactly zero parks the object now; any other value waits in a coroutine
            // first.
            if (t == 0)
            {
                _Recycle_IM(obj);
            }
            else
            {
                StartCoroutine(_Recycle(obj, t));
            }
        }

        private void _Recycle_IM(GameObject obj)
        {
            if (obj == null)
            {
                return;
            }
            // Before Start the pool root is missing, and the object is left where it is.
            if (cacheroot == null)
            {
                return;
            }

            GameObject subroot = null;
            // An object whose name is not yet a key gets a new inactive holder under the pool
            // root.
            if (!cacheMap.TryGetValue(obj.name, out subroot))
            {
                subroot = new GameObject("_subroot");
                subroot.transform.SetParent(cacheroot.transform);
                cacheMap[obj.name] = subroot;

                subroot.SetActive(false);
            }

            if (obj.transform == null)
            {
                return;
            }

            if (subroot != null)
            {
                // Parenting under the inactive holder hides the object without changing its own
                // active flag, so a later spawn can reactivate it just by unparenting.
                obj.transform.SetParent(subroot.transform);
            }
            obj = null;
        }

        private IEnumerator _Recycle(GameObject obj, float t = 0)
        {
            // WaitForSeconds uses scaled game time, so a time scale of zero holds the object until
            // time runs again.
            yield return new WaitForSeconds(t);
            _Recycle_IM(obj);
            yield break;
        }
    
        public UnityEngine.Object Load(string path)
        {
            return Resources.Load(path);
        }

        public void LoadAsync(string path,Action<UnityEngine.Object> Callback)
        {
            StartCoroutine(_LoadAsync(path, Callback));
        }

        /// <summary>
        /// The callback gets the loaded asset, or null when nothing exists at the path; it must not
        /// be null.
        /// </summary>
        private IEnumerator _LoadAsync(string path, Action<UnityEngine.Object> Callback)
        {
            ResourceRequest load = Resources.LoadAsync(path);
            yield return load;
            Callback(load.asset);
        }

    /// <summary>
    /// Returns the text after the last underscore, or the whole string if there is none. Example:
    /// "man003_1_Larms" gives "Larms".
    /// </summary>
    private string GetName(string n)
        {
            return n.Substring(n.LastIndexOf('_') + 1);
        }

        /// <summary>
        /// Starts the body build as a coroutine; the result arrives through CallBack once all parts
        /// are loaded.
        /// </summary>
        public void BuildNpcBodyAsync(string race, g_emNpcBodyType bodytype, g_emNpcSex sex, int Up, int Down, int hair, int other, Action<GameObject> CallBack, List<Color[]> colors, List<string> banparts = null, bool combie = true)
        {
            StartCoroutine(BuildBody(race, (int)bodytype, sex, Up, Down, hair, other, CallBack, colors, banparts, combie));
        }

        /// <summary>
        /// Reads colors as three pairs (upper, lower, body), so colors needs three arrays with at
        /// least two entries each. banparts names slots to leave on the base rig, and combie
        /// decides whether the result is merged into one mesh.
        /// </summary>
        private IEnumerator BuildBody(string race, int bodytype, g_emNpcSex sex, int Up, int Down, int hair, int other, Action<GameObject> CallBack, List<Color[]> colors, List<string> banparts = null, bool combie = true)
        {
            Color[] Colorss = new Color[6];
            Color[] UpTexColor = new Color[0];
            Color[] UpMaskColor = new Color[0];
            Color[] DownTexColor = new Color[0];
            Color[] DownMaskColor = new Color[0];
            Color[] BodyMaskColor = new Color[0];

            float startTime = Time.realtimeSinceStartup;
            Dictionary<string, SkinnedMeshRenderer> mapBaseRenderers = new Dictionary<string, SkinnedMeshRenderer>();
            Dictionary<string, Transform> mapBones = new Dictionary<string, Transform>();

            // The base prefab supplies the skeleton and one placeholder renderer per slot, which
            // ChangePart replaces.
            ResourceRequest baseload = Resources.LoadAsync(string.Format("Mod/Npc/{0}/Base", race));
            yield return baseload;
            GameObject root = Instantiate(baseload.asset) as GameObject;
            // Renderers are keyed by the suffix after the last underscore; two renderers with the
            // same suffix would make Add throw.
            foreach (SkinnedMeshRenderer item in root.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                string pname = GetName(item.name);
                mapBaseRenderers.Add(pname, item);
            }
            foreach (Transform item in root.GetComponentsInChildren<Transform>())
            {
                // Only bone transforms go into the map, and part meshes are rebound to these by
                // name.
                if (item.name.StartsWith("Bip") || item.name.StartsWith("Bone") || item.name == "point eyes")
                {
                    mapBones.Add(item.name, item);
                }
            }
            // The first color of the third pair serves as skin color and replaces any color whose
            // alpha is zero. Example: colors[0][1] with alpha 0 becomes colors[2][0].
            Color skincolor = colors[2][0];
            Colorss[0] = colors[0][0];
            Colorss[1] = colors[0][1];
            Colorss[2] = colors[1][0];
            Colorss[3] = colors[1][1];
            Colorss[4] = colors[2][0];
            Colorss[5] = colors[2][1];

            if (Colorss[0].a == 0)
            {
                Colorss[0] = skincolor;
            }
            if (Colorss[1].a == 0)
            {
                Colorss[1] = skincolor;
            }
            if (Colorss[2].a == 0)
            {
                Colorss[2] = skincolor;
            }
            if (Colorss[3].a == 0)
            {
                Colorss[3] = skincolor;
            }
            if (Colorss[4].a == 0)
            {
                Colorss[4] = skincolor;
            }
            if (Colorss[5].a == 0)
            {
                Colorss[5] = skincolor;
            }


            Material dmat = null;
            foreach (var name in UpPart)
            {
                if (banparts != null && banparts.Contains(name))
                    continue;
                // Yielding the nested coroutine waits for it to finish. Parts therefore load one
                // after another, and each callback runs before the next slot starts.
                yield return GetBodyPartAsync(race, bodytype, sex, Up, name, (Transform t) =>
                {
                    // Unlike the lower parts, a missing upper part is passed to the assertion
                    // rather than skipped.
                    GException.G_Assert(t != null, string.Format("{0}{1}{2}{3}{4}", race, bodytype, sex, Up, name));

                    GameObject obj = t.gameObject;
                    GameObject robj = ChangePart(mapBaseRenderers, mapBones, obj, race, bodytype, sex);
                    var Renderer = robj.GetComponent<SkinnedMeshRenderer>();

                    // The first upper part found creates the material that every later upper part
                    // shares.
                    if (dmat == null)
                    {
                        dmat = new Material(Renderer.sharedMaterial);
                        dmat.name = nameof(UpPart);
                        // The main texture is copied only when Up is 0; for other ids the copied
                        // material keeps the original texture.
                        if (Up == 0)
                        {
                            var texture = Renderer.sharedMaterial.mainTexture as Texture2D;
                            // The copy has the source's size and holds only its top mip level.
                            Texture2D newTexture = new Texture2D(texture.width, texture.height, texture.format, false);
                            Graphics.CopyTexture(texture, 0, 0, newTexture, 0, 0);
                            newTexture.Apply();

                            dmat.mainTexture = newTexture;
                        }
                        // GetPixels needs the mask to be readable. The source asset is left
                        // untouched, and the tinted pixels go into a new texture.
                        var maskTexture = Renderer.sharedMaterial.GetTexture("_MaskTex") as Texture2D;
                        if (maskTexture != null)
                        {
                            Texture2D newMaskTexture = new Texture2D(maskTexture.width, maskTexture.height);

                            UpMaskColor = maskTexture.GetPixels();
                            {
                                Color c = Colorss[0];
                                Color c1 = Colorss[1];
                                // Each pixel blends the color pair by the mask's alpha as rgb =
                                // c*a + c1*(1-a), and alpha is then cleared. Example: a=1 gives c,
                                // a=0 gives c1, and a=0.25 gives a quarter of c plus three
                                // quarters of c1.
                                for (int i = 0; i < UpMaskColor.Length; i++)
                                {
                                    float a = UpMaskColor[i].a;
                                    UpMaskColor[i].r = c.r * a + (1 - a) * c1.r;
                                    UpMaskColor[i].g = c.g * a + (1 - a) * c1.g;
                                    UpMaskColor[i].b = c.b * a + (1 - a) * c1.b;
                                    UpMaskColor[i].a = 0;
                                }
                                // SetPixels fills the texture and Apply uploads the pixels.
                                newMaskTexture.SetPixels(UpMaskColor);
                                newMaskTexture.Apply();
                            }
                            dmat.SetTexture("_MaskTex", newMaskTexture);
                        }
                    }
                    // Every upper part ends up on dmat, including the parts after the first.
                    Renderer.sharedMaterial = dmat;
                });

            }
            // Shared material for the lower parts, made by the first one loaded.
            Material umat = null;
            foreach (string name in DownPart)
            {
                if (banparts != null && banparts.Contains(name))
                    continue;
                // A null part is skipped quietly here; GetBodyPartAsync has already logged it.
                void Callback(Transform t)
                {
                    if (t != null)
                    {
                        GameObject obj = t.gameObject;
                        GameObject robj = ChangePart(mapBaseRenderers, mapBones, obj, race, bodytype, sex);
                        var Renderer = robj.GetComponent<SkinnedMeshRenderer>();
                        if (umat == null)
                        {
                            umat = new Material(Renderer.sharedMaterial);
                            // Lower parts always get a copy of the main texture, so that copy is
                            // always destroyed after combining.
                            var texture = Renderer.sharedMaterial.mainTexture as Texture2D;
                            Texture2D newTexture = new Texture2D(texture.width, texture.height, texture.format, false);
                            Graphics.CopyTexture(texture, 0, 0, newTexture, 0, 0);
                            newTexture.Apply();
                            umat.mainTexture = newTexture;

                            var maskTexture = Renderer.sharedMaterial.GetTexture("_MaskTex") as Texture2D;
                            if (maskTexture != null)
                            {
                                Texture2D newMaskTexture = new Texture2D(maskTexture.width, maskTexture.height);

                                DownMaskColor = maskTexture.GetPixels();
                                {
                                    // Same alpha blend as the upper parts, using the second color
                                    // pair.
                                    Color c = Colorss[2];
                                    Color c1 = Colorss[3];
                                    for (int i = 0; i < DownMaskColor.Length; i++)
                                    {
                                        float a = DownMaskColor[i].a;
                                        DownMaskColor[i].r = c.r * a + (1 - a) * c1.r;
                                        DownMaskColor[i].g = c.g * a + (1 - a) * c1.g;
                                        DownMaskColor[i].b = c.b * a + (1 - a) * c1.b;
                                        DownMaskColor[i].a = 0;
                                    }
                                    newMaskTexture.SetPixels(DownMaskColor);
                                    newMaskTexture.Apply();
                                }
                                umat.SetTexture("_MaskTex", newMaskTexture);
                            }
                        }
                        Renderer.sharedMaterial = umat;
                    }
                }
                yield return GetBodyPartAsync(race, bodytype, sex, Down, name, Callback);
            }

            Material bmat = null;

            // Folder and prefab names use "lady" or "Man", while child names use lowercase "man".
            // Example: race "r", male, bodytype 3 gives "Mod/Npc/r/Man/Man003_body" and the child
            // "man003_body".
            ResourceRequest la = Resources.LoadAsync(string.Format("Mod/Npc/{0}/{1}/{1}{2:000}_body", race, sex == g_emNpcSex.Female ? "lady" : "Man", bodytype));
            yield return la;
            GameObject obj = la.asset as GameObject;
            // bmat is made only when the body prefab loads; the hands and head reuse whatever bmat
            // holds.
            if (obj != null)
            {
                var bodypart = obj.transform.Find(string.Format("{0}{1:000}_body", sex == g_emNpcSex.Female ? "lady" : "man", bodytype)).gameObject;
                GameObject rbody = ChangePart(mapBaseRenderers, mapBones, bodypart, race, bodytype, sex);
                var brender = rbody.GetComponent<SkinnedMeshRenderer>();

                // The body keeps its original main texture, which is why DestroyGeneratedTextures
                // skips the main texture for bmat.
                bmat = new Material(brender.sharedMaterial);


                var maskTexture = brender.sharedMaterial.GetTexture("_MaskTex") as Texture2D;
                if (maskTexture != null)
                {
                    Texture2D newMaskTexture = new Texture2D(maskTexture.width, maskTexture.height);

                    BodyMaskColor = maskTexture.GetPixels();
                    {
                        // The body mask blend uses the third pair, whose first color is the skin
                        // color.
                        Color c = Colorss[4];
                        Color c1 = Colorss[5];
                        for (int i = 0; i < BodyMaskColor.Length; i++)
                        {
                            float a = BodyMaskColor[i].a;
                            BodyMaskColor[i].r = c.r * a + (1 - a) * c1.r;
                            BodyMaskColor[i].g = c.g * a + (1 - a) * c1.g;
                            BodyMaskColor[i].b = c.b * a + (1 - a) * c1.b;
                            BodyMaskColor[i].a = 0;
                        }
                        newMaskTexture.SetPixels(BodyMaskColor);
                        newMaskTexture.Apply();
                    }
                    bmat.SetTexture("_MaskTex", newMaskTexture);
                }
                brender.sharedMaterial = bmat;
            }

            la = Resources.LoadAsync(string.Format("Mod/Npc/{0}/{1}/{1}{2:000}_hand", race, sex == g_emNpcSex.Female ? "lady" : "Man", bodytype));
            yield return la;
            obj = la.asset as GameObject;
            // A hand is skipped if either the hand slot or its arm slot is banned.
            if (banparts == null || (!banparts.Contains("Lhands") && !banparts.Contains("Larms")))
            {
                var bodypart = obj.transform.Find(string.Format("{0}{1:000}_Lhands", sex == g_emNpcSex.Female ? "lady" : "man", bodytype)).gameObject;
                GameObject rbody = ChangePart(mapBaseRenderers, mapBones, bodypart, race, bodytype, sex);
                var brender = rbody.GetComponent<SkinnedMeshRenderer>();
                brender.sharedMaterial = bmat;
            }
            if (banparts == null || (!banparts.Contains("Rhands") && !banparts.Contains("Rarms")))
            {
                var bodypart = obj.transform.Find(string.Format("{0}{1:000}_Rhands", sex == g_emNpcSex.Female ? "lady" : "man", bodytype)).gameObject;
                GameObject rbody = ChangePart(mapBaseRenderers, mapBones, bodypart, race, bodytype, sex);
                var brender = rbody.GetComponent<SkinnedMeshRenderer>();
                brender.sharedMaterial = bmat;
            }

            // The head prefab is chosen by race and sex, while the child inside it is chosen by
            // bodytype.
            la = Resources.LoadAsync(string.Format("Mod/Npc/{0}/{1}/{1}_head", race, sex == g_emNpcSex.Female ? "lady" : "Man"));
            yield return la;
            obj = la.asset as GameObject;
            var bodypart1 = obj.transform.Find(string.Format("{0}{1:000}_head", sex == g_emNpcSex.Female ? "lady" : "man", bodytype)).gameObject;
            GameObject rbody1 = ChangePart(mapBaseRenderers, mapBones, bodypart1, race, bodytype, sex);
            var brender1 = rbody1.GetComponent<SkinnedMeshRenderer>();
            brender1.sharedMaterial = bmat;

            // When hair is 0, rbody1 is still the head, so the material steps below apply to the
            // head instead.
            if (hair > 0)
            {
                la =Resources.LoadAsync(string.Format("Mod/Npc/{0}/{1}/{1}_hair", race, sex == g_emNpcSex.Female ? "lady" : "Man"));
                yield return la;
                obj = la.asset as GameObject;
                bodypart1 = obj.transform.Find(string.Format("{0}_hair{1:000}", sex == g_emNpcSex.Female ? "lady" : "man", hair)).gameObject;
                // Passing "hair" picks the base slot by that name rather than by the part's
                // suffix.
                rbody1 = ChangePart(mapBaseRenderers, mapBones, bodypart1, race, bodytype, sex, "hair");
            }
            brender1 = rbody1.GetComponent<SkinnedMeshRenderer>();

            Material hmat = null;
            // hmat copies whichever renderer brender1 holds. Its mask is the original texture, not
            // a tinted copy, so only the material itself is destroyed later.
            hmat = new Material(brender1.sharedMaterial);

            var maskTexture1 = brender1.sharedMaterial.GetTexture("_MaskTex") as Texture2D;
            if (maskTexture1 != null)
            {
                hmat.SetTexture("_MaskTex", maskTexture1);
            }


            brender1.sharedMaterial = hmat;

            //装饰
            if (other > 0 && sex == g_emNpcSex.Male)
            {
                // Decorations load only for male NPCs with a positive id. The child suffix has two
                // digits, so other 4 gives "man_zhuangshi04", and decorations share hmat.
                la = Resources.LoadAsync(string.Format("Mod/Npc/{0}/{1}/{1}_zhuangshi", race, sex == g_emNpcSex.Female ? "lady" : "Man"));
                yield return la;
                obj = la.asset as GameObject;
                bodypart1 = obj.transform.Find(string.Format("{0}_zhuangshi{1:00}", sex == g_emNpcSex.Female ? "lady" : "man", other)).gameObject;
                rbody1 = ChangePart(mapBaseRenderers, mapBones, bodypart1, race, bodytype, sex, "zhuangshi");
                brender1 = rbody1.GetComponent<SkinnedMeshRenderer>();
                brender1.sharedMaterial = hmat;
            }

            // Logs the build time in milliseconds, measured in real time so the time scale does
            // not affect it.
            KLog.Dbg(TFMgr.Get("拼装耗时 : ") + (Time.realtimeSinceStartup - startTime) * 1000 + " ms", new object[0]);
            if (combie)
            {
                // Combine builds the merged renderer with its own material, so the per-part
                // materials and the textures made for them are destroyed afterwards.
                Combine(root.transform);

                // umat always owns a copied main texture, dmat owns one only when Up was 0, and
                // bmat never does.
                DestroyGeneratedTextures(umat, true);
                DestroyGeneratedTextures(dmat, Up == 0);
                DestroyGeneratedTextures(bmat, false);
                UnityEngine.Object.Destroy(umat);
                UnityEngine.Object.Destroy(dmat);
                UnityEngine.Object.Destroy(bmat);
                UnityEngine.Object.Destroy(hmat);
            }
            // root is handed over whether or not it was merged. Without merging, the per-part
            // materials and textures stay on the renderers.
            CallBack(root);

            yield break;
        }

        /// <summary>
        /// Destroys textures a build made for mat: always the mask, and the main texture only when
        /// withMain says it was a copy.
        /// </summary>
        private static void DestroyGeneratedTextures(Material mat, bool withMain)
        {
            if (mat == null)
            {
                return;
            }
            if (withMain && mat.mainTexture != null)
            {
                UnityEngine.Object.Destroy(mat.mainTexture);
            }
            Texture mask = mat.GetTexture("_MaskTex");
            if (mask != null)
            {
                UnityEngine.Object.Destroy(mask);
            }
        }

        //替换部件
        private GameObject ChangePart(Dictionary<string, SkinnedMeshRenderer> renders, Dictionary<string, Transform> bones, GameObject part, string race, int bodytype, g_emNpcSex sex, string name = null)
        {
            // The slot to replace is found by the given name, or else by the part's suffix; a slot
            // missing from the map makes the indexer throw.
            SkinnedMeshRenderer render = renders[name != null ? name : GetName(part.name)];
            GameObject obj = GameObject.Instantiate<GameObject>(part);
            obj.transform.SetParent(render.transform.parent);
            obj.transform.SetPositionAndRotation(render.transform.position, render.transform.rotation);
            obj.gameObject.SetActive(true);
            SkinnedMeshRenderer render1 = obj.GetComponent<SkinnedMeshRenderer>();

            List<Transform> Bones = new List<Transform>();
            // Each part bone is swapped for the base bone of the same name, so the part follows
            // the base skeleton; bones with no match are left out.
            foreach (Transform bone in render1.bones)
            {
                if (bones.ContainsKey(bone.name))
                {
                    Bones.Add(bones[bone.name]);
                }
            }
            render1.bones = Bones.ToArray();
            render1.rootBone = render.rootBone;
            // Destroying the placeholder at once keeps it out of Combine's renderer search; its
            // map entry still points to the destroyed renderer.
            DestroyImmediate(render.gameObject);
            return obj;
        }

        /// <summary>
        /// Synchronous form of the lookup in GetBodyPartAsync, using the same paths.
        /// </summary>
        private Transform GetBodyPart(string race, int bodytype, g_emNpcSex sex, int id, string part)
        {
            GameObject obj = Resources.Load(string.Format("Mod/Npc/{0}/{1}/{1}{2:000}_{3}", new object[] { race, sex == g_emNpcSex.Female ? "lady" : "Man", bodytype, id })) as GameObject;
            return obj.transform.Find(string.Format("{0}{1:000}_{2}_{3}", new object[] { sex == g_emNpcSex.Female ? "lady" : "man", bodytype, id, part }));
        }

        private IEnumerator GetBodyPartAsync(string race, int bodytype, g_emNpcSex sex, int id, string part, Action<Transform> CallBack)
        {
            // Loads the prefab for a part id and finds the slot child. Example: race "r", female,
            // bodytype 3, id 5, part "clothes" gives "Mod/Npc/r/lady/lady003_5" and the child
            // "lady003_5_clothes".
            ResourceRequest la = Resources.LoadAsync(string.Format("Mod/Npc/{0}/{1}/{1}{2:000}_{3}", new object[] { race, sex == g_emNpcSex.Female ? "lady" : "Man", bodytype, id }));
            yield return la;
            GameObject obj = la.asset as GameObject;
            var tran = obj.transform.Find(string.Format("{0}{1:000}_{2}_{3}", new object[] { sex == g_emNpcSex.Female ? "lady" : "man", bodytype, id, part }));
            // A missing child is logged and still passed on as null, leaving the caller to decide
            // what to do.
            if (tran == null)
            {
                KLog.Err(string.Format("race:{0} body:{1} sex:{2} id:{3} part:{4}", race, bodytype, sex, id, part), new object[0]);
            }
            CallBack(tran);
            yield break;
        }

        /// <summary>
        /// Merges every enabled, active, textured skinned renderer under root into one renderer on
        /// root. It packs the main and mask textures into atlases and remaps the UVs into them,
        /// with transforms supplying the bones matched by name.
        /// </summary>
        public void Combine(Transform root, Transform[] transforms, bool mask = false)
        {
            float statr = Time.realtimeSinceStartup;
            var combins = new List<CombineInstance>();
            Material mMaterial = null;

            List<Transform> bones = new List<Transform>();
            List<Texture2D> meshTextures = new List<Texture2D>();
            List<Texture2D> MaskTextures = new List<Texture2D>();
            int total_width = 0;
            int total_height = 0;
            int nums = 0;
            var uvs = new List<Vector2[]>();

            foreach (SkinnedMeshRenderer smr in root.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                // Parts that are turned off or have no material are left out of the merge.
                if (!(smr.enabled && smr.gameObject.activeSelf && smr.sharedMaterial != null))
                {
                    continue;
                }
                if (mMaterial == null)
                {
                    // The first part's material is copied and becomes the merged material.
                    mMaterial = Instantiate(smr.sharedMaterial);
                }

                for (int sub = 0; sub < smr.sharedMesh.subMeshCount; sub++)
                {
                    CombineInstance combine = new CombineInstance();
                    combine.mesh = smr.sharedMesh;
                    combine.subMeshIndex = sub;
                    combins.Add(combine);

                }

                // UVs and vertex counts are gathered per renderer, in the same order in which
                // CombineMeshes appends the meshes.
                uvs.Add(smr.sharedMesh.uv);
                nums += smr.sharedMesh.uv.Length;
                // A texture entry is added only when the part has a main texture, so the atlas
                // rects line up with uvs only if every gathered part has one.
                if (smr.material.mainTexture != null)
                {
                    var render = smr.GetComponent<Renderer>();
                    meshTextures.Add(render.sharedMaterial.mainTexture as Texture2D);
                    var mtx = render.sharedMaterial.GetTexture("_MaskTex") as Texture2D;
                    {
                        // A null mask is still added, which keeps the mask list the same length as
                        // the main texture list.
                        MaskTextures.Add(mtx);
                        // Widths and heights are summed as an upper bound for the atlas size.
                        total_width += render.sharedMaterial.mainTexture.width;
                        total_height += render.sharedMaterial.mainTexture.height;
                    }
                }

                foreach (Transform bone in smr.bones)
                {
                    // The first transform with the bone's name is used; later duplicates are
                    // ignored.
                    foreach (Transform t in transforms)
                    {
                        if (t.name == bone.name)
                        {
                            bones.Add(t);
                            break;
                        }
                    }
                }
                // Source parts are hidden so that only the merged mesh renders.
                smr.gameObject.SetActive(false);
            }

            SkinnedMeshRenderer smr1 = root.gameObject.GetComponent<SkinnedMeshRenderer>();
            if (!smr1)
            {
                smr1 = root.gameObject.AddComponent<SkinnedMeshRenderer>();
            }
            smr1.sharedMesh = new Mesh();

            // mergeSubMeshes true yields one submesh for the single material; useMatrices false
            // keeps each mesh's vertices in its own space.
            smr1.sharedMesh.CombineMeshes(combins.ToArray(), true, false);
            smr1.bones = bones.ToArray();
            smr1.material = mMaterial;
            // Example: part widths of 512 and 256 sum to 768, and get2Pow gives 1024.
            Texture2D textureAtlas = new Texture2D(get2Pow(total_width), get2Pow(total_height));
            // PackTextures returns one rect per texture in input order, in 0 to 1 atlas
            // coordinates.
            var rects = textureAtlas.PackTextures(meshTextures.ToArray(), 0);
            Vector2[] atlasUVs = new Vector2[nums];
            Texture2D maskAtlas = new Texture2D(textureAtlas.width, textureAtlas.height);
            // The mask atlas is packed in the same order and its rects are not read; the UVs
            // computed from the main atlas are used for it too.
            maskAtlas.PackTextures(MaskTextures.ToArray(), 0);

            int uvindex = 0;
            for (int i = 0; i < uvs.Count; i++)
            {
                foreach (var uv in uvs[i])
                {
                    // Each UV is moved into its texture's rect. Example: a rect spanning 0.5 to 1
                    // in x maps uv.x 0.5 to 0.75.
                    atlasUVs[uvindex].x = Mathf.Lerp(rects[i].xMin, rects[i].xMax, uv.x);
                    atlasUVs[uvindex].y = Mathf.Lerp(rects[i].yMin, rects[i].yMax, uv.y);
                    uvindex++;
                }
            }
            smr1.material.mainTexture = textureAtlas;
            smr1.material.SetTexture("_MaskTex", maskAtlas);
            smr1.sharedMesh.uv = atlasUVs;

        }

        /// <summary>
        /// Uses every transform under root, root included, as bone candidates.
        /// </summary>
        public void Combine(Transform root)
        {
            Transform[] transforms = root.GetComponentsInChildren<Transform>();
            Combine(root, transforms, false);
        }

        /// <summary>
        /// Returns the smallest power of two strictly above into, capped at 1024 after ten
        /// doublings. Examples: 300 gives 512, 512 gives 1024, 0 gives 2 and 5000 gives 1024.
        /// </summary>
        public int get2Pow(int into)
        {
            int rs = 1;
            for (int i = 0; i < 10; i++)
            {
                rs *= 2;
                if (rs > into)
                {
                    break;
                }
            }
            return rs;
        }
    }
