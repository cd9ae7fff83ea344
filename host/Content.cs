// The scene's content as its prefabs would hold it: weapons (blades laid out as Blade expects), items,
// chests, the gift; plain generated meshes stand in for the art.
using System.Collections.Generic;
using UnityEngine;

public static partial class SceneBuilder
{
    const float Step = 0.05f, Thick = 0.01f, Bevel = 0.03f, ToolsY = 0.5f, Push = 0.14f;

    /// <summary>A box mesh of the given centre and size (8 corners, 12 triangles).</summary>
    public static Mesh Box(Vector3 c, Vector3 s, string name = "Box")
    {
        var v = new Vector3[8];
        for (int i = 0; i < 8; i++)
            v[i] = c + Vector3.Scale(s, new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
        int[] q = { 0, 2, 3, 1, 4, 5, 7, 6, 0, 1, 5, 4, 2, 6, 7, 3, 0, 4, 6, 2, 1, 3, 7, 5 };
        var t = new List<int>();
        for (int f = 0; f < 24; f += 4)
            t.AddRange(new[] { q[f], q[f + 1], q[f + 2], q[f], q[f + 2], q[f + 3] });
        var m = new Mesh { name = name, vertices = v, triangles = t.ToArray(), uv = new Vector2[8] };
        m.RecalculateBounds();
        return m;
    }

    /// <summary>A grid of rows x points vertices joined by quads between neighbouring rows.</summary>
    static Mesh Strip(Vector3[] v, int rows, int n, string name)
    {
        var t = new List<int>();
        for (int r = 0; r < rows - 1; r++)
            for (int i = 0; i < n - 1; i++)
            {
                int a = r * n + i, b = a + n;
                t.AddRange(new[] { a, b, a + 1, a + 1, b, b + 1 });
            }
        var uv = new Vector2[v.Length];
        for (int i = 0; i < v.Length; i++) uv[i] = v[i];
        var m = new Mesh { name = name, vertices = v, triangles = t.ToArray(), uv = uv };
        m.RecalculateBounds();
        m.RecalculateNormals();
        return m;
    }

    static MeshRenderer Model(string name, Transform parent, Mesh mesh, Material mat, Vector3 pos = default, bool active = true)
    {
        var go = Go(name, parent, pos, active: active);
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        var r = go.AddComponent<MeshRenderer>();
        r.sharedMaterial = mat;
        return r;
    }

    static AnimationCurve Curve(params float[] values)
    {
        var keys = new Keyframe[values.Length];
        for (int i = 0; i < values.Length; i++) keys[i] = new Keyframe(values.Length == 1 ? 0 : i / (values.Length - 1f), values[i]);
        return new AnimationCurve(keys);
    }

    /// <summary>
    /// A weapon prefab. sides: one letter a grinding stage, R or L (the blade flips on a change), C a
    /// right stone with a slanted profile. Keys keep their bow (handle) while grinding; axes carry a
    /// short blade high on a long handle.
    /// </summary>
    static Weapon MakeWeapon(string name, Transform parent, int faces, string sides, bool axe, bool key)
    {
        bool leftBevel = sides.Contains("L");
        // Keys are cut from a wide blank, so a careless grind can spoil one without breaking it.
        float length = axe ? 0.5f : key ? 0.8f : 1f, Half = key ? 0.2f : 0.1f;
        int n = Mathf.RoundToInt(length / Step) + 5;
        var root = Go(name, parent);
        var weapon = root.AddComponent<Weapon>();
        weapon.bonus = key;
        weapon.rotateInSet = axe;
        var body = root.AddComponent<Rigidbody>();
        body.isKinematic = true;

        var handle = Go("Handle", root.transform).AddComponent<Handle>();
        float hl = axe ? 1.4f : 0.35f;
        handle.gameObject.AddComponent<MeshFilter>().sharedMesh = Box(new Vector3(0, key ? -0.1f : axe ? 0.15f : -hl / 2, 0),
            key ? new Vector3(0.3f, 0.2f, 0.04f) : new Vector3(0.07f, hl, 0.07f), "Handle");
        handle.gameObject.AddComponent<MeshRenderer>().sharedMaterial = Mat(key ? "Gold" : "Wood", new Color(0.5f, 0.3f, 0.1f));
        var hb = handle.gameObject.AddComponent<BoxCollider>();
        hb.center = new Vector3(0, axe ? 0.15f : -hl / 2, 0);
        hb.size = new Vector3(0.1f, hl, 0.1f);

        var bladeGo = Go("Blade", root.transform, axe ? new Vector3(0.12f, 0.6f, 0) : Vector3.zero);
        var blade = bladeGo.AddComponent<Blade>();
        blade.pointsCount = n;
        blade.step = Step;
        blade.size = new Vector3(Half, length, Thick);
        blade.rightBlade = Bevel;
        blade.leftBlade = leftBevel ? Bevel : 0f;
        var box = bladeGo.AddComponent<BoxCollider>();
        box.center = new Vector3(0, length / 2, 0);
        box.size = new Vector3(2 * Half, length, 0.05f);

        // Grinding stones: prefab children under an inactive parent, moved onto the tools while grinding.
        var stones = Go("Grinders", root.transform, active: false).transform;
        blade.grindersParent = stones;
        blade.grinders = new List<Grinder>();
        blade.grinderIsRight = new List<bool>();
        blade.stagePoints = new List<Vector3>();
        var targetR = new float[n];
        var targetL = new float[n];
        for (int i = 0; i < n; i++) { targetR[i] = Half; targetL[i] = -Half; }
        for (int s = 0; s < sides.Length; s++)
        {
            bool right = sides[s] != 'L';
            var g = Model("Grinder" + s, stones, null, Mat("Stone", Color.gray)).gameObject.AddComponent<Grinder>();
            g.size = new Vector3(1.2f, 0.25f, 1f);
            g.step = Step;
            g.edges = 12;
            g.curve = sides[s] == 'C' ? Curve(1.4f, 1.0f) : Curve(1f, 1f);
            blade.grinders.Add(g);
            blade.grinderIsRight.Add(right);
            // Where the stone's rim stands (in blade x) once the blade is pushed Push above its start.
            for (int i = 0; i < n; i++)
            {
                int k = Mathf.Clamp(i, 2, n - 3);
                float worldX = length / 2 - (k - 2) * Step;
                float t = worldX / g.size.x + 0.5f;
                float rim = ToolsY - g.size.y * g.curve.Evaluate(t) - 0.05f - Push;
                float x = Mathf.Clamp(right ? rim : -rim, -Half, Half);
                if (right) targetR[i] = Mathf.Min(targetR[i], x); else targetL[i] = Mathf.Max(targetL[i], x);
                blade.stagePoints.Add(new Vector3(right ? targetR[i] : targetL[i], 0, 0));
            }
        }

        // The finished shape (rows l0..l5), which MakeBrick turns into the blank the player grinds.
        var v = new Vector3[6 * n];
        float delta = 0;
        for (int i = 0; i < n; i++)
        {
            float y = Mathf.Clamp(i - 2, 0, n - 5) * Step;
            bool cap = i == 0 || i == n - 1;
            float r = cap ? 0 : targetR[i], l = cap ? 0 : targetL[i];
            float br = cap ? 0 : r - Bevel, bl = cap ? 0 : leftBevel ? l + Bevel : l;
            float[] xs = { l, bl, bl, br, br, r };
            for (int row = 0; row < 6; row++)
                v[row * n + i] = new Vector3(xs[row], y, row == 0 || row == 5 ? 0 : Thick);
            if (!cap) delta += Half - r + (l + Half);
        }
        blade.delta = delta;
        blade.blade = Strip(v, 6, n, name + "Blade");
        var sv = new Vector3[2 * n];
        for (int i = 0; i < n; i++)
        {
            sv[i] = v[i] + new Vector3(0, 0, Thick + 0.002f);
            sv[n + i] = v[5 * n + i] + new Vector3(0, 0, Thick + 0.002f);
        }
        blade.stage = Strip(sv, 2, n, name + "Stage");

        var steel = Mat("Steel", new Color(0.8f, 0.8f, 0.85f));
        blade.faces = new MeshRenderer[faces];
        blade.backs = new MeshRenderer[faces];
        for (int f = 0; f < faces; f++)
        {
            // Three faces fan out like a trident; Blade stacks them while grinding and restores them after.
            float a = faces == 1 ? 0 : (f - 1) * 20f;
            var pos = faces == 1 ? Vector3.zero : new Vector3((f - 1) * 0.12f, 0, 0);
            blade.faces[f] = Model("Face" + f, bladeGo.transform, blade.blade, steel, pos);
            blade.faces[f].transform.localEulerAngles = new Vector3(0, 0, -a);
            blade.backs[f] = Model("Back" + f, bladeGo.transform, blade.blade, steel, pos);
            blade.backs[f].transform.localEulerAngles = new Vector3(0, 0, -a);
            blade.backs[f].transform.localScale = new Vector3(1, 1, -1);
        }
        blade.stageFace = Model("StageFace", bladeGo.transform, blade.stage, null);
        blade.stageBack = Model("StageBack", bladeGo.transform, blade.stage, null);
        blade.stageBack.transform.localScale = new Vector3(1, 1, -1);
        return weapon;
    }

    /// <summary>An item of parts (each a cuttable box), stacked upward.</summary>
    static Item MakeItem(int index, Transform parent)
    {
        string[] names = { "Apple", "Melon", "Bottle", "Bread", "Cake", "Log", "Ice", "Jelly", "Cheese" };
        var root = Go("Item" + index + names[index % 9], parent);
        var item = root.AddComponent<Item>();
        item.startUnlocked = index == 0;
        item.startCost = 100 + 50 * (index % 9);
        item.quality = 0.5f;
        bool liquid = index % 9 == 2 || index % 9 == 7;
        int parts = 3 + index % 3;
        var color = new Color(0.3f + 0.7f * (index % 3) / 2f, 0.3f + 0.7f * (index / 3 % 3) / 2f, 0.3f + 0.7f * (index / 9) / 2f);
        var mat = Mat(names[index % 9], color);
        var inside = Mat(names[index % 9] + "Inside", Color.white);
        for (int p = 0; p < parts; p++)
        {
            var mesh = Box(Vector3.zero, new Vector3(0.28f - 0.03f * p, 0.1f, 0.28f - 0.03f * p), "Part");
            var part = Model("Part" + p, root.transform, mesh, mat, new Vector3(0, -0.15f + 0.1f * p, 0));
            var body = part.gameObject.AddComponent<Rigidbody>();
            body.isKinematic = true;
            part.gameObject.AddComponent<MeshCollider>().sharedMesh = mesh;
            var c = part.gameObject.AddComponent<Cuttable>();
            c.sliceMaterial = inside;
            c.isLiquid = liquid;
            c.color = color;
        }
        return item;
    }
}
