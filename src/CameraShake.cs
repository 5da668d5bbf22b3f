using System.Collections;
using UnityEngine;

public class CameraShake : MonoBehaviour
{
	/// <summary>
	/// Moves the camera up and down by the amount for ten frames, then puts it back.
	/// </summary>
	public void DoShake(float amount)
	{
		StartCoroutine(Shake(amount));
	}
	
	private IEnumerator Shake(float amount)
	{
		Vector3 origin = transform.position;
		
		for (int i = 0; i < 10; i++)
		{
			transform.position = origin + Vector3.up * (i % 2 == 0 ? amount : -amount);
			yield return null;
		}
		
		transform.position = origin;
	}
}
