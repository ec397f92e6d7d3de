// Stand-in for Unity's UnityEngine.Camera and CameraClearFlags (engine not available here): holds its
// settings and does orthographic picking from its transform, orthographicSize, rect and the screen size;
// Render draws nothing.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public sealed class Camera : Behaviour
    {
        const float NearClipPlane = 0.3f;
        Vector3 m_LastPosition;
        bool m_HasLast;

        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public Vector3 velocity { get; private set; }
        public float aspect => Screen.height * rect.height > 0f ? Screen.width * rect.width / (Screen.height * rect.height) : 1f;

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in Engine.Live<Camera>()) if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        public void Render() { }

        // Camera space (x right, y up, z forward) of a screen point at depth z.
        Vector3 ViewPoint(Vector3 screen, float z)
        {
            float nx = (screen.x - rect.x * Screen.width) / (rect.width * Screen.width) * 2f - 1f;
            float ny = (screen.y - rect.y * Screen.height) / (rect.height * Screen.height) * 2f - 1f;
            return new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => transform.position + transform.rotation * ViewPoint(position, position.z);
        public Ray ScreenPointToRay(Vector3 position) => new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, NearClipPlane)), transform.forward);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float nx = v.x / (orthographicSize * aspect), ny = v.y / orthographicSize;
            return new Vector3(((nx + 1f) * 0.5f * rect.width + rect.x) * Screen.width, ((ny + 1f) * 0.5f * rect.height + rect.y) * Screen.height, v.z);
        }

        // World-space speed between the last two frames, as Unity reports it.
        internal void EndFrame()
        {
            Vector3 p = transform.position;
            velocity = m_HasLast && Time.deltaTime > 0f ? (p - m_LastPosition) / Time.deltaTime : Vector3.zero;
            m_LastPosition = p;
            m_HasLast = true;
        }
    }
}
