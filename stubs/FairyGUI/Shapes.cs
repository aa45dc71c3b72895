// Stands in for FairyGUI's GImage, GGraph, GGroup and GoWrapper: state only, nothing is drawn.
using UnityEngine;

namespace FairyGUI
{
    public class GImage : GObject
    {
        public Color color = Color.white;
        public float fillAmount = 1;
    }

    public class GGraph : GObject
    {
        public Color color = Color.white;
        public GoWrapper nativeObject { get; private set; }

        public void SetNativeObject(GoWrapper obj)
        {
            nativeObject = obj;
        }
    }

    public class GGroup : GObject
    {
    }

    public class DisplayObject
    {
    }

    public class GoWrapper : DisplayObject
    {
        public GameObject wrapTarget;

        /// <summary>
        /// Only stores the object; FairyGUI's GoWrapper also moves it under itself.
        /// </summary>
        public GoWrapper(GameObject go)
        {
            wrapTarget = go;
        }
    }
}
