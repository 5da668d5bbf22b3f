/*
 * Awake stores the component in the static Instance, where the tests read its spline.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
	public static CameraController Instance;
	
	public Spline _CameraSpline;
	
	void Awake()
	{
		Instance = this;
	}
}
