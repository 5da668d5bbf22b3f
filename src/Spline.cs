using UnityEngine;

// The path a level's camera follows; the camera is handed it on load.
public class Spline : MonoBehaviour
{
}
