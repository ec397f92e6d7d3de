// Stand-in for the mesh colliders of PicaVoxel's chunks (voxel plug-in not available here): answers
// Physics.Raycast by walking the volume's grid (3D DDA in array space) to the first active voxel.
using UnityEngine;

namespace PicaVoxel
{
    public class VolumeCollider : Collider
    {
        /// <summary>Hits the first active voxel of frame 0 entered through a face; point on that face,
        /// outward face normal. A voxel holding the ray origin is not hit.</summary>
        public override bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            Volume volume = GetComponent<Volume>();
            if (volume == null || volume.Frames.Count == 0) return false;
            Frame frame = volume.Frames[0];
            Vector3 dir = ray.direction.normalized;
            Vector3 origin = volume.ToArraySpace(ray.origin);
            Vector3 delta = volume.ToArraySpace(ray.origin + dir) - origin; // per world unit
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { delta.x, delta.y, delta.z };
            int[] size = { frame.XSize, frame.YSize, frame.ZSize };
            if (d[0] == 0f && d[1] == 0f && d[2] == 0f) return false;

            // Clip the ray to the grid box.
            float tEnter = 0f, tExit = maxDistance;
            int axis = -1;
            for (int a = 0; a < 3; a++)
            {
                if (d[a] == 0f)
                {
                    if (o[a] < 0f || o[a] >= size[a]) return false;
                    continue;
                }
                float t0 = -o[a] / d[a], t1 = (size[a] - o[a]) / d[a];
                if (t0 > t1) { float s = t0; t0 = t1; t1 = s; }
                if (t0 > tEnter) { tEnter = t0; axis = a; }
                if (t1 < tExit) tExit = t1;
            }
            if (tEnter > tExit) return false;

            int[] cell = new int[3], step = new int[3];
            float[] tMax = new float[3], tDelta = new float[3];
            for (int a = 0; a < 3; a++)
            {
                cell[a] = Mathf.Clamp(Mathf.FloorToInt(o[a] + d[a] * tEnter), 0, size[a] - 1);
                step[a] = d[a] > 0f ? 1 : d[a] < 0f ? -1 : 0;
                tMax[a] = step[a] == 0 ? float.PositiveInfinity : (cell[a] + (step[a] > 0 ? 1 : 0) - o[a]) / d[a];
                tDelta[a] = step[a] == 0 ? float.PositiveInfinity : 1f / Mathf.Abs(d[a]);
            }

            float t = tEnter;
            while (true)
            {
                if (axis >= 0)
                {
                    Voxel? voxel = frame.GetVoxelAtArrayPosition(cell[0], cell[1], cell[2]);
                    if (voxel.HasValue && voxel.Value.Active)
                    {
                        Vector3 normal = Vector3.zero;
                        if (axis == 0) normal.x = -step[0];
                        else if (axis == 1) normal.y = -step[1];
                        else normal.z = -step[2];
                        hitInfo.point = volume.FromArraySpace(origin + delta * t);
                        hitInfo.normal = volume.transform.TransformDirection(normal).normalized;
                        hitInfo.distance = t;
                        hitInfo.collider = this;
                        return true;
                    }
                }
                axis = tMax[0] <= tMax[1] ? (tMax[0] <= tMax[2] ? 0 : 2) : (tMax[1] <= tMax[2] ? 1 : 2);
                t = tMax[axis];
                if (t > tExit) return false;
                cell[axis] += step[axis];
                if (cell[axis] < 0 || cell[axis] >= size[axis]) return false;
                tMax[axis] += tDelta[axis];
            }
        }
    }
}
