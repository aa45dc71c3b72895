/*
 * A component on a fabao's model that records trail, scale, height, target and line settings for
 * other code to read. Only SetScale also changes the transform; Init stores the item the model
 * stands for.
 */
using UnityEngine;

namespace ObnoVo
{
    /// <summary>
    /// 法宝模型上的组件：记录拖尾、大小、高度、指向线的状态(不绘制)
    /// </summary>
    public class FabaoHelper : MonoBehaviour
    {
        public Fight.FabaoBase fabao;
        public ItemThing Item { get; private set; }
        public float TrailLength { get; private set; }
        public int TrailIndex { get; private set; }
        public float Scale { get; private set; }
        public float Height { get; private set; }
        public Vector3 Target { get; private set; }
        public bool LineEnable { get; private set; }

        public void Init(ItemThing item)
        {
            Item = item;
        }

        public void SetTrailLength(float v)
        {
            TrailLength = v;
        }

        public void SetTrailIndex(int v)
        {
            TrailIndex = v;
        }

        public void SetScale(float v)
        {
            Scale = v;
            // Uniform scale, so SetScale(2) doubles the model on every axis.
            transform.localScale = new Vector3(v, v, v);
        }

        public void SetHeight(float v)
        {
            Height = v;
        }

        public void SetTarget(Vector3 pos)
        {
            Target = pos;
        }

        public void SetLineEnable(bool b)
        {
            LineEnable = b;
        }
    }
}
