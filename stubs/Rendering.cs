// A stand-in for Unity's renderers and 2D physics, not Unity itself: only the members that the
// game's scripts call. Nothing is drawn; a line keeps its points, and a raycast is worked out over
// the live polygon colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color;

        public Material() { }

        /// <summary>
        /// Copies only the color, whereas Unity's copy constructor takes the source's shader and
        /// all its properties.
        /// </summary>
        public Material(Material source) => color = source.color;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];

        public int vertexCount => vertices.Length;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }

    public class LineRenderer : Component
    {
        public Material material;
        public float startWidth;
        [SerializeField] private Vector3[] positions = new Vector3[0];

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, value);
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];

        /// <summary>Two vertices a point, half the width to either side of the line.</summary>
        public void BakeMesh(Mesh mesh, Camera camera, bool useTransform)
        {
            // The camera and useTransform are ignored and only vertices are written, with no
            // triangles, whereas Unity's BakeMesh uses the camera to orient the line.
            var vertices = new Vector3[positions.Length * 2];
            for (int i = 0; i < positions.Length; i++)
            {
                Vector2 along = positions[Math.Min(i + 1, positions.Length - 1)] - positions[Math.Max(i - 1, 0)];
                var side = new Vector3(-along.y, along.x, 0) * (startWidth / 2 / Mathf.Sqrt(Vector2.Dot(along, along)));
                vertices[2 * i] = positions[i] + side;
                vertices[2 * i + 1] = positions[i] - side;
            }
            mesh.vertices = vertices;
        }
    }

    public class PolygonCollider2D : Component
    {
        [SerializeField] private List<Vector2[]> paths = new List<Vector2[]>();

        public int pathCount
        {
            get => paths.Count;
            set
            {
                while (paths.Count < value) paths.Add(new Vector2[0]);
                paths.RemoveRange(value, paths.Count - value);
            }
        }

        /// <summary>Points local to the collider's transform.</summary>
        public void SetPath(int index, Vector2[] points) => paths[index] = (Vector2[])points.Clone();

        internal IEnumerable<Vector2[]> WorldPaths() =>
            paths.Select(path => path.Select(point => (Vector2)(transform.position + transform.rotation.Rotate(point))).ToArray());
    }

    public struct RaycastHit2D
    {
        public PolygonCollider2D collider;
        public Vector2 point;
        public Vector2 normal;
        internal float Distance;
    }

    public static class Physics2D
    {
        /// <summary>
        /// One hit a collider, nearest first; a collider that holds the origin is hit there, at
        /// distance 0, with the normal against the ray.
        /// </summary>
        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance)
        {
            direction = direction * (1 / Mathf.Sqrt(Vector2.Dot(direction, direction)));
            var hits = new List<RaycastHit2D>();
            // Only polygon colliders are tested, whereas Unity's raycast hits every kind of 2D
            // collider on the default raycast layers.
            foreach (var collider in Object.FindObjectsOfType<PolygonCollider2D>())
            {
                var nearest = new RaycastHit2D { collider = collider, Distance = float.MaxValue };
                foreach (var path in collider.WorldPaths())
                {
                    if (Holds(path, origin))
                    {
                        nearest = new RaycastHit2D { collider = collider, point = origin, normal = -direction };
                        break;
                    }
                    for (int i = 0; i < path.Length; i++)
                    {
                        Vector2 a = path[i], edge = path[(i + 1) % path.Length] - a;
                        float across = Cross(direction, edge);
                        if (across == 0) continue;
                        float t = Cross(a - origin, edge) / across, u = Cross(a - origin, direction) / across;
                        if (t < 0 || t > distance || u < 0 || u > 1 || t >= nearest.Distance) continue;
                        var normal = new Vector2(-edge.y, edge.x) * (1 / Mathf.Sqrt(Vector2.Dot(edge, edge)));
                        nearest = new RaycastHit2D { collider = collider, point = origin + direction * t, normal = Vector2.Dot(normal, direction) > 0 ? -normal : normal, Distance = t };
                    }
                }
                if (nearest.Distance <= distance) hits.Add(nearest);
            }
            var sorted = hits.OrderBy(hit => hit.Distance).Take(results.Length).ToArray();
            sorted.CopyTo(results, 0);
            return sorted.Length;
        }

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        private static bool Holds(Vector2[] path, Vector2 point)
        {
            bool inside = false;
            for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                if ((path[i].y > point.y) != (path[j].y > point.y) &&
                    point.x < path[j].x + (point.y - path[j].y) * (path[i].x - path[j].x) / (path[i].y - path[j].y))
                    inside = !inside;
            return inside;
        }
    }
}
