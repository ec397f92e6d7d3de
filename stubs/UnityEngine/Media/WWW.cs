// Stand-in for Unity's UnityEngine.WWW (engine not available here): file:// URLs are read at once;
// there is no network, so other URLs give no texture.
using System;
using System.IO;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private readonly byte[] m_Bytes;

        public WWW(string url)
        {
            if (url != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
            {
                try { m_Bytes = File.ReadAllBytes(url.Substring("file://".Length)); }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException) { }
            }
        }

        public override bool keepWaiting => false;

        // A new texture on each read, as in Unity.
        public Texture2D texture => m_Bytes == null ? null : Texture2D.Decode(m_Bytes);

        public void Dispose() { }
    }
}
