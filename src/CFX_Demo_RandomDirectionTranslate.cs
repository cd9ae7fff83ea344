/*
 * Moves the object each frame, in local space, along a random direction chosen at start.
 */
using UnityEngine;

public class CFX_Demo_RandomDirectionTranslate : MonoBehaviour
{
	public float speed = 30;
	public Vector3 baseDir = Vector3.zero;
	public Vector3 axis = Vector3.forward;
	public bool gravity;

	private Vector3 dir;

	void Start()
	{
		// The vector is normalized, masked by axis, then offset by baseDir. The default axis keeps
		// only Z, which lies between 0 and 1.
		dir = new Vector3(Random.Range(0f, 360f), Random.Range(0f, 360f), Random.Range(0f, 360f)).normalized;
		dir.Scale(axis);
		dir += baseDir;
	}

	void Update()
	{
		transform.Translate(dir * speed * Time.deltaTime);
		if(gravity)
		{
			transform.Translate(Physics.gravity * Time.deltaTime);
		}
	}
}
