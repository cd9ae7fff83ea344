// Working replacement for EzySlice (mesh slicing): cuts a GameObject's mesh by a plane into two hull meshes.
using System.Collections.Generic;
using UnityEngine;

namespace EzySlice
{
    /// <summary>The two halves of a cut: upper on the side the plane normal points to.</summary>
    public sealed class SlicedHull
    {
        public readonly Mesh upperHull;
        public readonly Mesh lowerHull;

        public SlicedHull(Mesh upperHull, Mesh lowerHull)
        {
            this.upperHull = upperHull;
            this.lowerHull = lowerHull;
        }
    }

    public static class Slicer
    {
        private const float Epsilon = 1e-5f;

        /// <summary>
        /// Cuts the object's MeshFilter mesh by the world-space plane through position with normal direction.
        /// Triangles the plane crosses are split. Each hull triangle has its own three vertices.
        /// Returns null when there is no mesh or the plane leaves the whole mesh on one side.
        /// No cross-section cap is made, so crossSectionMaterial is not used.
        /// </summary>
        public static SlicedHull Slice(this GameObject obj, Vector3 position, Vector3 direction, Material crossSectionMaterial = null)
        {
            MeshFilter filter = obj.GetComponent<MeshFilter>();
            Mesh mesh = filter != null ? filter.sharedMesh : null;
            if (mesh == null || direction == Vector3.zero)
            {
                return null;
            }

            // The plane in the object's space, from points mapped by InverseTransformPoint (exact with any
            // scale): two tangents span it, the mapped normal point orients it.
            Transform t = obj.transform;
            Vector3 n = direction.normalized;
            Vector3 t1 = Vector3.Cross(n, Mathf.Abs(n.x) < 0.9f ? Vector3.right : Vector3.up).normalized;
            Vector3 t2 = Vector3.Cross(n, t1);
            Vector3 origin = t.InverseTransformPoint(position);
            Vector3 normal = Vector3.Cross(t.InverseTransformPoint(position + t1) - origin,
                t.InverseTransformPoint(position + t2) - origin).normalized;
            if (Vector3.Dot(normal, t.InverseTransformPoint(position + n) - origin) < 0f)
            {
                normal = -normal;
            }

            Vector3[] vertices = mesh.vertices;
            Vector2[] uv = mesh.uv;
            bool hasUv = uv != null && uv.Length == vertices.Length;
            int[] triangles = mesh.triangles;

            var distance = new float[vertices.Length];
            var side = new int[vertices.Length];
            for (int i = 0; i < vertices.Length; i++)
            {
                distance[i] = Vector3.Dot(normal, vertices[i] - origin);
                side[i] = distance[i] > Epsilon ? 1 : distance[i] < -Epsilon ? -1 : 0;
            }

            var upper = new HullBuilder(hasUv);
            var lower = new HullBuilder(hasUv);
            var corners = new int[3];
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                corners[0] = triangles[i];
                corners[1] = triangles[i + 1];
                corners[2] = triangles[i + 2];
                bool hasUpper = false;
                bool hasLower = false;
                foreach (int c in corners)
                {
                    hasUpper |= side[c] > 0;
                    hasLower |= side[c] < 0;
                }
                if (!hasUpper && !hasLower)
                {
                    // A triangle lying in the plane goes to the upper hull.
                    hasUpper = true;
                }
                if (hasUpper)
                {
                    Clip(corners, 1, vertices, uv, distance, side, upper);
                }
                if (hasLower)
                {
                    Clip(corners, -1, vertices, uv, distance, side, lower);
                }
            }

            if (upper.IsEmpty || lower.IsEmpty)
            {
                return null;
            }
            return new SlicedHull(upper.Build("Upper_Hull"), lower.Build("Lower_Hull"));
        }

        /// <summary>
        /// Keeps the part of a triangle on side sign (vertices on the plane belong to both sides), adding a point
        /// where an edge crosses the plane, and adds the resulting polygon to the hull as a triangle fan.
        /// </summary>
        private static void Clip(int[] corners, int sign, Vector3[] vertices, Vector2[] uv, float[] distance,
            int[] side, HullBuilder hull)
        {
            hull.polygon.Clear();
            hull.polygonUv.Clear();
            for (int k = 0; k < 3; k++)
            {
                int a = corners[k];
                int b = corners[(k + 1) % 3];
                if (side[a] != -sign)
                {
                    hull.polygon.Add(vertices[a]);
                    hull.polygonUv.Add(hull.hasUv ? uv[a] : Vector2.zero);
                }
                if (side[a] * side[b] < 0)
                {
                    float f = distance[a] / (distance[a] - distance[b]);
                    hull.polygon.Add(Vector3.Lerp(vertices[a], vertices[b], f));
                    hull.polygonUv.Add(hull.hasUv ? Vector2.Lerp(uv[a], uv[b], f) : Vector2.zero);
                }
            }
            for (int k = 1; k + 1 < hull.polygon.Count; k++)
            {
                hull.Add(0);
                hull.Add(k);
                hull.Add(k + 1);
            }
        }

        private sealed class HullBuilder
        {
            public readonly bool hasUv;
            public readonly List<Vector3> polygon = new List<Vector3>();
            public readonly List<Vector2> polygonUv = new List<Vector2>();
            private readonly List<Vector3> _vertices = new List<Vector3>();
            private readonly List<Vector2> _uv = new List<Vector2>();

            public HullBuilder(bool hasUv)
            {
                this.hasUv = hasUv;
            }

            public bool IsEmpty => _vertices.Count == 0;

            public void Add(int polygonIndex)
            {
                _vertices.Add(polygon[polygonIndex]);
                _uv.Add(polygonUv[polygonIndex]);
            }

            public Mesh Build(string name)
            {
                var triangles = new int[_vertices.Count];
                for (int i = 0; i < triangles.Length; i++)
                {
                    triangles[i] = i;
                }
                var mesh = new Mesh();
                mesh.name = name;
                mesh.vertices = _vertices.ToArray();
                if (hasUv)
                {
                    mesh.uv = _uv.ToArray();
                }
                mesh.triangles = triangles;
                mesh.RecalculateBounds();
                return mesh;
            }
        }
    }
}
