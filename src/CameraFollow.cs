using UnityEngine;

/// <summary>
/// The race camera; flagged when the run ends.
/// </summary>
public class CameraFollow : MonoBehaviour
{
    [HideInInspector] public bool isFinished;
}
