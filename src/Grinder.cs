/*
 * Grinds and sharpens a blade against a spinning ring. Generate turns size, step and curve into a
 * profile of points and sweeps it about X into a closed mesh. Grind tests each profile point
 * against the blade, Sharpen tests a vertical column of points, and both refresh the blade mesh
 * and vibrate when anything was removed. The tested points are the profile added to the world
 * position without rotation, so the spin in Update does not move them.
 */
using UnityEngine;

public class Grinder : MonoBehaviour {
    [Header("Parameters")] public bool autoGenerate = true;
    public Vector3 size = Vector3.one;
    public AnimationCurve curve;
    public float step = 0.1f;
    public int edges = 10;
    public int pointsCount;
    public Vector3[] line;
    public float rotationSpeed = 360;
    public Mesh mesh;

    private Player player => Game.active.player;

    private void Update() {
        // The default of 360 gives one turn per second.
        transform.Rotate(Vector3.left * (rotationSpeed * Time.deltaTime));
    }

    public float Grind(Blade blade) {
        float result = 0;

        // Positive changes spray particles, 1200 per unit but at least one (0.01 gives 12); a
        // change of -1 stops the scan, and the sum is divided by the gaps between points, 12 for
        // 13 points.
        for (int i = 0; i < line.Length; i++) {
            Vector3 position = transform.position + line[i];
            float change = blade.Grind(position, blade.grinderIsRight[blade.stageIndex]);
            if (change > 0) {
                Effect.active.Grind(position, System.Math.Max(1, Mathf.RoundToInt(1200 * change)));
            }

            result += change;
            if (change == -1) {
                break;
            }
        }

        if (result > 0) {
            blade.UpdateMesh(false);
            Effect.active.Vibrating();
        }

        return result / (line.Length - 1);
    }

    public float Sharpen(Blade blade, Vector3 velocity) {
        float result = 0;
        // Samples every step from -size.y to size.y; size.y 1 and step 0.1 give about 21 points,
        // with float rounding of y deciding the last one.
        float y = -size.y;
        while (y <= size.y) {
            Vector3 position = transform.position + y * Vector3.up;
            float change = blade.Sharpen(position, size.x / 2);
            if (change > 0) {
                Effect.active.Sharpen(position, velocity, Mathf.RoundToInt(1200 * change));
            }

            result += change;
            y += step;
        }

        if (result > 0) {
            blade.UpdateMesh(true);
            Effect.active.Vibrating();
        }

        return result / (line.Length - 1);
    }

    private void OnValidate() {
        if (autoGenerate) {
            // Deferred so Generate runs after OnValidate returns.
            Invoke(nameof(Generate), Time.deltaTime);
        }
    }

    private void Generate() {
        // size.x 1 and step 0.1 give 13 points: flat endpoints at y 0 around 11 samples over curve
        // time 0 to 1, sunk by size.y times the curve.
        pointsCount = Mathf.RoundToInt(size.x / step) + 3;
        line = new Vector3[pointsCount];
        line[0] = new Vector3(-0.5f * size.x, 0, 0);
        for (int i = 1; i < pointsCount - 1; i++) {
            float time = 1.0f * (i - 1) / (pointsCount - 3);
            line[i] = new Vector3(size.x * (time - 0.5f), -size.y * curve.Evaluate(time), 0);
        }

        line[pointsCount - 1] = new Vector3(0.5f * size.x, 0, 0);

        Vector3[] vertices = new Vector3[edges * pointsCount];
        for (int edge = 0; edge < edges; edge++) {
            for (int i = 0; i < pointsCount; i++) {
                // Ring number edge is turned 360 * edge / (edges - 1) degrees, so the first and
                // last rings coincide, letting V run from 0 to 10 without wrapping.
                vertices[edge * pointsCount + i] = Quaternion.Euler(360f * edge / (edges - 1), 0, 0) * line[i];
            }
        }

        Vector2[] uvs = new Vector2[edges * pointsCount];
        for (int edge = 0; edge < edges; edge++) {
            uvs[edge * pointsCount] = new Vector2(-1, 10.0f * edge / (edges - 1));
            for (int i = 1; i < pointsCount - 1; i++) {
                uvs[edge * pointsCount + i] = new Vector2(1.0f * i / (pointsCount - 1), 10.0f * edge / (edges - 1));
            }

            uvs[edge * pointsCount + pointsCount - 1] = new Vector2(3, 10.0f * edge / (edges - 1));
        }

        mesh = RoundMesh(vertices, edges, pointsCount);
        mesh.uv = uvs;
        mesh.RecalculateBounds();
        mesh.RecalculateNormals();
        GetComponent<MeshFilter>().sharedMesh = mesh;
    }

    private Mesh RoundMesh(Vector3[] vertices, int layersCount, int pointsCount) {
        // Room for layersCount strips of two triangles per gap: one strip between each pair of
        // neighbouring rings and one closing the last ring onto the first.
        int[] triangles = new int[6 * layersCount * (pointsCount - 1)];
        int triangleIndex = 0;
        for (int layer = 0; layer < layersCount - 1; layer++) {
            for (int p = 0; p < pointsCount - 1; p++) {
                triangles[triangleIndex++] = layer * pointsCount + p;
                triangles[triangleIndex++] = (layer + 1) * pointsCount + p;
                triangles[triangleIndex++] = layer * pointsCount + p + 1;
                triangles[triangleIndex++] = layer * pointsCount + p + 1;
                triangles[triangleIndex++] = (layer + 1) * pointsCount + p;
                triangles[triangleIndex++] = (layer + 1) * pointsCount + p + 1;
            }
        }

        for (int i = 0; i < pointsCount - 1; i++) {
            triangles[triangleIndex++] = (layersCount - 1) * pointsCount + i;
            triangles[triangleIndex++] = i;
            triangles[triangleIndex++] = (layersCount - 1) * pointsCount + i + 1;
            triangles[triangleIndex++] = (layersCount - 1) * pointsCount + i + 1;
            triangles[triangleIndex++] = i;
            triangles[triangleIndex++] = i + 1;
        }

        return new Mesh {vertices = vertices, triangles = triangles};
    }
}
