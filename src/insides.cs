using UnityEngine;

/// <summary>
/// Camera control from inside the panorama, on the device's input; MenuHotSpot switches it off on
/// Start.
/// </summary>
public class insides : MonoBehaviour
{
}
