// A plain stand-in for the game engine, which these machines don't have: the scene, the frame loop,
// the physics step and the screen, with the static helpers that the scripts call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

    public static class Engine {

        // one frame of game time, with one fixed step
        internal const float FrameTime = 0.02f;

        internal static List<GameObject> objects = new List<GameObject>();

        static bool loading;

        static int frame;

        static List<(PolygonCollider2D, PolygonCollider2D)> touching = new List<(PolygonCollider2D, PolygonCollider2D)>();

        // destroys the scene before, builds the new one, then awakes it in the order built
        public static void Load(Action build) {

            foreach (GameObject gameObject in objects.ToList()) {

                gameObject.Remove();
            }

            frame = 0;
            Time.time = 0;
            Random.generator = new System.Random(1);
            Input.Read(string.Empty);
            Application.quitting = false;
            touching.Clear();

            loading = true;
            build();
            loading = false;

            foreach (GameObject gameObject in objects.ToList()) {

                Awake(gameObject);
            }
        }

        // one frame, its words the buttons held; false once the game has quit
        public static bool Frame(string line) {

            Input.Read(line);

            Time.time = ++frame * FrameTime;

            foreach (AudioSource source in All<AudioSource>()) {

                source.Advance();
            }

            // Exactly one FixedUpdate runs per frame here, whereas Unity may run none or several,
            // depending on the elapsed time.
            Each("FixedUpdate");
            Step();
            Each("Update");

            return !Application.quitting;
        }

        // the time and every active object, indented under its parent
        public static void Print() {

            Console.WriteLine("time " + Format(Time.time));

            foreach (GameObject gameObject in objects.Where(g => g.transform.parent == null)) {

                Print(gameObject, string.Empty);
            }
        }

        static void Print(GameObject gameObject, string indent) {

            if (!gameObject.activeSelf) {
                return;
            }

            Vector3 position = gameObject.transform.position;
            SpriteRenderer spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
            UI.Text text = gameObject.GetComponent<UI.Text>();

            Console.WriteLine(string.Format("{0}{1} ({2}, {3}){4}{5}", indent, gameObject.name,
                Format(position.x), Format(position.y),
                spriteRenderer?.sprite != null ? " " + spriteRenderer.sprite.name : string.Empty,
                text != null ? " \"" + text.text.Replace("\n", "\\n") + "\"" : string.Empty));

            foreach (Transform child in gameObject.transform.children) {

                Print(child.gameObject, indent + "  ");
            }
        }

        internal static void Log(string text) {

            Console.WriteLine("[" + Format(Time.time) + "] " + text);
        }

        static string Format(float value) {

            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        static List<T> All<T>() where T : Component {

            return objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToList();
        }

        // Awake runs once, when the object is first active and the scene is not being built
        internal static void Awake(GameObject gameObject) {

            if (loading || !gameObject.activeInHierarchy) {
                return;
            }

            foreach (Component component in gameObject.components.Where(c => !c.awoken).ToList()) {

                component.awoken = true;

                Call(component, "Awake", null);
            }

            foreach (Transform child in gameObject.transform.children.ToList()) {

                Awake(child.gameObject);
            }
        }

        // enabled behaviours of active objects, each started before its first call
        static void Each(string method) {

            foreach (MonoBehaviour behaviour in All<MonoBehaviour>()) {

                if (behaviour.destroyed || !behaviour.enabled || !behaviour.gameObject.activeInHierarchy) {
                    continue;
                }

                if (!behaviour.started) {

                    behaviour.started = true;

                    Call(behaviour, "Start", null);
                }

                Call(behaviour, method, null);
            }
        }

        internal static void Send(GameObject gameObject, string method, object argument) {

            foreach (Component component in gameObject.components.ToList()) {

                Call(component, method, argument);
            }
        }

        static void Call(Component component, string method, object argument) {

            MethodInfo info = component is MonoBehaviour
                ? component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                : null;

            info?.Invoke(component, BindingFlags.DoNotWrapExceptions, null,
                info.GetParameters().Length == 0 ? null : new[] { argument }, null);
        }

        // awake bodies move; a collider that starts to overlap another tells both objects
        static void Step() {

            List<Rigidbody2D> bodies = All<Rigidbody2D>().Where(body => !body.sleeping).ToList();

            foreach (Rigidbody2D body in bodies) {

                Vector3 position = body.transform.position;

                // Bodies move by their velocity alone and pass through what they touch: unlike
                // Unity's physics, no gravity is applied and no overlap is pushed apart.
                body.transform.position = new Vector3(
                    position.x + body.velocity.x * FrameTime, position.y + body.velocity.y * FrameTime, position.z);
            }

            List<PolygonCollider2D> colliders = All<PolygonCollider2D>().Where(c => c.enabled).ToList();
            List<(PolygonCollider2D, PolygonCollider2D)> now = new List<(PolygonCollider2D, PolygonCollider2D)>();

            foreach (PolygonCollider2D mine in bodies.SelectMany(body => colliders.Where(c => c.gameObject == body.gameObject))) {

                foreach (PolygonCollider2D other in colliders.Where(c => c.gameObject != mine.gameObject)) {

                    if (mine.Overlaps(other) && !now.Contains((other, mine))) {

                        now.Add((mine, other));
                    }
                }
            }

            // Only the start of an overlap is sent; Unity would also send OnCollisionStay2D and
            // OnCollisionExit2D, which never happen here.
            foreach ((PolygonCollider2D mine, PolygonCollider2D other) in now.Except(touching).ToList()) {

                Send(mine.gameObject, "OnCollisionEnter2D", new Collision2D { gameObject = other.gameObject });
                Send(other.gameObject, "OnCollisionEnter2D", new Collision2D { gameObject = mine.gameObject });
            }

            touching = now;
        }
    }

    public static class Input {

        static HashSet<string> held = new HashSet<string>();
        static HashSet<string> before = new HashSet<string>();
        static Dictionary<string, float> axes = new Dictionary<string, float>();

        // words are buttons held, "name=value" sets an axis
        internal static void Read(string line) {

            before = held;
            held = new HashSet<string>();
            axes.Clear();

            foreach (string word in line.Split(' ', StringSplitOptions.RemoveEmptyEntries)) {

                string[] parts = word.Split('=');

                if (parts.Length == 2) {

                    axes[parts[0]] = float.Parse(parts[1], CultureInfo.InvariantCulture);

                } else {

                    held.Add(word);
                }
            }
        }

        public static bool GetButton(string buttonName) {

            // An unknown button name gives false here, where Unity throws an ArgumentException for
            // a button not set up in the Input Manager; GetAxisRaw likewise gives 0 for any axis
            // not set.
            return held.Contains(buttonName);
        }

        // down in the first frame that it is held
        public static bool GetButtonDown(string buttonName) {

            return held.Contains(buttonName) && !before.Contains(buttonName);
        }

        public static float GetAxisRaw(string axisName) {

            float value;

            axes.TryGetValue(axisName, out value);

            return value;
        }
    }

    public static class Time {

        public static float time { get; internal set; }
    }

    public static class Random {

        // a fixed seed, so that a run can be repeated
        internal static System.Random generator = new System.Random(1);

        // the top is left out
        public static int Range(int min, int max) {

            // This generator is reseeded on every Engine.Load, which Unity does not do to its
            // Random on a scene load.
            return generator.Next(min, max);
        }
    }

    public static class Mathf {

        public static float Abs(float f) {

            return Math.Abs(f);
        }

        public static float Sign(float f) {

            return f >= 0 ? 1 : -1;
        }
    }

    public static class Application {

        internal static bool quitting;

        public static void Quit() {

            quitting = true;
        }
    }

    public static class Debug {

        public static void Log(object message) {

            Engine.Log(message.ToString());
        }
    }
}
