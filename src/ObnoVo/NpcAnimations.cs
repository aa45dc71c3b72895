/*
 * Loads NPC animation settings from a tab table into a dictionary keyed by each row's ID, and
 * answers lookups by that ID. Init must run before GetAnimationData can return anything but null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DG.Tweening;
using UnityEngine;
using ObnoVo;


namespace ObnoVo
{
    public class NpcAnimations
    {
        /// <summary>
        /// Holds one table row: the clip name, its length, the loop and flag columns, an optional
        /// sound, and any attachments to bind.
        /// </summary>
        public class AniData
        {

            public class AttachmentData
            {
                public string path;
                public string bone;
            }

            public string ani;
            public float length;
            public bool loop;
            public bool hasf;
            public bool eye;
            public bool san;
            public string sound;
            public List<AniData.AttachmentData> bind = new List<AttachmentData>();

        }


        /// <summary>
        /// Filled only by Init. Its keys come from the ID column, not the Name column.
        /// </summary>
        Dictionary<string, AniData> mapAnis = new Dictionary<string, AniData>();


        public NpcAnimations()
        {

        }

        public void Init()
        {

            string path = GFileUtil.LocateFile("Settings/Display/NpcAnimations.txt");
            string lines = GFileUtil.ReadTXT(path.Replace("\\", "/"), true);
            KTabObject ktab = KTabReader.OpenString(lines, Encoding.UTF8);
            // Rows 3 through ktab.Row inclusive are read as data.
            for (int i = 3; i <= ktab.Row; i++)
            {
                AniData data = new AniData();
                data.ani = ktab.GetValue<string>(i, "Name", null);

                data.sound = ktab.GetValue<string>(i, "Sound", null);

                data.length = ktab.GetValue<float>(i, "Length", 0);
                data.loop = ktab.GetValue<int>(i, "Loop", 0)>0;
                data.hasf = ktab.GetValue<int>(i, "HasF", 0)>0;
                data.san = ktab.GetValue<int>(i, "Umbrella", 0)>0;
                data.eye = ktab.GetValue<int>(i, "CloseEye", 0)>0;
                //数量不确认，使用专用逻辑扫描
                //Attchment开头的字段，
                int n = 1;
                // Scans Attchment1, Attchment2 and so on until the column lookup returns 0 or
                // less, so any columns after a gap in the numbering are never read. An empty cell
                // is skipped, but scanning continues.
                while (ktab.GetColumnNumber("Attchment" + n) > 0)
                {
                    string file = ktab.GetValue<string>(i, "Attchment" + n, null);
                    if(string.IsNullOrEmpty(file))
                    {
                        ++n;
                        continue;
                    }
                    AniData.AttachmentData d = new AniData.AttachmentData();

                    d.path = file;
                    d.bone = ktab.GetValue<string>(i, "AttchmentBone" + n, null);

                    data.bind.Add(d);
                    ++n;

                }

                // Dictionary.Add throws ArgumentException if two rows share an ID.
                mapAnis.Add(ktab.GetValue<string>(i, "ID", null),data);
            }
        }


        public AniData GetAnimationData(string name)
        {
            // A null or empty name and an unknown ID both yield null.
            if (string.IsNullOrEmpty(name)) return null;
            AniData ret = null;
            mapAnis.TryGetValue(name, out ret);
            return ret;
        }
    }

}
