// The host: does Unity's part for the bus scene. It loads the scene, then reads standard input, a command a line,
// turns each into the click or key a player gives, runs the game loop and prints the screen as text.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

Engine.Start(BusScene.Build);
Show();
string line;
while ((line = Console.ReadLine()) != null)
{
    // Blank lines are skipped before the echo, so they print nothing.
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
    {
        continue;
    }
    Console.WriteLine("> " + line);
    try
    {
        Do(words);
        Show();
    }
    catch (Exception e) when (e is FormatException || e is InvalidCastException || e is InvalidOperationException || e is OverflowException)
    {
        Console.WriteLine("unknown command: " + line);
    }
}

// "wait S" runs the game S seconds, "key AXIS V" holds a key, a public method of CarController is the click of
// its button ("selectTrack N" clicks level button N).
static void Do(string[] words)
{
    // DeclaredOnly keeps inherited members such as GetComponent and Invoke from being taken as
    // commands.
    MethodInfo method = typeof(CarController).GetMethod(words[0], BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
    if (words[0] == "wait" && words.Length == 2)
    {
        // The time runs in whole 0.02 s steps, so "wait 1" is 50 steps.
        Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
    }
    else if (words[0] == "key" && words.Length == 3 && (words[1] == "Vertical" || words[1] == "Horizontal"))
    {
        Input.SetAxis(words[1], float.Parse(words[2], CultureInfo.InvariantCulture));
    }
    else if (method != null && method.GetParameters().Length == words.Length - 1)
    {
        method.Invoke(Car(), method.GetParameters().Select((p, i) => Argument(p.ParameterType, words[i + 1])).ToArray());
    }
    else
    {
        throw new FormatException();
    }
}

static object Argument(Type type, string word)
{
    if (type == typeof(Button))
    {
        // First throws InvalidOperationException when no button has that name, and the loop
        // reports that as an unknown command.
        return Engine.objects.Select(o => o.GetComponent<Button>()).First(b => b != null && b.name == word);
    }
    return Convert.ChangeType(word, type, CultureInfo.InvariantCulture);
}

static CarController Car()
{
    return Engine.objects.Select(o => o.GetComponent<CarController>()).First(c => c != null);
}

static void Show()
{
    CarController car = Car();
    GameObject[] cameras = { car.busCamera1, car.busCamera2, car.busCamera3 };
    GameObject[] stands = { car.busStand1, car.busStand2, car.busStand3 };
    Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "bus at x {0:0.0} z {1:0.0}, {2} km/h; cameras on: {3}; doors {4}; stands on: {5}; passengers: {6}",
        car.transform.position.x, car.transform.position.z, car.currentSpeed, On(cameras), car.isDoorClosed ? "shut" : "open",
        On(stands), Engine.objects.Count(o => o.GetComponent<PersonAnimation>() != null)));
    Panels(Engine.objects.First(o => o.name == "Canvas").transform, "");
}

static string On(GameObject[] all)
{
    // These are 1-based numbers of the active ones; with only the first camera on, this gives "1".
    return string.Join(" ", Enumerable.Range(1, all.Length).Where(i => all[i - 1].activeSelf));
}

// Each panel shown, with its texts and buttons (a level button shows its lock).
static void Panels(Transform parent, string path)
{
    // A child with no Text and no Button counts as a panel. The path grows as
    // "startPanel/start_select_Panel/".
    foreach (Transform panel in parent.children.Where(c => c.gameObject.activeSelf && c.GetComponent<Text>() == null && c.GetComponent<Button>() == null))
    {
        var items = panel.children.Where(c => c.gameObject.activeSelf).Select(Item).Where(item => !string.IsNullOrEmpty(item));
        Console.WriteLine(("[" + path + panel.name + "] " + string.Join(" | ", items)).TrimEnd());
        Panels(panel, path + panel.name + "/");
    }
}

static string Item(Transform child)
{
    if (child.GetComponent<Button>() != null)
    {
        return child.name + (child.children.Any(l => l.gameObject.activeSelf) ? " locked" : "");
    }
    // Anything else gives null, which Panels drops.
    return child.GetComponent<Text>()?.text.Replace("\n", " ");
}
