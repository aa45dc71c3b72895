// Stands in for Unity's engine types UnityEngine.Physics2D and Collider2D: point and area tests over the registered colliders.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A collider covers one world unit around its object's position.</summary>
    public class Collider2D : Behaviour
    {
        /// <summary>
        /// This square ignores the collider's shape and offset and the transform's rotation and
        /// scale, all of which Unity's colliders take into account.
        /// </summary>
        internal Rect WorldRect
        {
            get
            {
                Vector3 p = transform.position;
                return new Rect(p.x - 0.5f, p.y - 0.5f, 1f, 1f);
            }
        }

        public bool OverlapPoint(Vector2 point)
        {
            Rect r = WorldRect;
            return point.x >= r.xMin && point.x <= r.xMax && point.y >= r.yMin && point.y <= r.yMax;
        }
    }

    public static class Physics2D
    {
        private static IEnumerable<Collider2D> Colliders(int layerMask)
        {
            foreach (GameObject go in Engine.SceneObjects)
            {
                if (!go || !go.activeInHierarchy || ((1 << go.layer) & layerMask) == 0) continue;
                foreach (Component c in go.m_Components)
                {
                    if (c is Collider2D col && !col.m_Destroyed && col.enabled) yield return col;
                }
            }
        }

        public static Collider2D OverlapPoint(Vector2 point, int layerMask)
        {
            foreach (Collider2D c in Colliders(layerMask))
            {
                if (c.OverlapPoint(point)) return c;
            }
            return null;
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask)
        {
            float x0 = Mathf.Min(pointA.x, pointB.x), x1 = Mathf.Max(pointA.x, pointB.x);
            float y0 = Mathf.Min(pointA.y, pointB.y), y1 = Mathf.Max(pointA.y, pointB.y);
            List<Collider2D> list = new List<Collider2D>();
            foreach (Collider2D c in Colliders(layerMask))
            {
                Rect r = c.WorldRect;
                if (r.xMax >= x0 && r.xMin <= x1 && r.yMax >= y0 && r.yMin <= y1) list.Add(c);
            }
            return list.ToArray();
        }
    }
}
