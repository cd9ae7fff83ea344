/*
 * Bobs the object two units up and down on a sine wave while spinning it steadily.
 */
using UnityEngine;
public class DemoCube : MonoBehaviour
{
	private void Update()
	{
		base.transform.position = Vector3.up * Mathf.Sin(Time.time) * 2f;
		base.transform.Rotate(Vector3.one * 90f * Time.deltaTime);
	}
}
