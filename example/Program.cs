// The host's part, which the game and BepInEx do for real: loads the game stand-in's MainScene,
// adds PriroTiaMod as BepInEx would, and runs frames in real time. Typed key names (F8, F9,
// Escape) become key presses for one frame; "state" prints the stand-in game's values. What the
// overlay draws (corner, colour, text) is printed whenever it changes.
using System.Collections.Concurrent;
using System.Diagnostics;
using PriroTia;
using UnityEngine;
using Object = UnityEngine.Object;

MainScene.Load();
var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<PriroTiaMod>();
Console.WriteLine("Game running. Type a key name (F8, F9, Escape), state, or quit.");

var typed = new ConcurrentQueue<string>();
new Thread(() => { string l; while ((l = Console.ReadLine()) != null) typed.Enqueue(l.Trim()); }) { IsBackground = true }.Start();
var clock = Stopwatch.StartNew();
double last = 0;
string shown = null;
while (true)
{
    while (typed.TryDequeue(out string line))
    {
        if (line == "quit") return;
        if (line == "state") PrintState();
        else if (Enum.TryParse(line, true, out KeyCode key) && key != KeyCode.None) Engine.PressKey(key);
        else if (line.Length > 0) Console.WriteLine("Type a key name (F8, F9, Escape), state, or quit.");
    }
    double now = clock.Elapsed.TotalSeconds;
    Engine.RunFrame((float)(now - last));
    last = now;
    string overlay = string.Concat(GUI.drawn.Select(d => "\n  " + Describe(d)));
    if (overlay != shown) Console.WriteLine("Overlay:" + (overlay.Length > 0 ? overlay : " (nothing)"));
    shown = overlay;
    Thread.Sleep(16);
}

static string Describe(GUI.Drawn label)
{
    string corner = (label.rect.y < Screen.height / 2 ? "top " : "bottom ") + (label.rect.x < Screen.width / 2 ? "left" : "right");
    var names = new Dictionary<string, string> { [Color.green.ToString()] = "green", [Color.red.ToString()] = "red", [Color.yellow.ToString()] = "yellow" };
    return $"[{corner}, {names.GetValueOrDefault(label.color.ToString(), "white")}] {label.text}";
}

static void PrintState()
{
    var g = GameManager.Instance;
    var fire = g.fireBehavior;
    var cursor = Object.FindFirstObjectByType<CursorBehavior>();
    var cult = CultistManager.Instance;
    Console.WriteLine($"embers {g.embers:F0} | fuel {fire.fuel:F1}, level {fire.GetDecimalFireLevel():F2}, burning {fire.burnRate:F2}/s | rain {g.rainStarted} | round timer {g.CurrentRoundTimer:F0}s, paused {g.timerPaused}");
    Console.WriteLine($"cursor radius {cursor.detectionRadius:F2}, flick {cursor.clickToFlickMode} | cult speed {cult.moveSpeed:F2} | gravity {Physics2D.gravity}");
    Console.WriteLine($"comets: chance {g.cometSpawnProbability:F2}, every {g.cometSpawnInterval:F1}s, {g.cometFireballCount} fireballs | fireworks: {g.fireworkRecursionLevel} levels, {g.fireworkChildCount} children");
    Console.WriteLine($"spawners working {g.physicalSpawners.Count(s => !s.isDisabled)} of {g.physicalSpawners.Count} | flammables {Object.FindObjectsByType<Flammable>(FindObjectsSortMode.None).Length}");
}
