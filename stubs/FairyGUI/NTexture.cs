// Stands in for FairyGUI's NTexture: a texture, the part of it shown and the drawing settings the game sets.
using UnityEngine;

namespace FairyGUI
{
    public class NTexture
    {
        public Texture nativeTexture;
        public Rect region;
        public Rect uvRect = new Rect(0, 0, 1, 1);
        public Color stuffColor = Color.white;
        public string shader;
        public Texture maskTexture;
        public Vector2 maskUVOffst;

        public NTexture(Texture texture)
        {
            nativeTexture = texture;
            if (texture != null)
                region = new Rect(0, 0, texture.width, texture.height);
        }

        public NTexture(Texture texture, Rect region)
        {
            nativeTexture = texture;
            this.region = region;
        }
    }
}
