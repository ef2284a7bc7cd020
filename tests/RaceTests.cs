/*
 * Drives whole races through Host.Command and checks the status lines or components found in the
 * active scene. Each test first calls Load, which resets the inputs the tests set, stores the
 * prefs and loads a scene. It then plays commands and compares speeds, inputs, health and the
 * listed objects. Time, the prefs and the input tables are static, so Load must reset whatever a
 * test relies on.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the race through the example's host. The engine is static, so the tests stay in this one
/// class and run one at a time.
/// </summary>
public class RaceTests
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so each test gets its own host, but the
    /// engine state it drives is shared.
    /// </summary>
    private readonly Host host = new Host();

    private string Play(params string[] lines)
    {
        string status = null;
        foreach (var line in lines)
            status = host.Command(line);
        return status;
    }

    /// <summary>Sets every pref and input the tests rely on, then loads the race for CarID 1.</summary>
    private void Load(string scene = "Race", string controls = "Mobile", int realistic = 0, int difficulty = 2, int level = 0)
    {
        // Input is static, so an axis left by an earlier test would otherwise keep steering.
        Input.axes.Clear();
        Play("pref CarID 1", $"pref SpeedUpgrade1 {level}", $"pref HealthUpgrade1 {level}", $"pref BoostUpgrade1 {level}",
            $"pref RealisticControl {realistic}", $"pref Difficulty {difficulty}", "pref Controls 0", $"load {scene} {controls}");
    }

    /// <summary>How much faster the body goes over the given lines.</summary>
    private float Gain(Rigidbody body, params string[] lines)
    {
        // The difference of the speed magnitudes: a gain of 0 means the speed held.
        var speed = body.velocity.magnitude;
        Play(lines);
        return body.velocity.magnitude - speed;
    }

    private static T Find<T>() => UnityEngine.Object.FindObjectOfType<T>();

    [Fact]
    public void ArcadeDrivingPushesBySpeedLevelSlidesTiltsAndKeepsHeading()
    {
        Load(controls: "Keyboard", level: 2);
        Play("run 5", "axis 1");
        var racer = Find<RacerController>();
        // A 10° yaw is forced on the car, and the assertion below expects the heading back at
        // identity after five frames.
        racer.transform.rotation = Quaternion.AngleAxis(10, Vector3.up);
        Play("run 5");
        Assert.Equal(200, racer.moveSpeed);
        Assert.True(racer.transform.position.z > 0 && racer.transform.position.x > 0 && racer.carBody.rotation.z < 0);
        Assert.Equal(Quaternion.identity, racer.transform.rotation);
    }

    [Fact]
    public void RealisticDrivingClampsSteeringDrivesRearWheelsAndAlignsMeshes()
    {
        Load(controls: "Keyboard", realistic: 3);
        Play("axis 1", "run 3");
        var racer = Find<RacerController>();
        Assert.True(racer.steerInput > 1 && racer.transform.position.z > 0);
        Assert.Equal(30, racer.wheel_Colliders[1].steerAngle);
        Assert.Equal(100, racer.wheel_Colliders[3].motorTorque);
        // A 30° turn about up has y = sin(15°) = sin(π/12), so this checks that the front mesh
        // took the collider's full steer.
        Assert.Equal(MathF.Sin(MathF.PI / 12), racer.wheel_Transforms[0].rotation.y, 4);
        Play("axis -0.2", "run 1");
        // 30 is the maxSteer set by Load in the host.
        Assert.Equal(racer.steerInput * 30, racer.wheel_Colliders[0].steerAngle, 3);
        var body = racer.GetComponent<Rigidbody>();
        var plainGain = Gain(body, "run 1");
        Play("space");
        // The one frame under boost must gain ten times the plain frame measured above.
        Assert.Equal(10 * plainGain, Gain(body, "run 1"), 3);
        while (racer.Boost)
            Play("run 1");
        Assert.Equal(plainGain, Gain(body, "run 1"), 3);
    }

    [Fact]
    public void SteeringFollowsAxisTiltOrTouchWithFullThrottle()
    {
        Load(controls: "Keyboard");
        Play("axis -0.5", "run 2");
        Assert.Equal(1, Find<RacerController>().motorInput);
        // -0.5 × 0.02 × 60 gives a steer input of -0.6 after a frame.
        Assert.Equal(-0.5f * Time.deltaTime * 60, Find<RacerController>().steerInput, 4);
        // The load has no controls word, so it uses Mobile, and Controls 1 makes the tilt steer.
        Play("pref Controls 1", "load Race", "tilt 0.5", "run 2");
        Assert.Equal(0.5f, Find<RacerController>().steerInput, 3);
        Play("pref Controls 0", "load Race", "run 2", "touch -0.7");
        Assert.Equal(-0.7f, Find<RacerController>().steerInput, 3);
        Play("release");
        Assert.Equal(0, Find<RacerController>().steerInput, 3);
    }

    [Fact]
    public void NitroDrainsTheBarPushesHarderWidensTheViewAndStopsWhenEmpty()
    {
        Load(level: 1);
        var body = Find<Rigidbody>();
        Play("run 5");
        var plainGain = Gain(body, "run 5");
        // Two spaces and three runs make five frames, like the plain five above, so only the boost
        // accounts for the doubled gain.
        Assert.Equal(2 * plainGain, Gain(body, "space", "space", "run 3"), 3);
        var racer = Find<RacerController>();
        var input = Find<InputSystem>();
        Assert.True(racer.Boost && racer.boostParticle1.emission.enabled && input.nitroBurst.isPlaying);
        Assert.Equal(96, input.boostBar.value);
        Assert.True(Camera.main.fieldOfView > 60);
        Play("run 100");
        Assert.False(racer.Boost || racer.boostParticle2.emission.enabled || input.nitroBurst.isPlaying);
        Assert.Equal(0, input.boostBar.value);
        // With an empty bar a boost command leaves the boost off.
        Assert.Contains("boost False", Play("boost"));
        var fieldOfView = Camera.main.fieldOfView;
        Play("run 5");
        Assert.True(Camera.main.fieldOfView < fieldOfView);
    }

    [Fact]
    public void HealthComesFromTheCarsHealthLevel()
    {
        Load(level: 2);
        Assert.Contains("health 200", Play("run 1"));
    }

    [Fact]
    public void HardTrafficHitPushesShakesSparksCostsBothHealthAndEndsTheRunAtZero()
    {
        Load();
        Play("run 2");
        var traffic = Find<TrafficHealth>();
        var trafficSpeed = traffic.GetComponent<Rigidbody>().velocity.magnitude;
        // The first hard hit takes the player from 100 to 90 and the traffic car from 100 to 70.
        Assert.Matches(@"health 90 .* roll [1-9].* traffic 70 .*Sparks\(Clone\)", Play("hit Car"));
        Assert.True(Find<FrontCrash>().crashSound.isPlaying && traffic.GetComponent<Rigidbody>().velocity.magnitude > trafficSpeed);
        // With those losses of 10 and 30, the next hit brings both to 0, so the car and the
        // traffic car leave the scene.
        Find<FrontCrash>().totalHealth = 10;
        traffic.health = 30;
        var status = Play("hit Car");
        Assert.StartsWith("car gone", status);
        Assert.DoesNotContain("Traffic", status);
    }

    [Fact]
    public void LowDifficultyAndSoftBumpsCostThePlayerNothing()
    {
        Load(difficulty: 1);
        Assert.Matches("health 100 .* traffic 70 ", Play("run 2", "hit Car"));
        Load();
        Play("run 2");
        // Equal velocities make the collision's relativeVelocity zero, which is the soft bump.
        Find<TrafficHealth>().GetComponent<Rigidbody>().velocity = Find<RacerController>().GetComponent<Rigidbody>().velocity;
        Assert.Matches("health 100 .* traffic 100 ", Play("hit Car"));
        Assert.True(Find<FrontCrash>().crashSound.isPlaying);
    }

    [Fact]
    public void TruckEndsTheRunWithEffectsGameOverPanelAndAnAd()
    {
        Load();
        var log = new StringWriter();
        // The stub Debug.Log writes to the console, so the captured output shows the ad.
        Console.SetOut(log);
        var status = Play("run 2", "hit Truck");
        Assert.Matches(@"^car gone .* roll [1-9].* music 0 panel False \| .*Wreck\(Clone\), Explosion\(Clone\)$", status);
        Assert.True(Find<PauseMenu>().isFinished && Find<CameraFollow>().isFinished);
        Assert.True(GameObject.Find("Crash Sound").GetComponent<AudioSource>().isPlaying);
        Assert.Contains("ad shown", log.ToString());
        Assert.Contains("panel True", Play("run 30"));
    }

    [Fact]
    public void StallEndsTheRunOnlyAfterTheScaledGrace()
    {
        Load();
        // Zero speed levels leave the car only its one unit of starting speed, so it stalls.
        Find<RacerController>().speedUpgrades = new float[3];
        Find<RacerController>().GetComponent<Rigidbody>().velocity = Vector3.forward;
        Assert.StartsWith("pos", Play("run 70"));
        Assert.StartsWith("car gone", Play("run 10"));
    }

    [Fact]
    public void SlowRoadTouchThrowsAWreckAndEndsTheRunFastOneDoesNothing()
    {
        Load();
        // After 60 frames the car is fast, and touching the road does nothing.
        Assert.StartsWith("pos", Play("run 60", "hit Road"));
        Load();
        Assert.Matches(@"^car gone .* roll [1-9].* music 0 .*Wreck\(Clone\), Explosion\(Clone\)$", Play("run 2", "hit Road"));
        var wreck = GameObject.Find("Wreck(Clone)").GetComponent<Rigidbody>().velocity;
        Assert.True(wreck.y > 0 && wreck.z > 0 && Find<CameraFollow>().isFinished);
        Assert.Contains("panel True", Play("run 30"));
    }

    [Fact]
    public void ChargeRestoresTheFullHealthTakenAtStart()
    {
        Load(level: 1);
        // Level 1 gives 150 health, and two hits at 10 each leave 130.
        Assert.Contains("health 130", Play("run 2", "hit Car", "hit Car"));
        Assert.Contains("health 150", Play("charge"));
    }

    [Fact]
    public void TouchedLooseWheelIsRemoved()
    {
        Load();
        Assert.Contains("Loose Wheel", Play("run 1"));
        Assert.DoesNotContain("Loose Wheel", Play("hit Wheel"));
    }

    [Fact]
    public void GarageLeavesTheCarIdle()
    {
        // In the Garage scene the car must stay disabled, silent and at the origin.
        Load("Garage");
        Play("run 100");
        var racer = Find<RacerController>();
        Assert.False(racer.enabled || Find<FrontCrash>().enabled || racer.GetComponent<AudioSource>().isPlaying);
        Assert.Equal(Vector3.zero, racer.transform.position);
    }
}
