/*
 * Feeds player input into the scene's RacerController and drains a boost bar while nitro is on.
 * Start reads this car's boost upgrade tier, fills the bar to 100 and waits until the end of the
 * frame before finding the controller and stored control scheme. Each frame GetInput holds full
 * throttle and steers from the keyboard axis, or from device tilt when Controls is 1. Steer and
 * SteerUp ease steering toward a value or back to zero. BoostBar keeps the controller's Boost flag
 * on until the bar empties.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class InputSystem : MonoBehaviour
{
    #region Variables

    public ControllType controllType = ControllType.Mobile;
    private RacerController carController;
    public bool autoSwitch = false;
    public Slider boostBar;
    public AudioSource nitroBurst;

    [Header("Lower is better")] public float[] boostUpgrade;

    /// <summary>
    /// Subtracted every 0.1 s tick of game time; e.g. 5 empties the full bar in 20 ticks.
    /// </summary>
    private float boostValueReducer;
    private int controls;

    #endregion


    #region MonoBehaviour

    private IEnumerator Start()
    {
        boostValueReducer = boostUpgrade[PlayerPrefs.GetInt("BoostUpgrade" + PlayerPrefs.GetInt("CarID"))];
        boostBar.maxValue = 100;
        boostBar.value = 100;
        // Until the controller is found after this wait, Update returns early.
        yield return new WaitForEndOfFrame();

        carController = FindObjectOfType<RacerController>();
        // autoSwitch forces the mobile scheme regardless of the inspector setting.
        if (autoSwitch)
            controllType = ControllType.Mobile;

        if (controllType == ControllType.Mobile)
            controls = PlayerPrefs.GetInt("Controls");
    }

    private void Update()
    {
        if (!carController)
            return;

        GetInput();
    }

    #endregion


    #region Methods

    private void GetInput()
    {
        carController.motorInput = 1f;
        if (controllType == ControllType.Keyboard)
        {
            // Keyboard steering is set directly each frame, scaled by frame time, rather than
            // eased.
            carController.steerInput = Input.GetAxis("Horizontal") * Time.deltaTime * carController.steerSpeed * 2;
        }
        else if (controllType == ControllType.Mobile && controls == 1)
        {
            // Lerp clamps its factor to 1, so with steerSpeed 30 at 0.016 s frames (factor 48)
            // steering snaps to the clamped tilt value.
            carController.steerInput = Mathf.Lerp(carController.steerInput, Mathf.Clamp(Input.acceleration.x, -1, 1),
                Time.deltaTime * carController.steerSpeed * 100);
        }

        if (Input.GetKeyDown(KeyCode.Space))
            Boost();
    }

    public void Steer(float value)
    {
        // Acts only in the mobile touch scheme (Controls 0); tilt mode ignores it.
        if (controllType == ControllType.Mobile && controls == 0)
            carController.steerInput =
                Mathf.Lerp(carController.steerInput, value, Time.deltaTime * carController.steerSpeed);
    }

    public void SteerUp()
    {
        if (controllType == ControllType.Mobile)
            carController.steerInput = Mathf.Lerp(carController.steerInput, 0, Time.deltaTime * carController.steerSpeed * 3);
    }

    public void Boost()
    {
        // One drain at a time, and none from an empty bar.
        if (!carController.Boost && boostBar.value > 0)
            StartCoroutine("BoostBar");
    }

    private IEnumerator BoostBar()
    {
        // Boost stays true for the whole drain, which blocks a second coroutine from starting.
        carController.Boost = true;
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            // Restarts the sound on any tick where it has stopped.
            if (!nitroBurst.isPlaying)
                nitroBurst.Play();

            boostBar.value -= boostValueReducer;
            if (boostBar.value <= 0)
            {
                carController.Boost = false;
                nitroBurst.Stop();
                yield break;
            }
        }
    }

    #endregion
}
