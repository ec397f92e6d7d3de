/*
 * Polls the attached particle system every half second after each enable and, once nothing is left
 * alive, deactivates or destroys its game object.
 */
using System.Collections;
using UnityEngine;
 
[RequireComponent(typeof(ParticleSystem))]
public class CFX_AutoDestructShuriken : MonoBehaviour
{
	public bool OnlyDeactivate;
 
	void OnEnable()
	{
		StartCoroutine("CheckIfAlive");
	}
	
	IEnumerator CheckIfAlive ()
	{
		ParticleSystem ps = this.GetComponent<ParticleSystem>();
		while(ps != null)
		{
            yield return new WaitForSeconds(0.5f);
			// Passing true to IsAlive also counts particles in child particle systems.
			if(!ps.IsAlive(true))
			{
				if(OnlyDeactivate)
				{
				    this.gameObject.SetActive(false);
				}else{
					GameObject.Destroy(this.gameObject);
				}
				break;
			}
		}
	}
}
