/*
 * Deforms a blade mesh as it is ground and sharpened, and tracks how far it has strayed from its
 * starting outline. Prepare copies the meshes, flattens the blade into a slab and animates the
 * stacked faces into place. GrindStage or SharpenStage then lays out a highlighted band (the stage
 * mesh) for the player to remove. Grind and Sharpen map a world point to a column and pull edge
 * vertices inward, shrinking stageDelta and growing delta; UpdateMesh must follow to push the
 * arrays into the meshes. SharpenBlades spawns one clone per extra face and forwards Sharpen,
 * IsStageDone and UpdateMesh to them, and FinishBlades returns the faces to their stored poses.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Blade : MonoBehaviour
{
    /// <summary>
    /// The shown code only tests these against Mathf.Epsilon: a positive rightBlade lets Sharpen
    /// cut the right band, and a positive leftBlade makes SharpenStage build a second band on the
    /// left.
    /// </summary>
    [Range (0f, 0.1f)]
    public float leftBlade = 0f;
    [Range (0f, 0.1f)]
    public float rightBlade = 0f;
    public bool collideAllBlades = false;

    [Header ("Links")]
    public Transform grindersParent;
    public MeshRenderer stageFace;
    public MeshRenderer stageBack;
    public MeshRenderer[] faces;
    public MeshRenderer[] backs;

    [Header ("Variables")]
    public int pointsCount;
    /// <summary>
    /// MakeBrick puts the edges at -size.x and +size.x, z is the slab thickness and the spacing
    /// used to stack faces, and centerY uses half of y.
    /// </summary>
    public Vector3 size = new Vector3 (0.2f, 1f, 0.01f);
    /// <summary>
    /// Vertical spacing between columns: a local y maps to column round(y / step) + 2, so with step
    /// 0.05 a point at y 0.1 hits column 4.
    /// </summary>
    public float step = 0.05f;
    [Header ("Parameters")]
    public bool autoGenerate = true;
    public Mesh blade;
    public Mesh stage;
    public int stageIndex = 0;
    /// <summary>
    /// grinders, grinderIsRight and stagePoints are indexed by stage; stagePoints holds pointsCount
    /// targets per stage, stage k starting at k * pointsCount.
    /// </summary>
    public List<Grinder> grinders;
    public List<bool> grinderIsRight;
    public List<Vector3> stagePoints;
    /// <summary>
    /// Accumulated distance of the edges from their starting outline: Grind grows it, a break sets
    /// it to pointsCount, and Perfect resets it to 0.
    /// </summary>
    public float delta = 0f;
    /// <summary>
    /// Band width still left in the current stage, summed over columns; starts at stageMax and
    /// shrinks as material is removed.
    /// </summary>
    public float stageDelta = 0;
    public float stageMax;
    /// <summary>
    /// Vertex arrays hold six rows of pointsCount columns, with row r, column i at r * pointsCount
    /// + i; row 0 is the left edge and row 5 the right edge, while the stage arrays use rows 0 and
    /// 1 as the band's two sides.
    /// </summary>
    private Vector3[] vertices;
    /// <summary>
    /// Outline as it was before Prepare changed anything; every deviation and bevel width is
    /// measured against it.
    /// </summary>
    private Vector3[] bladeVertices;
    private Vector3[] stageVertices;
    private Vector2[] uv;
    public MeshRenderer leftFace;
    public MeshRenderer leftBack;
    public Mesh left;
    private Vector3[] leftVertices;
    private Vector3[] positions;
    private Vector3[] angles;
    private Blade[] other;

    public float centerX { get { return transform.localPosition.x; } }
    public float centerY { get { return transform.localPosition.y + size.y / 2f; } }
    public Grinder grinder { get { return grinders[stageIndex]; } }
    /// <summary>
    /// Delta 0 gives 1 (the clamp input is -0.01), delta 5 gives 1 - 0.49 = 0.51, and any delta of
    /// 10.1 or more gives 0.
    /// </summary>
    public float quality { get { return 1 - Mathf.Clamp01(0.1f * delta - 0.01f); } }
    /// <summary>
    /// Rises from 0 while the band is untouched to 1 when it is gone; stageMax 0.5 with stageDelta
    /// 0.1 gives 0.8.
    /// </summary>
    public float stageProgress { get { return 1f - Mathf.Clamp01(stageDelta / stageMax); } }
    public bool isAxe { get { return transform.localPosition.y > 0.2f; } }

    public void OnlyModel()
    {
        ToggleGrindable(false);
    }

    /// <summary>
    /// Must run before the other methods: it fills vertices, uv and stageVertices, which they all
    /// index, and records the face poses that FinishBlades returns to.
    /// </summary>
    public void Prepare()
    {
        // The outline is read before cloning; the clone is shared by every face and back, so one
        // edit shows on all of them.
        bladeVertices = blade.vertices;

        blade = Instantiate(blade);
        for (int i = 0; i < faces.Length; i++)
        {
            faces[i].GetComponent<MeshFilter>().mesh = blade;
            backs[i].GetComponent<MeshFilter>().mesh = blade;
        }
        vertices = blade.vertices;
        uv = blade.uv;
        MakeBrick();

        stage = Instantiate(stage);
        stageFace.GetComponent<MeshFilter>().mesh = stage;
        stageBack.GetComponent<MeshFilter>().mesh = stage;
        stageVertices = stage.vertices;
        // The stage renderers pulse from the start but stay hidden until the slide-in ends.
        Blink(stageBack);
        Blink(stageFace);
        ToggleGrindable(false);

        positions = new Vector3[faces.Length];
        angles = new Vector3[faces.Length];
        Sequence seq = DOTween.Sequence();
        // Faces are stacked 2 * size.z apart around zero: three faces with size.z 0.01 give d =
        // -0.02 and z positions of -0.02, 0 and 0.02.
        float d = -(faces.Length - 1) * size.z;
        for (int i = 0; i < faces.Length; i++)
        {
            positions[i] = faces[i].transform.localPosition;
            angles[i] = faces[i].transform.localEulerAngles;
            faces[i].transform.localPosition = backs[i].transform.localPosition = new Vector3(0f, 0f, d + 2 * i * size.z);
            faces[i].transform.localEulerAngles = backs[i].transform.localEulerAngles = Vector3.zero;
        }
        // The stage face and back are moved by d along z in opposite directions, matching the
        // outermost faces' offset.
        stageFace.transform.localPosition += d * Vector3.forward;
        stageBack.transform.localPosition -= d * Vector3.forward;
        // Every face but the last starts 2 units to the left and slides to x 0 over one second.
        // Face i starts at (n - i - 1) * 0.5 s, so with three faces, face 1 starts at 0.5 s and
        // face 0 at 1 s, and the stage appears when that slide ends at 2 s.
        for (int i = 0; i < faces.Length - 1; i++)
        {
            faces[i].transform.localPosition -= 2f * Vector3.right;
            backs[i].transform.localPosition -= 2f * Vector3.right;
            seq.Insert((faces.Length - i - 1) * 0.5f, faces[i].transform.DOLocalMoveX(0f, 1f));
            seq.Insert((faces.Length - i - 1) * 0.5f, backs[i].transform.DOLocalMoveX(0f, 1f));
        }
        seq.AppendCallback(() => ToggleGrindable(true));
    }

    /// <summary>
    /// Turns the copied mesh into a flat slab: rows 0–2 go to -size.x, rows 3–5 to +size.x, inner
    /// rows 1–4 get thickness size.z, and the end columns of rows 0, 1, 4 and 5 are pinched to x 0.
    /// The UVs are copied from the new positions.
    /// </summary>
    private void MakeBrick()
    {
        for (int j = 0; j < 3; j++)
            for (int i = 0; i < pointsCount; i++)
                vertices[j * pointsCount + i].x = -size.x;

        for (int j = 3; j < 6; j++)
            for (int i = 0; i < pointsCount; i++)
                vertices[j * pointsCount + i].x = size.x;

        for (int j = 1; j < 5; j++)
            for (int i = 0; i < pointsCount; i++)
                vertices[j * pointsCount + i].z = size.z;

        vertices[l0].x = vertices[l1].x = 0;
        vertices[l0 + pointsCount - 1].x = vertices[l1 + pointsCount - 1].x = 0;
        vertices[l4].x = vertices[l5].x = 0;
        vertices[l4 + pointsCount - 1].x = vertices[l5 + pointsCount - 1].x = 0;

        blade.vertices = vertices;
        blade.RecalculateNormals();
        for (int i = 0; i < uv.Length; i++)
            uv[i] = vertices[i];
        blade.uv = uv;
    }

    /// <summary>
    /// Возвращает глубину
    /// </summary>
    public float Grind(Vector3 point, bool isRight)
    {
        // Returns 0 without touching the mesh when the column is outside 2..pointsCount-3 or the
        // point hasn't reached the edge on the grinder's side. Otherwise it returns the depth from
        // the private Grind, or -1 if the cut went through.
        Vector3 localPoint = faces[0].transform.InverseTransformPoint(point);
        int i = Mathf.RoundToInt(localPoint.y / step) + 2;
        float add = 0;
        if (i < 2 || i > pointsCount - 3 || (!isRight && vertices[l0 + i].x >= localPoint.x) || (isRight && vertices[l5 + i].x <= localPoint.x))
            return add;

        // The clamp stops a point beyond the far side from pushing vertices outside the slab.
        localPoint.x = Mathf.Clamp(localPoint.x, -size.x, size.x);

        add = Grind(i, isRight, localPoint.x);

        // The two outer columns at each end are never hit directly, so they follow columns 2 and
        // pointsCount - 3 to keep the ends in line.
        if (i == 2)
        {
            Grind(0, isRight, localPoint.x);
            Grind(1, isRight, localPoint.x);
        }
        if (i == pointsCount - 3)
        {
            Grind(pointsCount - 2, isRight, localPoint.x);
            Grind(pointsCount - 1, isRight, localPoint.x);
        }

        // A break sets delta to pointsCount, which drives quality to 0 once pointsCount is 11 or
        // more, and the mesh is pushed at once.
        if (IsBroken(i))
        {
            add = -1;
            delta = pointsCount;
            UpdateMesh(false);
        }

        return add;
    }

    /// <summary>
    /// Индекс i или i + 1 уже известен, что задет
    /// </summary>
    private bool IsBroken(int i)
    {
        // Acts only when column i has zero width: it flattens that column, plus the two end
        // columns when i is an end column. A hole away from the ends, next to a column that still
        // has width, is a break (true) between 20% and 80% of the height. Nearer the ends, Slice
        // is told there is no break and the piece beyond the hole is collapsed onto the cut. With
        // pointsCount 20, a hole at column 12 breaks, while one at 16 trims the tip.
        bool res = false;

        if (Mathf.Approximately(vertices[l0 + i].x, vertices[l5 + i].x))
        {
            for (int j = 1; j <= 4; j++)
                vertices[j * pointsCount + i].z = 0f;

            if (i == 2)
            {
                for (int j = 1; j <= 4; j++)
                {
                    vertices[j * pointsCount].z = vertices[j * pointsCount + 1].z = 0f;
                }
            }
            else if (i == pointsCount - 3)
            {
                for (int j = 1; j <= 4; j++)
                {
                    vertices[j * pointsCount + pointsCount - 2].z = vertices[j * pointsCount + pointsCount - 1].z = 0f;
                }
            }
            else if (i >= pointsCount / 2 && !Mathf.Approximately(vertices[l0 + i + 1].x, vertices[l5 + i + 1].x))
            {
                res = i < 0.8f * pointsCount;
                Game.active.weapon.Slice(transform.TransformPoint(vertices[l0 + i]), res, true);
                if (!res)
                {
                    // Walks outward from the cut until it meets a column that is already zero
                    // wide, always including the last column. Each column moves to the cut's x, so
                    // delta swaps the old deviation for the new one and stageDelta loses that
                    // column's band width.
                    for (int j = i + 1; j < pointsCount && (!Mathf.Approximately(vertices[l0 + j].x, vertices[l5 + j].x) || j == pointsCount - 1); j++)
                    {
                        delta -= Mathf.Abs(vertices[l5 + j].x - bladeVertices[l5 + j].x) - Mathf.Abs(vertices[l0 + i].x - bladeVertices[l5 + j].x);
                        delta -= Mathf.Abs(vertices[l0 + j].x - bladeVertices[l0 + j].x) - Mathf.Abs(vertices[l0 + i].x - bladeVertices[l0 + j].x);
                        for (int k = 0; k < 6; k++)
                        {
                            vertices[k * pointsCount + j].x = vertices[l0 + i].x;
                            vertices[k * pointsCount + j].z = 0f;
                        }
                        stageDelta -= stageVertices[l1 + j].x - stageVertices[l0 + j].x;
                        stageVertices[l0 + j].x = stageVertices[l1 + j].x = vertices[l0 + i].x;
                    }
                }
            }
            else if (i <= pointsCount / 2 && !Mathf.Approximately(vertices[l0 + i - 1].x, vertices[l5 + i - 1].x))
            {
                res = i > 0.2f * pointsCount;
                Game.active.weapon.Slice(transform.TransformPoint(vertices[l0 + i]), res, false);
                if (!res)
                {
                    // Same as the loop above, walking toward column 0, which is always included.
                    for (int j = i - 1; j >= 0 && (!Mathf.Approximately(vertices[l0 + j].x, vertices[l5 + j].x) || j == 0); j--)
                    {
                        delta -= Mathf.Abs(vertices[l5 + j].x - bladeVertices[l5 + j].x) - Mathf.Abs(vertices[l0 + i].x - bladeVertices[l5 + j].x);
                        delta -= Mathf.Abs(vertices[l0 + j].x - bladeVertices[l0 + j].x) - Mathf.Abs(vertices[l0 + i].x - bladeVertices[l0 + j].x);
                        for (int k = 0; k < 6; k++)
                        {
                            vertices[k * pointsCount + j].x = vertices[l0 + i].x;
                            vertices[k * pointsCount + j].z = 0f;
                        }
                        stageDelta -= stageVertices[l1 + j].x - stageVertices[l0 + j].x;
                        stageVertices[l0 + j].x = stageVertices[l1 + j].x = vertices[l0 + i].x;
                    }
                }

            }

        }

        return res;
    }

    /// <summary>
    /// Индекс известен, что валиден, возвращает штраф к качеству
    /// </summary>
    private float Grind(int i, bool isRight, float x)
    {
        // Moves every row of column i that lies beyond x onto x from the grinder's side, keeping
        // uv x in step. delta grows by how much farther the edge now is from its start, and
        // stageDelta shrinks by how much the band narrowed. Example: right edge 0.2 at its start,
        // x 0.15, band 0.1–0.2: returns 0.05, the band becomes 0.1–0.15, stageDelta falls by 0.05
        // and delta rises by 0.05.
        float res = 0f;

        if (isRight)
        {
            res = vertices[l5 + i].x - x;
            float d = Mathf.Abs(vertices[l5 + i].x - bladeVertices[l5 + i].x);
            for (int j = 0; j <= 5; j++)
            {
                if (vertices[j * pointsCount + i].x > x)
                    vertices[j * pointsCount + i].x = uv[j * pointsCount + i].x = x;
            }
            float d1 = Mathf.Abs(vertices[l5 + i].x - bladeVertices[l5 + i].x);
            delta -= (d - d1);
            d = stageVertices[l1 + i].x - stageVertices[l0 + i].x;
            for (int j = 0; j <= 1; j++)
            {
                if (stageVertices[j * pointsCount + i].x > x)
                    stageVertices[j * pointsCount + i].x = x;
            }
            d1 = stageVertices[l1 + i].x - stageVertices[l0 + i].x;
            stageDelta -= (d - d1);

        }
        else
        {
            res = x - vertices[l0 + i].x;
            float d = Mathf.Abs(vertices[l0 + i].x - bladeVertices[l0 + i].x);
            for (int j = 5; j >= 0; j--)
            {
                if (vertices[j * pointsCount + i].x < x)
                    vertices[j * pointsCount + i].x = uv[j * pointsCount + i].x = x;
            }
            float d1 = Mathf.Abs(vertices[l0 + i].x - bladeVertices[l0 + i].x);
            delta -= (d - d1);

            d = stageVertices[l1 + i].x - stageVertices[l0 + i].x;
            for (int j = 0; j <= 1; j++)
            {
                if (stageVertices[j * pointsCount + i].x < x)
                    stageVertices[j * pointsCount + i].x = x;
            }
            d1 = stageVertices[l1 + i].x - stageVertices[l0 + i].x;
            stageDelta -= (d - d1);
        }

        return res;
    }

    public bool IsStageDone()
    {
        // Once SharpenBlades has run, this stageDelta already includes the clones' reductions.
        if (stageDelta <= 0.02f)
            return true;

        // Otherwise every interior column of this blade's bands must be under 0.01 wide, and each
        // clone must also be done.
        bool b = MaxDelta(stageVertices) < 0.01f && (leftVertices == null || MaxDelta(leftVertices) < 0.01f);

        if (other != null)
            for (int i = 0; i < other.Length; i++)
                b &= other[i].IsStageDone();

        return b;
    }

    /// <summary>
    /// Без краев
    /// </summary>
    private float MaxDelta(Vector3[] points)
    {
        // Widest interior column of a band, measured as row 1 minus row 0.
        float max = 0f;
        for (int i = 2; i < pointsCount - 2; i++)
            max = Mathf.Max(max, points[l1 + i].x - points[l0 + i].x);

        return max;
    }

    public float Sharpen(Vector3 point, float width)
    {
        Vector3 localPoint = faces[0].transform.InverseTransformPoint(point);
        int i = Mathf.RoundToInt(localPoint.y / step) + 2;
        float removed = 0;
        // Unlike Grind, any column from 0 to pointsCount - 1 is accepted.
        if (i < 0 || i >= pointsCount)
            return removed;

        // A point within width of row 4 cuts the right band, and within width of row 1 the left
        // band.
        float dr = Mathf.Abs(vertices[l1 + i].x - localPoint.x);
        float dl = Mathf.Abs(vertices[l4 + i].x - localPoint.x);

        if (rightBlade > Mathf.Epsilon && dl < width)
        {
            // The inner rows are pulled to the band's inner side in one stroke, and removed
            // reports the band's width there. stageDelta is charged only on the first row that
            // moves, since the band is then zero wide. z is capped at the original thickness and
            // zeroed on the two end columns.
            localPoint.x = stageVertices[l0 + i].x;
            removed += stageVertices[l1 + i].x - stageVertices[l0 + i].x;
            for (int j = 1; j <= 4; j++)
            {
                if (vertices[j * pointsCount + i].x > localPoint.x)
                {
                    vertices[j * pointsCount + i].x = uv[j * pointsCount + i].x = localPoint.x;
                    stageDelta -= (stageVertices[l1 + i].x - stageVertices[l0 + i].x);
                    stageVertices[l0 + i].x = stageVertices[l1 + i].x = localPoint.x;
                }
                vertices[j * pointsCount + i].z = Mathf.Min(vertices[j * pointsCount + i].z, bladeVertices[j * pointsCount + i].z);
                if (i < 1 || i > pointsCount - 2)
                    vertices[j * pointsCount + i].z = 0f;
            }
        }

        if (leftBlade > Mathf.Epsilon && dr < width)
        {
            localPoint.x = leftVertices[l1 + i].x;
            removed += leftVertices[l1 + i].x - leftVertices[l0 + i].x;
            for (int j = 4; j >= 1; j--)
            {
                if (vertices[j * pointsCount + i].x < localPoint.x)
                {
                    vertices[j * pointsCount + i].x = uv[j * pointsCount + i].x = localPoint.x;
                    stageDelta -= (leftVertices[l1 + i].x - leftVertices[l0 + i].x);
                    leftVertices[l0 + i].x = leftVertices[l1 + i].x = localPoint.x;
                }
                vertices[j * pointsCount + i].z = Mathf.Min(vertices[j * pointsCount + i].z, bladeVertices[j * pointsCount + i].z);
                if (i < 1 || i > pointsCount - 2)
                    vertices[j * pointsCount + i].z = 0f;
            }
        }

        // Each clone is sharpened at the same world point; this stageDelta takes on the clones'
        // reductions, and removed becomes the widest cut among all copies.
        if (other != null)
            for (int j = 0; j < other.Length; j++)
            {
                float d = other[j].stageDelta;
                removed = Mathf.Max(removed, other[j].Sharpen(point, width));
                stageDelta -= d - other[j].stageDelta;
            }

        return removed;
    }

    /// <summary>
    /// Grind, Sharpen and the stage setups only change the arrays; this pushes them into the meshes
    /// here and in every clone, recalculating normals only on request.
    /// </summary>
    public void UpdateMesh(bool recalculateNormal)
    {
        stage.vertices = stageVertices;
        if (left != null)
            left.vertices = leftVertices;

        blade.vertices = vertices;
        blade.uv = uv;
        if (recalculateNormal)
            blade.RecalculateNormals();

        if (other != null)
            for (int i = 0; i < other.Length; i++)
                other[i].UpdateMesh(recalculateNormal);
    }

    private void Blink(MeshRenderer renderer)
    {
        // Reading renderer.material gives this renderer its own material instance, so the endless
        // 0.5 s yoyo between alpha 0.2 and 0.5 affects only it.
        renderer.material = Game.active.stageMaterial;
        Color a = new Color(1, 1, 1, 0.2f);
        Color b = new Color(1, 1, 1, 0.5f);
        renderer.material.color = a;
        renderer.material.DOColor(b, 0.5f).SetEase(Ease.InSine).SetLoops(-1, LoopType.Yoyo);
    }

    public void ToggleGrindable(bool show)
    {
        // The face's state stands for both renderers, which are always switched together.
        if (stageFace.gameObject.activeSelf == show)
            return;

        stageFace.gameObject.SetActive(show);
        stageBack.gameObject.SetActive(show);
    }

    /// <summary>
    /// Возвращает нужно ли анимировать перелом
    /// </summary>
    public bool GrindStage(int index)
    {
        // Out-of-range indices are clamped to a valid stage. A right-side grinder's band runs from
        // the stage target, kept between the edges, to the right edge; a left-side one runs from
        // the left edge to the target.
        stageIndex = Mathf.Clamp(index, 0, grinders.Count - 1);
        int j = stageIndex * pointsCount;
        stageMax = 0f;
        for (int i = 0; i < pointsCount; i++)
        {
            stageVertices[l0 + i].x = grinderIsRight[stageIndex] ?
                Mathf.Max(Mathf.Min(stagePoints[j + i].x, vertices[l5 + i].x), vertices[l0 + i].x) :
                vertices[l0 + i].x;
            stageVertices[l1 + i].x = grinderIsRight[stageIndex] ?
                vertices[l5 + i].x :
                Mathf.Min(Mathf.Max(stagePoints[j + i].x, vertices[l0 + i].x), vertices[l5 + i].x);
            stageMax += stageVertices[l1 + i].x - stageVertices[l0 + i].x;
        }
        stage.vertices = stageVertices;
        stage.RecalculateNormals();
        stageDelta = stageMax;

        // True when the grinder switches sides from the previous stage, as with grinderIsRight
        // [true, false] at index 1; stage 0 never returns true.
        return 0 != stageIndex && grinderIsRight[stageIndex - 1] != grinderIsRight[stageIndex];
    }

    /// <remarks>
    /// Animates blade if <paramref name="hasOther"/> is true.
    /// </remarks>
    public void SharpenStage(bool hasOther = true)
    {
        stageMax = 0f;
        for (int i = 0; i < pointsCount; i++)
        {
            // The right band runs from the right edge minus the original gap between rows 4 and 5,
            // clamped to the slab and never left of the left edge, out to the right edge.
            float x = Mathf.Clamp(vertices[l5 + i].x - (bladeVertices[l5 + i].x - bladeVertices[l4 + i].x), -size.x, size.x);
            stageVertices[l0 + i].x = Mathf.Max(x, vertices[l0 + i].x);
            stageVertices[l1 + i].x = vertices[l5 + i].x;
            stageMax += stageVertices[l1 + i].x - stageVertices[l0 + i].x;
        }
        stage.vertices = stageVertices;
        stage.RecalculateNormals();

        // Adds a second band on its own mesh copy and renderers under this transform. It runs from
        // the left edge to the left edge plus the original gap between rows 0 and 1, capped at the
        // right edge, and its width adds to stageMax.
        if (leftBlade > Mathf.Epsilon)
        {
            left = Instantiate(stage);
            leftVertices = left.vertices;
            for (int i = 0; i < pointsCount; i++)
            {
                float x = Mathf.Clamp(vertices[l0 + i].x + (bladeVertices[l1 + i].x - bladeVertices[l0 + i].x), -size.x, size.x);
                leftVertices[l0 + i].x = vertices[l0 + i].x;
                leftVertices[l1 + i].x = Mathf.Min(x, vertices[l5 + i].x);
                stageMax += leftVertices[l1 + i].x - leftVertices[l0 + i].x;
            }
            left.vertices = leftVertices;
            left.RecalculateNormals();
            leftFace = Instantiate(stageFace, transform);
            leftFace.GetComponent<MeshFilter>().mesh = left;
            leftBack = Instantiate(stageBack, transform);
            leftBack.GetComponent<MeshFilter>().mesh = left;
        }
        stageDelta = stageMax;

        if (hasOther)
            SharpenBlades();
    }

    private Sequence SharpenBlades()
    {
        // Copies sit 0.7 / faces.Length apart around zero, offset by this blade's x: three faces
        // give d 0.233 and a first position of -0.233 minus localPosition.x.
        Vector3 d = new Vector3(0.7f / faces.Length, 0);
        Vector3 pos = (-(faces.Length - 1)) * d / 2 - transform.localPosition.x * Vector3.right;
        // Extra faces are hidden; each is replaced by a full clone of this blade that owns one
        // face and its own meshes.
        for (int i = 1; i < faces.Length; i++)
        {
            faces[i].gameObject.SetActive(false);
            backs[i].gameObject.SetActive(false);
        }

        Sequence seq = DOTween.Sequence();
        seq.Join(faces[0].transform.DOLocalMove(pos, 1f));
        seq.Join(backs[0].transform.DOLocalMove(pos, 1f));
        seq.Join(stageFace.transform.DOLocalMove(pos, 1f));
        seq.Join(stageBack.transform.DOLocalMove(pos, 1f));
        if (left != null)
        {
            seq.Join(leftFace.transform.DOLocalMove(pos, 1f));
            seq.Join(leftBack.transform.DOLocalMove(pos, 1f));
        }

        other = new Blade[faces.Length - 1];
        for (int i = 0; i < faces.Length - 1; i++)
        {
            other[i] = Instantiate(this, transform.parent);
            // Clones start from the same original outline and this blade's per-copy band total.
            other[i].bladeVertices = bladeVertices;
            other[i].stageMax = stageMax;
            other[i].stageDelta = stageMax;

            other[i].PrepareOther();
            seq.Join(other[i].faces[0].transform.DOLocalMove(pos + (i + 1) * d, 1f));
            seq.Join(other[i].backs[0].transform.DOLocalMove(pos + (i + 1) * d, 1f));
            seq.Join(other[i].stageFace.transform.DOLocalMove(pos + (i + 1) * d, 1f));
            seq.Join(other[i].stageBack.transform.DOLocalMove(pos + (i + 1) * d, 1f));
            if (other[i].left != null)
            {
                seq.Join(other[i].leftFace.transform.DOLocalMove(pos + (i + 1) * d, 1f));
                seq.Join(other[i].leftBack.transform.DOLocalMove(pos + (i + 1) * d, 1f));
            }
        }
        // This blade's totals now cover all copies, matching how Sharpen forwards the clones'
        // reductions into stageDelta.
        stageMax *= faces.Length;
        stageDelta *= faces.Length;

        return seq;
    }

    private void PrepareOther()
    {
        // The clone gets its own copies of the meshes it holds, so grinding one copy leaves the
        // others unchanged.
        blade = Instantiate(blade);
        faces[0].GetComponent<MeshFilter>().mesh = blade;
        backs[0].GetComponent<MeshFilter>().mesh = blade;
        vertices = blade.vertices;
        uv = blade.uv;

        stage = Instantiate(stage);
        stageFace.GetComponent<MeshFilter>().mesh = stage;
        stageBack.GetComponent<MeshFilter>().mesh = stage;
        stageVertices = stage.vertices;

        if (left != null)
        {
            left = Instantiate(left);
            leftFace.GetComponent<MeshFilter>().mesh = left;
            leftBack.GetComponent<MeshFilter>().mesh = left;
            leftVertices = left.vertices;
        }
    }

    /// <summary>
    /// Returns FinishBlades animation sequence to add it to the outer sequence
    /// </summary>
    public Sequence FinishBlades()
    {
        // Needs the poses Prepare recorded. Each face and back tweens back over one second; when
        // clones exist, each is hidden and its matching face first jumps to the clone's world
        // position.
        Sequence seq = DOTween.Sequence();
        seq.Join(faces[0].transform.DOLocalMove(positions[0], 1f));
        seq.Join(faces[0].transform.DOLocalRotate(angles[0], 1f));
        seq.Join(backs[0].transform.DOLocalMove(positions[0], 1f));
        seq.Join(backs[0].transform.DOLocalRotate(angles[0], 1f));
        for (int i = 1; i < faces.Length; i++)
        {
            if (other != null)
            {
                other[i - 1].gameObject.SetActive(false);
                faces[i].transform.position = other[i - 1].faces[0].transform.position;
                backs[i].transform.position = other[i - 1].backs[0].transform.position;
            }

            faces[i].gameObject.SetActive(true);
            backs[i].gameObject.SetActive(true);
            seq.Join(faces[i].transform.DOLocalMove(positions[i], 1f));
            seq.Join(faces[i].transform.DOLocalRotate(angles[i], 1f));
            seq.Join(backs[i].transform.DOLocalMove(positions[i], 1f));
            seq.Join(backs[i].transform.DOLocalRotate(angles[i], 1f));
        }

        return seq;
    }

    public void Perfect()
    {
        // Restores the starting outline: vertices is set to the bladeVertices array, and uv is
        // rebuilt from it before the mesh and normals are refreshed.
        delta = 0f;
        ToggleGrindable(false);
        vertices = bladeVertices;
        for (int i = 0; i < uv.Length; i++)
            uv[i] = vertices[i];
        UpdateMesh(recalculateNormal: true);
    }

    /// <summary>
    /// Row offsets: l0 and l5 are the edges and l1 and l4 the rows next to them; in the stage
    /// arrays, l0 and l1 are the band's two sides.
    /// </summary>
    private int l0 { get { return 0; } }
    private int l1 { get { return pointsCount; } }
    private int l4 { get { return 4 * pointsCount; } }
    private int l5 { get { return 5 * pointsCount; } }
}
