using UnityEngine;

public class Motorcycle_Controller : MonoBehaviour
{
	public static bool accelerate;
	public static bool brake;
	public static bool left;
	public static bool right;
	public static bool leftORright;
	
	public Rigidbody _FrontWheel;
	public Rigidbody _RearWheel;
	
	// The prefab holds its wheels kinematic, so the bike stands still through the countdown.
	public void UnFreezeWheels()
	{
		_FrontWheel.isKinematic = false;
		_RearWheel.isKinematic = false;
	}
}
