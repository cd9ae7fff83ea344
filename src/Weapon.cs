/*
 * Drives one weapon model. While idle its rigidbody is kinematic and its box colliders are off.
 * Cut tweens it between two camera rays and turns on physics, colliders and slow motion only
 * during the sweep. Slice turns blade hits into falling pieces and can shorten the blade and break
 * the weapon. OnlyModel strips the physics parts for display, and SetLocked then paints the model
 * with the locked material.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using EzySlice;
using UnityEngine;
using Random = UnityEngine.Random;
public class Weapon : MonoBehaviour
{
	public Blade blade
	{
		get;
		private set;
	}

	public Handle handle
	{
		get;
		private set;
	}

	/// <summary>
	/// Stored as 1 or 0 under id; a missing key reads as 0, so a weapon starts locked.
	/// </summary>
	public bool unlocked
	{
		get
		{
			return Data.Get(this.id, 0) == 1;
		}
		set
		{
			Data.Set(this.id, value ? 1 : 0);
		}
	}

	public bool broken
	{
		get;
		private set;
	}

	/// <summary>
	/// OnlyModel also calls this directly, to gather the references before destroying them.
	/// </summary>
	private void Awake()
	{
		this.body = base.GetComponent<Rigidbody>();
		this.boxes = base.GetComponentsInChildren<BoxCollider>();
		this.blade = base.GetComponentInChildren<Blade>();
		this.handle = base.GetComponentInChildren<Handle>();
		this.broken = false;
	}

	private void Start()
	{
		this.body.isKinematic = true;
		for (int i = 0; i < this.boxes.Length; i++)
		{
			this.boxes[i].enabled = false;
		}
	}

	/// <summary>
	/// Kills running transform tweens, then sequences a 0.5 s move to 2 units along the start ray
	/// while turning to its aim, CutStart, a 0.3 s sweep to 2 units along the end ray, and CutStop.
	/// </summary>
	public Sequence Cut(Ray start, Ray end)
	{
		DOTween.Kill(base.transform, false);
		Sequence sequence = DOTween.Sequence();
		// The cross product is normal to the plane of both rays and serves as the shared up vector
		// for both aims.
		Vector3 up = Vector3.Cross(end.direction, start.direction);
		Quaternion startTilt = Quaternion.Euler(-90f, 180f, 30f);
		Quaternion endTilt = Quaternion.Euler(-90f, 180f, -30f);
		float distance = 2f;
		Vector3 startAngles = (Quaternion.LookRotation(start.direction, up) * startTilt).eulerAngles;
		Vector3 endAngles = (Quaternion.LookRotation(end.direction, up) * endTilt).eulerAngles;
		// With t of 1 this gives the end yaw re-expressed within 180 degrees of the start yaw,
		// e.g. start 10 and end 350 give -10.
		endAngles.y = Mathf.LerpAngle(startAngles.y, endAngles.y, 1f);
		sequence.Append(this.body.DOMove(start.origin + distance * start.direction, 0.5f, false));
		sequence.Join(this.body.DORotate(startAngles, 0.5f, RotateMode.Fast));
		sequence.AppendCallback(this.CutStart);
		sequence.Append(this.body.DOMove(end.origin + distance * end.direction, 0.3f, false));
		sequence.Join(this.body.DORotate(endAngles, 0.3f, RotateMode.Fast));
		sequence.AppendCallback(this.CutStop);
		return sequence;
	}

	/// <summary>
	/// Continuous dynamic collision lets the fast sweep register hits. Time scale and fixed step
	/// both shrink tenfold over 0.25 s, keeping 50 physics steps per real second: 1/0.02 before,
	/// 0.1/0.002 after.
	/// </summary>
	public void CutStart()
	{
		Effect.active.Slash();
		this.body.isKinematic = false;
		this.body.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
		for (int i = 0; i < this.boxes.Length; i++)
		{
			this.boxes[i].enabled = true;
		}
		DOTween.To(() => Time.timeScale, delegate(float x)
		{
			Time.timeScale = x;
		}, 0.1f, 0.25f);
		DOTween.To(() => Time.fixedDeltaTime, delegate(float x)
		{
			Time.fixedDeltaTime = x;
		}, 0.002f, 0.25f);
	}

	/// <summary>
	/// Reverses CutStart and eases time back to 1 and the step back to 0.02.
	/// </summary>
	public void CutStop()
	{
		for (int i = 0; i < this.boxes.Length; i++)
		{
			this.boxes[i].enabled = false;
		}
		this.body.collisionDetectionMode = CollisionDetectionMode.ContinuousSpeculative;
		this.body.isKinematic = true;
		DOTween.To(() => Time.timeScale, delegate(float x)
		{
			Time.timeScale = x;
		}, 1f, 0.25f);
		DOTween.To(() => Time.fixedDeltaTime, delegate(float x)
		{
			Time.fixedDeltaTime = x;
		}, 0.02f, 0.25f);
	}

	/// <summary>
	/// Flies the weapon in 1 s to a point along the ray through mid-width and one third of screen
	/// height, and levels it. Once it is level, an endless 90 degrees per second turn and a 0.1
	/// unit bob start.
	/// </summary>
	private void End()
	{
		Ray ray = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2f, Screen.height / 3f));
		base.transform.DOMove(ray.origin + 2f * ray.direction, 1f, false).OnComplete(delegate()
		{
			base.transform.position = ray.origin + 2f * ray.direction;
		});
		base.transform.DORotate(new Vector3(0f, 0f, 0f), 1f, RotateMode.Fast).OnComplete(delegate()
		{
			base.transform.rotation = Quaternion.Euler(Vector3.zero);
			Debug.Log(DOTween.Kill(base.transform, false));
			base.transform.DORotate(new Vector3(0f, -90f, 0f), 1f, RotateMode.Fast).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);
			base.transform.DOBlendableMoveBy(0.1f * Vector3.up, 1f, false).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutQuad);
		});
	}

	private void OnDisable()
	{
		DOTween.Kill(base.transform, false);
	}

	/// <summary>
	/// Removes the blade component, colliders and rigidbody at once and disables this script. It
	/// then records the renderers, which SetLocked needs, together with their shared materials.
	/// </summary>
	public void OnlyModel()
	{
		this.Awake();
		this.blade.OnlyModel();
		UnityEngine.Object.DestroyImmediate(this.blade);
		for (int i = 0; i < this.boxes.Length; i++)
		{
			UnityEngine.Object.DestroyImmediate(this.boxes[i]);
		}
		UnityEngine.Object.DestroyImmediate(this.body);
		base.enabled = false;
		this.renderers = base.GetComponentsInChildren<MeshRenderer>();
		this.materials = new List<Material>();
		for (int i = 0; i < this.renderers.Length; i++)
		{
			this.materials.AddRange(this.renderers[i].sharedMaterials);
		}
	}

	/// <summary>
	/// Each slot keeps its count but gets the locked material.
	/// </summary>
	public void SetLocked()
	{
		for (int i = 0; i < this.renderers.Length; i++)
		{
			Material[] locked = new Material[this.renderers[i].sharedMaterials.Length];
			for (int j = 0; j < locked.Length; j++)
			{
				locked[j] = Game.active.lockedMaterial;
			}
			this.renderers[i].sharedMaterials = locked;
		}
	}

	/// <summary>
	/// The Player component is disabled at once; its Break runs after a 0.5 s empty sequence.
	/// </summary>
	private void Break()
	{
		this.broken = true;
		this.blade.ToggleGrindable(false);
		Player player = Game.active.player;
		player.enabled = false;
		Sequence sequence = DOTween.Sequence();
		sequence.AppendInterval(0.5f);
		sequence.OnComplete(player.Break);
	}

	/// <summary>
	/// Cuts the first face with a plane through point along Vector3.right and rejects halves of 4
	/// or fewer vertices. cutLower picks the half that flies off, and that one hull mesh is reused
	/// for every face and back.
	/// </summary>
	public void Slice(Vector3 point, bool broken, bool cutLower)
	{
		MeshRenderer meshRenderer = this.blade.faces[0];
		SlicedHull slicedHull = meshRenderer.gameObject.Slice(point, Vector3.right, meshRenderer.sharedMaterial);
		if (slicedHull == null || slicedHull.lowerHull.vertexCount <= 4 || slicedHull.upperHull.vertexCount <= 4)
		{
			return;
		}
		Mesh cutOff = cutLower ? slicedHull.lowerHull : slicedHull.upperHull;
		Mesh kept = cutLower ? slicedHull.upperHull : slicedHull.lowerHull;
		// Each piece is boxed by the mesh bounds with doubled depth, given a small spin and
		// destroyed after 3 s.
		for (int i = 0; i < this.blade.faces.Length; i++)
		{
			GameObject piece = new GameObject();
			piece.layer = LayerMask.NameToLayer("Cuttable");
			piece.transform.position = this.blade.transform.position;
			piece.transform.eulerAngles = this.blade.transform.eulerAngles;
			UnityEngine.Object.Instantiate<MeshRenderer>(this.blade.faces[i], piece.transform, true).GetComponent<MeshFilter>().mesh = cutOff;
			UnityEngine.Object.Instantiate<MeshRenderer>(this.blade.backs[i], piece.transform, true).GetComponent<MeshFilter>().mesh = cutOff;
			BoxCollider boxCollider = piece.AddComponent<BoxCollider>();
			Bounds bounds = cutOff.bounds;
			boxCollider.center = new Vector3(bounds.center.x, bounds.center.y, 0f);
			boxCollider.size = new Vector3(bounds.size.x, bounds.size.y, 2f * bounds.size.z);
			piece.AddComponent<Rigidbody>().AddTorque(new Vector3(0.03f, 0f, 0f), ForceMode.Impulse);
			UnityEngine.Object.Destroy(piece, 3f);
		}
		// Only the broken parameter makes the blade keep the other half and the weapon break.
		if (!broken)
		{
			return;
		}
		for (int j = 0; j < this.blade.faces.Length; j++)
		{
			this.blade.faces[j].GetComponent<MeshFilter>().mesh = kept;
			this.blade.backs[j].GetComponent<MeshFilter>().mesh = kept;
		}
		this.Break();
	}

	/// <summary>
	/// An object with no renderers throws at index 0.
	/// </summary>
	public Bounds GetBounds()
	{
		Renderer[] componentsInChildren = base.GetComponentsInChildren<Renderer>();
		Bounds result = componentsInChildren[0].bounds;
		foreach (Renderer renderer in componentsInChildren)
		{
			result.Encapsulate(renderer.bounds);
		}
		return result;
	}

	[Header("Variables")]
	public string id;

	public bool rotateInSet;

	public MeshRenderer[] renderers;

	public List<Material> materials;

	public bool bonus;

	/// <summary>
	/// Kinematic except between CutStart and CutStop.
	/// </summary>
	private Rigidbody body;

	private BoxCollider[] boxes;
}
