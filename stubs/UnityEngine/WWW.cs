// Stands in for Unity's engine type UnityEngine.WWW: a local file (a path or file:// url) is read at once; there is no network.
using System.IO;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction
    {
        private readonly byte[] m_Bytes = new byte[0];

        public WWW(string url)
        {
            string path = url.StartsWith("file://") ? url.Substring(7) : url;
            if (url.Contains("://") && !url.StartsWith("file://")) Debug.LogWarning("WWW: no network in the headless engine: " + url);
            else if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
            else Debug.LogWarning("WWW: cannot find " + path);
        }

        public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
        public override bool keepWaiting { get { return false; } }
    }
}
