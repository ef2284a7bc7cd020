/*
 * Tracks the player car's health and ends the run when it crashes or stalls. Start reads the
 * difficulty and this car's health upgrade tier from PlayerPrefs, then sizes the score manager's
 * health slider to match. The stall check is armed only three seconds after Start. A fast hit on
 * another car pushes that car, damages it and, above difficulty 1, costs the player health. A
 * truck hit or health at zero calls PlayerDead, while a slow road hit runs a similar ending
 * inline. ChargeHealth refills to the health captured at start.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FrontCrash : MonoBehaviour
{
    #region Variables

    /// <summary>
    /// Indexed by the stored upgrade level, so that level must be a valid index into this array.
    /// </summary>
    public int[] healthUpgrade;
    public int totalHealth = 100;
    public int collisionDamage = 10;
    public float collisionVelocity = 2f;
    public float force = 100f;
    public bool doShake = true;
    public GameObject crashParticle;
    public int damage = 30;
    public int particleCount = 2;
    public AudioSource crashSound;
    public GameObject deadPrefab;
    public GameObject deadExplosion;
    public float deadVelocity = 10f;

    [HideInInspector] public CameraShake shake;

    private ScoreManager manager;
    /// <summary>
    /// Health after the upgrade lookup; ChargeHealth restores this value.
    /// </summary>
    private int fullHealth;
    private Rigidbody rigid;
    /// <summary>
    /// Stays false for three seconds after Start, so Update does not treat a car still at rest at
    /// spawn as stalled.
    /// </summary>
    private bool gameStarted;
    private int difficulty;

    #endregion


    #region MonoBehaviour

    private IEnumerator Start()
    {
        difficulty = PlayerPrefs.GetInt("Difficulty");
        // The key gets the car ID appended, e.g. CarID 2 reads "HealthUpgrade2". A key that is
        // missing reads as 0, which selects the first tier.
        totalHealth = healthUpgrade[PlayerPrefs.GetInt("HealthUpgrade" + PlayerPrefs.GetInt("CarID"))];

        // Disabling stops Update, so the stall check never ends a garage preview.
        if (SceneManager.GetActiveScene().name.Contains("Garage"))
            enabled = false;

        rigid = GetComponent<Rigidbody>();
        manager = FindObjectOfType<ScoreManager>();
        shake = FindObjectOfType<CameraShake>();

        if (manager)
        {
            manager.playerHealthSlider.maxValue = totalHealth;
            manager.playerHealthSlider.value = totalHealth;
        }

        fullHealth = totalHealth;
        yield return new WaitForSeconds(3f);
        gameStarted = true;
    }

    private void OnCollisionEnter(Collision col)
    {
        if (!col.collider.CompareTag("Road"))
        {
            if (col.collider.CompareTag("Car"))
            {
                if (crashSound)
                    crashSound.Play();

                // Car contacts slower than collisionVelocity only play the sound.
                if (col.relativeVelocity.magnitude > collisionVelocity)
                {
                    // The push runs along the other car's own direction of travel, e.g. force 100
                    // gives a force of 300.
                    col.collider.GetComponent<Rigidbody>().AddForce(
                        col.collider.GetComponent<Rigidbody>().velocity.normalized * force * 3);
                    if (doShake)
                    {
                        shake.setShakeR(14);
                        shake.setShakeY(4);
                    }

                    // Spawns one effect per contact point, up to particleCount; with two allowed
                    // but one contact, only one spawns.
                    if (crashParticle)
                        for (var i = 0; i < particleCount; i++)
                            if (i < col.contacts.Length)
                                Instantiate(crashParticle, col.contacts[i].point,
                                    Quaternion.LookRotation(col.contacts[i].normal));
                    if (col.collider.GetComponent<TrafficHealth>())
                        col.collider.GetComponent<TrafficHealth>().ChangeHealth(-damage);

                    // Difficulty 0 or 1 costs no health. Above that, with 100 health and
                    // collisionDamage 10, the tenth fast hit reaches zero.
                    if (difficulty > 1)
                        totalHealth -= collisionDamage;

                    manager.playerHealthSlider.value = totalHealth;
                    if (totalHealth <= 0)
                        PlayerDead();
                }
            }

            // A truck ends the run whatever the speed or remaining health.
            if (col.collider.CompareTag("Truck"))
                PlayerDead();
        }

        if (col.collider.CompareTag("Wheel"))
            Destroy(col.gameObject);
        if (col.collider.CompareTag("Road"))
        {
            if (crashSound)
                crashSound.Play();

            // Sums the impact speed and the car's own speed, e.g. 4 + 5 = 9 is below 10, so this
            // ending runs.
            if (col.relativeVelocity.magnitude + GetComponent<Rigidbody>().velocity.magnitude < deadVelocity)
            {
                if (deadPrefab)
                {
                    var deadPlayer = Instantiate(deadPrefab, transform.position, transform.rotation);
                    // Tosses the wreck slightly up and mostly forward.
                    deadPlayer.GetComponent<Rigidbody>().AddForce(deadPlayer.transform.up * 21f);
                    deadPlayer.GetComponent<Rigidbody>().AddForce(deadPlayer.transform.forward * 143);
                }

                if (deadExplosion)
                    Instantiate(deadExplosion, transform.position, transform.rotation);
                if (doShake)
                {
                    shake.setShakeR(21);
                    shake.setShakeY(10);
                }

                // This repeats most of PlayerDead's ending, but it does not set
                // PauseMenu.isFinished or show ads.
                FindObjectOfType<CameraFollow>().isFinished = true;
                FindObjectOfType<ScoreManager>().StartCoroutine("Finished");
                GameObject.Find("Canvas").GetComponent<AudioSource>().volume = 0;
                Destroy(gameObject);
            }
        }
    }

    private void Update()
    {
        if (!gameStarted)
            return;
        // Once armed, any speed of 1 or less counts as a stall. PlayerDead destroys the object, so
        // this fires once.
        if (rigid.velocity.magnitude <= 1)
            PlayerDead();
    }

    #endregion


    #region Methods

    /// <summary>
    /// Destroy takes effect after the current frame, so the ad call after it still runs.
    /// </summary>
    private void PlayerDead()
    {
        GameObject.Find("Canvas").GetComponent<AudioSource>().volume = 0;
        FindObjectOfType<PauseMenu>().isFinished = true;

        if (crashSound)
            crashSound.Play();
        if (deadPrefab)
            Instantiate(deadPrefab, transform.position, transform.rotation);
        if (deadExplosion)
            Instantiate(deadExplosion, transform.position, transform.rotation);

        if (doShake)
        {
            shake.setShakeR(21);
            shake.setShakeY(10);
        }

        FindObjectOfType<CameraFollow>().isFinished = true;
        manager.StartCoroutine("Finished");
        Destroy(gameObject);

        if (AdsManager.Instance)
            AdsManager.Instance.ShowAds();
    }

    /// <summary>
    /// Resets health and the slider together so the two stay in step.
    /// </summary>
    public void ChargeHealth()
    {
        totalHealth = fullHealth;
        manager.playerHealthSlider.value = totalHealth;
    }

    #endregion
}
