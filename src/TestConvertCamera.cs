using UnityEngine;

public class TestConvertCamera : MonoBehaviour
{
    void Awake()
    {
        // This needs a "Chunks" object with a grandparent, or it throws.
        var world = GameObject.Find("Chunks").transform;
        var camera = Camera.main;

        // create bounds
        Bounds bounds = new Bounds(world.parent.parent.transform.position, Vector3.one);
        var children = world.GetComponentsInChildren<Renderer>();
        foreach (var rend in children)
        {
            // Renderers with zero size are skipped so they don't stretch the bounds.
            if (rend.bounds.extents != Vector3.zero)
            {
                bounds.Encapsulate(rend.bounds);
                Debug.Log("Adding renderer bounds: " + rend.bounds);
            }
                
        }

        var corners = new Vector3[2];
        Vector3 ext = bounds.extents;
        // These are two opposite corners of the box, across its diagonal.
        corners[0] = bounds.center + new Vector3(-ext.x, -ext.y, ext.z);
        corners[1] = bounds.center + new Vector3(ext.x, ext.y, -ext.z);

        // debug
        Debug.LogFormat("Bounds.Center: {0} | Bounds.Extends: {1}", bounds.center, bounds.extents);

        // camera FOV from the angle between the two corners
        var v1 = (corners[0] - camera.transform.position).normalized;
        var v2 = (corners[1] - camera.transform.position).normalized;
        camera.orthographic = false;
        float theta = Vector3.Angle(v1, v2);
        // The angle between the opposite corners already spans the whole box. For example, corners
        // 25° apart from the camera give a 25° field of view.
        camera.fieldOfView = theta;
    }
}
