/*
 * Keeps a set of LineRenderer lines, one per integer index, each cloned from a template on first
 * use. Callers either draw a line once through a SetLine overload, or register a target with
 * LinkTarget and optionally a start with SetLineBegin. Update then redraws every registered index
 * each frame from the target's position, starting at View when it is set, else at the registered
 * start. SetLine(int) empties the line and forgets its target and start. The links and lineBegin
 * dictionaries use the same index keys as lines.
 */
using System.Collections.Generic;
using UnityEngine;
using ObnoVo;

public class LineView : MonoBehaviour
{
    public NpcView View;
    /// <summary>
    /// Per-index target. A non-zero Pos means a fixed point, while a Pos of zero means follow the
    /// thing with ThingID, so a target placed exactly at the origin is treated as a thing target.
    /// </summary>
    private Dictionary<int, LinkData> links = new Dictionary<int, LinkData>();
    /// <summary>
    /// Per-index optional start, read only when View is null. A ThingID above zero takes priority
    /// over Pos.
    /// </summary>
    private Dictionary<int, LinkData> lineBegin = new Dictionary<int, LinkData>();
    public Dictionary<int, LineRenderer> lines = new Dictionary<int, LineRenderer>();
    public GameObject TempLine;

    void Start()
    {
    }

    class LinkData
    {
        bool changed;
        public Vector3 Pos;
        public int ThingID;
    }

    void Update()
    {
        // Start priority for each target is View.Pos, then the registered start's thing, then its
        // Pos. With no start, the line holds just the target point.
        foreach (var kv in links)
        {
            List<Vector3> poss;
            if (kv.Value.Pos != Vector3.zero)
            {
                if (View != null)
                {
                    poss = new List<Vector3>();
                    poss.Add(kv.Value.Pos);
                    SetLine(poss, kv.Key, View.Pos);
                }
                else
                {
                    LinkData v;
                    if (lineBegin.TryGetValue(kv.Key, out v))
                    {
                        if (v.ThingID > 0)
                        {
                            Thing t = ThingMgr.Instance.FindThingByID(v.ThingID);
                            // When the start thing is not found nothing is redrawn, so the line
                            // keeps whatever positions it had last frame.
                            if (t != null)
                            {
                                poss = new List<Vector3>();
                                poss.Add(kv.Value.Pos);
                                SetLine(poss, kv.Key, t.Pos);
                            }
                        }
                        else
                        {
                            poss = new List<Vector3>();
                            poss.Add(kv.Value.Pos);
                            SetLine(poss, kv.Key, v.Pos);
                        }
                    }
                    else
                    {
                        poss = new List<Vector3>();
                        poss.Add(kv.Value.Pos);
                        SetLine(poss, kv.Key);
                    }
                }
            }
            else
            {
                // A target thing that is not found also leaves the line unchanged.
                Thing t = ThingMgr.Instance.FindThingByID(kv.Value.ThingID);
                if (t != null)
                {
                    if (View != null)
                    {
                        poss = new List<Vector3>();
                        poss.Add(t.ViewPos);
                        SetLine(poss, kv.Key, View.Pos);
                    }
                    else
                    {
                        LinkData v;
                        if (lineBegin.TryGetValue(kv.Key, out v))
                        {
                            if (v.ThingID > 0)
                            {
                                Thing fromt = ThingMgr.Instance.FindThingByID(v.ThingID);
                                if (fromt != null)
                                {
                                    poss = new List<Vector3>();
                                    poss.Add(t.ViewPos);
                                    SetLine(poss, kv.Key, fromt.Pos);
                                }
                            }
                            else
                            {
                                poss = new List<Vector3>();
                                poss.Add(t.ViewPos);
                                SetLine(poss, kv.Key, v.Pos);
                            }
                        }
                        else
                        {
                            poss = new List<Vector3>();
                            poss.Add(t.ViewPos);
                            SetLine(poss, kv.Key);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces any earlier start for the index. With neither t nor pos, the entry has ThingID 0
    /// and Pos zero, so Update starts the line at the origin when View is null.
    /// </summary>
    public void SetLineBegin(int id, Thing t = null, Vector3? pos = null)
    {
        if (!lineBegin.ContainsKey(id))
        {
            lineBegin.Add(id, new LinkData()
            {
                ThingID = t == null ? 0 : t.ID,
                Pos = pos == null ? Vector3.zero : pos.Value
            });
        }
        else
        {
            lineBegin[id].ThingID = t == null ? 0 : t.ID;
            lineBegin[id].Pos = pos == null ? Vector3.zero : pos.Value;
        }
    }

    public void ClearLineBegin(int id)
    {
        lineBegin.Remove(id);
    }

    /// <summary>
    /// Creates lines lazily: the template is cloned, parented beside it and activated. SetColor or
    /// SetWidth on a new index therefore also creates that line.
    /// </summary>
    LineRenderer GetLine(int index)
    {
        LineRenderer line = null;
        if (!lines.TryGetValue(index, out line))
        {
            GameObject go = Object.Instantiate(TempLine);
            line = go.GetComponent<LineRenderer>();
            line.transform.SetParent(TempLine.transform.parent);
            lines[index] = line;
            line.gameObject.SetActive(true);
        }
        return line;
    }

    public void SetColor(Color color, int index = 0)
    {
        LineRenderer line = GetLine(index);
        line.startColor = color;
        line.endColor = color;
    }

    public void SetWidth(float sw, float ew, int index = 0)
    {
        LineRenderer line = GetLine(index);
        line.startWidth = sw;
        line.endWidth = ew;
    }

    /// <summary>
    /// Resets the line to zero points and drops its target and start, which stops Update from
    /// redrawing it.
    /// </summary>
    public void SetLine(int index = 0)
    {
        LineRenderer line = GetLine(index);
        if (line == null)
        {
            return;
        }
        line.positionCount = 0;
        links.Remove(index);
        lineBegin.Remove(index);
    }

    public void LinkTarget(Vector3 pos, int index = 0)
    {
        LinkData value;
        if (!links.TryGetValue(index, out value))
        {
            value = new LinkData();
            links[index] = value;
        }
        value.Pos = pos;
        value.ThingID = 0;
    }

    /// <summary>
    /// Pos is set to zero so Update follows the thing. t must not be null, since its ID is read.
    /// </summary>
    public void LinkTarget(Thing t, int index = 0)
    {
        LinkData value;
        if (!links.TryGetValue(index, out value))
        {
            value = new LinkData();
            links[index] = value;
        }
        value.Pos = Vector3.zero;
        value.ThingID = t.ID;
    }

    /// <summary>
    /// Points are flattened onto the start's z, or z 0 without a start. For example, start (1,2,5)
    /// and points [(3,4,9)] give (1,2,5),(3,4,5). With View set and no explicit start, the start is
    /// View.Pos at z 0.
    /// </summary>
    public void SetLine(List<Vector3> poss, int index = 0, Vector3? beginpos = null)
    {
        LineRenderer line = GetLine(index);
        if (poss == null)
        {
            line.positionCount = 0;
        }
        else
        {
            float z = 0;
            int offset = 0;
            // The start takes slot 0, so the count grows by one and every point shifts by offset.
            if (beginpos != null || View != null)
            {
                offset = 1;
                line.positionCount = poss.Count + 1;

                Vector3 begin = Vector3.zero;
                if (beginpos != null)
                {
                    begin = beginpos.Value;
                }
                else if (View != null)
                {
                    begin = View.Pos;
                    begin.z = 0;
                }

                line.SetPosition(0, begin);
                z = begin.z;
            }
            else
            {
                line.positionCount = poss.Count;
            }


            for (int i = 0; i < poss.Count; i++)
            {
                Vector3 pos = new Vector3(poss[i].x, poss[i].y, z);
                line.SetPosition(i + offset, pos);
            }
        }
    }

    /// <summary>
    /// Same layout as the Vector3 overload, but each entry is a grid key turned into a world
    /// position by World.Instance.Key2Position. That position's z is kept as is.
    /// </summary>
    public void SetLine(List<int> poss, int index = 0, Vector3? beginpos = null)
    {
        LineRenderer line = GetLine(index);
        if (line == null)
        {
            return;
        }
        if (poss == null)
        {
            line.positionCount = 0;
        }
        else
        {
            int offset = 0;

            if (beginpos != null || View != null)
            {
                line.positionCount = poss.Count + 1;

                Vector3 begin = Vector3.zero;
                if (beginpos != null)
                {
                    begin = beginpos.Value;
                }
                else if (View != null)
                {
                    begin = View.Pos;
                    begin.z = 0;
                }

                line.SetPosition(0, begin);
                offset = 1;
            }
            else
            {
                line.positionCount = poss.Count;
            }

            for (int i = 0; i < poss.Count; i++)
            {
                line.SetPosition(i + offset, World.Instance.Key2Position(poss[i]));
            }
        }
    }
}
