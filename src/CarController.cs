/*
 * Runs one bus-driving level. FixedUpdate turns on-screen button flags or the Vertical and
 * Horizontal axes into rear-wheel drive torque, brakes, tyre stiffness and front steering. Update
 * runs the countdown, shows speed, spins the wheel meshes and checks whether the bus has stopped
 * at one of three stands. A stop pauses the timer and spawns passengers who either board or leave,
 * taking turns from stop to stop; five seconds later play resumes, and runTime declares a win once
 * both counters reach twice the stage number. Panel methods wired to UI buttons switch menus and
 * the timer, and stage choice sets a time limit, then chains loading and objective screens through
 * Invoke, while PlayerPrefs key levelsCompleted links gameOver to the level-unlock buttons.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Every method reads the Inspector-assigned wheels, meshes, cameras, panels, labels and prefabs
/// directly, so each one must be set before the scene runs.
/// </summary>
public class CarController : MonoBehaviour
{
    /// <summary>
    /// Only the rear pair (RR, RL) gets motor torque and idle braking; the front pair (FR, FL)
    /// steers and takes the counter-direction braking.
    /// </summary>
    public WheelCollider WheelFR;
    public WheelCollider WheelFL;
    public WheelCollider WheelRR;
    public WheelCollider WheelRL;
    /// <summary>
    /// Meshes that Update spins from collider rpm; the front two are also turned to follow the
    /// collider steerAngle.
    /// </summary>
    public Transform WheelTransformFR;
    public Transform WheelTransformFL;
    public Transform WheelTransformRR;
    public Transform WheelTransformRL;

    /// <summary>
    /// Captured at the end of Start and written back by restartWithLevel and loadNextLevel.
    /// </summary>
    private Vector3 busInitialTransformPosition;
    private Quaternion busInitialTransformRotation;
    public Transform destination;
    public Transform arrow;
    /// <summary>
    /// Lerp endpoints for steering: the low angle applies when the Rigidbody is still, the high one
    /// from heighestSteerSpeedAt upward.
    /// </summary>
    public float LowSpeedSteerAngle;
    public float HighSpeedSteerAngle;
    public float heighestSteerSpeedAt = 70;
    public float maxTourqe = 1000;
    public float minTourqe = 500;
    /// <summary>
    /// Brake torque put on both rear wheels whenever there is no drive input, slowing a coasting
    /// bus.
    /// </summary>
    public float descellaratoinSpeed = 100;
    /// <summary>
    /// Drive torque is cut once currentSpeed reaches maxSpeed or drops to maxSpeedReverse, which is
    /// negative because reverse speed is signed.
    /// </summary>
    public float maxSpeed = 200;
    public float maxSpeedReverse = -50;
    /// <summary>
    /// Front brake torque used when the player presses against the current direction of travel.
    /// </summary>
    public float breakPowerFactor = 1000;
    /// <summary>
    /// Signed, rounded speed derived from rear-wheel rpm in FixedUpdate; negative while reversing.
    /// </summary>
    public float currentSpeed;
    public Vector3 com;
    public Rigidbody rb;
    public GameObject BackLiteObject;
    public Material idelMaterialBacklite;
    public Material breakMaterialBacklite;
    public bool isBraked = false;

    //Speed Calculation
    public int[] gearRatio;
    public Texture2D speedoMeterDial;
    public Texture2D speedoMeterPointer;

    //Bus Sound
    public GameObject collissionSound;

    /// <summary>
    /// Normal grip, read from WheelRR in setValues and put back on all wheels whenever the bus is
    /// not counter-braking.
    /// </summary>
    private float mySidewayFriction;
    private float myForwardFriction;

    /// <summary>
    /// Grip used during counter-braking; a sideways stiffness of 0.01 lets the tyres slide
    /// laterally.
    /// </summary>
    private float slipSidewayFriction;
    private float slipForwardFriction;

    /// <summary>
    /// Motor torque per rear wheel; starts at 300 and is reassigned by EnginSound each frame to 550
    /// plus 60 per gear band.
    /// </summary>
    private float torqueApplied = 300;

    /// <summary>
    /// Held-button flags set by Forward, Backward, Left and Right and cleared in pairs by Free and
    /// Straight; FixedUpdate ORs them with the keyboard axes.
    /// </summary>
    public bool isForward;
    public bool isBackward;
    public bool isLeft;
    public bool isRight;
    /// <summary>
    /// Always -1, 0 or 1, chosen in FixedUpdate and multiplied into motor torque.
    /// </summary>
    public float accelrator;

    //For Bus Interiors
    public GameObject busCamera1, busCamera2, busCamera3;
    /// <summary>
    /// Tells changeBusCamera which of busCamera1 and busCamera2 is showing; busCamera3 is the stop
    /// view and is switched separately.
    /// </summary>
    public bool isBusCamera1;

    public GameObject door1L;
    public GameObject door2L;
    public GameObject door1R;
    public GameObject door2R;
    /// <summary>
    /// Toggled by openCloseDoors; Start sets it true, so the door objects must begin in their
    /// closed positions for the offsets to line up.
    /// </summary>
    public bool isDoorClosed;

    //Panels
    public GameObject gamePanel;
    public GameObject gameoverPanel;
    public GameObject startPanel;
    public GameObject pasuePanel;
    public GameObject objectivePanel;
    public GameObject loadingPanel;

    //ObjectivePanel
    public GameObject objectiveText;
    public GameObject pickedText;
    public GameObject droppedText;

    //Timer
    public GameObject timerText;

    //Game Over Panel
    public GameObject nextLevelButton;
    public GameObject gameOverText;

    //Speed Text
    public GameObject speedText;


    //Levels Buttons
    public GameObject level1ButtonLocked;
    public GameObject level2ButtonLocked;
    public GameObject level3ButtonLocked;
    public GameObject level4ButtonLocked;
    public GameObject level5ButtonLocked;
    public GameObject level6ButtonLocked;
    public GameObject level7ButtonLocked;
    public GameObject level8ButtonLocked;
    public GameObject level9ButtonLocked;
    public GameObject level10ButtonLocked;

    //Persons
    public GameObject boy;
    public GameObject girl;
    public GameObject girl1;
    public GameObject passenger;

    //Bus Stades
    public GameObject busStand1;
    public GameObject busStand2;
    public GameObject busStand3;
    public GameObject busStandPlatform1;
    public GameObject busStandPlatform2;
    public GameObject busStandPlatform3;
    private ArrayList busStandsArray;

    public GameObject start_play_Panel;
    public GameObject start_select_Panel;



    //Script Flags
    public bool isGamePaused;
    public bool isTimerRunning;
    public bool isPick;

    //Timer
    public float timeCount;

    //Stage Number
    public int stageNumber;

    //Passengers Count
    public int totalPassengersPicked;
    public int totalPassengersDropped;



    /// <summary>
    /// Static, so it outlives the scene reload done by mainMenu; with DontDestroyOnLoad this keeps
    /// the first adManagerObj copy as the only one across reloads.
    /// </summary>
    public static bool ggFlag = false;

    /// <summary>
    /// SendMessage("showAd") on this component reaches every component on the same GameObject that
    /// has a showAd method.
    /// </summary>
    private Component adsManager;
    public GameObject adManagerObj;
    private GameObject adManagerInstance;
    /// <summary>
    /// Runs before Start; only the first CarController created in the process instantiates
    /// adManagerObj, names the copy and keeps it across scene loads.
    /// </summary>
    void Awake()
    {
        if (!ggFlag)
        {
            adManagerInstance = Instantiate(adManagerObj);
            ggFlag = true;

            adManagerInstance.name = "adsManager";
            DontDestroyOnLoad(adManagerInstance);
        }
    }

    void Start()
    {
        // A huge starting count keeps the countdown far from zero until a stage sets a real limit;
        // the timer also only runs after runTime.
        timeCount = 10000000;
        isPick = true;
        // The fixed list of three stands walked by isBusStoppedOnBusStop, restartWithLevel and
        // loadNextLevel.
        busStandsArray = new ArrayList();
        totalPassengersPicked = 0;
        totalPassengersDropped = 0;
        busStandsArray.Add(busStand1);
        busStandsArray.Add(busStand2);
        busStandsArray.Add(busStand3);

        com = new Vector3(0f, -0.9f, 0.5f);

        // Camera1 starts active, matching isBusCamera1 = true for changeBusCamera.
        busCamera1.SetActive(true);
        isDoorClosed = true;
        isBusCamera1 = true;
        busCamera3.SetActive(false);
        busCamera2.SetActive(false);
        

        rb = GetComponent<Rigidbody>();
        adsManager = GetComponent<AdsManager>();
        adsManager.SendMessage("showAd");

        // Start runs before the first FixedUpdate, so the baseline grip is captured before any
        // SetSlip call changes it.
        setValues();

        //Panel Setups

        showHomeMenu();

        //Initial Position
        busInitialTransformPosition = transform.position;
        busInitialTransformRotation = transform.rotation;
    }


    /// <summary>
    /// Copies WheelRR's current stiffness as normal grip; calling it later would capture whatever
    /// values SetSlip last applied.
    /// </summary>
    public void setValues()
    {
        myForwardFriction = WheelRR.forwardFriction.stiffness;
        mySidewayFriction = WheelRR.sidewaysFriction.stiffness;

        slipForwardFriction = WheelRR.sidewaysFriction.stiffness;
        slipSidewayFriction = 0.01f;
    }

    /// <summary>
    /// Applies one forward and one sideways stiffness to all four wheel colliders.
    /// </summary>
    public void SetSlip(float currentForwardFriction, float currentSidewayFriction)
    {
        //Only change stifness of bus wheels  
        WheelFriction(WheelRR, currentForwardFriction, currentSidewayFriction);
        WheelFriction(WheelFR, currentForwardFriction, currentSidewayFriction);

        WheelFriction(WheelFL, currentForwardFriction, currentSidewayFriction);
        WheelFriction(WheelRL, currentForwardFriction, currentSidewayFriction);
    }

    /// <summary>
    /// WheelFrictionCurve is a struct, so each curve is copied, edited and assigned back; C# does
    /// not allow setting stiffness directly on the copy a property returns.
    /// </summary>
    void WheelFriction(WheelCollider wheel, float forwardStiffness, float sidewayStiffness)
    {
        WheelFrictionCurve forwardFrictionCurve = wheel.forwardFriction;
        forwardFrictionCurve.stiffness = forwardStiffness;
        wheel.forwardFriction = forwardFrictionCurve;


        WheelFrictionCurve sidewaysFrictionCurve = wheel.sidewaysFriction;
        sidewaysFrictionCurve.stiffness = sidewayStiffness;
        wheel.sidewaysFriction = sidewaysFrictionCurve;
    }



    void FixedUpdate()
    {
        //Speed Calculation Formula
        currentSpeed = 6 * WheelRR.radius * ((WheelRR.rpm + WheelRL.rpm) / 2 * 60) / 1000;
        // Average rear rpm times 60 is revolutions per hour, times 6 × radius metres per
        // revolution, divided by 1000 for kilometres; e.g. radius 0.5 and 300 rpm on both wheels
        // gives 6 × 0.5 × 18000 / 1000 = 54, rounded here.
        currentSpeed = Mathf.Round(currentSpeed);

        //For Android Control Buttons
        if (isForward || Input.GetAxis("Vertical") > 0)
        {
            // Forward is tested first, so it wins if forward and reverse input are both present.
            accelrator = 1;
        }

        else if (isBackward || Input.GetAxis("Vertical") < 0)
        {
            accelrator = -1;
        }

        else
        {
            accelrator = 0;
        }

        //Move Bus Forward
        if (currentSpeed < maxSpeed && currentSpeed > maxSpeedReverse)
        {

            //Apply Torque to Bus
            if ((currentSpeed > 1 && isBackward) ||
                (currentSpeed < -1 && isForward))
            {
                //Apply Braks on Bus If Moving Forward and Press Back || Movig back and Press Forward
                isBraked = true;
                // Only the button flags, not the Vertical axis, reach this branch, and the ±1 band
                // keeps a nearly still bus from braking; e.g. speed 20 with isBackward set brakes
                // the front wheels while the rear ones drive at -torqueApplied and all four get
                // slip grip.
                WheelFL.brakeTorque = breakPowerFactor;
                WheelFR.brakeTorque = breakPowerFactor;
                WheelRL.motorTorque = torqueApplied * accelrator;
                WheelRR.motorTorque = torqueApplied * accelrator;
                SetSlip(slipForwardFriction, slipSidewayFriction);

            }
            else
            {
                //Motion
                isBraked = false;
                // Normal drive: rear torque in the accelrator direction, front brakes released and
                // normal grip restored.
                WheelRL.motorTorque = torqueApplied * accelrator;
                WheelRR.motorTorque = torqueApplied * accelrator;
                //Loose Brakes
                WheelFL.brakeTorque = 0;
                WheelFR.brakeTorque = 0;
                SetSlip(myForwardFriction, mySidewayFriction);
            }
        }
        else
        {
            //Speed Limit Reached
            WheelRL.motorTorque = 0;
            WheelRR.motorTorque = 0;
        }
        //Applying Brakes if No key is Pressed	
        if (accelrator == 0)
        {
            // Runs after the speed-limit block, so a bus with no input gets rear braking even at
            // the limit.
            WheelRL.brakeTorque = descellaratoinSpeed;
            WheelRR.brakeTorque = descellaratoinSpeed;


        }
        else
        {
            // Any input releases the rear brakes; the front brakes keep their last value, since
            // they are written only inside the speed-limit block.
            WheelRL.brakeTorque = 0;
            WheelRR.brakeTorque = 0;

        }


        //Steering Calculation
        float speedFactor = rb.velocity.magnitude / heighestSteerSpeedAt;
        // Lerp clamps the factor to 0..1; e.g. heighestSteerSpeedAt 70 and a Rigidbody speed of 35
        // gives the midpoint angle, and anything above 70 gives HighSpeedSteerAngle. rb.velocity
        // is in units per second, not the km/h of currentSpeed.
        float currentsteerangle = Mathf.Lerp(LowSpeedSteerAngle, HighSpeedSteerAngle, speedFactor);

        //Steering App Angle
        float appSteering = 0;

        //Only Steer if the Key is Pressed
        if (isRight || Input.GetAxis("Horizontal") > 0)
        {
            // Right is tested first; with no input appSteering stays 0, so the wheels return
            // straight.
            appSteering = 1;
        }
        else if (isLeft || Input.GetAxis("Horizontal") < 0)
        {
            appSteering = -1;
        }

        // The sign picks the side; only the front colliders steer.
        currentsteerangle *= appSteering;
        WheelFR.steerAngle = currentsteerangle;
        WheelFL.steerAngle = currentsteerangle;

    }

    /// <summary>
    /// UI press handlers; each sets one flag that stays set until Free or Straight runs on release.
    /// </summary>
    public void Forward()
    {
        isForward = true;
    }

    public void Backward()
    {
        isBackward = true;
    }

    public void Left()
    {
        isLeft = true;
    }

    public void Right()
    {
        isRight = true;
    }

    public void Straight()
    {
        isLeft = false;
        isRight = false;
    }

    /// <summary>
    /// Also called on stops, hideAllPanels and gameOver so a held button does not keep driving
    /// after the UI changes.
    /// </summary>
    public void Free()
    {
        isBackward = false;
        isForward = false;
    }

    void Update()
    {
        //Timer Updation
        if (isTimerRunning == true)
        {
            // Counts down only while isTimerRunning; pauseTime and runTime switch it.
            timeCount -= Time.deltaTime;
        }

        // e.g. timeCount 185.7 gives minutes 3 and seconds 5; seconds are not zero-padded, so the
        // label reads 3:5.
        int minutes = (int)(timeCount / 60);
        int seconds = (int)(timeCount - (minutes * 60));
        Text textTimer = timerText.GetComponent<Text>();
        textTimer.text = "时间 " + minutes.ToString() + ":" + seconds.ToString();

        // Fires once, because gameOver calls pauseTime and clears isTimerRunning.
        if (timeCount <= 0 && isTimerRunning == true)
        {
            Free();
            gameOver(false);
        }

        Text textSpeed = speedText.GetComponent<Text>();
        textSpeed.text = currentSpeed.ToString() + "公里/小时";

        //Check if bus current position is on Bus Stand
        isBusStoppedOnBusStop();

        //Rotate The Bus Wheels
        WheelTransformFR.Rotate(WheelFR.rpm / 60 * 360 * Time.deltaTime, 0, 0);
        // rpm / 60 * 360 converts revolutions per minute to degrees per second, scaled by frame
        // time; e.g. 60 rpm turns the mesh 360 degrees each second.
        WheelTransformFL.Rotate(WheelFL.rpm / 60 * 360 * Time.deltaTime, 0, 0);

        WheelTransformRR.Rotate(WheelFR.rpm / 60 * 360 * Time.deltaTime, 0, 0);
        WheelTransformRL.Rotate(WheelFL.rpm / 60 * 360 * Time.deltaTime, 0, 0);

        // Keeps each front mesh's x spin, sets its y angle from the collider steerAngle minus its
        // z angle (FL offset by 180 degrees), and zeroes z.
        WheelTransformFL.localEulerAngles=new Vector3(WheelTransformFL.localEulerAngles.x,WheelFL.steerAngle- WheelTransformFL.localEulerAngles.z +180);
        WheelTransformFR.localEulerAngles = new Vector3(WheelTransformFR.localEulerAngles.x, WheelFR.steerAngle - WheelTransformFR.localEulerAngles.z );

        // Updates torqueApplied every frame for use in the next FixedUpdate.
        EnginSound();

    }


    /// <summary>
    /// Moves every wheel mesh to its tyre position through SuspenssionOfTyre.
    /// </summary>
    public void Suspenssions()
    {
        SuspenssionOfTyre(WheelTransformFL, WheelFL);
        SuspenssionOfTyre(WheelTransformFR, WheelFR);
        SuspenssionOfTyre(WheelTransformRL, WheelRL);
        SuspenssionOfTyre(WheelTransformRR, WheelRR);
    }

    /// <summary>
    /// Casts down along the collider's negative up axis, limited to radius plus suspension travel;
    /// on a hit the mesh sits one radius above the hit point, otherwise one radius below the
    /// collider origin.
    /// </summary>
    public void SuspenssionOfTyre(Transform WheelTR, WheelCollider Wheel)
    {
        RaycastHit hit;
        Vector3 tyrePosition;

        if (Physics.Raycast(Wheel.transform.position, -(Wheel.transform.up), out hit, (int)(Wheel.radius + Wheel.suspensionDistance)))
        {
            tyrePosition = hit.point + WheelFL.transform.up * WheelFL.radius;
        }
        else
        {
            tyrePosition = Wheel.transform.position - Wheel.transform.up * Wheel.radius;
        }


        WheelTR.position = tyrePosition;
    }

    /// <summary>
    /// Picks the gear band that holds currentSpeed and sets drive torque from the band's index.
    /// </summary>
    public void EnginSound()
    {

        // gearRatio is read as ascending speed thresholds, and the first one above currentSpeed
        // selects band i; e.g. {20, 40, 60} at speed 30 gives i = 1, band 20..40, torque 550 + 60
        // = 610. A speed at or above every threshold leaves torqueApplied unchanged, and any
        // negative speed gives band 0 and 550.
        for (var i = 0; i < gearRatio.Length; i++)
        {
            if (gearRatio[i] > currentSpeed)
            {
                if (i >= gearRatio.Length)
                {
                    i = gearRatio.Length - 1;
                }

                float gLow = 0;
                float gHigh = 0;

                if (i == 0)
                {
                    gLow = 0;
                    gHigh = gearRatio[i];
                }
                else
                {
                    gLow = gearRatio[i - 1];
                    gHigh = gearRatio[i];
                }

                float enginePitch = ((currentSpeed - gLow) / (gHigh - gLow)) + 1;
                torqueApplied = 550 + (i * 60);
                break;
            }
        }
    }

    void OnGUI()
    {

    }

    void OnCollisionEnter(Collision other)
    {
        if (other.transform != transform)
        {
            if (other.contacts.Length > 0)
            {
                for (int i = 0; i < other.contacts.Length; i++)
                {

                }
            }
        }
    }

    /// <summary>
    /// Swaps between busCamera1 and busCamera2 without touching busCamera3.
    /// </summary>
    public void changeBusCamera()
    {
        if (isBusCamera1 == true)
        {
            isBusCamera1 = false;
            busCamera1.SetActive(false);
            busCamera2.SetActive(true);
        }
        else
        {
            isBusCamera1 = true;
            busCamera1.SetActive(true);
            busCamera2.SetActive(false);
        }
    }

    /// <summary>
    /// Zeroes the roll (z) angle while keeping pitch and yaw, setting a tipped bus upright about
    /// its forward axis.
    /// </summary>
    public void resetBus()
    {
        transform.rotation = Quaternion.Euler(transform.eulerAngles.x, transform.eulerAngles.y, 0);
    }

    /// <summary>
    /// Each call shifts the four doors 2 units along world z, the two doors of a side in opposite
    /// directions, and the next call reverses the same offsets.
    /// </summary>
    public void openCloseDoors()
    {
        if (isDoorClosed == true)
        {
            isDoorClosed = false;
            door1L.transform.position = new Vector3(door1L.transform.position.x, door1L.transform.position.y, door1L.transform.position.z + 2f);
            door2L.transform.position = new Vector3(door2L.transform.position.x, door2L.transform.position.y, door2L.transform.position.z - 2f);
            door1R.transform.position = new Vector3(door1R.transform.position.x, door1R.transform.position.y, door1R.transform.position.z + 2f);
            door2R.transform.position = new Vector3(door2R.transform.position.x, door2R.transform.position.y, door2R.transform.position.z - 2f);
        }
        else
        {
            isDoorClosed = true;
            door1L.transform.position = new Vector3(door1L.transform.position.x, door1L.transform.position.y, door1L.transform.position.z - 2f);
            door2L.transform.position = new Vector3(door2L.transform.position.x, door2L.transform.position.y, door2L.transform.position.z + 2f);
            door1R.transform.position = new Vector3(door1R.transform.position.x, door1R.transform.position.y, door1R.transform.position.z - 2f);
            door2R.transform.position = new Vector3(door2R.transform.position.x, door2R.transform.position.y, door2R.transform.position.z + 2f);
        }
    }


    /// <summary>
    /// Start screen: only startPanel is visible among the main panels.
    /// </summary>
    public void showHomeMenu()
    {
        gamePanel.SetActive(false);
        gameoverPanel.SetActive(false);
        startPanel.SetActive(true);
        pasuePanel.SetActive(false);
        loadingPanel.SetActive(false);
        isGamePaused = true;
    }

    /// <summary>
    /// Shows an ad and the pause panel with its play sub-panel, then stops the countdown; play does
    /// not restart it, but playWithRunTimeNow does.
    /// </summary>
    public void pause()
    {
        adsManager.SendMessage("showAd");
        gamePanel.SetActive(false);
        gameoverPanel.SetActive(false);
        startPanel.SetActive(false);
        pasuePanel.SetActive(true);
        isGamePaused = true;
        start_play_Panel.SetActive(true);
        start_select_Panel.SetActive(false);
        loadingPanel.SetActive(false);
        pauseTime();
    }

    /// <summary>
    /// Shows the driving HUD without touching the timer; also invoked by name five seconds after
    /// each stop.
    /// </summary>
    public void play()
    {
        gamePanel.SetActive(true);
        gameoverPanel.SetActive(false);
        startPanel.SetActive(false);
        pasuePanel.SetActive(false);
        isGamePaused = false;
        busCamera3.SetActive(false);
        
    }
    /// <summary>
    /// Starts the countdown, including the win check in runTime, then shows the HUD.
    /// </summary>
    public void playWithRunTimeNow()
    {      
        runTime();
        gamePanel.SetActive(true);
        gameoverPanel.SetActive(false);
        startPanel.SetActive(false);
        pasuePanel.SetActive(false);
        isGamePaused = false;
        busCamera3.SetActive(false);
       
    }

    /// <summary>
    /// Stops the timer and held input, shows an ad, then fills in and shows the game-over panel.
    /// </summary>
    public void gameOver(bool win)
    {
        pauseTime();
        Free();
        adsManager.SendMessage("showAd");
        Text textGameOver = gameOverText.GetComponent<Text>();
        if (win == true)
        {
            // Writes 20 under JinQian_int on every win, replacing any earlier value.
            PlayerPrefs.SetInt("JinQian_int", 20);
            // stageNumber++ is post-increment, so the stored value is the stage just won and
            // stageNumber then moves on; e.g. winning stage 3 stores at least 3 and leaves 4, so
            // the next button shows, while winning stage 10 leaves 11 and hides it. Max keeps a
            // higher earlier record.
            PlayerPrefs.SetInt("levelsCompleted", Mathf.Max(PlayerPrefs.GetInt("levelsCompleted", 0), stageNumber++));
            textGameOver.text = "完成关卡任务";
            nextLevelButton.SetActive(stageNumber <= 10);
        }
        else
        {
            textGameOver.text = "任务失败";
            nextLevelButton.SetActive(false);
        }
        gamePanel.SetActive(false);
        gameoverPanel.SetActive(true);
        startPanel.SetActive(false);
        pasuePanel.SetActive(false);
        isGamePaused = false;
        busCamera3.SetActive(false);
        loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Hides every main panel and clears forward and backward input; used when the bus stops at a
    /// stand.
    /// </summary>
    public void hideAllPanels()
    {
        Free();
        gamePanel.SetActive(false);
        gameoverPanel.SetActive(false);
        startPanel.SetActive(false);
        pasuePanel.SetActive(false);
        loadingPanel.SetActive(false);
    }

    /// <summary>
    /// Calls FeiWu1OV on the object tagged QuanJu, then reloads the current scene, which rebuilds
    /// this controller while ggFlag and the ad object kept by DontDestroyOnLoad persist.
    /// </summary>
    public void mainMenu()
    {
        GameObject.FindGameObjectWithTag("QuanJu").GetComponent<GuangGao_QuanJu>().FeiWu1OV();
        Application.LoadLevel(Application.loadedLevel);
    }

    /// <summary>
    /// Shows an ad, refreshes the lock overlays, and shows the start panel with its stage-select
    /// sub-panel.
    /// </summary>
    public void selectStage()
    {
        adsManager.SendMessage("showAd");
        loadLevelsButtons();
        gamePanel.SetActive(false);
        gameoverPanel.SetActive(false);
        startPanel.SetActive(true);
        pasuePanel.SetActive(false);
        start_play_Panel.SetActive(false);
        start_select_Panel.SetActive(true);
        isGamePaused = true;
    }

    /// <summary>
    /// Adds seconds to the remaining time; a negative argument shortens it, and Update ends the
    /// level when it reaches zero while running.
    /// </summary>
    public void JianShi(int seconds)
    {
        timeCount =timeCount + seconds;
    }

    /// <summary>
    /// Stage button handler; it expects the button's GameObject to be named after its stage.
    /// </summary>
    public void selectTrack(Button btn)
    {
        // Calls FeiWu1 on the object tagged QuanJu only when its GgType is 4.
        if (GameObject.FindGameObjectWithTag("QuanJu").GetComponent<GuangGao_QuanJu>().GgType == 4)
        {
            GameObject.FindGameObjectWithTag("QuanJu").GetComponent<GuangGao_QuanJu>().FeiWu1();
        }

        // Calls ShuaXiang on the GenHuan components found at child paths Bus 1/BusMAT1 and Bus
        // 1/BusMAT2.
        transform.Find("Bus 1").Find("BusMAT1").GetComponent<GenHuan>().ShuaXiang();
        transform.Find("Bus 1").Find("BusMAT2").GetComponent<GenHuan>().ShuaXiang();


        // Names "1" to "10" set the stage and time limit in seconds; any other name keeps the
        // previous stage and time. Stages 3 to 10 get 60 seconds less here than in
        // selectTrackWithNameString, which restart and next level use.
        string name = btn.name; 
		if (name == "1")
		{
			stageNumber = 1;
			timeCount = 180;
		}
		else if (name == "2")
		{
			stageNumber = 2;
			timeCount = 240;
		}
		else if (name == "3")
		{
			stageNumber = 3;
			timeCount = 240;
		}
		else if (name == "4")
		{
			stageNumber = 4;
			timeCount = 300;
		}
		else if (name == "5")
		{
			stageNumber = 5;
			timeCount = 300;
		}
		else if (name == "6")
		{
			stageNumber = 6;
			timeCount = 360;
		}
		else if (name == "7")
		{
			stageNumber = 7;
			timeCount = 360;
		}
		else if (name == "8")
		{
			stageNumber = 8;
			timeCount = 420;
		}
		else if (name == "9")
		{
			stageNumber = 9;
			timeCount = 420;
		}

		else if (name == "10")
		{
			stageNumber = 10;
			timeCount = 480;
		}

		// isPick true makes the first stop a pick-up. play shows the HUD, showLoadingPanel pauses
		// and schedules hideLoadingPanel in 5 s, which runs the timer, then the objective pauses
		// it again for 3 s, so the countdown really starts about 8 s after selection.
		isPick = true;
		play();
		showLoadingPanel();
		Text textObjective = objectiveText.GetComponent<Text>();
		// The target is stageNumber × 2 passengers picked and the same number dropped, e.g. 6 each
		// on stage 3; runTime checks the same bound.
		textObjective.text = "你的目标是在公共汽车站接 " + (stageNumber * 2) + " 名乘客，并让 " + (stageNumber * 2) + " 名乘客下车。\n祝你好运！";
		pauseTime();

		Text textPickPassengers = pickedText.GetComponent<Text>();
		Text textDroppedPassengers = droppedText.GetComponent<Text>();

		// The counters are not reset here; only restartWithLevel, loadNextLevel and Start zero
		// them.
		textPickPassengers.text = "上车乘客： " + totalPassengersPicked + "/" + stageNumber * 2;
		textDroppedPassengers.text = "下车乘客： " + totalPassengersDropped + "/" + stageNumber * 2;
	}

    /// <summary>
    /// Same setup as selectTrack from a plain string, without the ad and GenHuan calls; called by
    /// restartWithLevel and loadNextLevel.
    /// </summary>
    public void selectTrackWithNameString(string name)
    {

        // Same mapping as selectTrack with a longer time table from stage 3 on; an unmatched
        // string keeps the previous stage and time.
        if (name == "1")
        {
            stageNumber = 1;
            timeCount = 180;
        }
        else if (name == "2")
        {
            stageNumber = 2;
            timeCount = 240;
        }
        else if (name == "3")
        {
            stageNumber = 3;
            timeCount = 300;
        }
        else if (name == "4")
        {
            stageNumber = 4;
            timeCount = 360;
        }
        else if (name == "5")
        {
            stageNumber = 5;
            timeCount = 360;
        }
        else if (name == "6")
        {
            stageNumber = 6;
            timeCount = 420;
        }
        else if (name == "7")
        {
            stageNumber = 7;
            timeCount = 420;
        }
        else if (name == "8")
        {
            stageNumber = 8;
            timeCount = 480;
        }
        else if (name == "9")
        {
            stageNumber = 9;
            timeCount = 480;
        }

        else if (name == "10")
        {
            stageNumber = 10;
            timeCount = 540;
        }

        isPick = true;
        play();
        showLoadingPanel();
        Text textObjective = objectiveText.GetComponent<Text>();
        textObjective.text = "你的目标是在公共汽车站接 " + (stageNumber * 2) + " 名乘客，并让 " + (stageNumber * 2) + " 名乘客下车。\n祝你好运！";
        pauseTime();

        Text textPickPassengers = pickedText.GetComponent<Text>();
        Text textDroppedPassengers = droppedText.GetComponent<Text>();

        textPickPassengers.text = "上车乘客： " + totalPassengersPicked + "/" + stageNumber * 2;
        textDroppedPassengers.text = "下车乘客： " + totalPassengersDropped + "/" + stageNumber * 2;
    }


    /// <summary>
    /// Pauses the countdown while the objective panel is up.
    /// </summary>
    public void showObjective()
    {
        pauseTime();
        objectivePanel.SetActive(true);
    }

    /// <summary>
    /// Resumes the countdown, which also runs the win check, and hides the objective panel.
    /// </summary>
    public void hideObjective()
    {
        runTime();
        objectivePanel.SetActive(false);
    }

    public void pauseTime()
    {
        isTimerRunning = false;
    }

    /// <summary>
    /// Starts the countdown and acts as the win check, calling gameOver(true) when both counters
    /// reach stageNumber × 2; the check happens only when runTime is called, not every frame.
    /// </summary>
    public void runTime()
    {
        isTimerRunning = true;
        if (totalPassengersPicked >= (stageNumber * 2) && totalPassengersDropped >= (stageNumber * 2))
        {
            gameOver(true);
        }
    }

    /// <summary>
    /// Called every frame from Update; looks for an active stand the bus is slowly parked on.
    /// </summary>
    public void isBusStoppedOnBusStop()
    {
        for (int i = 0; i < busStandsArray.Count; i++)
        {
            GameObject stand = busStandsArray[i] as GameObject;
            // Signed speed, so any reverse speed also passes this test.
            if (currentSpeed < 10)
            {
                // An 8 × 8 square around the stand centre on x and z; height is ignored.
                if (Mathf.Abs(transform.position.x - stand.transform.position.x) < 4)
                {
                    if (Mathf.Abs(transform.position.z - stand.transform.position.z) < 4)
                    {
                        // Inactive stands are skipped, so after a stop the bus has to reach a
                        // different stand before the next one triggers.
                        if (stand.activeSelf == true)
                        {
                            // Stop sequence: hide the HUD, clear drive input, kill spin, freeze
                            // the timer, move passengers and switch to the stop camera.
                            hideAllPanels();
                            Free();
                            rb.angularVelocity = Vector3.zero;
                            pauseTime();
                            makePassengersToSit(stand);
                            busCamera3.SetActive(true);
                            // Deactivates the stand just used and reactivates the other two, which
                            // also keeps this block from firing every frame while the bus sits
                            // there.
                            for (int j = 0; j < busStandsArray.Count; j++)
                            {
                                GameObject standNew = busStandsArray[j] as GameObject;
                                if (stand == standNew)
                                {
                                    standNew.SetActive(false);
                                }
                                else
                                {
                                    standNew.SetActive(true);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles one stop: either drops or picks passengers, updates the labels and schedules the
    /// return to driving.
    /// </summary>
    public void makePassengersToSit(GameObject stand)
    {
        // Drops when the last stop picked and the drop count has not passed the target, or once
        // enough have boarded; otherwise picks. Stage 1 trace: first stop picks 3 (isPick false),
        // second stop drops 2, then runTime sees 3 ≥ 2 and 2 ≥ 2 and wins.
        if ((isPick == false && totalPassengersDropped <= (stageNumber * 2))|| (totalPassengersPicked >= (stageNumber * 2)))
        {
            isPick = true;

            // Integer Random.Range excludes its upper bound, so 2, 3 or 4 passengers.
            int passengersDropped = UnityEngine.Random.Range(2, 5);

            totalPassengersDropped = totalPassengersDropped + passengersDropped;

            for (int i = 0; i < passengersDropped; i++)
            {
                // 1, 2 or 3, choosing the boy, girl or girl1 prefab.
                int personType = UnityEngine.Random.Range(1, 4);
                if (personType == 1)
                {
                    // Leavers appear beside the bus, 0.5 units along x and z.
                    passenger = Instantiate(boy, new Vector3(transform.position.x + 0.5f, transform.position.y, transform.position.z + 0.5f), Quaternion.identity);
                }
                else if (personType == 2)
                {
                    passenger = Instantiate(girl, new Vector3(transform.position.x + 0.5f, transform.position.y, transform.position.z + 0.5f), Quaternion.identity);
                }
                else
                {
                    passenger = Instantiate(girl1, new Vector3(transform.position.x + 0.5f, transform.position.y, transform.position.z + 0.5f), Quaternion.identity);
                }
                
                // The stand object picks which platform the walker heads to, at a random spot up
                // to 2 units along x and z from it; a stand matching none of the three sets no
                // target.
                if (stand == busStand1)
                {
                    passenger.GetComponent<PersonAnimation>().carReached(new Vector3(busStandPlatform1.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform1.transform.position.y, busStandPlatform1.transform.position.z + UnityEngine.Random.Range(0f, 2f)));
                }
                else if (stand == busStand2)
                {
                    passenger.GetComponent<PersonAnimation>().carReached(new Vector3(busStandPlatform2.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform2.transform.position.y, busStandPlatform2.transform.position.z + UnityEngine.Random.Range(0f, 2f)));
                }
                else if (stand == busStand3)
                {
                    passenger.GetComponent<PersonAnimation>().carReached(new Vector3(busStandPlatform3.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform3.transform.position.y, busStandPlatform3.transform.position.z + UnityEngine.Random.Range(0f, 2f)));
                }
            }
        }
        else
        {
            isPick = false;

            // Same 2 to 4 range as drops, added to the picked total.
            int passengersPicked = UnityEngine.Random.Range(2, 5);

            totalPassengersPicked = totalPassengersPicked + passengersPicked;

            for (int i = 0; i < passengersPicked; i++)
            {
                if (stand == busStand1)
                {
                    int personType = UnityEngine.Random.Range(1, 4);
                    if (personType == 1)
                    {
                        passenger = Instantiate(boy, new Vector3(busStandPlatform1.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform1.transform.position.y, busStandPlatform1.transform.position.z + UnityEngine.Random.Range(0f, 2f)), Quaternion.identity);
                    }
                    else if (personType == 2)
                    {
                        passenger = Instantiate(girl, new Vector3(busStandPlatform1.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform1.transform.position.y, busStandPlatform1.transform.position.z + UnityEngine.Random.Range(0f, 2f)), Quaternion.identity);
                    }
                    else
                    {
                        passenger = Instantiate(girl1, new Vector3(busStandPlatform1.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform1.transform.position.y, busStandPlatform1.transform.position.z + UnityEngine.Random.Range(0f, 2f)), Quaternion.identity);
                    }
                }
                else if (stand == busStand2)
                {
                    int personType = UnityEngine.Random.Range(1, 4);
                    if (personType == 1)
                    {
                        passenger = Instantiate(boy, new Vector3(busStandPlatform2.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform2.transform.position.y, busStandPlatform2.transform.position.z + UnityEngine.Random.Range(0f, 2f)), Quaternion.identity);
                    }
                    else if (personType == 2)
                    {
                        passenger = Instantiate(girl, new Vector3(busStandPlatform2.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform2.transform.position.y, busStandPlatform2.transform.position.z + UnityEngine.Random.Range(0f, 2f)), Quaternion.identity);
                    }
                    else
                    {
                        passenger = Instantiate(girl1, new Vector3(busStandPlatform2.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform2.transform.position.y, busStandPlatform2.transform.position.z + UnityEngine.Random.Range(0f, 2f)), Quaternion.identity);
                    }
                }
                else if (stand == busStand3)
                {
                    int personType = UnityEngine.Random.Range(1, 4);
                    if (personType == 1)
                    {
                        passenger = Instantiate(boy, new Vector3(busStandPlatform3.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform3.transform.position.y, busStandPlatform3.transform.position.z + UnityEngine.Random.Range(0f, 2f)), Quaternion.identity);
                    }
                    else if (personType == 2)
                    {
                        passenger = Instantiate(girl, new Vector3(busStandPlatform3.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform3.transform.position.y, busStandPlatform3.transform.position.z + UnityEngine.Random.Range(0f, 2f)), Quaternion.identity);
                    }
                    else
                    {
                        passenger = Instantiate(girl1, new Vector3(busStandPlatform3.transform.position.x + UnityEngine.Random.Range(0f, 2f), busStandPlatform3.transform.position.y, busStandPlatform3.transform.position.z + UnityEngine.Random.Range(0f, 2f)), Quaternion.identity);
                    }
                }
                // Each boarder is sent toward the bus position offset by 0.5 on x and z.
                passenger.GetComponent<PersonAnimation>().carReached(new Vector3(transform.position.x + 0.5f, transform.position.y, transform.position.z + 0.5f));
            }
        }

        Text textPickPassengers = pickedText.GetComponent<Text>();
        Text textDroppedPassengers = droppedText.GetComponent<Text>();

        // Counters can pass the target, e.g. 4 picked against a target of 2, and the labels show
        // that as is.
        textPickPassengers.text = "上车乘客： " + totalPassengersPicked + "/" + stageNumber * 2;
        textDroppedPassengers.text = "下车乘客： " + totalPassengersDropped + "/" + stageNumber * 2;

        // After 5 seconds play restores the HUD and runTime restarts the timer and turns a
        // completed stage into a win.
        Invoke("play", 5);
        Invoke("runTime", 5);
    }

    /// <summary>
    /// Puts the bus back at its start pose, zeroes the counters, reactivates all stands and starts
    /// the current stage again.
    /// </summary>
    public void restartWithLevel()
    {
        transform.position = busInitialTransformPosition;
        transform.rotation = busInitialTransformRotation;
        totalPassengersPicked = 0;
        totalPassengersDropped = 0;
        for (int i = 0; i < busStandsArray.Count; i++)
        {
            GameObject stand = busStandsArray[i] as GameObject;
            stand.SetActive(true);
        }
        Text textPickPassengers = pickedText.GetComponent<Text>();
        Text textDroppedPassengers = droppedText.GetComponent<Text>();

        textPickPassengers.text = "上车乘客： " + totalPassengersPicked + "/" + stageNumber * 2;
        textDroppedPassengers.text = "下车乘客： " + totalPassengersDropped + "/" + stageNumber * 2;

		// After a win gameOver has already advanced stageNumber, so this starts the following
		// stage, capped at 10; e.g. restarting after winning stage 10 (stageNumber 11) replays
		// stage 10.
		selectTrackWithNameString(Mathf.Min(stageNumber, 10).ToString());
    }

    /// <summary>
    /// Same reset as restartWithLevel without the cap; it relies on gameOver having advanced
    /// stageNumber, and the next-level button is hidden once that passes 10.
    /// </summary>
    public void loadNextLevel()
    {
        transform.position = busInitialTransformPosition;
        transform.rotation = busInitialTransformRotation;
        totalPassengersPicked = 0;
        totalPassengersDropped = 0;
        for (int i = 0; i < busStandsArray.Count; i++)
        {
            GameObject stand = busStandsArray[i] as GameObject;
            stand.SetActive(true);
        }
        Text textPickPassengers = pickedText.GetComponent<Text>();
        Text textDroppedPassengers = droppedText.GetComponent<Text>();

        textPickPassengers.text = "上车乘客： " + totalPassengersPicked + "/" + stageNumber * 2;
        textDroppedPassengers.text = "下车乘客： " + totalPassengersDropped + "/" + stageNumber * 2;

        selectTrackWithNameString(stageNumber.ToString());
    }

    /// <summary>
    /// Shows the loading panel with the timer paused and hides it after 5 seconds.
    /// </summary>
    public void showLoadingPanel()
    {
        loadingPanel.SetActive(true);
        pauseTime();
        Invoke("hideLoadingPanel", 5f);
    }

    /// <summary>
    /// runTime here also runs the win check; showObjective then pauses the timer again, and
    /// hideObjective resumes it 3 seconds later.
    /// </summary>
    public void hideLoadingPanel()
    {
        loadingPanel.SetActive(false);
        runTime();
        showObjective();
        Invoke("hideObjective", 3f);
    }

    /// <summary>
    /// Hides lock overlays up to the unlocked level; a missing levelsCompleted key counts as 0.
    /// </summary>
    public void loadLevelsButtons()
    {
        int levelNum = PlayerPrefs.GetInt("levelsCompleted", 0);

        // A stored value N unlocks levels 1 through N + 1, e.g. 3 removes the locks on levels 1 to
        // 4 and 0 unlocks level 1 only. Overlays are only hidden here, never shown again.
        if (levelNum >= 0)
        {
            level1ButtonLocked.SetActive(false);
        }
        if (levelNum >= 1)
        {
            level2ButtonLocked.SetActive(false);
        }
        if (levelNum >= 2)
        {
            level3ButtonLocked.SetActive(false);
        }
        if (levelNum >= 3)
        {
            level4ButtonLocked.SetActive(false);
        }
        if (levelNum >= 4)
        {
            level5ButtonLocked.SetActive(false);
        }
        if (levelNum >= 5)
        {
            level6ButtonLocked.SetActive(false);
        }
        if (levelNum >= 6)
        {
            level7ButtonLocked.SetActive(false);
        }
        if (levelNum >= 7)
        {
            level8ButtonLocked.SetActive(false);
        }
        if (levelNum >= 8)
        {
            level9ButtonLocked.SetActive(false);
        }
        if (levelNum >= 9)
        {
            level10ButtonLocked.SetActive(false);
        }

    }
}
