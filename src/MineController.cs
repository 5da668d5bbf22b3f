/*
 * Makes a mine that throws any rigidbody touching it upward with an attached explosion, then
 * removes itself.
 */
using UnityEngine;

public class MineController : MonoBehaviour {
	
	public GameObject _Explosion;

	private void OnTriggerEnter(Collider other)
	{
		if (other.rigidbody == null)
		{
			return;
		}
		
		other.rigidbody.AddForce (Vector3.up * 5000);
		
		GameObject explosion = Instantiate (_Explosion, transform.position + Vector3.up, Quaternion.identity) as GameObject;
		// Parenting to the hit object's root keeps the explosion moving with it.
		explosion.transform.parent = other.transform.root;
		
		Destroy (gameObject);
	}
}
