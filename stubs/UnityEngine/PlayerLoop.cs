// Engine stand-in: frame state (input, time, screen, application), coroutines and the player loop
// that runs frames from typed input. Own code, only the members the project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
    }
    public enum RuntimePlatform { LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }

    public static class Input {
        internal static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        internal static float mouseX, mouseY, scroll;
        internal static string click, hover, typed;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        /// <summary>
        /// An axis name other than these three gives 0 in this stub, whereas Unity throws an
        /// ArgumentException for an axis that is not set up.
        /// </summary>
        public static float GetAxis(string axisName) =>
            axisName == "Mouse X" ? mouseX : axisName == "Mouse Y" ? mouseY : axisName == "Mouse ScrollWheel" ? scroll : 0;

        internal static void Press(KeyCode key) { if (held.Add(key)) down.Add(key); }
        internal static void Release(KeyCode key) { if (held.Remove(key)) up.Add(key); }
        internal static void EndFrame() {
            down.Clear(); up.Clear();
            mouseX = mouseY = scroll = 0;
            click = hover = typed = null;
        }
    }

    public static class Screen {
        public static bool lockCursor { get; set; }
        /// <summary>
        /// Width and height are fixed at 1024 by 768 here; Unity reports the real size of the game
        /// view or window.
        /// </summary>
        public static int width => 1024;
        public static int height => 768;
    }

    public static class Time {
        /// <summary>
        /// Both deltas are a constant sixtieth of a second in this stub, so per-frame movement is
        /// the same every frame; Unity measures the actual frame time.
        /// </summary>
        public static float deltaTime => 1 / 60f;
        public static float smoothDeltaTime => 1 / 60f;
        public static int frameCount { get; internal set; }
    }

    public static class Application {
        public static bool isPlaying { get; internal set; }
        public static bool isEditor { get; internal set; } = true;
        /// <summary>
        /// Always true here; Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static RuntimePlatform platform => isEditor ? RuntimePlatform.LinuxEditor : RuntimePlatform.LinuxPlayer;
    }

    public class YieldInstruction { }
    public class AsyncOperation : YieldInstruction {
        public bool isDone { get; internal set; }
    }
    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitWhile : CustomYieldInstruction {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        AsyncOperation waiting;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        // Runs until the next yield; false once the routine has ended.
        internal bool Step() {
            if (!owner) return false;
            if (waiting != null && !waiting.isDone) return true;
            waiting = null;
            try {
                while (stack.Count > 0) {
                    var top = stack.Peek();
                    if (!top.MoveNext()) { stack.Pop(); continue; }
                    if (top.Current is IEnumerator nested) { stack.Push(nested); continue; }
                    if (top.Current is AsyncOperation op) {
                        if (op.isDone) continue;
                        waiting = op;
                    }
                    return true;
                }
            } catch (Exception e) {
                PlayerLoop.PrintException(e);
            }
            return false;
        }
    }

    /// <summary>
    /// The engine's part: opens the scene, runs frames (Start, Update, coroutines, OnGUI, then the
    /// end-of-frame destroys) and turns typed input lines into frames.
    /// </summary>
    public static class PlayerLoop {
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        public static string screen { get; private set; } = "";

        /// <summary>A new play: no objects, assets or scenes; frame 0.</summary>
        public static void Reset(bool editor = true) {
            Object.DestroyAll();
            SceneManager.Reset();
            coroutines.Clear();
            Time.frameCount = 0;
            Application.isEditor = editor;
            Application.isPlaying = false;
            Screen.lockCursor = false;
            Input.held.Clear();
            Input.EndFrame();
            screen = "";
        }

        /// <summary>Opens an empty scene and makes it the active one: objects made from now on join it.</summary>
        public static Scene OpenScene(string name) {
            var s = SceneManager.CreateScene(name);
            SceneManager.SetActiveScene(s);
            Application.isPlaying = true;
            return s;
        }

        /// <summary>The engine reloads static state at each play: the types' static initialisers run anew.</summary>
        public static void ReloadStatics(params Type[] types) {
            foreach (var type in types) {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                var reload = new DynamicMethod("reload", null, Type.EmptyTypes, type.Module, true);
                var il = reload.GetILGenerator();
                il.Emit(OpCodes.Call, type.TypeInitializer);
                il.Emit(OpCodes.Ret);
                reload.Invoke(null, null);
            }
        }

        static IEnumerable<MonoBehaviour> Live() =>
            Object.all.OfType<MonoBehaviour>().Where(b => b && b.enabled && b.gameObject.activeInHierarchy && b.gameObject.scene.IsValid()).ToArray();

        public static void Frame() {
            Time.frameCount++;
            GUI.BeginScreen();
            foreach (var b in Live().Where(b => !b.started)) {
                b.started = true;
                if (Send(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            foreach (var b in Live().Where(b => b.started)) if (b && b.enabled) Send(b, "Update");
            foreach (var co in coroutines.ToArray()) if (!co.Step()) coroutines.Remove(co);
            Event.current = new Event { type = EventType.Repaint };
            foreach (var b in Live()) if (b && b.enabled) { GUI.BeginGUI(); Send(b, "OnGUI"); }
            Object.DestroyPending();
            screen = GUI.EndScreen();
            Input.EndFrame();
        }

        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        // Messages are found by name on the component's type, private ones too; the most derived wins.
        internal static object Send(MonoBehaviour b, string message) {
            var key = (b.GetType(), message);
            if (!messages.TryGetValue(key, out var m)) {
                for (var t = b.GetType(); m == null && t != null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = m;
            }
            if (m == null) return null;
            try {
                return m.Invoke(b, BindingFlags.DoNotWrapExceptions, null, null, null);
            } catch (Exception e) {
                PrintException(e);
                return null;
            }
        }

        internal static void PrintException(Exception e) => Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n"
            + string.Join("\n", e.StackTrace.Split('\n').TakeWhile(l => !l.Contains("InvokeStub_") && !l.Contains("System.Reflection"))));

        /// <summary>
        /// One typed line: its commands (separated by ';') make one frame's input. "press" lets the
        /// key up in a second frame; "wait N" runs N more frames; "screen" prints the last frame's
        /// text screen. Returns false on "quit".
        /// </summary>
        public static bool Run(string line) {
            var released = new List<KeyCode>();
            int wait = 0;
            bool frame = false, print = false;
            foreach (var command in line.Split(';').Select(c => c.Trim())) {
                var space = command.IndexOf(' ');
                var verb = space < 0 ? command : command.Substring(0, space);
                var arg = space < 0 ? "" : command.Substring(space + 1).Trim();
                frame |= verb != "wait" && verb != "screen";
                switch (verb) {
                    case "": break;
                    case "press":
                    case "hold":
                    case "release":
                        if (!Enum.TryParse(arg, true, out KeyCode key)) { Console.WriteLine("unknown key " + arg); break; }
                        if (verb == "release") Input.Release(key);
                        else Input.Press(key);
                        if (verb == "press") released.Add(key);
                        break;
                    case "move":
                        var d = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Input.mouseX = float.Parse(d[0]);
                        Input.mouseY = d.Length > 1 ? float.Parse(d[1]) : 0;
                        break;
                    case "scroll": Input.scroll = float.Parse(arg); break;
                    case "click": Input.click = arg; break;
                    case "hover": Input.hover = arg; break;
                    case "type": Input.typed = arg; break;
                    case "menu": Menu(arg); break;
                    case "wait": wait += int.Parse(arg); break;
                    case "screen": print = true; break;
                    case "quit": return false;
                    default: Console.WriteLine("unknown command " + verb); break;
                }
            }
            if (frame) Frame();
            if (released.Count > 0) {
                foreach (var key in released) Input.Release(key);
                Frame();
            }
            for (int i = 0; i < wait; i++) Frame();
            if (print) Console.WriteLine(screen);
            return true;
        }

        // "OBJECT: ITEM": the context-menu item of a component on the first live object of that name.
        static void Menu(string arg) {
            var parts = arg.Split(':', 2);
            var item = parts.Length > 1 ? parts[1].Trim() : "";
            var go = Object.FindObjectsOfType<GameObject>().FirstOrDefault(g => g.name == parts[0].Trim());
            var target = go?.components.SelectMany(c => c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.GetCustomAttributes<ContextMenu>().Any(a => a.menuItem.Trim() == item)).Select(m => (c, m))).FirstOrDefault();
            if (target?.m == null) { Console.WriteLine("no menu item " + arg); return; }
            try {
                target.Value.m.Invoke(target.Value.c, BindingFlags.DoNotWrapExceptions, null, null, null);
            } catch (Exception e) {
                PrintException(e);
            }
        }
    }
}
