/*
 * Splits a physics body in two when a Weapon hits it, using EzySlice along the plane through the
 * first contact point, with the weapon's forward as the normal. On each hit it calls Hitted on the
 * parent Item, spawns a cut or liquid effect through Effect.active, and pushes the body outward.
 * The upper hull stays on this object and a clone takes the lower hull. Both halves share one
 * lastCut dictionary, so either half ignores the same collider for a second.
 */
using System.Collections.Generic;
using EzySlice;
using System.Linq;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(Rigidbody), typeof(MeshCollider))]
public class Cuttable : MonoBehaviour
{
    public Material sliceMaterial;
    public bool isLiquid;
    public float particlesScale = 1f;
    public Color color;

    private MeshFilter filter;
    private MeshRenderer rend;
    /// <summary>
    /// Seconds a collider must wait before it can cut this body again; checked against lastCut.
    /// </summary>
    private float cutCooldown = 1f;

    public Dictionary <Collider, float> lastCut;
    public Cuttable part { get; private set; }
    public Rigidbody body { get; private set; }
    public MeshCollider coll { get; private set; }

    private void Awake()
    {
        body = GetComponent <Rigidbody>();
        body.drag = 1f;
        body.angularDrag = 1f;
        body.interpolation = RigidbodyInterpolation.Interpolate;
        coll = GetComponent<MeshCollider>();

        var size = coll.bounds.size;
        // Mass scales with bounding-box volume: a 0.2 x 0.5 x 0.2 box gives 10 x 0.02 = 0.2.
        body.mass = 10f * size.x * size.y * size.z;

        filter = GetComponent<MeshFilter>();
        rend = GetComponent<MeshRenderer>();

        lastCut = new Dictionary<Collider, float>();
    }

    private void OnCollisionEnter(Collision collision)
    {
        if (lastCut.ContainsKey(collision.collider) && lastCut[collision.collider] + cutCooldown > Time.time)
        {
            return;
        }
        // The timestamp is written for every collider, weapon or not, so a floor contact also
        // starts its own cooldown.
        lastCut[collision.collider] = Time.time;

        var weapon = collision.gameObject.GetComponentInParent<Weapon>();
        if (weapon == null)
        {
            return;
        }

        var point = collision.contacts[0].point;
        var item = GetComponentInParent<Item>();
        item.Hitted(point);

        if (isLiquid)
        {
            Effect.active.Liquid(point, weapon.transform.forward, particlesScale, color, item.transform);
        }
        else
        {
            Effect.active.Cut(point, weapon.transform.forward, particlesScale, sliceMaterial, item.transform);
        }

        body.isKinematic = false;
        body.AddExplosionForce(400f * body.mass, point, 5f);

        // When the slice fails or a hull is tiny, the return below comes after the effects and
        // force have already been applied.
        var results = gameObject.Slice(point, weapon.transform.forward, sliceMaterial);

        var limit = 5;

        // Hulls under 5 vertices count as too small to split.
        if (results == null || results.lowerHull.vertexCount < limit || results.upperHull.vertexCount < limit)
        {
            return;
        }

        var materials = rend.sharedMaterials;
        // The slice material is appended only once, so the cross-section has a material slot;
        // later cuts find it already present.
        if (!materials.Contains<Material>(sliceMaterial))
        {
            var newMaterials = new Material[materials.Length + 1];
            for (var i = 0; i < materials.Length; i++)
            {
                newMaterials[i] = materials[i];
            }
            newMaterials[newMaterials.Length - 1] = sliceMaterial;
            rend.sharedMaterials = newMaterials;
        }

        filter.mesh = results.upperHull;
        coll.sharedMesh = results.upperHull;

        // Instantiate runs the clone's Awake at once, so its filter, coll and body are set before
        // the next lines use them.
        part = Instantiate<Cuttable>(this, transform.parent);
        // Replaces the clone's fresh dictionary with this one, so both halves share cooldowns.
        part.lastCut = lastCut;
        part.filter.mesh = results.lowerHull;
        part.coll.sharedMesh = results.lowerHull;
        part.body.AddExplosionForce(400f * body.mass, point, 5f);
    }
}
