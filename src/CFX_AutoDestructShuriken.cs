/*
 * Polls the attached particle system every half second after each enable. Once neither it nor its
 * children hold live particles, it deactivates the GameObject or destroys it, depending on
 * OnlyDeactivate, and then stops polling.
 */
using UnityEngine;
using System.Collections;

//Auto Destruction script for particle systems
[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
    public bool OnlyDeactivate;

    void OnEnable()
    {
        StartCoroutine("CheckIfAlive");
    }

    IEnumerator CheckIfAlive()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.5f);
            if (!GetComponent<ParticleSystem>().IsAlive(true))
            {
                if (OnlyDeactivate)
                    gameObject.SetActive(false);
                else
                    GameObject.Destroy(gameObject);
                break;
            }
        }
    }
}
