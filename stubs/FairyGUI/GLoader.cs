// Stands in for FairyGUI's GLoader: setting url loads its texture (package items by url, other paths through LoadExternal).
using UnityEngine;

namespace FairyGUI
{
    public class GLoader : GObject
    {
        string _url;
        public Color color = Color.white;
        public float fillAmount = 1;

        public NTexture texture { get; set; }

        public string url
        {
            get { return _url; }
            set
            {
                if (_url == value)
                    return;
                _url = value;
                texture = null;
                if (string.IsNullOrEmpty(_url) || _url.StartsWith("ui://"))
                    return;
                LoadExternal();
            }
        }

        public override string icon { get { return url; } set { url = value; } }

        protected virtual void LoadExternal()
        {
            Texture2D tex = Resources.Load(_url, typeof(Texture2D)) as Texture2D;
            if (tex != null)
                onExternalLoadSuccess(new NTexture(tex));
            else
                onExternalLoadFailed();
        }

        protected void onExternalLoadSuccess(NTexture tex)
        {
            texture = tex;
        }

        protected void onExternalLoadFailed()
        {
            texture = null;
        }
    }
}
