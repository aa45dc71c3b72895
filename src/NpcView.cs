/*
 * Shows one Npc in the scene: it builds its body model under RotHandle and keeps a shadow-only
 * clone under ShadowHandle, and it keeps the two animators in step. Wisdom races get a body
 * assembled from clothes, trousers, hair and broken-part data; other races load a single prefab.
 * Weapons, props and effects hang from bones looked up by name in Bipmap. Per-animation
 * attachments live in BipBind and are cleared on each animation change; lasting ones live in
 * StaticBipBind. Game events only set flags or rebind weapons, and Update rebuilds the model,
 * applies visibility, facing and tint, and plays animations that PlayAnimation queued. Much of the
 * code asserts or waits on inited, which turns true only when a model-build callback finishes.
 */
using DG.Tweening;
using FoW;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ObnoVo;
using ObnoVo.Fight;



/// <summary>
/// ThingViewBase calls the OnInit, OnPickUp and OnUpdate overrides below; Unity calls the Update
/// method directly every frame.
/// </summary>
public class NpcView : ThingViewBase
{
    /// <summary>
    /// Parent of the shadow-only clone. Update copies RotHandle's rotation and scale onto it, and
    /// SetPostion places it at the same x and y with z set to 0.
    /// </summary>
    public Transform ShadowHandle;
    /// <summary>
    /// Parent of the visible model named "Mod". Update turns it toward targetdir, and UpdateBip
    /// also registers it in Bipmap under the key "RotHandle" so effects can be bound to it.
    /// </summary>
    public Transform RotHandle;
    /// <summary>
    /// Disabled in OnInit and enabled by the first OnUpdate, and then only for player things; its
    /// radius comes from the VisionRadius property.
    /// </summary>
    public FogOfWarUnit fogunit;
    public LineView LineView;
    public int ID;
    /// <summary>
    /// Yaw in degrees that Update turns RotHandle toward a little each frame; Face2Pos sets it.
    /// </summary>
    public float targetdir = 0;
    public Npc npc;

    /// <summary>
    /// The Wisdom path always fills the Animator pair (mainanir/shadowanir). The animal path fills
    /// the legacy Animation pair when the prefab has one and the Animator pair otherwise, so code
    /// checks which pair is non-null.
    /// </summary>
    private Animator mainanir;
    private Animator shadowanir;
    private Animation mainani;
    private Animation shadowani;
    public SkinnedMeshRenderer skinrender;
    private SkinnedMeshRenderer shaderrender;
    /// <summary>
    /// LastAni is the logical name last given to DoPlayAnimation and is replayed after a rebuild;
    /// RealAni is the same name before it is mapped to a concrete state, which is how SetSpeed and
    /// SetMoveSpeed detect running.
    /// </summary>
    private string LastAni;
    private string RealAni;

    /// <summary>
    /// Maps bone names to transforms of the current model. UpdateBip replaces it on each build, and
    /// GetBip reads it.
    /// </summary>
    private Dictionary<string, Transform> Bipmap = new Dictionary<string, Transform>();
    /// <summary>
    /// Attachments that belong to the current animation; ClearAniBinds recycles them all each time
    /// _PlayAnimation runs.
    /// </summary>
    private Dictionary<string, GameObject> BipBind = new Dictionary<string, GameObject>();
    /// <summary>
    /// Lasting attachments keyed by bone name, such as weapons, leg props and the flight object.
    /// Unbinding sets the entry to null instead of removing it, so loops over it skip null values.
    /// </summary>
    private Dictionary<string, GameObject> StaticBipBind = new Dictionary<string, GameObject>();
    public float Zoffset = 0;
    /// <summary>
    /// True until the first Wisdom build finishes; that build then calls OnUpdateNpcWeapon once to
    /// place the weapon.
    /// </summary>
    private bool bfrist = true;
    /// <summary>
    /// The layer last applied by SetLayer. When it is above 0, newly built models and attachments
    /// take it instead of layer 10.
    /// </summary>
    private int layerid = 0;
    private Transform Rhand;
    private Transform Spine;
    public Transform ShieldRoot;
    private ShieldHelper Shield;

    /// <summary>
    /// inited turns true only inside a build callback. flying records an EnterFly or LeaveFly
    /// request made before that point so the build callback can apply it.
    /// </summary>
    private bool inited = false;
    private bool flying = false;
    private Sequence eyetween;
    /// <summary>
    /// Cached visibility. The animator setters do nothing while it is false, and each rebuild
    /// reapplies it through SetVisable.
    /// </summary>
    private bool visable = true;
    public Camera ViewCamera;
    /// <summary>
    /// Nonzero only until the first OnUpdate, which uses it to run the fog setup once.
    /// </summary>
    private float fogwait = 1;

    public bool needUpdateMod;
    public AudioSource Audio;
    /// <summary>
    /// Display-only mode: the shadow clone stays inactive, no animation is replayed after a build,
    /// and Update stops right after any rebuild.
    /// </summary>
    public bool JustShow = false;
    /// <summary>
    /// Invoked at the end of every successful model-build callback, for both the Wisdom and the
    /// animal path.
    /// </summary>
    public System.Action OnRenderFinished;
    private GameObject taskflagobj;
    private GameObject GongEffect;
    /// <summary>
    /// One effect object per GodCount, created by UpdateGongEffect for the God2 stage and destroyed
    /// whenever the stage effect is rebuilt.
    /// </summary>
    private List<GameObject> GodBall = new List<GameObject>();

    private void Start()
    {
    }
    /// <summary>
    /// Returns the spine bone's world position once a Wisdom build has found it; before that, or on
    /// models without that bone, it returns Pos, which has z dropped.
    /// </summary>
    public Vector3 SpinePos
    {
        get
        {
            if (Spine != null) return Spine.position;
            else return Pos;
        }
    }
    /// <summary>
    /// Keeps only the DynamicBone components that move skinned geometry. It collects every bone
    /// index that any vertex weights above zero in any of its four slots, maps bone names to
    /// indexes, and destroys each DynamicBone whose m_Root name is unknown or whose index carries
    /// no weight. For example, if m_Root is named "X", "X" is bone 5, and no vertex weights bone 5,
    /// that component is destroyed.
    /// </summary>
    public void EnableDynamicBone()
    {
        List<int> bonelist = new List<int>();
        var ww = skinrender.sharedMesh.boneWeights;
        foreach (var c in ww)
        {
            if (c.weight0 > 0 && !bonelist.Contains(c.boneIndex0))
                bonelist.Add(c.boneIndex0);

            if (c.weight1 > 0 && !bonelist.Contains(c.boneIndex1))
                bonelist.Add(c.boneIndex1);

            if (c.weight2 > 0 && !bonelist.Contains(c.boneIndex2))
                bonelist.Add(c.boneIndex2);

            if (c.weight3 > 0 && !bonelist.Contains(c.boneIndex3))
                bonelist.Add(c.boneIndex3);
        }
        // If two bones share a name, the later index overwrites the earlier one.
        Dictionary<string, int> bonenames = new Dictionary<string, int>();
        for (int i = 0; i < skinrender.bones.Length; i++)
        {
            bonenames[skinrender.bones[i].name] = i;
        }


        // The search runs under RotHandle, so it covers every child there, not only the new
        // skinned mesh.
        DynamicBone[] dybones = RotHandle.GetComponentsInChildren<DynamicBone>();
        foreach (var c in dybones)
        {
            int index = -1;
            if (bonenames.TryGetValue(c.m_Root.name, out index))
            {
                if (bonelist.Contains(index))
                    continue;
            }
            GameObject.Destroy(c);
        }
    }
    /// <summary>
    /// A null or empty path stops playback and clears the clip. Any other path is loaded from
    /// Resources and played, with loop applied. The method does nothing when no AudioSource is
    /// assigned.
    /// </summary>
    public void PlayAudio(string path, bool loop = false)
    {
        if (Audio == null) return;

        if (string.IsNullOrEmpty(path))
        {
            Audio.Stop();
            Audio.clip = null;
            return;
        }
        // The "as" cast leaves the clip null if the asset at path is not an AudioClip.
        Audio.clip = Resources.Load(path) as AudioClip;
        Audio.loop = loop;
        Audio.Play();
    }
    /// <summary>
    /// Wires this view to its Thing. It sets needUpdateMod instead of building at once, so the
    /// model is built by the next Update. It registers five event handlers that OnPickUp removes
    /// again.
    /// </summary>
    protected override void OnInit(Thing t)
    {
        ID = t.ID;
        LineView.View = this;
        npc = t as Npc;
        fogunit.enabled = false;
        fogunit.OwnerID = t.ID;
        // Every NpcView renders into the same pooled texture owned by RenderPool.
        ViewCamera.targetTexture = RenderPool.Instance.NpcViewTex;

        needUpdateMod = true;
        TrunOnLight();

        EventMgr.Instance.RegisterEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyModifier);
        EventMgr.Instance.RegisterEvent(g_emEvent.UpdateNpcView, OnUpdateNpcView);
        EventMgr.Instance.RegisterEvent(g_emEvent.UpdateNpcWeapon, OnUpdateNpcWeapon);
        EventMgr.Instance.RegisterEvent(g_emEvent.FightBodyBeHit, OnFightBodyBeHit);
        EventMgr.Instance.RegisterEvent(g_emEvent.NpcPracticeChange, OnNpcPracticeChange);
        this.enabled = true;
    }
    float icontime = 0;
    /// <summary>
    /// Shows a talk icon, or the think icon when think is true, on Dummy001 for 5 seconds. Calls
    /// are throttled to one per 3 seconds of World.TolSecond: after an icon at 10.0, a call at 12.5
    /// is ignored and one at 13.0 shows.
    /// </summary>
    public void AddTalk(bool think = false)
    {
        if (World.Instance.TolSecond - icontime < 3)
            return;
        icontime = World.Instance.TolSecond;
        {
            GameObject link = EffectPool.Instance.GetEffect(!think ? 90018 : 90019, null, 5f, true);
            link.transform.SetParent(GetBip("Dummy001"));
            link.transform.localPosition = Vector3.zero;
            link.transform.localRotation = Quaternion.identity;
        }
    }
    /// <summary>
    /// Creates the shield effect lazily, and only while LingV is above 0. A ShieldID of 0 falls
    /// back to a default effect. Once created, the shield is reused and is not replaced if ShieldID
    /// changes later. Returns whether a shield exists.
    /// </summary>
    private bool CheckShield()
    {
        if (Shield == null)
        {
            if (npc.LingV > 0)
            {
                int sid = npc.PropertyMgr.Practice.ShieldID;
                if (sid == 0)
                    sid = 90011;
                if (sid > 0)
                {
                    GameObject link = EffectPool.Instance.GetEffect(sid, null, 0f, false);
                    Shield = link.AddMissingComponent<ShieldHelper>();
                    link.transform.SetParent(ShieldRoot);
                    link.transform.localPosition = Vector3.zero;
                    link.transform.localRotation = Quaternion.identity;
                }
            }
        }
        return Shield != null;
    }
    /// <summary>
    /// The shield reacts only if CheckShield can supply one, but the hit effect plays either way
    /// when effect is true, at pos or at Pos if no position is given.
    /// </summary>
    public void ShieldHit(Vector3? pos = null, bool effect = true)
    {
        if (CheckShield())
        {
            Shield.BeHit();
        }
        if (effect)
        {
            GameObject dd = EffectPool.Instance.GetEffect(10000, pos != null ? pos : Pos, 2f, false);
        }
    }
    public void OpenShield()
    {
        if (CheckShield())
        {
            Shield.Show();
        }
    }
    /// <summary>
    /// CloseShield calls Hide and HideShield calls SetShow(false); both do nothing when no shield
    /// was ever created.
    /// </summary>
    public void CloseShield()
    {
        if (Shield == null)
            return;
        Shield.Hide();
    }
    public void HideShield()
    {
        if (Shield == null)
            return;
        Shield.SetShow(false);
    }
    /// <summary>
    /// Only flags a rebuild; the next Update does the work. Events for other Things and for Npcs
    /// marked for self-destruction are ignored.
    /// </summary>
    void OnUpdateNpcView(Thing t, object[] objs)
    {
        if (t != npc || (t as Npc).SelfDestroyFlag)
            return;
        needUpdateMod = true;
    }
    /// <summary>
    /// Ignored before inited because the bones that weapons attach to do not exist yet. The weapon
    /// goes in the hand only while fighting and able to act; otherwise it goes to the back points.
    /// </summary>
    void OnUpdateNpcWeapon(Thing t, object[] objs)
    {
        if (t == null || npc == null || t != npc || !inited)
            return;
        if ((t as Npc).SelfDestroyFlag)
            return;

        if (npc.FightBody != null && npc.FightBody.IsFighting && npc.CanDoAction)
        {
            HandWeapon(true);
        }
        else
            HandWeapon(false);
    }
    /// <summary>
    /// Writes the same value to the main and shadow animators, which come from the same model and
    /// so share parameters. Calls while hidden or before an Animator model exists are dropped and
    /// are not replayed later.
    /// </summary>
    public void SetAniState(g_emNpcAniKind kind)
    {
        if (mainanir == null || !visable)
            return;
        mainanir.SetInteger("State", (int)kind);
        shadowanir.SetInteger("State", (int)kind);
    }
    /// <summary>
    /// Each animator is written only when it has a controller, so a model built without one does
    /// not cause a missing-parameter write.
    /// </summary>
    public void SetAniFloat(string key, float v)
    {
        if (mainanir == null || !visable)
            return;
        if (mainanir.runtimeAnimatorController != null)
            mainanir.SetFloat(key, v);
        if (shadowanir.runtimeAnimatorController != null)
            shadowanir.SetFloat(key, v);
    }
    public void SetAniBool(string key, bool v)
    {
        if (mainanir == null || !visable)
            return;
        mainanir.SetBool(key, v);
        if (shadowanir.runtimeAnimatorController != null)
            shadowanir.SetBool(key, v);
    }
    /// <summary>
    /// Ignored while the logical animation is Run, because SetMoveSpeed sets the playback speed in
    /// that state.
    /// </summary>
    public void SetSpeed(float v)
    {
        if (!visable) return;
        if (mainanir == null)
            return;
        if (RealAni == "Run")
            return;
        mainanir.speed = v;
        shadowanir.speed = v;
    }
    /// <summary>
    /// Applies only to races with a nonzero AutoAniSpeed. Legacy models get v as their "Run" clip
    /// speed. Animator models that are running get v in the Speed parameter and a playback speed of
    /// 2 minus npc.Scale, so Scale 1.2 gives 0.8 and Scale 0.5 gives 1.5; in any other state the
    /// speed goes back to 1.
    /// </summary>
    public void SetMoveSpeed(float v)
    {
        if (!visable) return;
        if (npc.Race.AutoAniSpeed == 0)
            return;
        if (mainani != null)
        {
            mainani["Run"].speed = v;
            shadowani["Run"].speed = v;
        }
        if (mainanir == null)
            return;
        if (RealAni == "Run")
        {
            SetAniFloat("Speed", v);
            mainanir.speed = 2 - npc.Scale;
            shadowanir.speed = 2 - npc.Scale;
        }
        else
        {
            mainanir.speed = 1;
            shadowanir.speed = 1f;
        }
    }

    /// <summary>
    /// Skin tones indexed by npc.BodyColor, so that value must stay within 0 to 4. The chosen tone
    /// is paired with white as the third colour set given to the body builder.
    /// </summary>
    private Color[] BodyColor = new Color[]
    {
           new Color(122f/255,71f/255,43f/255),//bodycolor 1
           new Color(112f/255,82f/255,54f/255),//bodycolor 2
           new Color(81f/255,44f/255,21f/255),//bodycolor 3
           new Color(75f/255,63f/255,39f/255),//bodycolor 4
           new Color(64f/255,59f/255,55f/255)//bodycolor 5
    };

    /// <summary>
    /// Collects the model index and colour ID of the worn clothes and trousers (0 when a slot is
    /// empty) and a list of mesh parts to leave out for broken bones, then builds the body
    /// asynchronously. The callback swaps the new model in for the old one, rebuilds the shadow
    /// clone, and restores bones, attachments, eyes, animation, visibility and effects.
    /// </summary>
    public void UpdateWisdomModeModel()
    {
        int firebodycolid = 0;
        int pantscolid = 0;
        int topclotklindex = 0;
        ItemThing equipitem = npc.Equip.GetEquip(g_emEquipType.Clothes);
        if (equipitem != null)
        {
            topclotklindex = ThingMgr.Instance.GetClothesModIndex(equipitem.def.Item.Equip.ModelID, npc.Sex);
            firebodycolid = equipitem.StuffDef.Item.BeMaterial.ClothesColorID;
        }

        int pantsindex = 0;
        equipitem = npc.Equip.GetEquip(g_emEquipType.Trousers);
        if (equipitem != null)
        {
            pantsindex = ThingMgr.Instance.GetClothesModIndex(equipitem.def.Item.Equip.ModelID, npc.Sex);
            pantscolid = equipitem.StuffDef.Item.BeMaterial.ClothesColorID;
        }

        g_emNpcSex sex = npc.Sex;

        // Each broken bone removes the mesh parts named after it. A broken tibia also removes that
        // leg's foot parts, and the callback later binds a prop to that calf.
        var banparts = new List<string>();
        if (npc.PropertyMgr.BodyData.PartIsBroken("LeftMetacarpal"))
            banparts.Add("Lhands");
        if (npc.PropertyMgr.BodyData.PartIsBroken("RightMetacarpal"))
            banparts.Add("Rhands");
        if (npc.PropertyMgr.BodyData.PartIsBroken("LeftRadiusAndUlna"))
            banparts.Add("Larms");
        if (npc.PropertyMgr.BodyData.PartIsBroken("RightRadiusAndUlna"))
            banparts.Add("Rarms");
        if (npc.PropertyMgr.BodyData.PartIsBroken("LeftTibia"))
        {
            banparts.Add("Lfoot1");
            banparts.Add("Lfoot2");
            banparts.Add("Llegs");
        }
        if (npc.PropertyMgr.BodyData.PartIsBroken("RightTibia"))
        {
            banparts.Add("Rfoot1");
            banparts.Add("Rfoot2");
            banparts.Add("Rlegs");
        }

        // Order matters: clothes, trousers, then body, matching the colour list BuildNpcBodyAsync
        // expects.
        var colorlist = new List<Color[]>()
                {
                    ThingMgr.Instance.GetClothesColor(firebodycolid, npc.Sex, topclotklindex),
                    ThingMgr.Instance.GetClothesColor(pantscolid, npc.Sex, pantsindex),
                     { new Color[]{ BodyColor[npc.BodyColor], Color.white } }
                };

        ResourceLoader.Inst.BuildNpcBodyAsync(npc.Race.Name, npc.BodyType, sex, topclotklindex, pantsindex, npc.HairID, npc.HuziID,
            (obj) =>
            {
                // If this view was destroyed while the body loaded, the new object is discarded so
                // it is not left unparented.
                if (RotHandle == null)
                {
                    GameObject.Destroy(obj);
                    return;
                }
                float t = 0;
                mainanir = obj.GetComponent<Animator>();
                // Copies the controller from the previous "Mod" onto the new animator before
                // destroying the old one, so parameters and states stay the same across rebuilds;
                // t is later passed to PlayAnimation.
                if (RotHandle.transform.childCount > 0)
                {
                    var ddd = RotHandle.transform.Find("Mod");
                    if (ddd != null)
                    {
                        mainanir.runtimeAnimatorController = ddd.GetComponent<Animator>().runtimeAnimatorController;
                        var st = mainanir.GetCurrentAnimatorStateInfo(0);
                        t = st.normalizedTime;
                        GameObject.Destroy(ddd.gameObject);
                    }
                }
                obj.name = "Mod";
                obj.transform.SetParent(RotHandle.transform);
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;
                obj.transform.localScale = Vector3.one;

                skinrender = obj.GetComponent<SkinnedMeshRenderer>();
                // The body gets layer 10 and casts no shadow; the clone below handles shadows. A
                // layer from SetLayer overrides 10.
                skinrender.gameObject.layer = 10;
                skinrender.receiveShadows = false;
                skinrender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                if (layerid > 0)
                    obj.layer = layerid;

                //shader
                if (ShadowHandle.transform.childCount > 0)
                {
                    var ddd = ShadowHandle.transform.Find("Shadow");
                    if (ddd != null)
                    {
                        GameObject.Destroy(ddd.gameObject);
                    }
                }
                // Cloning the finished body gives the shadow the same bones and animator states,
                // so both can be driven with the same calls. The clone only casts shadows, uses
                // the shared ShadowMat, and skins with one bone per vertex.
                GameObject shader = UnityEngine.Object.Instantiate(obj);
                if (JustShow)
                    shader.SetActive(false);
                shader.name = "Shadow";
                shader.transform.SetParent(ShadowHandle.transform);
                shader.transform.localPosition = Vector3.zero;
                shader.transform.localRotation = Quaternion.identity;
                shader.transform.localScale = Vector3.one;
                shadowanir = shader.GetComponent<Animator>();
                shaderrender = shadowanir.GetComponent<SkinnedMeshRenderer>();
                shaderrender.receiveShadows = false;
                shaderrender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                shaderrender.quality = SkinQuality.Bone1;
                shaderrender.sharedMaterial = RenderPool.Instance.ShadowMat;
                shaderrender.gameObject.layer = 8;

                // DynamicBone components are stripped from the clone, so only the visible model
                // keeps them.
                var ds = shader.GetComponentsInChildren<DynamicBone>();
                foreach (var db in ds)
                {
                    UnityEngine.Object.Destroy(db);
                }

                //root bind
                UpdateBip(obj);
                // An EnterFly made before init only set flying; it runs here after inited is set,
                // because EnterFly returns early while inited is false.
                if (!inited && flying)
                {
                    inited = true;
                    EnterFly();
                }
                inited = true;
                // The calf props are removed on every build and added again only for legs whose
                // parts were banned.
                StaticUnBind("Bip001 L Calf");
                StaticUnBind("Bip001 R Calf");
                // Moves existing attachments onto the same-named bones of the new model.
                RestBind();
                Rhand = GetBip("Bip001 R Hand");
                Spine = GetBip("Bip001 Spine");

                if (banparts.Contains("Llegs"))
                    StaticBindAsync("Mod/Prop/Other/mod_jiatui001", "Bip001 L Calf");
                if (banparts.Contains("Rlegs"))
                    StaticBindAsync("Mod/Prop/Other/mod_jiatui001", "Bip001 R Calf");

                if (bfrist)
                {
                    bfrist = false;
                    OnUpdateNpcWeapon(npc, null);
                }

                // The old blink tween animates a transform from the destroyed model, so it is
                // killed and a new one is started on the new eye bone.
                if (eyetween != null)
                    eyetween.Kill(false);
                eyetween = null;
                BeginEye();

                if (!JustShow)
                    PlayAnimation(LastAni, t);

                SetVisable(visable);
                if (JustShow)
                {
                    UpdateHair();

                }

                EnableDynamicBone();

                // UnloadCount is static, so Resources.UnloadUnusedAssets runs on every 20th body
                // build across all NpcViews, not per view.
                UnloadCount++;
                if (UnloadCount == 20)
                {
                    Resources.UnloadUnusedAssets();
                    UnloadCount = 0;
                }
                UpdateGongEffect();
                if(npc.IsGod )
                {
                    Change2YiTui();
                }
                if (OnRenderFinished != null)
                    OnRenderFinished();
            },
            colorlist, banparts, true);
    }
    /// <summary>
    /// Pauses the blink loop and holds the eye bone at one of two fixed local positions. Does
    /// nothing until BeginEye has made the tween; BeginEye starts blinking again.
    /// </summary>
    public void OpenEye()
    {
        var eyes = GetBip("point eyes");
        if (eyes != null && eyetween!=null)
        {
            eyetween.Pause();
            eyes.transform.localPosition = new Vector3(-0.1092795f, 0, 0);
        }
    }
    public void CloseEye()
    {
        var eyes = GetBip("point eyes");
        if (eyes != null && eyetween != null)
        {
            eyetween.Pause();
            eyes.transform.localPosition = new Vector3(-0.0519f, 0.0151f, 0);
        }
    }
    /// <summary>
    /// The first call creates an endless loop: wait 4 seconds, move the eye bone to the closed pose
    /// in 0.2 seconds, then move it back in 0.2 seconds. Later calls snap the eye to the open pose
    /// and restart the loop, including its delay.
    /// </summary>
    public void BeginEye()
    {
        if (eyetween == null)
        {
            var eyes = GetBip("point eyes");
            if (eyes != null)
            {
                eyetween = DOTween.Sequence();
                eyetween.Append(eyes.DOLocalMove(new Vector3(-0.0519f, 0.0151f, 0), 0.2f).SetDelay(4));
                eyetween.Append(eyes.DOLocalMove(new Vector3(-0.1092795f, 0, 0), 0.2f));
                eyetween.SetLoops(-1);
                eyetween.Play();
            }
        }
        else
        {
            var eyes = GetBip("point eyes");
            if (eyes != null)
            {
                eyes.transform.localPosition = new Vector3(-0.1092795f, 0, 0);
            }
            eyetween.Restart(true,-1);
        }
    }

    /// <summary>
    /// Wisdom races are assembled from parts; every other race type loads one prefab from
    /// npc.Race.Mod.
    /// </summary>
    private void UpdateModel()
    {
        if (npc.Race.RaceType == g_emNpcRaceType.Wisdom)
        {
            UpdateWisdomModeModel();
        }
        else
        {
            UpdateAnimalModeModel();
        }
    } 
    /// <summary>
    /// Places the equipped weapon, or the tool named toolname, either in the hands (v true) or on
    /// the back points (v false). Hand props are always removed first. If a drawn weapon is asked
    /// for while the LostHand flag is 2 or more, it returns at that point, so nothing is in hand
    /// and anything on the back points stays.
    /// </summary>
    public void HandWeapon(bool v = true, g_emEquipType type = g_emEquipType.Weapon, string toolname = null, bool unbindback = true)
    {
        StaticUnBind("Bip001 Prop1");
        StaticUnBind("Bip001 Prop2");
        if (v && npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) >= 2)
        {
            return;
        }
        ItemThing equiptiem = null;
        if (!string.IsNullOrEmpty(toolname))
        {
            equiptiem = npc.Equip.FindTool(toolname);
        }
        else
            equiptiem = npc.Equip.GetEquip(type);

        // With unbindback false, whatever already sits on the back points is kept while the weapon
        // is placed.
        if (unbindback)
        {
            StaticUnBind("point weapon1");
            StaticUnBind("point weapon2");
            StaticUnBind("point weapon3");
        }


        if (equiptiem != null && equiptiem.def.Item.Equip.WeaponKind != g_emWeaponKind.None)
        {
            if (v)
            {
                g_emWeaponKind wkind = equiptiem.def.Item.Equip.WeaponKind;
                // Swords and spears go to Prop1, bows to Prop2. GetBip swaps the two for
                // left-handed Npcs, because checklefthand is true here.
                if (wkind == g_emWeaponKind.Sword || wkind == g_emWeaponKind.Spear)
                {
                    StaticBindAsync(equiptiem.GetEquptMod(), "Bip001 Prop1", true, equiptiem.GetEquptColor());
                }
                else if (wkind == g_emWeaponKind.Bow)
                {
                    StaticBindAsync(equiptiem.GetEquptMod(), "Bip001 Prop2", true, equiptiem.GetEquptColor());
                }
                else if (wkind == g_emWeaponKind.Glove || wkind == g_emWeaponKind.Double)
                {
                    if (!npc.PropertyMgr.BodyData.PartIsBroken("LeftRadiusAndUlna"))
                        StaticBindAsync(equiptiem.GetEquptMod(), "Bip001 Prop2", false, equiptiem.GetEquptColor());
                    if (!npc.PropertyMgr.BodyData.PartIsBroken("RightRadiusAndUlna"))
                        StaticBindAsync(equiptiem.GetEquptMod(), "Bip001 Prop1", false, equiptiem.GetEquptColor());
                }
            }
            else
            {
                switch (equiptiem.def.Item.Equip.WeaponKind)
                {
                    case g_emWeaponKind.Spear:
                        StaticBindAsync(equiptiem.GetEquptMod(), "point weapon3", true, equiptiem.GetEquptColor());
                        break;
                    case g_emWeaponKind.Sword:
                        StaticBindAsync(equiptiem.GetEquptMod(), "point weapon1", true, equiptiem.GetEquptColor());
                        break;
                    case g_emWeaponKind.Bow:
                        StaticBindAsync(equiptiem.GetEquptMod(), "point weapon3", true, equiptiem.GetEquptColor());
                        break;
                    case g_emWeaponKind.Glove:
                    case g_emWeaponKind.Double:
                        StaticBindAsync(equiptiem.GetEquptMod(), "point weapon1", true, equiptiem.GetEquptColor());
                        StaticBindAsync(equiptiem.GetEquptMod(), "point weapon2", true, equiptiem.GetEquptColor());
                        break;
                    default: break;
                }
            }
        }
    }
    /// <summary>
    /// Toggles the body and shadow renderers and the active state of every lasting attachment.
    /// Per-animation attachments are left as they are. The value is stored so later builds apply
    /// it.
    /// </summary>
    public void SetVisable(bool b)
    {
        if (skinrender != null)
            skinrender.enabled = b;
        if (shaderrender != null)
            shaderrender.enabled = b;
        foreach (var c in StaticBipBind)
        {
            if (c.Value != null)
                c.Value.SetActive(b);
        }
        visable = b;
    }
    private static int UnloadCount = 0;
    /// <summary>
    /// Builds a non-Wisdom Npc from its race prefab. It skips Npcs that are no longer valid,
    /// replaces "Mod" and the first child of ShadowHandle, and fills Bipmap only for Animator
    /// models. Legacy Animation models keep whatever Bipmap already held, and bone-bound
    /// attachments are not restored here.
    /// </summary>
    private void UpdateAnimalModeModel()
    {
        if (!npc.IsValid)
            return;
        ResourceLoader.Inst.NewGameObjectAsync(npc.Race.Mod, (obj) =>
        {
            if (RotHandle == null)
            {
                GameObject.Destroy(obj);
                return;
            }
            mainani = obj.GetComponent<Animation>();
            if (mainani == null)
                mainanir = obj.GetComponent<Animator>();
            if (RotHandle.transform.childCount > 0)
            {
                var ddd = RotHandle.transform.Find("Mod");
                if (ddd != null)
                {
                    GameObject.Destroy(ddd.gameObject);
                }
            }
            obj.name = "Mod";
            obj.transform.SetParent(RotHandle.transform);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            obj.transform.localScale = Vector3.one;

            skinrender = obj.GetComponentInChildren<SkinnedMeshRenderer>();
            skinrender.receiveShadows = false;
            skinrender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            skinrender.gameObject.layer = 10;
            //shader
            if (ShadowHandle.transform.childCount > 0)
            {
                // Unlike the Wisdom path, the first child is destroyed whatever its name, so
                // ShadowHandle must hold nothing but the shadow clone.
                var ddd = ShadowHandle.transform.GetChild(0);
                if (ddd != null)
                {
                    GameObject.Destroy(ddd.gameObject);
                }
            }
            GameObject shader = UnityEngine.Object.Instantiate(obj);
            shader.transform.SetParent(ShadowHandle.transform);
            shader.transform.localPosition = Vector3.zero;
            shader.transform.localRotation = Quaternion.identity;
            shader.transform.localScale = Vector3.one;

            shadowani = shader.GetComponent<Animation>();
            if (shadowani == null)
                shadowanir = shader.GetComponent<Animator>();
            shaderrender = shader.GetComponentInChildren<SkinnedMeshRenderer>();
            shaderrender.receiveShadows = false;
            shaderrender.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
            shaderrender.quality = SkinQuality.Bone1;
            shaderrender.sharedMaterial = RenderPool.Instance.ShadowMat;
            shaderrender.gameObject.layer = 8;

            if (mainanir != null)
            {
                UpdateBip(obj);
            }
            inited = true;
            // Animal models replay LastAni from the start, since no normalized time is carried
            // over.
            PlayAnimation(LastAni);
            SetVisable(visable);
            if (OnRenderFinished != null)
                OnRenderFinished();
        }, string.Empty);
    }
    /// <summary>
    /// Loads path synchronously and attaches it at bipname's origin. Any object already recorded
    /// for that bone, in BipBind or in StaticBipBind depending on isstatic, is recycled first. The
    /// first renderer found is tinted with color, or white. Returns the new object, or null if
    /// loading failed.
    /// </summary>
    public GameObject BindMod(string path, string bipname, bool isstatic = false, bool checklefthand = true, Color? color = null)
    {
        GException.G_Assert(inited, null);
        var obj = ResourceLoader.Inst.NewGameObject(path, string.Empty);
        GException.G_Assert(obj != null, path);
        if (obj != null)
        {
            GameObject unbindobj = null;
            if (!isstatic)
            {
                if (BipBind.TryGetValue(bipname, out unbindobj))
                {
                    ResourceLoader.Inst.Recycle(unbindobj, 0f);
                    BipBind[bipname] = null;
                }
            }
            else if(StaticBipBind.TryGetValue(bipname, out unbindobj))
            {
                ResourceLoader.Inst.Recycle(unbindobj, 0f);
                StaticBipBind[bipname] = null;
            }

            // Only the root object's layer is set, so renderers on child objects keep the layer
            // they already had.
            obj.layer = 10;
            var bip = GetBip(bipname, checklefthand);
            GException.G_Assert(bip != null, bipname);
            obj.transform.SetParent(bip);
            obj.transform.localPosition = Vector3.zero;
            obj.transform.localRotation = Quaternion.identity;
            var r = obj.GetComponentInChildren<Renderer>();
            if(r!=null)
            {

                // Reading Renderer.material gives this object its own material copy, so the tint
                // does not spread to other users of the asset.
                if (color != null)
                    r.material.color = (Color)color;
                else
                    r.material.color = Color.white;
            }
            if (layerid > 0)
                obj.layer = layerid;

            if (!isstatic)
                BipBind[bipname] = obj;
            else
                StaticBipBind[bipname] = obj;
        }
        return obj;
    }
    /// <summary>
    /// The asynchronous form of BindMod. The old object on that bone is recycled only when the new
    /// one arrives, so with several requests for the same bone, the callback that finishes last
    /// decides what stays.
    /// </summary>
    public void BindModAsync(string path, string bipname, bool isstatic = false, bool checklefthand = true, Color? color = null)
    {
        GException.G_Assert(inited, null);

        ResourceLoader.Inst.NewGameObjectAsync(path, (obj) =>
        {
            GException.G_Assert(obj != null, path);
            if (obj != null)
            {
                GameObject unbindobj = null;
                if (!isstatic)
                {
                    if (BipBind.TryGetValue(bipname, out unbindobj))
                    {
                        ResourceLoader.Inst.Recycle(unbindobj, 0f);
                        BipBind[bipname] = null;
                    }
                }
                else if (StaticBipBind.TryGetValue(bipname, out unbindobj))
                {
                    ResourceLoader.Inst.Recycle(unbindobj, 0f);
                    StaticBipBind[bipname] = null;
                }
                obj.layer = 10;
                if (layerid > 0)
                    obj.layer = layerid;
                var bip = GetBip(bipname, checklefthand);
                if (!GException.G_LogProcessError(bip != null, bipname))
                {

                }
                obj.transform.SetParent(bip);
                obj.transform.localPosition = Vector3.zero;
                obj.transform.localRotation = Quaternion.identity;
                var r = obj.GetComponentInChildren<Renderer>();
                if(r!=null)
                {

                    if (color != null)
                        r.material.color = (Color)color;
                    else
                        r.material.color = Color.white;
                }

                if (!isstatic)
                    BipBind[bipname] = obj;
                else
                    StaticBipBind[bipname] = obj;
            }
        }, string.Empty);
    }
    /// <summary>
    /// For left-handed Npcs, with checklefthand set, the names of the right and left hand bones and
    /// of Prop1 and Prop2 are swapped before the lookup. For example, a left-handed Npc asking for
    /// "Bip001 Prop1" gets the Prop2 transform. Returns null for names not in Bipmap.
    /// </summary>
    public Transform GetBip(string name, bool checklefthand = true)
    {
        if (checklefthand && npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_LEFTHANDED))
        {
            if (name == "Bip001 R Hand")
                name = "Bip001 L Hand";
            else if (name == "Bip001 L Hand")
                name = "Bip001 R Hand";
            else if (name == "Bip001 Prop2")
                name = "Bip001 Prop1";
            else if (name == "Bip001 Prop1")
                name = "Bip001 Prop2";
        }
        Transform go = null;
        Bipmap.TryGetValue(name, out go);
        return go;
    }
    /// <summary>
    /// Indexes every transform whose name starts with "Bip" or "point", or equals "Dummy001".
    /// Dictionary.Add throws on a duplicate, so these names must be unique within a model.
    /// </summary>
    private void UpdateBip(GameObject obj)
    {
        Bipmap = new Dictionary<string, Transform>();
        var bips = obj.transform.GetComponentsInChildren<Transform>();
        foreach (var tf in bips)
        {
            if (tf.name.StartsWith("Bip") || tf.name.StartsWith("point") || tf.name == "Dummy001")
            {
                Bipmap.Add(tf.name, tf);
            }
        }
        // The "RotHandle" key lets effects bound by bone name attach to the model root.
        Bipmap.Add("RotHandle", RotHandle);
    }
    public void UpdateData()
    {
        fogunit.radius = npc.PropertyMgr.GetProperty("VisionRadius", false);
    }
    /// <summary>
    /// objs[0] is a bool and objs[1] a nullable position; events for other Things are ignored. When
    /// the bool is false, the shield reacts and the default hit effect plays. When it is true, a
    /// different effect plays at the position, or at Pos if none is given.
    /// </summary>
    private void OnFightBodyBeHit(Thing t, object[] objs)
    {
        if (t != npc)
            return;
        bool shield = (bool)objs[0];
        Vector3? pos = (Vector3?)objs[1];
        if (!shield)
        {
            ShieldHit(pos);
        }
        else
        {
            GameObject dd = EffectPool.Instance.GetEffect(10001, pos != null ? pos : Pos, 2f, false);
        }
    }
    /// <summary>
    /// The effects bind to bones, so changes that arrive before the first build are ignored.
    /// </summary>
    private void OnNpcPracticeChange(Thing t, object[] objs)
    {
        if (t != npc)
            return;
        if (!inited )
            return;
        UpdateGongEffect();
    }
    /// <summary>
    /// Changes the shader, flow texture and colours on sharedMaterial rather than on an instance,
    /// so the change reaches every renderer that uses that material. The flow colour follows the
    /// element of the Npc's Gong.
    /// </summary>
    public void Change2YiTui()
    {
        skinrender.sharedMaterial.shader = Shader.Find("DORROTIX/NpcYT");
        skinrender.sharedMaterial.SetTexture("_Flow", Resources.Load<Texture>("Effect/ytflow"));
        skinrender.sharedMaterial.SetColor("_Color", Color.white);
        skinrender.sharedMaterial.SetColor("_FlowColor", GameDefine.GetElementColor(npc.PropertyMgr.Practice.Gong.ElementKind));
    }
    /// <summary>
    /// Turns the light off and removes exactly the five handlers OnInit registered. The null check
    /// covers an EventMgr that no longer exists.
    /// </summary>
    protected override void OnPickUp()
    {
        TrunOffLight();
        if (EventMgr.Instance != null)
        {
            EventMgr.Instance.RemoveEvent(g_emEvent.NpcPropertyChange, OnNpcPropertyModifier);
            EventMgr.Instance.RemoveEvent(g_emEvent.UpdateNpcView, OnUpdateNpcView);
            EventMgr.Instance.RemoveEvent(g_emEvent.UpdateNpcWeapon, OnUpdateNpcWeapon);
            EventMgr.Instance.RemoveEvent(g_emEvent.FightBodyBeHit, OnFightBodyBeHit);
            EventMgr.Instance.RemoveEvent(g_emEvent.NpcPracticeChange, OnNpcPracticeChange);
        }
    }
   

    /// <summary>
    /// VisionRadius is the only property this view reacts to; it becomes the fog unit's radius.
    /// </summary>
    private void OnNpcPropertyModifier(Thing t, object[] objs)
    {
        if (t != npc)
            return;
        string pname = (string)objs[0];

        if (pname == "VisionRadius")
        {
            fogunit.radius = npc.PropertyMgr.GetProperty("VisionRadius", false);
        }
    }

    /// <summary>
    /// Moves every renderer under RotHandle to layer; the shadow clone is not moved. Repeat calls
    /// with the current layer return at once. The value is kept so later builds and binds use it.
    /// </summary>
    public void SetLayer(int layer)
    {
        if (layer == layerid)
            return;
        foreach (Renderer r in RotHandle.GetComponentsInChildren<Renderer>())
        {
            r.gameObject.layer = layer;
        }
        layerid = layer;
    }

    /// <summary>
    /// Only records whether something is carried in the CarryKind flag; DoPlayAnimation reads it
    /// when it maps Run.
    /// </summary>
    public void ChangeItemInHand(ThingDef def)
    {
        if (def == null)
        {
            npc.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, (int)g_emNpcCarryKind.None);
        }
        else
        {
            npc.SetSpecialFlag(g_emNpcSpecailFlag.CarryKind, (int)g_emNpcCarryKind.Thing);
        }
    }

    /// <summary>
    /// Derives depth from height: z becomes y minus the map size minus 0.1 plus the given z. For a
    /// map size of 100, (3, 7, 0) gives z = -93.1, so rows lower on screen get larger z. The shadow
    /// goes to the same x and y with z set to 0.
    /// </summary>
    public void SetPostion(Vector3 pos)
    {
        pos.z = pos.y - (npc.map.Size) - 0.1f + pos.z;
        if (transform != null)
            transform.position = pos;
        pos.z = 0;
        if (ShadowHandle != null && ShadowHandle.transform != null)
            ShadowHandle.transform.position = pos;
    }
    /// <summary>
    /// Returns the right hand bone position once known; otherwise returns RotHandle's position cast
    /// to Vector2, which drops z.
    /// </summary>
    public Vector3 HandPos
    {
        get {
            if (Rhand != null)
                return Rhand.position;
            return  (Vector2)RotHandle.position; }
    }
    /// <summary>
    /// Returns a 2D position with z dropped, from RotHandle, or from npc.Pos when RotHandle is
    /// gone.
    /// </summary>
    public Vector3 Pos
    {
        get { return RotHandle != null ? (Vector2)RotHandle.position : (Vector2)npc.Pos; }
    }
    public void SetCMDIcon(string name)
    {
        SetIcon(name);
    }
    public void RemoveCMDIcon()
    {
        RemoveIcon();
    }
    private GameObject flyobj;
    /// <summary>
    /// Before init this only records the request. After init it binds a randomly numbered normal
    /// flight prefab to the spine. If a weapon is equipped and a 95% roll passes, it uses the
    /// prefab for that weapon kind instead, with the weapon model inside it. Then it tweens the
    /// model larger and up, shrinks the shadow, and clears the fog unit's line-of-sight mask.
    /// </summary>
    public void EnterFly()
    {
        if (!inited)
        {
            flying = true;
            return;
        }
        var equip = npc.Equip.GetEquipReal(g_emEquipType.Weapon);
        string aniname = "Mod/FlyPoint/fly_Normal" + World.RandomRange(1, 12);
        bool showmod = false;
        if (equip != null && World.RandomRate(0.95f))
        {
            showmod = true;
            switch (equip.def.Item.Equip.WeaponKind)
            {
                case g_emWeaponKind.Bow: aniname = "Mod/FlyPoint/fly_Bow"; break;
                case g_emWeaponKind.Double: aniname = "Mod/FlyPoint/fly_Double"; break;
                case g_emWeaponKind.Glove: aniname = "Mod/FlyPoint/fly_Glove"; break;
                case g_emWeaponKind.Spear: aniname = "Mod/FlyPoint/fly_Spear"; break;
                case g_emWeaponKind.Sword: aniname = "Mod/FlyPoint/fly_Sword"; break;
                // Weapon kinds without their own prefab keep the random normal one and show no
                // weapon model.
                default: showmod = false; break;
            }

        }
        flyobj = StaticBind(aniname, "Bip001 Spine", true);
        if (showmod && equip != null && !string.IsNullOrEmpty(equip.GetEquptMod()))
        {
            var m = ResourceLoader.Inst.NewGameObject(equip.GetEquptMod(), "WH");
            m.transform.SetParent(flyobj.transform);
            m.transform.localRotation = Quaternion.identity;
            m.transform.localPosition = Vector3.zero;
            var bwr = m.GetComponentInChildren<Renderer>();
            if (bwr != null)
            {
                bwr.gameObject.layer = 10;
                // The weapon's texture is read before its material is swapped for FlyObjMat and
                // then set again, so the flight material shows that weapon's texture.
                var mt = bwr.sharedMaterial.mainTexture;
                bwr.material = RenderPool.Instance.FlyObjMat;
                bwr.material.mainTexture = mt;
            }

        }
        RotHandle.transform.DOScale(1.3f, 0.5f);
        RotHandle.transform.DOLocalJump(new Vector3(0, 5, 0), 2, 1, 0.5f);
        ShadowHandle.transform.DOScale(0.7f, 0.5f);
        fogunit.lineOfSightMask.value = 0;
    }
    /// <summary>
    /// Reverses EnterFly over 0.5 seconds. The line-of-sight mask is set to layer 28 only, and the
    /// flight object plays "Leave" and is destroyed half a second later. Before init it only clears
    /// the pending flag.
    /// </summary>
    public void LeaveFly()
    {
        if (!inited)
        {
            flying = false;
            return;
        }
        RotHandle.transform.DOScale(1f, 0.5f);
        RotHandle.transform.DOLocalMove(Vector3.zero, 0.5f);
        ShadowHandle.transform.DOScale(1f, 0.5f);
        fogunit.lineOfSightMask.value = 1 << 28;
        if (flyobj != null)
        {
            flyobj.GetComponentInChildren<Animator>().Play("Leave");
            GameObject.Destroy(flyobj, 0.5f);
            flyobj = null;
        }

    }
    /// <summary>
    /// Computes the yaw toward pos in the x-y plane. The angle from up is negated when the cross
    /// product's z is positive, which happens when the target lies to the left (negative x). A
    /// target straight right gives 90, straight left -90, and straight below 180. With im, both
    /// handles turn at once; otherwise Update turns RotHandle gradually.
    /// </summary>
    public void Face2Pos(Vector3 pos, bool im = false)
    {
        Vector3 cpos = npc.Pos;
        pos.z = cpos.z;
        Vector3 diff = pos - npc.Pos;
        diff.z = 0;
        float a = Vector3.Angle(Vector3.up, diff);
        if (Vector3.Cross(Vector3.up, diff).z > 0)
            a = -a;
        targetdir = a;
        if (im)
        {
            RotHandle.localEulerAngles = new Vector3(0, targetdir, 0);
            ShadowHandle.transform.localEulerAngles = RotHandle.localEulerAngles;
        }
    }
    public void Face2Pos(float ang)
    {
        targetdir = ang;
        RotHandle.localEulerAngles = new Vector3(0, ang, 0);
        ShadowHandle.transform.localEulerAngles = RotHandle.localEulerAngles;
    }
    private string nextAni;
    private float nextNt = 0;
    /// <summary>
    /// Only queues the request; Update calls DoPlayAnimation when the view is visible. Each call
    /// replaces the previous request, so only the latest one in a frame plays. Null or empty names
    /// are ignored and keep any pending request.
    /// </summary>
    public void PlayAnimation(string name, float nt = 0)
    {
        if (string.IsNullOrEmpty(name))
            return;
        nextAni = name;
        nextNt = nt;
    }
    /// <summary>
    /// Clears the queue and records LastAni. Legacy Animation models cross-fade the clip over 0.3
    /// seconds, with Down turned into Die and Idle used for missing clips. Animator models first
    /// set the Mirror, Lame and IsF parameters, then map the logical name to a concrete state from
    /// flight, fighting, carrying, hand loss and location before _PlayAnimation plays it.
    /// </summary>
    public void DoPlayAnimation(string name, float nt = 0)
    {
        if (npc == null)
            return;
        nextAni = null;
        LastAni = name;
        if (mainani != null)
        {

            RealAni = name;
            if (name == "Down") name = "Die";
            if (mainani.GetClip(name) != null)
            {
                mainani.CrossFade(name, 0.3f);
                if (shadowani != null)
                    shadowani.CrossFade(name, 0.3f);
            }
            else
            {
                mainani.CrossFade("Idle", 0.3f);
                if (shadowani != null)
                    shadowani.CrossFade("Idle", 0.3f);
            }
            return;
        }
        if (mainanir == null || string.IsNullOrEmpty(name))
            return;
        SetAniBool("Mirror", npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_LEFTHANDED));
        SetAniFloat("Lame", npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_LAME) ? 1 : 0);
        int isf = npc.GetLogicSex() == g_emNpcSex.Female ? 1 : 0;
        SetAniFloat("IsF", isf);
        RealAni = name;
        bool ShowUmb = false;
        // Run maps to FlyIdle when flying. While fighting it maps by weapon kind, or to SDrun with
        // no weapon, and a Glove keeps plain Run; puppets and zombies override all of these with
        // jswalk. Otherwise it maps by CarryKind. Every Run sets ShowUmb, which becomes the isrun
        // argument.
        if(name == "Run")
        {
            if (npc.IsFlying)
            {
                name = "FlyIdle";
            }
            else if (npc.FightBody != null && npc.FightBody.IsFighting   && npc.Equip!=null )
            {
                var equip = npc.Equip.GetWeapon();
                if (equip != null)
                {
                    var wkind = equip.def.Item.Equip.WeaponKind;
                    switch (wkind)
                    {

                        case g_emWeaponKind.Sword: name = "LJrun"; break;
                        case g_emWeaponKind.Spear: name = "SSrun"; break;
                        case g_emWeaponKind.Bow: name = "GGrun"; break;
                        case g_emWeaponKind.Double: name = "SDrun"; break;
                    };
                }
                else
                {
                    name = "SDrun";
                }

                if (npc.BodyPuppet || npc.IsZombie)
                    name = "jswalk";

                 

            }
            else
            {
                switch ((g_emNpcCarryKind)npc.CheckSpecialFlag(g_emNpcSpecailFlag.CarryKind))
                {
                    case g_emNpcCarryKind.Thing:
                        {
                            if (npc.ItemInHand != null)
                            {
                                // A heavy load (a Material item with 5 or more units, any item
                                // with 30 or more, or a CarryHold tag) uses banxiangzi1 unless the
                                // LostHand flag is set; anything else uses banxiangzi2. For
                                // example, 4 Material units give banxiangzi2 and 5 give
                                // banxiangzi1.
                                if ((npc.ItemInHand.def.Item.Kind == g_emItemKind.Material && npc.ItemInHand.Count >= 5)
                                    || (npc.ItemInHand.Count >= 30 || npc.ItemInHand.TagData.CheckTag("CarryHold") > 0))
                                {
                                    if(!npc.HasSpecialFlag( g_emNpcSpecailFlag.LostHand))
                                    {
                                        name = "banxiangzi1";
                                        break; 
                                    }
                                }
                            }
                            name = "banxiangzi2";

                        }
                        break;
                    case g_emNpcCarryKind.Npc: name = "bannpc"; break;
                    case g_emNpcCarryKind.Water: name = "TSwalk"; break;
                    case g_emNpcCarryKind.Explore: name = "carefulWalk"; break;
                    case g_emNpcCarryKind.BodyPuppet: name = "jswalk"; break;
                    default: break;
                }
                 
            }
            ShowUmb = true;
        }
        else if (name == "Idle")
        {
            // Flying maps Idle to FlyIdle. While fighting it maps by weapon kind, with kszdidle
            // for a missing or unlisted weapon.
            if (npc != null && npc.IsFlying)
            {
                name = "FlyIdle";
            }
            else if (npc != null && npc.FightBody != null && npc.FightBody.IsFighting  )
            {
                var equip = npc.Equip.GetWeapon();
                if (equip != null)
                {
                    var wkind = equip.def.Item.Equip.WeaponKind;
                    switch (wkind)
                    {

                        case g_emWeaponKind.Sword: name = "LJIdle"; break;
                        case g_emWeaponKind.Spear: name = "SSidle"; break;
                        case g_emWeaponKind.Bow: name = "GGidle"; break;
                        case g_emWeaponKind.Double: name = "SDidle"; break;
                        default: name = "kszdidle"; break;
                    };
                }
                else
                {
                    name = "kszdidle";
                }
            }
            else
            {
                switch (g_emNpcAniIdleKind.None)
                {
                    case g_emNpcAniIdleKind.Fight: name = "kszdidle"; break;
                    case g_emNpcAniIdleKind.RH_Fight: name = "LJIdle"; break;
                    case g_emNpcAniIdleKind.DB_Fight: name = "SSidle"; break;
                    case g_emNpcAniIdleKind.BOW_FIGHT: name = "GGidle"; break;
                    default: name = "ksxxIdle"; break;
                }
            }
        }
        else if (name == "Eat")
        {
            // Inside a building the sit variants are used and outside the stand variants. A
            // LostHand value of 1 picks the R variant, and 2 always picks sitNohandeat.
            int lhstate = npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand);
            if (npc.InBuilding != null)
            {
                switch (lhstate)
                {
                    case 1: name = "sitReat"; break;
                    case 2: name = "sitNohandeat"; break;
                    default:
                        name = "siteat"; break;
                }
            }
            else
            {
                switch (lhstate)
                {
                    case 1: name = "standReat"; break;
                    case 2: name = "sitNohandeat"; break;
                    default:
                        name = "standeat"; break;
                }
            }
        }
        else if (name == "Drink")
        {
            // A LostHand value of 2 or more takes priority over location for both Drink and
            // EatSmall.
            int lhstate = npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand);
            if (lhstate >= 2)
                name = "sitNohandeat";
            else if (npc.InBuilding != null)
                name = "sitDrink";
            else
                name = "standDrink";
        }
        else if (name == "EatSmall")
        {
            int lhstate = npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand);
            if (lhstate >= 2)
                name = "sitNohandeat";
            else if (npc.InBuilding != null)
                name = "eatsmallsit";
            else
                name = "eatsmallstand";
        }else if (name == "Die")
        {
            // Both Die and Down map to the same sleep002 state on Animator models.
            name = "sleep002";
        }
        else if (name == "Down")
        {
            name = "sleep002";
        }else if(name == "Bat")
        {
            // Bat maps to a hit state by weapon kind, with kszdbeiji for any other kind or no
            // weapon.
            var equip = npc.Equip.GetWeapon();
            if (equip != null)
            {
                var wkind = equip.def.Item.Equip.WeaponKind;
                switch (wkind)
                {

                    case g_emWeaponKind.Sword: name = "LJbeiji"; break;
                    case g_emWeaponKind.Spear: name = "SSbeiji"; break;
                    case g_emWeaponKind.Bow: name = "GGbeiji1"; break;
                    case g_emWeaponKind.Double: name = "SDbeiji1"; break;
                    default: name = "kszdbeiji"; break;
                };
            }
            else
            {
                name = "kszdbeiji";
            }
             
        }
        _PlayAnimation(name, ShowUmb, nt);
    }
    /// <summary>
    /// Moves each recorded attachment onto the same-named bone from the fresh Bipmap and zeroes its
    /// local transform. If the new model lacks that bone, GetBip returns null and the object ends
    /// up at the scene root.
    /// </summary>
    private void RestBind()
    {
        foreach (KeyValuePair<string, GameObject> pair in StaticBipBind)
        {
            Transform go = GetBip(pair.Key);
            if (pair.Value != null)
            {
                pair.Value.transform.SetParent(go);
                pair.Value.transform.localPosition = Vector3.zero;
                pair.Value.transform.localRotation = Quaternion.identity;
            }
        }
        foreach (KeyValuePair<string, GameObject> pair in BipBind)
        {
            Transform go = GetBip(pair.Key);
            if (pair.Value != null)
            {
                pair.Value.transform.SetParent(go);
                pair.Value.transform.localPosition = Vector3.zero;
                pair.Value.transform.localRotation = Quaternion.identity;
            }
        }
    }
    private float oldspeed = 0;
    private GameObject sanobj;
    private void _PlayAnimation(string name, bool isrun, float nt = 0)
    {
        if (npc == null)
            return;

        var anid = NpcMgr.Instance.AniData.GetAnimationData(name);
        bool tagsan = false;
        if (anid != null)
        {
            if (!string.IsNullOrEmpty(anid.sound))
            {
                PlayAudio(anid.sound, anid.loop);
            }else
            {
                PlayAudio(null, false);
            }
            name = anid.ani;
            // Females use the "@F" variant unless they have FLAG_OPPOSITESEXANI_F; males use it
            // only with FLAG_OPPOSITESEXANI_M. So a female without the flag playing a hasf
            // animation "X" plays "X@F".
            bool oppositesex = false;
            if (npc.Sex == g_emNpcSex.Female)
            {
                oppositesex = !npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_F);
            }
            else
            {
                oppositesex = npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M);
            }
            if (anid.hasf)
            {
                if (oppositesex)
                {
                    name += "@F";
                }
            }

            // Puppets always hold their eyes open, animations marked eye hold them closed, and
            // every other animation restarts blinking.
            if (npc.BodyPuppet)
                OpenEye();
            else if (anid.eye)
                CloseEye();
            else
                BeginEye();

            tagsan = anid.san;
        }
        // States still named Run or Idle after mapping always allow the umbrella prop, even
        // without AniData.
        if (name == "Run" || name == "Idle")
            tagsan = true;

        BindAniMod(anid);
        // Speed is reset to 1 so a speed left by SetMoveSpeed or PauseAni does not carry into the
        // new state.
        mainanir.speed = 1;
        shadowanir.speed = 1;
        // A positive nt jumps straight to that normalized time, as when a rebuild resumes;
        // otherwise the state cross-fades over 0.1.
        if (nt > 0)
        {
            mainanir.Play(name, 0, nt);
            shadowanir.Play(name, 0, nt);
        }
        else
        {
            mainanir.CrossFade(name, .1f);
            shadowanir.CrossFade(name, .1f);
        }
        if (name.StartsWith("FlyEnter"))
        {
            if (nt > 0)
            {
                mainanir.Play(name, 0, nt);
                shadowanir.Play(name, 0, nt);
            }
            else
            {
                mainanir.CrossFade(name, .1f, 1);
                shadowanir.CrossFade(name, .1f, 1);
            }
        }
        else if (isrun && !npc.IsFlying)
        {
            mainanir.Play("Run", 1, nt);
            shadowanir.Play("Run", 1, nt);
        }
        else
        {
            mainanir.Play("Idle", 1, nt);
            shadowanir.Play("Idle", 1, nt);
        }

        // Layer 1 is fully weighted while running or flying and switched off otherwise, so its Run
        // or Idle layer only shows in those cases.
        if (isrun || npc.IsFlying)
        {
            mainanir.SetLayerWeight(1, 1);
            shadowanir.SetLayerWeight(1, 1);
        }
        else
        {
            mainanir.SetLayerWeight(1, 0);
            shadowanir.SetLayerWeight(1, 0);
        }

        // The umbrella prop appears only when the animation allows it, the Npc is not in a room,
        // has the umbrella flag and has no hand loss. On top of that, either the weather is not
        // Clear with a weight above 0.2, or the Npc is female or has FLAG_OPPOSITESEXANI_M and the
        // light is above 120. It is created once while these hold, and layer 2 is weighted in.
        if (tagsan && npc.AtRoom == null && npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_HAVEUMBRELLA) && npc.CheckSpecialFlag(g_emNpcSpecailFlag.LostHand) == 0)
        {
            if (npc.world.Weather.CurWeather != g_emWeatherKind.Clear && npc.world.Weather.CurWeatherWeight > 0.2f
                ||
                ((npc.Sex == g_emNpcSex.Female || npc.HasSpecialFlag(g_emNpcSpecailFlag.FLAG_OPPOSITESEXANI_M)) && npc.world.Weather.GetLight() > 120)
                )
            {
                if (sanobj == null)
                {
                    ItemThing umb = npc.Equip.FindTool("Item_Umbrella");
                    // The prop's colour comes from the Item_Umbrella tool, so that tool must be
                    // equipped whenever the umbrella flag is set.
                    sanobj = StaticBind("Mod/Prop/Other/mod_san", "Bip001 Prop2", true, umb.GetEquptColor());
                    mainanir.SetLayerWeight(2, 1);
                    shadowanir.SetLayerWeight(2, 1);
                }
                return;
            }
        }
        // In every other case the prop is unbound from Prop2 and layer 2 is weighted out.
        if (sanobj != null)
        {
            StaticUnBind("Bip001 Prop2");
            sanobj = null;
            mainanir.SetLayerWeight(2, 0);
            shadowanir.SetLayerWeight(2, 0);
        }

    }
    /// <summary>
    /// Picking up parents the other Npc's view to this Npc's right hand at a fixed offset and puts
    /// it into sleep002. Putting down detaches it and snaps the Npc to the grid key of wherever the
    /// view now sits.
    /// </summary>
    public void OnPickUpNpc(Npc him, bool putdown = false)
    {
        if (him == null || him.view == null || him.view.transform == null)
            return;
        if (!putdown)
        {
            him.view.transform.SetParent(GetBip("Bip001 R Hand"));
            him.view.transform.localPosition = new Vector3(-0.187f, 0.357f, 0.078f);
            him.view.transform.localEulerAngles = new Vector3(-51.128f, -43.567f, -23.494f);

            him.PlayAnimation("sleep002", true);
        }
        else
        {
            him.view.transform.SetParent(null);
            him.view.transform.localEulerAngles = Vector3.zero;

            him.SetPostion(GridMgr.Inst.Postion2Key(him.view.transform.position, false), true, true);
        }

    }
    /// <summary>
    /// Expects a built model, since the binds look up bones. It first removes the previous
    /// animation's attachments, then requests each bind listed in the AniData.
    /// </summary>
    private void BindAniMod(AniData data)
    {
        GException.G_Assert(Bipmap.Count > 0, null);
        ClearAniBinds();
        if (data != null && data.bind.Count > 0)
        {
            foreach (var d in data.bind)
            {
                BindModAsync(d.path, d.bone, false);
            }
        }
    }
    /// <summary>
    /// Recycles every per-animation attachment and empties the dictionary, so the next animation
    /// starts with none.
    /// </summary>
    private void ClearAniBinds()
    {
        foreach (KeyValuePair<string, GameObject> pair in BipBind)
        {
            ResourceLoader.Inst.Recycle(pair.Value, 0f);
        }
        BipBind.Clear();
    }
    /// <summary>
    /// Before init it starts a coroutine that checks each frame until inited is true, so binds
    /// requested during a build still land on the new bones. After init it binds asynchronously at
    /// once.
    /// </summary>
    public void StaticBindAsync(string path, string bip, bool checklefthand = true, Color? color = null)
    {
        if (!inited)
            StartCoroutine(_StaticBindAsync(path, bip, checklefthand, color));
        else
            BindModAsync(path, bip, true, checklefthand, color);
    }
    private IEnumerator _StaticBindAsync(string path, string bip, bool checklefthand = true, Color? color = null)
    {
        yield return new WaitUntil(() => { return inited; });
        BindModAsync(path, bip, true, checklefthand, color);
    }
    /// <summary>
    /// Synchronous; asserts inited and returns the new object so callers such as EnterFly can use
    /// it right away.
    /// </summary>
    public GameObject StaticBind(string path, string bip, bool checklefthand = true, Color? color = null)
    {
        GException.G_Assert(inited, null);
        return BindMod(path, bip, true, checklefthand, color);
    }
    /// <summary>
    /// Recycles the object on that bone and keeps the key with a null value; a bone with no entry
    /// is left alone.
    /// </summary>
    public void StaticUnBind(string bip)
    {
        GameObject unbindobj = null;
        if (StaticBipBind.TryGetValue(bip, out unbindobj))
        {
            ResourceLoader.Inst.Recycle(unbindobj, 0f);
            StaticBipBind[bip] = null;
        }
    }
    /// <summary>
    /// Saves the current playback speed and sets both models to 0, and pauses the audio. Animator
    /// models take precedence; legacy models use the speed of their default clip's state.
    /// </summary>
    public void PauseAni()
    {
        if (Audio != null)
        {
            Audio.Pause();
        }
        if (mainanir != null)
        {
            oldspeed = mainanir.speed;
            mainanir.speed = 0; shadowanir.speed = 0;
            return;
        }
        if (mainani != null)
        {
            oldspeed = mainani[mainani.clip.name].speed;
            mainani[mainani.clip.name].speed = 0;
            shadowani[shadowani.clip.name].speed = 0;
        }
    }
    /// <summary>
    /// Restores the speed saved by PauseAni and resumes the audio. The speed is skipped when the
    /// saved value is 0.
    /// </summary>
    public void ContinueAni()
    {
        if (Audio != null)
        {
            Audio.UnPause();
        }
        if (mainanir != null&& oldspeed != 0)
        {
            mainanir.speed = oldspeed; shadowanir.speed = oldspeed;
            return;
        }
        if (mainani != null && oldspeed != 0)
        {
            shadowani[shadowani.clip.name].speed = oldspeed;
            mainani[mainani.clip.name].speed = oldspeed;
        }
    }
    /// <summary>
    /// The first call enables fog of war only for player things. Every call sets audio pitch to
    /// Time.timeScale so sounds keep pace with game speed.
    /// </summary>
    protected override void OnUpdate(float dt)
    {
        if (fogwait > 0)
        {
            if (npc.IsPlayerThing)
                fogunit.enabled = true;
            fogwait = 0;
        }

        if(Audio!=null)
        {
            Audio.pitch = Time.timeScale;
        }
    }
    private int lastteachflag;
    /// <summary>
    /// Runs in this order: rebuild if flagged; stop here in JustShow mode; update the teach marker;
    /// decide visibility for non-player Npcs; scale and play any queued animation; turn toward
    /// targetdir; draw the path line; tint; follow the spine with the shield; update hair colour.
    /// </summary>
    void Update()
    {
        if (needUpdateMod)
        {
            UpdateModel();
            needUpdateMod = false;
        }
        if (JustShow)
            return;
        int teachflag = npc.CheckSpecialFlag(g_emNpcSpecailFlag.TeachFlag);
        // The marker is changed only when the flag value changes after init, because it is
        // attached to Dummy001.
        if (teachflag!=lastteachflag && inited)
        {
            lastteachflag = teachflag;
            if(teachflag>0)
            {
                if(taskflagobj == null)
                {
                    taskflagobj = EffectPool.Instance.GetEffect(90033, null, 0f, true);
                    taskflagobj.transform.SetParent(GetBip("Dummy001"));
                    taskflagobj.transform.localPosition = Vector3.zero;
                    taskflagobj.transform.localRotation = Quaternion.identity;
                }
            }else
            {
                if(taskflagobj!=null)
                {
                    ResourceLoader.Inst.Recycle(taskflagobj, 0f);
                    taskflagobj = null;
                }
            }
        }
        bool show, show2;
        // A non-player Npc is shown only if its map cell is lit. Enemy Wisdom Npcs, fighting Npcs
        // and those unable to act are always shown, on layer 27 when in the dark or flying and on
        // layer 10 otherwise.
        if (!npc.IsPlayerThing )
        {
            show = visable;
            show2 = npc.map.IsInLight(npc.Key);
            if ((npc.Race.RaceType == g_emNpcRaceType.Wisdom && npc.Camp == g_emFightCamp.Enemy)|| npc.FightBody.IsFighting  || !npc.CanDoAction )
            {
                if (npc.InDark || npc.IsFlying)
                    SetLayer(27);
                else
                    SetLayer(10);
                show2 = true;
            }
            else
            {
                SetLayer(10);
            }
            if (show2 != show)
            {
                SetVisable(show2);

                // When an Npc becomes visible, the pending request is passed through PlayAnimation
                // again, so it plays below in this same frame.
                if (show2)
                {
                    PlayAnimation(nextAni);
                }
            }
            // Hidden non-player Npcs skip scaling, rotation, tint and hair updates until they are
            // shown again.
            if (!show2) return;
        }

        RotHandle.localScale = Vector3.one * npc.AgeScale;
        ShadowHandle.localScale = RotHandle.localScale;
        if (nextAni != null && visable)
            DoPlayAnimation(nextAni, nextNt);
        // The turn step scales with how far there is to go, from 10 to 30 degrees per frame. A
        // target 90 degrees away gives am = 0.5 and a 20 degree step; one 180 degrees away gives
        // 30.
        float am = Mathf.Abs(Mathf.DeltaAngle(RotHandle.localEulerAngles.y, targetdir)) / 180;
        RotHandle.localEulerAngles =
            new Vector3(0, Mathf.MoveTowardsAngle(RotHandle.localEulerAngles.y, targetdir, Mathf.Lerp(10, 30, am)), 0);
        ShadowHandle.transform.localEulerAngles = RotHandle.localEulerAngles;
        fogunit.transform.localPosition = RotHandle.localPosition;


        // The path line is drawn only for a selected Npc whose current toil is a ToilGoto; any
        // other case passes 0 to SetLine.
        if (npc != null & npc.IsSelected)
        { 
            if (npc.JobEngine != null &&
                npc.JobEngine.CurJob != null && npc.JobEngine.CurJob.GetCurToil() != null && npc.JobEngine.CurJob.GetCurToil() is ToilGoto)
            {
                ToilGoto tg = npc.JobEngine.CurJob.GetCurToil() as ToilGoto;
                LineView.SetLine(tg.GetCurPath(), 0, null);
            }
            else
                LineView.SetLine(0);
        }
        else
            LineView.SetLine(0);

        // Puppets are tinted with their material colour, everyone else white. The colour is
        // multiplied by gray while in a room and not flying. Writing .material gives this renderer
        // its own copy.
        if (skinrender != null)
        {
            Color vc = Color.white;
            if (npc.IsPuppet && npc.StuffDef != null && npc.StuffDef.Item.BeMaterial != null)
            {
                vc = npc.StuffDef.Item.BeMaterial.ColorWhenBeMain;
            }

            skinrender.material.color = (npc.AtRoom == null || npc.IsFlying) ? vc : vc * Color.gray;
        }
        if (Spine != null)
        {
            ShieldRoot.transform.position = Spine.position;
        }

        UpdateHair();
    }
    private int lastgonglevel = 0;
    /// <summary>
    /// Puppets are skipped, and so are zombies unless yt is set. The effect is rebuilt only when
    /// the stage level changes, except God2, which is rebuilt on every call so the ball count
    /// follows GodCount. Corpses get old effects cleared but no new ones unless yt is set.
    /// </summary>
    public void UpdateGongEffect(bool yt= false)
    {
        if (npc == null)
            return;
        if (npc.IsPuppet ||(npc.IsZombie && ! yt))
            return;
        g_emGongStageLevel gstate = npc.PropertyMgr.Practice.GongStateLevel;
        if ((int)gstate == lastgonglevel && gstate != g_emGongStageLevel.God2)
            return;
        lastgonglevel = (int)gstate;
        if (GongEffect != null)
        {
            ResourceLoader.Inst.Recycle(GongEffect, 0f);
            GongEffect = null;
        }
        foreach (var c in GodBall)
        {
            GameObject.Destroy(c);
        }
        GodBall.Clear();
        if (npc.IsCorpse && !yt)
            return;
        // Each stage binds one effect, to the spine or to RotHandle, with God using a different
        // effect by logical sex. God2 also binds one ball per GodCount to the spine.
        switch (gstate)
        {
            case g_emGongStageLevel.Dan1:
                GongEffect = EffectPool.Instance.BindEffect(90025, this, "Bip001 Spine", 0f, false);
                break;
            case g_emGongStageLevel.Dan2:
                GongEffect = EffectPool.Instance.BindEffect(90026, this, "Bip001 Spine", 0f, false);
                break;
            case g_emGongStageLevel.God:
                if ((npc.GetLogicSex() == g_emNpcSex.Female))
                    GongEffect = EffectPool.Instance.BindEffect(90032, this, "RotHandle", 0f, false);
                else
                    GongEffect = EffectPool.Instance.BindEffect(90031, this, "RotHandle", 0f, false);

                break;
            case g_emGongStageLevel.God2:
                GongEffect = EffectPool.Instance.BindEffect(90030, this, "RotHandle", 0f, false);
                for (int i = 0; i < npc.PropertyMgr.Practice.GodCount; i++)
                {
                    GameObject eff = EffectPool.Instance.BindEffect(90027, this, "Bip001 Spine", 0f, false);
                     GodBall.Add(eff);
                }
                break;
        }
    }
    /// <summary>
    /// Removes the stage effect and every ball without touching lastgonglevel.
    /// </summary>
    public  void OnChangeToCorpse()
    {
        if (GongEffect != null)
        {
            ResourceLoader.Inst.Recycle(GongEffect, 0f);
            GongEffect = null;
        }
        foreach (var c in GodBall)
        {
            GameObject.Destroy(c);
        }
        GodBall.Clear();
    }
    bool updatehair = false;
    /// <summary>
    /// Greys hair with age. The update runs every frame while MainManager is running, once when it
    /// is not, and always in JustShow mode. userage is (age - 0.6 maxAge) / (0.3 maxAge), and
    /// Color.Lerp clamps it to 0..1. With MaxAge 100, age 60 gives black, age 75 gives RGB 0.25,
    /// and age 90 or more gives RGB 0.5.
    /// </summary>
    private void UpdateHair()
    {
        if (skinrender != null)
        {
            if ((MainManager.Instance != null && (MainManager.Instance.Runing || !updatehair))
                || JustShow)
            {
                updatehair = true;
                float maxage = npc.MaxAge;
                float userage = (npc.Age - maxage * 0.6f) / (maxage * 0.3f);
                skinrender.sharedMaterial.SetColor("_ColorHair", Color.Lerp(Color.black, Color.white * 0.5f, userage));
            }
        }
    }
}
