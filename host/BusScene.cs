// The bus scene, as the game's Unity scene holds it but without art: the objects and the inspector values that the
// scripts read. The host, the stand-in's LoadLevel and the tests all build it from here.
using UnityEngine;
using UnityEngine.UI;

public static class BusScene
{
    /// <summary>
    /// Each new GameObject joins Engine.objects as it is made, so building the scene is just making
    /// objects. Engine.Load calls this after dropping every object not kept on load, then wakes all
    /// that was built. Engine.Prefab takes an object back out, so that object is neither updated
    /// nor found by searches until a copy is put in.
    /// </summary>
    public static void Build()
    {
        GameObject bus = new GameObject("Bus");
        bus.AddComponent<Rigidbody>();
        bus.AddComponent<AdsManager>();
        CarController car = bus.AddComponent<CarController>();
        // Right wheels sit at x 1 and left at -1, front at z 2 and rear at -2, because +z is the
        // bus's forward at the identity rotation it starts with.
        car.WheelFR = Wheel(bus, "WheelFR", 1, 2);
        car.WheelFL = Wheel(bus, "WheelFL", -1, 2);
        car.WheelRR = Wheel(bus, "WheelRR", 1, -2);
        car.WheelRL = Wheel(bus, "WheelRL", -1, -2);
        car.WheelTransformFR = Make("TyreFR", bus, 1, 0.5f, 2).transform;
        car.WheelTransformFL = Make("TyreFL", bus, -1, 0.5f, 2).transform;
        car.WheelTransformRR = Make("TyreRR", bus, 1, 0.5f, -2).transform;
        car.WheelTransformRL = Make("TyreRL", bus, -1, 0.5f, -2).transform;
        car.LowSpeedSteerAngle = 30;
        car.HighSpeedSteerAngle = 10;
        car.gearRatio = new int[] { 20, 40, 60, 80, 100, 120, 140, 160, 180, 200 };

        // Tests reach BusMAT1 and BusMAT2 through Transform.Find, which matches direct children
        // only, so both must stay right under "Bus 1".
        GameObject body = Make("Bus 1", bus);
        Skin(body, "BusMAT1");
        Skin(body, "BusMAT2");
        car.busCamera1 = Make("busCamera1", bus);
        car.busCamera2 = Make("busCamera2", bus);
        car.busCamera3 = Make("busCamera3", bus);
        car.door1L = Make("door1L", bus, -1.3f, 1, 3);
        car.door2L = Make("door2L", bus, -1.3f, 1, 1);
        car.door1R = Make("door1R", bus, 1.3f, 1, 3);
        car.door2R = Make("door2R", bus, 1.3f, 1, 1);

        // The host prints the active panels under the object named "Canvas", recursing only into
        // active ones, and lists their texts and buttons as items.
        GameObject canvas = new GameObject("Canvas");
        car.gamePanel = Make("gamePanel", canvas);
        car.timerText = Label("timerText", car.gamePanel);
        car.speedText = Label("speedText", car.gamePanel);
        car.objectivePanel = Make("objectivePanel", car.gamePanel);
        car.objectivePanel.SetActive(false);
        car.objectiveText = Label("objectiveText", car.objectivePanel);
        car.pickedText = Label("pickedText", car.objectivePanel);
        car.droppedText = Label("droppedText", car.objectivePanel);
        car.gameoverPanel = Make("gameoverPanel", canvas);
        car.gameOverText = Label("gameOverText", car.gameoverPanel);
        car.nextLevelButton = Make("nextLevelButton", car.gameoverPanel);
        car.nextLevelButton.AddComponent<Button>();
        car.startPanel = Make("startPanel", canvas);
        car.start_play_Panel = Make("start_play_Panel", car.startPanel);
        car.start_select_Panel = Make("start_select_Panel", car.startPanel);
        car.start_select_Panel.SetActive(false);
        // Buttons are named "1" to "10" because the host's selectTrack argument and the tests look
        // a Button up by its object's name. Each button has one child, its lock marker, which
        // reads as locked while active. locks[0] belongs to level 1.
        GameObject[] locks = new GameObject[10];
        for (int i = 0; i < locks.Length; i++)
        {
            GameObject button = Make((i + 1).ToString(), car.start_select_Panel);
            button.AddComponent<Button>();
            locks[i] = Make("locked", button);
        }
        car.level1ButtonLocked = locks[0];
        car.level2ButtonLocked = locks[1];
        car.level3ButtonLocked = locks[2];
        car.level4ButtonLocked = locks[3];
        car.level5ButtonLocked = locks[4];
        car.level6ButtonLocked = locks[5];
        car.level7ButtonLocked = locks[6];
        car.level8ButtonLocked = locks[7];
        car.level9ButtonLocked = locks[8];
        car.level10ButtonLocked = locks[9];
        car.pasuePanel = Make("pasuePanel", canvas);
        car.loadingPanel = Make("loadingPanel", canvas);

        // Stands and platforms have no parent, so moving the bus never carries them along.
        car.busStand1 = Make("busStand1", null, 0, 0, 30);
        car.busStandPlatform1 = Make("busStandPlatform1", null, 4, 0, 30);
        car.busStand2 = Make("busStand2", null, 0, 0, 64);
        car.busStandPlatform2 = Make("busStandPlatform2", null, 4, 0, 64);
        car.busStand3 = Make("busStand3", null, 30, 0, 40);
        car.busStandPlatform3 = Make("busStandPlatform3", null, 30, 0, 44);

        car.boy = Person("boy");
        car.girl = Person("girl");
        car.girl1 = Person("girl1");
        // As a prefab this object is outside Engine.objects, so a search for the "QuanJu" tag
        // finds only a copy put into the scene. The tests expect FeiWu1 on picking a level only
        // with GgType 4.
        car.adManagerObj = Engine.Prefab(new GameObject("adManagerObj") { tag = "QuanJu" });
        car.adManagerObj.AddComponent<GuangGao_QuanJu>().GgType = 4;
    }

    /// <summary>
    /// Coordinates are world ones and are set before parenting. They match offsets from the bus
    /// only because the bus is built at the origin.
    /// </summary>
    static GameObject Make(string name, GameObject parent, float x = 0, float y = 0, float z = 0)
    {
        GameObject made = new GameObject(name);
        made.transform.position = new Vector3(x, y, z);
        if (parent != null)
        {
            made.transform.SetParent(parent.transform);
        }
        return made;
    }

    static GameObject Label(string name, GameObject panel)
    {
        GameObject label = Make(name, panel);
        label.AddComponent<Text>();
        return label;
    }

    static WheelCollider Wheel(GameObject bus, string name, float x, float z)
    {
        WheelCollider wheel = Make(name, bus, x, 0.5f, z).AddComponent<WheelCollider>();
        wheel.radius = 0.5f;
        wheel.suspensionDistance = 0.6f;
        wheel.forwardFriction.stiffness = 1;
        wheel.sidewaysFriction.stiffness = 1;
        return wheel;
    }

    /// <summary>
    /// Each mesh gets its own two-entry array, which GenHuan indexes by the saved PiFu_int, so
    /// PiFu_int 1 gives "skin 2".
    /// </summary>
    static void Skin(GameObject body, string name)
    {
        GameObject mesh = Make(name, body);
        mesh.AddComponent<Renderer>();
        mesh.AddComponent<GenHuan>().skins = new Material[] { new Material { name = "skin 1" }, new Material { name = "skin 2" } };
    }

    static GameObject Person(string name)
    {
        GameObject person = Engine.Prefab(new GameObject(name));
        person.AddComponent<Animator>();
        person.AddComponent<PersonAnimation>();
        return person;
    }
}
