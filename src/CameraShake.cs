using UnityEngine;

/// <summary>
/// Rolls and lifts the camera on a crash, settling back to rest each frame.
/// </summary>
public class CameraShake : MonoBehaviour
{
    #region Variables

    private float shakeR;
    private float shakeY;
    private Vector3 restPosition;

    #endregion


    #region MonoBehaviour

    private void Start()
    {
        restPosition = transform.position;
    }

    private void Update()
    {
        shakeR = Mathf.Lerp(shakeR, 0, Time.deltaTime * 5);
        shakeY = Mathf.Lerp(shakeY, 0, Time.deltaTime * 5);
        transform.rotation = Quaternion.AngleAxis(shakeR, Vector3.forward);
        transform.position = restPosition + Vector3.up * shakeY;
    }

    #endregion


    #region Methods

    /// <summary>
    /// Starts a camera roll of this many degrees.
    /// </summary>
    public void setShakeR(float amount)
    {
        shakeR = amount;
    }

    /// <summary>
    /// Starts a camera lift of this height.
    /// </summary>
    public void setShakeY(float amount)
    {
        shakeY = amount;
    }

    #endregion
}
