/*
 * Reads commands from the console one line at a time, applies each to the scene and the engine's
 * static state, and prints a status line after each. Command splits the line into words and picks
 * the action from the first word. Load builds every object of the race and keeps references to the
 * car, camera, music, health bar, input and crash components in fields. Status and the touch,
 * release, boost, charge and hit commands read those fields, so a load must come first. Each frame
 * the commands run lasts 0.02 seconds, and any exception becomes the usage line with its message.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static System.FormattableString;

/// <summary>
/// Does Unity's part for the race: builds the scene, runs frames, and is the keyboard, the tilt
/// sensor, the touch buttons and the physics that reports collisions, one command a line.
/// </summary>
public class Host
{
    private const string Usage = "usage: pref KEY N|load SCENE [Keyboard|Mobile]|run N|space|axis X|tilt X|touch X|release|boost|charge|hit TAG";

    /// <summary>
    /// Null until the first load; each load replaces them with the new scene's objects.
    /// </summary>
    private GameObject car, panel;
    private Camera cam;
    private AudioSource music;
    private Slider healthBar;
    private InputSystem input;
    private RacerController racer;
    private FrontCrash crash;

    public static void Main()
    {
        var host = new Host();
        string line;
        // Stops when ReadLine gives null at the end of input.
        while ((line = Console.ReadLine()) != null)
            Console.WriteLine(host.Command(line));
    }

    /// <summary>Carries out one command line and returns the status line.</summary>
    public string Command(string line)
    {
        // An empty or blank line gives no words, so words[0] throws and the catch below answers
        // with the usage.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "pref": PlayerPrefs.SetInt(words[1], int.Parse(words[2])); break;
                // With no third word the controls are Mobile; an unknown name makes Enum.Parse
                // throw, which also ends in the usage line.
                case "load": Load(words[1], words.Length > 2 ? Enum.Parse<ControllType>(words[2]) : ControllType.Mobile); break;
                case "run":
                    // A count of zero or less runs no frame; "run 50" moves Time.time on by 1
                    // second while timeScale is 1.
                    for (var i = int.Parse(words[1]); i > 0; i--)
                        Engine.Frame(0.02f);
                    break;
                case "space":
                    // The key needs a frame of its own, because Engine.Frame clears keysDown at
                    // its end, so GetKeyDown sees it for exactly that frame.
                    Input.keysDown.Add(KeyCode.Space);
                    Engine.Frame(0.02f);
                    break;
                // The axis and the tilt stay set until changed, and no frame runs here.
                case "axis": Input.axes["Horizontal"] = Number(words[1]); break;
                case "tilt": Input.acceleration = new Vector3(Number(words[1]), 0, 0); break;
                // These call the input component directly and run no frame, so their effect shows
                // in the next run.
                case "touch": input.Steer(Number(words[1])); break;
                case "release": input.SteerUp(); break;
                case "boost": input.Boost(); break;
                case "charge": crash.ChargeHealth(); break;
                case "hit":
                    // First throws when no active root object has the tag, and that ends in the
                    // usage line; the frame after the collision lets deferred destroys and due
                    // coroutines take effect.
                    Engine.Collide(car, Scene().First(g => g.tag == words[1]));
                    Engine.Frame(0.02f);
                    break;
                default: return Usage;
            }
        }
        catch (Exception e)
        {
            return Usage + " (" + e.Message + ")";
        }

        return Status();
    }

    /// <summary>
    /// Invariant culture, so "0.5" parses the same on any system locale.
    /// </summary>
    private static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    /// <summary>
    /// Only active root objects count, so inactive prefabs and the hidden panel are left out.
    /// </summary>
    private static GameObject[] Scene() => SceneManager.GetActiveScene().GetRootGameObjects().Where(g => g.activeSelf).ToArray();

    /// <summary>Builds the race as the scene file would, with values that make the car drive off at once.</summary>
    private void Load(string scene, ControllType controls)
    {
        // Loading empties the previous scene and stops its coroutines, so each load starts fresh
        // and the objects made below belong to the new one.
        SceneManager.LoadScene(scene);
        var cameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        cam = cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<CameraShake>();
        cameraObject.AddComponent<CameraFollow>();
        var canvas = new GameObject("Canvas");
        (music = canvas.AddComponent<AudioSource>()).Play();
        var score = canvas.AddComponent<ScoreManager>();
        score.playerHealthSlider = healthBar = new GameObject("Health Bar").AddComponent<Slider>();
        score.gameOverPanel = panel = new GameObject("Game Over Panel");
        panel.SetActive(false);
        canvas.AddComponent<PauseMenu>();
        input = canvas.AddComponent<InputSystem>();
        input.controllType = controls;
        input.boostBar = new GameObject("Nitro Bar").AddComponent<Slider>();
        input.nitroBurst = new GameObject("Nitro Sound").AddComponent<AudioSource>();
        input.boostUpgrade = new[] { 5f, 4f, 3f };
        new GameObject("Ads").AddComponent<AdsManager>();

        car = new GameObject("Player");
        car.AddComponent<Rigidbody>();
        car.AddComponent<AudioSource>().Play();
        racer = car.AddComponent<RacerController>();
        racer.COM = new GameObject("COM").transform;
        racer.carBody = new GameObject("Body").transform;
        racer.wheel_Colliders = Enumerable.Range(0, 4).Select(i => new GameObject("Wheel Collider").AddComponent<WheelCollider>()).ToArray();
        racer.wheel_Transforms = Enumerable.Range(0, 4).Select(i => new GameObject("Wheel Mesh").transform).ToArray();
        racer.boostParticle1 = new GameObject("Flame 1").AddComponent<ParticleSystem>();
        racer.boostParticle2 = new GameObject("Flame 2").AddComponent<ParticleSystem>();
        racer.speedUpgrades = new[] { 100f, 150f, 200f };
        racer.maxPower = 100;
        racer.maxSteer = 30;
        crash = car.AddComponent<FrontCrash>();
        crash.healthUpgrade = new[] { 100, 150, 200 };
        crash.crashSound = new GameObject("Crash Sound").AddComponent<AudioSource>();
        // Prefabs are inactive, so they stay out of searches and frames; Instantiate gives active
        // copies named with "(Clone)".
        crash.crashParticle = Prefab("Sparks");
        crash.deadExplosion = Prefab("Explosion");
        crash.deadPrefab = Prefab("Wreck");
        // The Rigidbody on the prefab is copied to every clone made from it.
        crash.deadPrefab.AddComponent<Rigidbody>();

        var traffic = Prop("Traffic", "Car", new Vector3(0, 0, 20));
        traffic.AddComponent<Rigidbody>().velocity = new Vector3(0, 0, 5);
        traffic.AddComponent<TrafficHealth>();
        Prop("Truck", "Truck", new Vector3(3, 0, 40));
        Prop("Road", "Road", Vector3.zero);
        Prop("Loose Wheel", "Wheel", new Vector3(-3, 0, 10));
    }

    private static GameObject Prop(string name, string tag, Vector3 position)
    {
        // Each prop gets a tag for "hit TAG" to find and a Collider for the collision report to
        // carry.
        var prop = new GameObject(name) { tag = tag };
        prop.transform.position = position;
        prop.AddComponent<Collider>();
        return prop;
    }

    private static GameObject Prefab(string name)
    {
        var prefab = new GameObject(name);
        prefab.SetActive(false);
        return prefab;
    }

    private string Status()
    {
        if (input == null)
            return "no scene: load one";
        var carPart = "car gone";
        // A destroyed car is false in this test, so its part reads "car gone".
        if (car)
            carPart = Invariant($"pos {car.transform.position.x:0.00},{car.transform.position.z:0.00} speed {car.GetComponent<Rigidbody>().velocity.magnitude:0.00} steer {racer.steerInput:0.00} angle {racer.wheel_Colliders[0].steerAngle:0.0} torque {racer.wheel_Colliders[2].motorTorque:0} boost {racer.Boost} flames {racer.boostParticle1.emission.enabled}");
        // For a turn about z alone, z is sin(θ/2), so 2·Asin(z) is θ in radians and 360/π turns it
        // into degrees: a 10° roll gives z ≈ 0.0872 and a roll of 10.0.
        var roll = MathF.Asin(cam.transform.rotation.z) * 360 / MathF.PI;
        // A destroyed traffic car leaves the scene at the end of its frame, and then this is null
        // and the status shows "gone".
        var traffic = UnityEngine.Object.FindObjectOfType<TrafficHealth>();
        // This lists tagged objects (the camera and the props) and clones; the untagged car and
        // the UI objects are left out.
        var props = Scene().Where(g => g.tag != "Untagged" || g.name.EndsWith("(Clone)")).Select(g => g.name);
        return carPart + Invariant($" nitro {input.boostBar.value:0} health {healthBar.value:0} fov {cam.fieldOfView:0.00} roll {roll:0.0} traffic {traffic?.health.ToString() ?? "gone"} music {music.volume} panel {panel.activeSelf} | ")
               + string.Join(", ", props);
    }
}
