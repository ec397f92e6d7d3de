// Stand-in for Unity's UnityEngine.WWW (engine not available here): file:// URLs are read at once;
// there is no network, so other URLs finish with an error.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly byte[] m_Bytes;

        public WWW(string url)
        {
            this.url = url;
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                string path = url.Substring("file://".Length);
                try { m_Bytes = File.ReadAllBytes(path); }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
                {
                    error = "Cannot read " + path + ": " + e.Message;
                }
            }
            else error = "Cannot connect to destination host (no network here)";
        }

        public string url { get; }
        public string error { get; }
        public bool isDone => true;
        public override bool keepWaiting => false;

        public byte[] bytes => m_Bytes ?? new byte[0];
        public string text => m_Bytes == null ? "" : System.Text.Encoding.UTF8.GetString(m_Bytes);

        // A new texture on each read, as in Unity; undecodable data gives Unity's 8x8 placeholder size.
        public Texture2D texture
        {
            get
            {
                if (m_Bytes == null) return null;
                var t = new Texture2D(8, 8);
                t.LoadImage(m_Bytes);
                return t;
            }
        }

        public void Dispose() { }
    }
}
