// Stand-in for Unity's UnityEngine.Physics, Collider, BoxCollider and RaycastHit (engine not available
// here): a raycast asks every enabled collider on an active object and keeps the nearest hit.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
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

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; } = Vector3.zero;
        public Vector3 size { get; set; } = Vector3.one;

        // Slab test in the box's local space; as in Unity, a ray starting inside does not hit.
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            Vector3 lo = transform.InverseTransformPoint(ray.origin) - center, ld = transform.InverseTransformVector(ray.direction);
            float[] o = { lo.x, lo.y, lo.z }, d = { ld.x, ld.y, ld.z }, half = { size.x * 0.5f, size.y * 0.5f, size.z * 0.5f };
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            for (int i = 0; i < 3; i++)
            {
                if (Mathf.Abs(d[i]) < 1e-9f)
                {
                    if (o[i] < -half[i] || o[i] > half[i]) return false;
                    continue;
                }
                float t1 = (-half[i] - o[i]) / d[i], t2 = (half[i] - o[i]) / d[i];
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (axis < 0 || tMin < 0f || tMin > maxDistance) return false;
            float sign = d[axis] > 0f ? -1f : 1f;
            Vector3 n = axis == 0 ? new Vector3(sign, 0f, 0f) : axis == 1 ? new Vector3(0f, sign, 0f) : new Vector3(0f, 0f, sign);
            hitInfo = new RaycastHit { point = ray.origin + ray.direction * tMin, normal = (transform.rotation * n).normalized, distance = tMin, collider = this };
            return true;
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
