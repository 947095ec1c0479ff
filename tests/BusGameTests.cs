using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The loop and the stand-ins are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game anew on the scene the host builds, and plays it through the same calls.
public class BusGameTests
{
    readonly StringWriter log = new StringWriter();
    readonly CarController car;

    public BusGameTests()
    {
        Console.SetOut(log);
        CarController.ggFlag = false;
        PlayerPrefs.DeleteAll();
        Engine.Start(BusScene.Build);
        car = Car();
    }

    static CarController Car()
    {
        return Engine.objects.Select(o => o.GetComponent<CarController>()).First(c => c != null);
    }

    static Button Level(string name)
    {
        // First throws if no object has that name; level buttons are named "1" to "10".
        return Engine.objects.First(o => o.name == name).GetComponent<Button>();
    }

    // The level is loaded and its objective shown: the timer runs.
    void Play(string level)
    {
        car.selectTrack(Level(level));
        // The level opens with 5 seconds of loading panel and then 3 of objective panel, so after
        // 8 seconds the timer is running.
        Engine.Run(8);
        log.GetStringBuilder().Clear();
    }

    void StopAt(GameObject stand)
    {
        // Engine.Step moves the body by its speed before Update runs. A bus at rest is therefore
        // still on the stand when the controller checks, while a moving one has already left by
        // speed × 0.02.
        car.transform.position = stand.transform.position;
        Engine.Step();
    }

    string[] Shown()
    {
        // The top panels are read in this fixed order, so every expected array lists them in it,
        // e.g. gamePanel before loadingPanel.
        GameObject[] panels = { car.gamePanel, car.gameoverPanel, car.startPanel, car.pasuePanel, car.loadingPanel };
        return panels.Where(p => p.activeSelf).Select(p => p.name).ToArray();
    }

    static string Text(GameObject label)
    {
        return label.GetComponent<Text>().text;
    }

    static List<PersonAnimation> People()
    {
        // Only copies of the person prefab are in Engine.objects, so this lists the passengers now
        // in the scene.
        return Engine.objects.Select(o => o.GetComponent<PersonAnimation>()).Where(p => p != null).ToList();
    }

    [Fact]
    public void StartKeepsOneAdsObjectAndShowsTheHomeMenu()
    {
        // The tagged prefab is outside Engine.objects, so this finds the object placed in the
        // scene and kept on load.
        GameObject ads = GameObject.FindGameObjectWithTag("QuanJu");
        Assert.Equal("adsManager", ads.name);
        Assert.True(ads.keptOnLoad);
        Assert.Equal(new[] { true, false, false }, new[] { car.busCamera1, car.busCamera2, car.busCamera3 }.Select(c => c.activeSelf));
        Assert.True(car.isDoorClosed);
        Assert.Contains("ad: showAd", log.ToString());
        Assert.Equal(new[] { "startPanel" }, Shown());
    }

    [Fact]
    public void LevelListUnlocksOneLevelPastThoseCompleted()
    {
        // With 2 levels done, buttons 1 to 3 are open and 4 to 10 locked; children[0] is the
        // "locked" marker BusScene puts under each button.
        PlayerPrefs.SetInt("levelsCompleted", 2);
        log.GetStringBuilder().Clear();
        car.selectStage();
        Assert.Contains("ad: showAd", log.ToString());
        Assert.Equal(new[] { "startPanel" }, Shown());
        Assert.True(car.start_select_Panel.activeSelf);
        bool[] locked = Enumerable.Range(1, 10).Select(i => Level(i.ToString()).transform.children[0].gameObject.activeSelf).ToArray();
        Assert.Equal(new[] { false, false, false, true, true, true, true, true, true, true }, locked);
    }

    [Fact]
    public void PlayingALevelPaintsTheChosenSkinAndRunsTheTimerAfterLoading()
    {
        // Index 1 is "skin 2" in the two-entry arrays BusScene gives both meshes.
        PlayerPrefs.SetInt("PiFu_int", 1);
        car.selectTrack(Level("2"));
        Assert.Equal(2, car.stageNumber);
        Assert.Equal(240, car.timeCount);
        Assert.Equal("skin 2", car.transform.Find("Bus 1").Find("BusMAT1").GetComponent<Renderer>().material.name);
        Assert.Equal("skin 2", car.transform.Find("Bus 1").Find("BusMAT2").GetComponent<Renderer>().material.name);
        Assert.Contains("ad: FeiWu1", log.ToString());
        Assert.Equal(new[] { "gamePanel", "loadingPanel" }, Shown());
        // Stage 2 asks for 4 passengers, twice the stage, as the /2 at stage 1 and the /10 at
        // stage 5 also show.
        Assert.Contains("接 4 名乘客", Text(car.objectiveText));
        Assert.Equal("上车乘客： 0/4", Text(car.pickedText));
        Engine.Run(5);
        Assert.True(car.objectivePanel.activeSelf);
        Assert.False(car.isTimerRunning);
        Engine.Run(3);
        Assert.False(car.objectivePanel.activeSelf);
        Assert.True(car.isTimerRunning);
    }

    [Fact]
    public void OnlyTheFourthAdTypeShowsFeiWu1()
    {
        GameObject.FindGameObjectWithTag("QuanJu").GetComponent<GuangGao_QuanJu>().GgType = 3;
        car.selectTrack(Level("1"));
        Assert.DoesNotContain("FeiWu1", log.ToString());
    }

    [Fact]
    public void RestartAndNextLevelPutTheBusBackAndStartTheLevelAgain()
    {
        Play("3");
        car.transform.position = new Vector3(5, 0, 20);
        car.totalPassengersPicked = 3;
        car.busStand1.SetActive(false);
        car.restartWithLevel();
        Assert.Equal(Vector3.zero, car.transform.position);
        Assert.Equal(0, car.totalPassengersPicked);
        Assert.True(car.busStand1.activeSelf);
        Assert.Equal(300, car.timeCount);
        Assert.Equal(new[] { "gamePanel", "loadingPanel" }, Shown());
        car.gameOver(true);
        car.loadNextLevel();
        Assert.Equal(4, car.stageNumber);
        Assert.Equal(360, car.timeCount);
        // Level 10 is the last button: a win there offers no next level, and a restart stays on
        // 10.
        car.selectTrack(Level("10"));
        car.gameOver(true);
        Assert.False(car.nextLevelButton.activeSelf);
        car.restartWithLevel();
        Assert.Equal(10, car.stageNumber);
        Assert.Equal(540, car.timeCount);
    }

    [Fact]
    public void DrivingForwardSpeedsTheBusAndTurnsItsWheels()
    {
        Play("1");
        car.Forward();
        Engine.Run(3);
        Assert.InRange(car.currentSpeed, 15, 40);
        Assert.Equal(car.currentSpeed + "公里/小时", Text(car.speedText));
        Quaternion tyre = car.WheelTransformRR.rotation;
        car.Right();
        Engine.Run(1);
        Assert.NotEqual(tyre, car.WheelTransformRR.rotation);
        Assert.True(car.transform.position.x > 0.1f);
    }

    [Fact]
    public void BrakesHoldAgainstTheMotionAndTheRearWheelsBrakeWithNoKey()
    {
        Play("1");
        Assert.Equal(new[] { car.descellaratoinSpeed, car.descellaratoinSpeed }, new[] { car.WheelRL.brakeTorque, car.WheelRR.brakeTorque });
        Input.SetAxis("Vertical", 1);
        Engine.Run(2);
        Assert.Equal(0, car.WheelRR.brakeTorque);
        Assert.False(car.isBraked);
        Input.SetAxis("Vertical", 0);
        // Backward while still rolling forward counts as braking: one step puts breakPowerFactor
        // on the front wheel and drops rear sideways stiffness from BusScene's 1 to 0.01.
        car.Backward();
        Engine.Step();
        Assert.True(car.isBraked);
        Assert.Equal(car.breakPowerFactor, car.WheelFR.brakeTorque);
        Assert.Equal(0.01f, car.WheelRR.sidewaysFriction.stiffness);
        Engine.Run(3);
        Assert.True(car.currentSpeed < -1);
        car.Free();
        // Now the bus moves backward, so Forward is the opposing key and brakes as well.
        car.Forward();
        Engine.Step();
        Assert.True(car.isBraked);
    }

    [Fact]
    public void SpeedLimitCutsTheMotor()
    {
        Play("1");
        car.maxSpeed = 10;
        car.Forward();
        Engine.Run(3);
        Assert.Equal(0, car.WheelRR.motorTorque);
        // The upper bound of 11 leaves room for speed gained in the steps before the motor is cut.
        Assert.InRange(car.currentSpeed, 10, 11);
    }

    [Fact]
    public void SteeringTurnsLessAtSpeedThanAtRest()
    {
        Play("1");
        car.Right();
        Engine.Step();
        // At rest the full LowSpeedSteerAngle of 30 applies, and the front tyre turns to the same
        // 30 degrees about y.
        Assert.Equal(car.LowSpeedSteerAngle, car.WheelFR.steerAngle);
        Assert.Equal(car.LowSpeedSteerAngle, car.WheelTransformFR.localEulerAngles.y, 3);
        car.Straight();
        // This left turn comes from the Horizontal axis, as the host's key command sets it, not
        // from a button.
        Input.SetAxis("Horizontal", -1);
        car.Forward();
        Engine.Run(3);
        // Once the bus moves, the left angle lies strictly between -30 and -10, the low and high
        // speed angles, with margins of 0.1.
        Assert.InRange(car.WheelFL.steerAngle, -car.LowSpeedSteerAngle + 0.1f, -car.HighSpeedSteerAngle - 0.1f);
    }

    [Fact]
    public void GearTorqueRisesWithSpeed()
    {
        Play("1");
        car.Forward();
        Engine.Run(0.1f);
        // After 5 steps the torque is 550; 3 seconds later it is 610.
        Assert.Equal(550, car.WheelRR.motorTorque);
        Engine.Run(3);
        Assert.Equal(610, car.WheelRR.motorTorque);
    }

    [Fact]
    public void TimerCountsDownTakesAddedSecondsAndLosesAtZero()
    {
        Play("1");
        Engine.Run(10.5f);
        Assert.Equal("时间 2:49", Text(car.timerText));
        // The 30 added seconds show within one step: 2:49 becomes 3:19.
        car.JianShi(30);
        Engine.Step();
        Assert.Equal("时间 3:19", Text(car.timerText));
        // Taking 199 seconds, the 3:19 just shown, empties the clock. Within the next second the
        // game is lost exactly once, with a single showAd.
        car.JianShi(-199);
        Engine.Run(1);
        Assert.Equal("任务失败", Text(car.gameOverText));
        Assert.Equal(new[] { "gameoverPanel" }, Shown());
        Assert.Single(log.ToString().Split('\n'), line => line == "ad: showAd");
    }

    [Fact]
    public void DrivingToAStandAndStoppingPicksPassengersUp()
    {
        Play("1");
        // Four seconds of throttle, one second of braking with Backward and two of coasting bring
        // the bus to rest at busStand1. The pickup there hides all five top panels, holds the
        // timer and switches to camera 3, and 5 seconds later the game panel and timer return.
        car.Forward();
        Engine.Run(4);
        car.Free();
        car.Backward();
        Engine.Run(1);
        car.Free();
        Engine.Run(2);
        Assert.Empty(Shown());
        Assert.False(car.isTimerRunning);
        Assert.True(car.busCamera3.activeSelf);
        Assert.InRange(car.totalPassengersPicked, 2, 4);
        // Stage 1 needs 2 passengers, shown as /2, while a stand gives 2 to 4.
        Assert.Equal("上车乘客： " + car.totalPassengersPicked + "/2", Text(car.pickedText));
        Assert.Equal(new[] { false, true, true }, new[] { car.busStand1, car.busStand2, car.busStand3 }.Select(s => s.activeSelf));
        Engine.Run(5);
        Assert.Equal(new[] { "gamePanel" }, Shown());
        Assert.True(car.isTimerRunning);
    }

    [Fact]
    public void NoStopWhenFastOrAtTheStandJustServed()
    {
        Play("1");
        StopAt(car.busStand1);
        int picked = car.totalPassengersPicked;
        // Waiting out the pickup and stepping again at the stand just served picks nobody up.
        Engine.Run(5);
        Engine.Step();
        Assert.Equal(picked, car.totalPassengersPicked);
        Assert.True(car.busStand2.activeSelf);
        // The bus is moved far from the stands before speeding up, then put on busStand2 while
        // still fast, so it has left the stand again before Update checks and nothing happens.
        car.transform.position = new Vector3(0, 0, 100);
        car.Forward();
        Engine.Run(3);
        StopAt(car.busStand2);
        Assert.True(car.busStand2.activeSelf);
        Assert.Equal(0, car.totalPassengersDropped);
    }

    [Fact]
    public void StandsPickUpAndDropOffInTurn()
    {
        // At stage 5 the stands alternate: busStand1 picks up, busStand2 drops off and busStand3
        // picks up again, each after the 5 second pause.
        Play("5");
        StopAt(car.busStand1);
        Assert.InRange(car.totalPassengersPicked, 2, 4);
        Assert.All(People(), p => Assert.True(p.transform.position.x >= 4));
        Engine.Run(5);
        StopAt(car.busStand2);
        Assert.InRange(car.totalPassengersDropped, 2, 4);
        Assert.All(People(), p => Assert.Equal(0.5f, p.transform.position.x));
        Assert.Equal("下车乘客： " + car.totalPassengersDropped + "/10", Text(car.droppedText));
        int picked = car.totalPassengersPicked;
        Engine.Run(5);
        StopAt(car.busStand3);
        Assert.True(car.totalPassengersPicked > picked);
    }

    [Fact]
    public void NoWinUntilBothCountsReachTwiceTheStage()
    {
        Play("2");
        // Stage 2 needs 4 picked up and 4 dropped off, checked here at hideObjective: 4 and 3 is
        // no win, 4 and 4 is a win.
        car.totalPassengersPicked = 4;
        car.totalPassengersDropped = 3;
        car.hideObjective();
        Assert.False(car.gameoverPanel.activeSelf);
        car.totalPassengersDropped = 4;
        car.hideObjective();
        Assert.Equal("完成关卡任务", Text(car.gameOverText));
    }

    [Fact]
    public void PassengersWalkToTheBusAndAreGoneFiveSecondsLater()
    {
        Play("1");
        StopAt(car.busStand1);
        List<PersonAnimation> people = People();
        Assert.Equal(car.totalPassengersPicked, people.Count);
        Vector3 start = people[0].transform.position;
        Engine.Run(1);
        Assert.All(people, p => Assert.Equal("walk", p.GetComponent<Animator>().state));
        // Within 1 second the first passenger has come more than 0.9 closer to carPosition and
        // faces -x, the way back to the bus.
        Assert.True((people[0].carPosition - people[0].transform.position).magnitude < (people[0].carPosition - start).magnitude - 0.9f);
        Assert.True(people[0].transform.forward.x < 0);
        Engine.Run(4);
        Assert.Empty(People());
    }

    [Fact]
    public void GameOverSavesAWinAndOffersTheNextLevelButNotAfterALoss()
    {
        Play("3");
        car.gameOver(true);
        Assert.Contains("ad: showAd", log.ToString());
        Assert.Equal("完成关卡任务", Text(car.gameOverText));
        Assert.True(car.nextLevelButton.activeSelf);
        Assert.Equal(3, PlayerPrefs.GetInt("levelsCompleted"));
        Assert.Equal(20, PlayerPrefs.GetInt("JinQian_int"));
        Assert.Equal(new[] { "gameoverPanel" }, Shown());
        car.gameOver(false);
        Assert.Equal("任务失败", Text(car.gameOverText));
        Assert.False(car.nextLevelButton.activeSelf);
        // A later win at stage 1 leaves levelsCompleted at 3 rather than lowering it.
        car.selectTrack(Level("1"));
        car.gameOver(true);
        Assert.Equal(3, PlayerPrefs.GetInt("levelsCompleted"));
    }

    [Fact]
    public void PauseStopsTheTimerAndMainMenuLoadsTheSceneAgain()
    {
        Play("1");
        car.pause();
        Assert.Contains("ad: showAd", log.ToString());
        Assert.Equal(new[] { "pasuePanel" }, Shown());
        Assert.False(car.isTimerRunning);
        // play only hides the pause panel; the timer waits for playWithRunTimeNow.
        car.play();
        Assert.Equal(new[] { "gamePanel" }, Shown());
        Assert.False(car.isTimerRunning);
        car.playWithRunTimeNow();
        Assert.True(car.isTimerRunning);
        car.showHomeMenu();
        Assert.Equal(new[] { "startPanel" }, Shown());
        GameObject ads = GameObject.FindGameObjectWithTag("QuanJu");
        // mainMenu loads the scene again: a new controller is built, and the tagged ads object is
        // the one kept on load, still single.
        car.mainMenu();
        Assert.Contains("ad: FeiWu1OV", log.ToString());
        Assert.NotSame(car, Car());
        Assert.Same(ads, Engine.objects.Single(o => o.tag == "QuanJu"));
    }

    [Fact]
    public void ObjectiveAndLoadingPanelsHoldTheTimerWhileShown()
    {
        Play("1");
        car.showObjective();
        Assert.True(car.objectivePanel.activeSelf);
        Assert.False(car.isTimerRunning);
        car.hideObjective();
        Assert.False(car.objectivePanel.activeSelf);
        Assert.True(car.isTimerRunning);
        // showLoadingPanel replays the 5 plus 3 second start of a level that Play waits out.
        car.showLoadingPanel();
        Assert.True(car.loadingPanel.activeSelf);
        Assert.False(car.isTimerRunning);
        Engine.Run(5);
        Assert.False(car.loadingPanel.activeSelf);
        Assert.True(car.objectivePanel.activeSelf);
        Engine.Run(3);
        Assert.True(car.isTimerRunning);
    }

    [Fact]
    public void BusControlsSwapCamerasSlideDoorsAndSetTheBusUpright()
    {
        car.changeBusCamera();
        Assert.False(car.busCamera1.activeSelf);
        Assert.True(car.busCamera2.activeSelf);
        car.changeBusCamera();
        Assert.True(car.busCamera1.activeSelf);
        float shut = car.door1L.transform.position.z;
        car.openCloseDoors();
        // Each call slides both first doors 2 forward in z, and a second call slides them back.
        Assert.Equal(shut + 2, car.door1L.transform.position.z, 3);
        Assert.Equal(shut + 2, car.door1R.transform.position.z, 3);
        car.openCloseDoors();
        Assert.Equal(shut, car.door1L.transform.position.z, 3);
        Assert.Equal(shut, car.door1R.transform.position.z, 3);
        // Yaw 40 with a 25 degree roll: resetBus must clear the roll but keep the 40 degree
        // heading, so up points along y again.
        car.transform.rotation = Quaternion.Euler(0, 40, 25);
        car.resetBus();
        Assert.Equal(1, car.transform.up.y, 3);
        Assert.Equal(40, car.transform.eulerAngles.y, 3);
    }

    [Fact]
    public void SuspensionsPutEachTyreOnTheGroundOrHangingBelowItsWheel()
    {
        car.transform.position = new Vector3(0, 0.3f, 0);
        car.Suspenssions();
        Assert.Equal(0.5f, car.WheelTransformRL.position.y, 3);
        // At 3 the colliders sit at 3.5, out of reach of the ground, and the tyre hangs at 3.
        car.transform.position = new Vector3(0, 3, 0);
        car.Suspenssions();
        Assert.Equal(3, car.WheelTransformRL.position.y, 3);
    }
}
