using UnityEngine;

/// <summary>
/// Turns the camera with the device's gyroscope and touch input, which are the device's to give;
/// MenuHotSpot switches it off on Start.
/// </summary>
public class GyroscopicTouchCamera : MonoBehaviour
{
}
