/*
 * Counts down effectDuration seconds from each enable, then stops the particle system with its
 * children and disables a CFX_Demo_Translate on the same object if present.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoStopLoopedEffect : MonoBehaviour {

	public float effectDuration = 2.5f;

	private float _timer;

	void OnEnable()
	{
		_timer = effectDuration;
	}

	void Update()
	{
		if (_timer > 0)
		{
			// The outer check makes the stop run once per enable: after the timer drops to zero or
			// below, Update does nothing further.
			_timer -= Time.deltaTime;
			if (_timer <= 0)
			{
				this.GetComponent<ParticleSystem>().Stop(true);
				CFX_Demo_Translate dt = gameObject.GetComponent<CFX_Demo_Translate>();
				if (dt != null)
					dt.enabled = false;
			}
		}
	}
}
