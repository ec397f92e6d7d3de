// Stand-in for Unity's UnityEngine.Physics, Collider and RaycastHit (engine not available here):
// a raycast asks every enabled collider on an active object and keeps the nearest hit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        // Each collider answers rays in its own shape (virtual here, unlike Unity, so the voxel volume can).
        public virtual bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            return false;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5)
        {
            hitInfo = default;
            bool found = false;
            foreach (Collider c in Engine.Live<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && c.Raycast(ray, out RaycastHit h, maxDistance) && (!found || h.distance < hitInfo.distance))
                {
                    hitInfo = h;
                    found = true;
                }
            return found;
        }
    }
}
