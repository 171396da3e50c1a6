/*
 * On each enable, stops and clears every particle system in its hierarchy, then restarts them all
 * one frame later through a coroutine.
 */
using UnityEngine;
using System.Collections;

public class CFX_ShurikenThreadFix : MonoBehaviour {

    ParticleSystem[] systems;

	void OnEnable()
    {
        systems = GetComponentsInChildren<ParticleSystem>();
        foreach(ParticleSystem sys in systems)
        {
            sys.Stop(true);
            sys.Clear(true);
        }
        StartCoroutine("WaitFrame");
	}

    IEnumerator WaitFrame()
    {
        // Yielding null resumes on the next frame.
        yield return null;
        foreach(ParticleSystem sys in systems)
        {
            sys.Play(true);
        }
    }
}
