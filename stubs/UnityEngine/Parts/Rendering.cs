// Stand-in for Unity's engine (UnityEngine): Mesh, MeshFilter, renderers, Material, Sprite, TextAsset, Gizmos.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector2[] _uv = new Vector2[0];
        private int[] _triangles = new int[0];
        private Bounds _bounds;

        public Mesh()
        {
            name = "";
        }

        /// <summary>Arrays are copied in and out, as Unity does.</summary>
        public Vector3[] vertices
        {
            get => (Vector3[])_vertices.Clone();
            set
            {
                _vertices = (Vector3[])(value ?? new Vector3[0]).Clone();
                RecalculateBounds();
            }
        }

        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = (int[])(value ?? new int[0]).Clone(); }
        public int vertexCount => _vertices.Length;
        public Bounds bounds { get => _bounds; set => _bounds = value; }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0)
            {
                _bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (var v in _vertices)
            {
                min = Vector3.Min(min, v);
                max = Vector3.Max(max, v);
            }
            _bounds = Geo.MinMax(min, max);
        }

        /// <summary>Lighting data: nothing here draws or reads normals, so none are kept.</summary>
        public void RecalculateNormals()
        {
        }

        protected internal override Object CloneObject()
        {
            var m = (Mesh)base.CloneObject();
            m._vertices = (Vector3[])_vertices.Clone();
            m._uv = (Vector2[])_uv.Clone();
            m._triangles = (int[])_triangles.Clone();
            return m;
        }
    }

    public class MeshFilter : Component
    {
        private Mesh _mesh;
        [NonSerialized] private bool _owned;

        public Mesh sharedMesh
        {
            get => _mesh;
            set
            {
                _mesh = value;
                _owned = false;
            }
        }

        /// <summary>The first read copies a shared mesh into this filter's own instance; setting it sets both.</summary>
        public Mesh mesh
        {
            get
            {
                if (!_owned && _mesh != null)
                {
                    var copy = Instantiate(_mesh);
                    copy.name = _mesh.name + " Instance";
                    _mesh = copy;
                }
                _owned = true;
                return _mesh;
            }
            set
            {
                _mesh = value;
                _owned = true;
            }
        }
    }

    public class Renderer : Component
    {
        private bool _enabled = true;
        private Material[] _materials = new Material[0];
        [NonSerialized] private bool _ownsFirst;

        public bool enabled { get => _enabled; set => _enabled = value; }

        /// <summary>World bounds of the MeshFilter's mesh on this object (a point at the position without one).</summary>
        public Bounds bounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                var m = filter != null ? filter.sharedMesh : null;
                return m != null ? Geo.ToWorld(transform, m.bounds) : new Bounds(transform.position, Vector3.zero);
            }
        }

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set
            {
                if (_materials.Length == 0)
                {
                    _materials = new Material[1];
                }
                _materials[0] = value;
                _ownsFirst = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set
            {
                _materials = (Material[])(value ?? new Material[0]).Clone();
                _ownsFirst = false;
            }
        }

        /// <summary>The first read replaces the shared material with this renderer's own copy.</summary>
        public Material material
        {
            get
            {
                if (!_ownsFirst && _materials.Length > 0 && _materials[0] != null)
                {
                    _materials[0] = Copy(_materials[0]);
                }
                _ownsFirst = true;
                return sharedMaterial;
            }
            set => sharedMaterial = value;
        }

        private static Material Copy(Material m)
        {
            var copy = Instantiate(m);
            copy.name = m.name + " (Instance)";
            return copy;
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class LineRenderer : Renderer
    {
        /// <summary>Drawing only: nothing here draws or reads the line, so it is not kept.</summary>
        public void SetPosition(int index, Vector3 position)
        {
        }
    }

    public class TrailRenderer : Renderer
    {
    }

    /// <summary>Colours and floats by shader property name; color is "_Color".</summary>
    public class Material : Object
    {
        private Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private Dictionary<string, float> _floats = new Dictionary<string, float>();

        /// <summary>
        /// Unity's Material has no constructor without arguments (it needs a shader or a material
        /// to copy). This stub makes one on its own and sets _Color to opaque white.
        /// </summary>
        public Material()
        {
            name = "Material";
            color = new Color(1f, 1f, 1f, 1f);
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }

        public Color GetColor(string name) => _colors.TryGetValue(name, out var c) ? c : default;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public float GetFloat(string name) => _floats.TryGetValue(name, out var f) ? f : 0f;
        public void SetFloat(string name, float value) => _floats[name] = value;

        protected internal override Object CloneObject()
        {
            var m = (Material)base.CloneObject();
            m._colors = new Dictionary<string, Color>(_colors);
            m._floats = new Dictionary<string, float>(_floats);
            return m;
        }
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; private set; }
    }

    /// <summary>Editor drawing: does nothing.</summary>
    public static class Gizmos
    {
        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    /// <summary>Box helpers shared by renderers and colliders.</summary>
    internal static class Geo
    {
        internal static Bounds MinMax(Vector3 min, Vector3 max) => new Bounds((min + max) * 0.5f, max - min);

        /// <summary>World box around the 8 transformed corners of a local box.</summary>
        internal static Bounds ToWorld(Transform t, Bounds local)
        {
            Vector3 lo = local.min, hi = local.max, min = default, max = default;
            for (int i = 0; i < 8; i++)
            {
                var p = t.TransformPoint(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
                min = i == 0 ? p : Vector3.Min(min, p);
                max = i == 0 ? p : Vector3.Max(max, p);
            }
            return MinMax(min, max);
        }
    }
}
