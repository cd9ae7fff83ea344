/*
 * Counts down effectDuration from each enable. When it runs out, it stops the particle system and
 * its children once and disables any CFX_Demo_Translate on the object.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoStopLoopedEffect : MonoBehaviour
{
	public float effectDuration = 2.5f;
	
	private float aliveTimer;
	
	void OnEnable()
	{
		aliveTimer = effectDuration;
	}
	
	void Update()
	{
		if(aliveTimer > 0)
		{
			aliveTimer -= Time.deltaTime;
			if(aliveTimer <= 0)
			{
				GetComponent<ParticleSystem>().Stop(true);
				CFX_Demo_Translate trans = gameObject.GetComponent<CFX_Demo_Translate>();
				if(trans != null)
				{
					trans.enabled = false;
				}
			}
		}
	}
}
