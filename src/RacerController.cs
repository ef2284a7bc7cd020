/*
 * Drives the player car in one of two modes read from PlayerPrefs. Realistic mode steers the front
 * wheel colliders, powers the rear ones and syncs the wheel meshes. Simple mode pushes the
 * rigidbody forward, slides it sideways on steer input, locks its rotation and leans the body for
 * show. Both modes read steerInput, motorInput and Boost, which InputSystem writes, and boosting
 * turns on the exhaust particles and widens the camera view. Awake sets the mode and speed before
 * Start caches the base values.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class RacerController : MonoBehaviour
{
    #region Variables

    public RacerMode racerMode;
    private Rigidbody rigid;
    private Transform rigidTransform;
    private Transform myTrans;
    public float maxPower;
    public float maxSteer;
    public Transform COM;

    /// <summary>
    /// Index 0 and 1 steer and 2 and 3 are driven; wheel_Transforms needs at least as many entries.
    /// </summary>
    public WheelCollider[] wheel_Colliders;
    public Transform[] wheel_Transforms;
    [HideInInspector] public float steerInput;
    [HideInInspector] public float motorInput;

    [HideInInspector] public bool Boost;

    public ParticleSystem boostParticle1;
    public ParticleSystem boostParticle2;
    private ParticleSystem.EmissionModule bp1;
    private ParticleSystem.EmissionModule bp2;
    private float baseMaxPower;

    public float steerSpeed = 30;

    public float[] speedUpgrades;
    public float moveSpeed = 0f;
    public Transform carBody;

    public bool isMobile = true;

    public float recoilValue = 1f;
    public float recoilSpeed = 3;

    private float baseMoveSpeed;
    private Quaternion startRotation;

    //Camera
    private Camera mainCamera;

    #endregion


    #region PreRuns

    private void Awake()
    {
        // Doubles game time for every script, including the WaitForSeconds calls in other
        // components.
        Time.timeScale = 2;
        // Only a stored 3 picks Realistic; any other value, including a missing key, picks Simple.
        if (PlayerPrefs.GetInt("RealisticControl") == 3)
            racerMode = RacerMode.Realistic;
        else
            racerMode = RacerMode.Simple;

        // Only Simple mode uses the speed tier; Realistic keeps the inspector maxPower.
        if (racerMode == RacerMode.Simple)
            moveSpeed = speedUpgrades[PlayerPrefs.GetInt("SpeedUpgrade" + PlayerPrefs.GetInt("CarID"))];

        if (SceneManager.GetActiveScene().name.Contains("Garage"))
        {
            if (GetComponent<AudioSource>())
                GetComponent<AudioSource>().Stop();
            GetComponent<RacerController>().enabled = false;
        }
    }

    #endregion


    #region MonoBehaviour

    private void Start()
    {
        // Emission modules act as handles, so toggling these copies switches the particle systems
        // themselves.
        bp1 = boostParticle1.emission;
        bp2 = boostParticle2.emission;

        bp1.enabled = false;
        bp2.enabled = false;

        mainCamera = Camera.main;
        rigid = GetComponent<Rigidbody>();
        rigidTransform = rigid.transform;
        myTrans = transform;
        rigid.centerOfMass = COM.localPosition;

        if (racerMode == RacerMode.Realistic)
        {
            // Boosting scales from this base, so maxPower can be restored after each boost.
            baseMaxPower = maxPower;
        }
        else
        {
            baseMoveSpeed = moveSpeed;
            startRotation = rigidTransform.rotation;
        }
    }

    private void Update()
    {
        if (racerMode == RacerMode.Realistic)
        {
            if (Boost)
            {
                bp1.enabled = true;
                bp2.enabled = true;
                // Ten times the base push on every boosted frame.
                rigid.AddForce(myTrans.forward * baseMaxPower * 10 * Time.deltaTime);
                // Raises the torque cap tenfold while boosting.
                maxPower = baseMaxPower * 10;
            }
            else
            {
                bp1.enabled = false;
                bp2.enabled = false;
                rigid.AddForce(myTrans.forward * baseMaxPower * Time.deltaTime);
                maxPower = baseMaxPower;
            }

            // E.g. steerInput 1.5 with maxSteer 30 gives 45, which the clamp below cuts to 30.
            wheel_Colliders[0].steerAngle = steerInput * maxSteer;
            wheel_Colliders[1].steerAngle = steerInput * maxSteer;
            wheel_Colliders[0].steerAngle = Mathf.Clamp(wheel_Colliders[0].steerAngle, -maxSteer, maxSteer);
            wheel_Colliders[1].steerAngle = Mathf.Clamp(wheel_Colliders[1].steerAngle, -maxSteer, maxSteer);
            // With motorInput held at 1, torque equals maxPower and the clamp has no effect.
            wheel_Colliders[2].motorTorque = motorInput * maxPower;
            wheel_Colliders[3].motorTorque = motorInput * maxPower;
            wheel_Colliders[2].motorTorque = Mathf.Clamp(wheel_Colliders[2].motorTorque, -maxPower, maxPower);
            wheel_Colliders[3].motorTorque = Mathf.Clamp(wheel_Colliders[3].motorTorque, -maxPower, maxPower);
            WheelAlign();
        }
        else
        {
            if (Boost)
            {
                // The boost push uses twice the base speed rather than the current moveSpeed.
                rigid.AddForce(rigidTransform.forward * baseMoveSpeed * 2 * Time.deltaTime);
                bp1.enabled = true;
                bp2.enabled = true;
            }
            else
            {
                rigid.AddForce(rigidTransform.forward * moveSpeed * Time.deltaTime);
                bp1.enabled = false;
                bp2.enabled = false;
            }

            if (steerInput > 0)
            {
                // Slides at a fixed 5.3 units per second whatever the size of steerInput; the
                // body's z component eases toward -recoilValue to lean.
                rigidTransform.Translate(rigidTransform.right * Time.deltaTime * 5.3f);
                carBody.rotation = new Quaternion(carBody.rotation.x, carBody.rotation.y,
                    Mathf.Lerp(carBody.rotation.z, -recoilValue, Time.deltaTime), 1);
            }

            if (steerInput < 0)
            {
                // Mirrors the right slide, leaning the body toward +recoilValue.
                rigidTransform.Translate(rigidTransform.right * Time.deltaTime * -5.3f);
                carBody.rotation = new Quaternion(carBody.rotation.x, carBody.rotation.y,
                    Mathf.Lerp(carBody.rotation.z, recoilValue, Time.deltaTime), 1);
            }

            // Resetting rotation every frame stops collisions or forces from turning the car.
            rigidTransform.rotation = startRotation;
            // Pulls the lean back toward the car's rotation at recoilSpeed, countering the lean
            // set above.
            carBody.transform.rotation = Quaternion.Lerp(carBody.transform.rotation, myTrans.rotation,
                Time.deltaTime * recoilSpeed);
        }

        CameraFOV();
    }

    //FOV CAMERA Changer
    private void CameraFOV()
    {
        // Widens to 67 slowly while boosting and returns to 60 ten times faster.
        if (Boost)
            mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, 67, Time.deltaTime * 0.1f);
        else
            mainCamera.fieldOfView = Mathf.Lerp(mainCamera.fieldOfView, 60, Time.deltaTime * 1);
    }

    #endregion


    #region Methods

    private void WheelAlign()
    {
        // Copies each collider's world pose onto the wheel mesh at the same index.
        for (var i = 0; i < wheel_Colliders.Length; ++i)
        {
            Quaternion rot;
            Vector3 pos;
            wheel_Colliders[i].GetWorldPose(out pos, out rot);
            wheel_Transforms[i].transform.position = pos;
            wheel_Transforms[i].transform.rotation = rot;
        }
    }

    #endregion
}
