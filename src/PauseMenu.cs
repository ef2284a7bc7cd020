using UnityEngine;

/// <summary>
/// The pause menu; flagged when the run ends.
/// </summary>
public class PauseMenu : MonoBehaviour
{
    [HideInInspector] public bool isFinished;
}
