/*
 * Builds a tree of ShipData nodes, compares every ordered pair, and logs a relation label for each
 * pair and one pair for each distinct key. A node's Value is its path from the root: its child
 * number put in front of the parent's Value. String length is therefore depth, and the last
 * character marks the root.
 */
using System.Collections.Generic;
using UnityEngine;


public class KinShipTest : MonoBehaviour {
    /// <summary>
    /// Counter shared by all ShipData instances to hand out IDs.
    /// </summary>
    static int sid = 0;

    public class ShipData
    {
        public int ID;
        private int ChildCount = 0;
        public string Value = "0";

        public ShipData()
        {
            ID = sid++;
        }

        public ShipData AndChild()
        {
            ShipData s = new ShipData();
            // Example: root "0" gives "10" and "20", and "20" gives "120" and "220".
            s.Value = (++ChildCount) + Value;
            return s;
        }

    }

    void Start ()
    {

        List<ShipData> Shiplist = new List<ShipData>();

        ShipData root = new ShipData();
        ShipData myson = root.AndChild();
        ShipData second = root.AndChild();

        ShipData wife = myson.AndChild();
        ShipData son2 = myson.AndChild();
        ShipData man = second.AndChild();
        ShipData thow = second.AndChild();

        ShipData son3 = thow.AndChild();

        // This branch starts from "1" and is never added to Shiplist, so it is never compared.
        ShipData son4 = new ShipData() { Value = "1" };
        ShipData wife2 = son4.AndChild();
        ShipData son5 = wife2.AndChild();


        Shiplist.Add(root);
        Shiplist.Add(myson);
        Shiplist.Add(second);
        Shiplist.Add(wife);
        Shiplist.Add(son2);
        Shiplist.Add(man);
        Shiplist.Add(thow);
        Shiplist.Add(son3);

        save.Clear();
        for (int i = 0; i < Shiplist.Count; i++)
        {
            for (int j = 0; j < Shiplist.Count; j++)
            {
                CheckShip(Shiplist[i], Shiplist[j]);
            }
        }

        foreach(var v in save)
        {
            Debug.Log(v.Key + " " + v.Value);
        }
    }

    void CheckShip(ShipData who, ShipData target)
    {
        // Generation difference, plus 100 when the paths end in different roots; no row in names
        // matches such a value, so the label stays empty. Value must be non-empty.
        int length = who.Value.Length - target.Value.Length;
        if (who.Value[who.Value.Length - 1] != target.Value[target.Value.Length - 1])
            length += 100;
        int sameSex = 0;

        int minc = Mathf.Min(who.Value.Length, target.Value.Length);
        int lastNum = minc;
        // Walks both paths from their ends; lastNum ends as the highest index that differs, or
        // minc if none does.
        for (int i = 0; i < minc; i++)
        {
            if (who.Value[who.Value.Length - i - 1] == target.Value[target.Value.Length - i - 1])
                sameSex = 1;
            else
            {
                lastNum = i;
            }
        }

        // Example: "110" vs "210" match at i 0 and 1 and differ at 2, so sameSex = 1 + 3 - 2 = 2,
        // giving key "0,2"; a node with itself gives 1 + 3 - 3 = 1.
        sameSex += Mathf.Max(who.Value.Length, target.Value.Length) - lastNum;

        string key = (length) + "," + sameSex;
        // A later pair with the same key overwrites the earlier one, so save keeps one pair per
        // key.
        save[key] = who.ID + " to " + target.ID;
        Debug.Log(who.ID +" to "+ target.ID + " :" + (!names.ContainsKey(length) ? "":names[length][sameSex]+ " " + key ));
    }

    void SetChild(ShipData d)
    {
    }

    /// <summary>
    /// Rows are indexed by generation difference and columns by the sameSex score.
    /// </summary>
    Dictionary<int, string[]> names = new Dictionary<int, string[]>()
    {
        { -2, new string[]{ "-20", "-21", "-22", "太师父", "师叔祖" } },
        { -1, new string[]{ "-10", "-11", "师父", "师叔", "师叔"} },
        {  0, new string[]{ "00", "自己", "师兄妹", "师兄妹", "04"} },
        {  1, new string[]{ "10", "11", "徒弟", "师侄", "14"} },
        {  2, new string[]{ "20", "21", "22", "徒孙", "师侄孙" } },
    };

    Dictionary<string, string> save = new Dictionary<string, string>();

    void Update () {

    }
}
