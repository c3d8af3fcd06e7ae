// A plain stand-in for the game engine, which these machines don't have: values, assets and the
// components that the scripts use. Nothing is drawn or heard: clips and triggers are printed.
using System.Linq;

namespace UnityEngine {

    public struct Vector2 {

        public float x, y;

        public Vector2(float x, float y) {

            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3 {

        public float x, y, z;

        public Vector3(float x, float y, float z) {

            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion {

        public static Quaternion identity;
    }

    public class Sprite : Object {
    }

    // a silent clip of a length
    public class AudioClip : Object {

        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) {

            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour {

        public AudioClip clip;

        public bool loop;

        // runs with the frames and wraps round on a loop
        public float time;

        bool playing, paused;

        public bool isPlaying {

            get { return playing && !paused; }
        }

        public void Play() {

            time = 0;
            playing = true;
            paused = false;

            Engine.Log("play " + clip.name + (loop ? " (loop)" : string.Empty));
        }

        public void Pause() {

            paused = true;
        }

        public void UnPause() {

            paused = false;
        }

        public void Stop() {

            if (playing) {

                Engine.Log("stop " + clip.name);
            }

            playing = paused = false;
            time = 0;
        }

        public void PlayOneShot(AudioClip clip) {

            Engine.Log("sound " + clip.name);
        }

        internal void Advance() {

            if (!isPlaying) {
                return;
            }

            time += Engine.FrameTime;

            if (time >= clip.length) {

                if (loop) {

                    time -= clip.length;

                } else {

                    Stop();
                }
            }
        }
    }

    public class Renderer : Behaviour {

        public int sortingOrder;

        // enabled, active, and its position inside the main camera's view
        public bool isVisible {

            get {

                Camera camera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
                Vector3 position = transform.position;
                Vector3 view = camera.transform.position;

                // Visibility here is worked out from the position against the camera's
                // orthographic box at a 16:9 aspect, whereas Unity's isVisible reports whether any
                // camera actually renders the renderer.
                return enabled && gameObject.activeInHierarchy
                    && Mathf.Abs(position.y - view.y) <= camera.orthographicSize
                    && Mathf.Abs(position.x - view.x) <= camera.orthographicSize * 16 / 9;
            }
        }
    }

    public class SpriteRenderer : Renderer {

        public Sprite sprite;
    }

    public class TrailRenderer : Renderer {

        public void Clear() {
        }
    }

    // no clips play, so no state is entered; triggers are printed
    public class Animator : Behaviour {

        public void SetFloat(string name, float value) {
        }

        public void SetBool(string name, bool value) {
        }

        public void SetTrigger(string name) {

            Engine.Log(gameObject.name + " animates " + name);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) {

            return new AnimatorStateInfo();
        }
    }

    public struct AnimatorStateInfo {

        public bool IsName(string name) {

            // This stub always returns false, because no animation state is ever entered; in
            // Unity, IsName is true when the name matches the layer's current state.
            return false;
        }
    }

    public class Rigidbody2D : Component {

        public Vector2 velocity;

        internal bool sleeping;

        public void Sleep() {

            sleeping = true;
        }

        public void WakeUp() {

            sleeping = false;
        }
    }

    public class PolygonCollider2D : Behaviour {

        public Vector2[] points = new Vector2[0];

        internal override Component Copy() {

            PolygonCollider2D copy = (PolygonCollider2D)base.Copy();

            copy.points = (Vector2[])points.Clone();

            return copy;
        }

        // the boxes around the points, where the objects stand
        internal bool Overlaps(PolygonCollider2D other) {

            Vector3 a = transform.position, b = other.transform.position;

            // Only the axis-aligned boxes around the points are compared, while Unity's
            // PolygonCollider2D tests the polygon itself.
            return a.x + points.Min(p => p.x) < b.x + other.points.Max(p => p.x)
                && b.x + other.points.Min(p => p.x) < a.x + points.Max(p => p.x)
                && a.y + points.Min(p => p.y) < b.y + other.points.Max(p => p.y)
                && b.y + other.points.Min(p => p.y) < a.y + points.Max(p => p.y);
        }
    }

    public class Collision2D {

        public GameObject gameObject { get; internal set; }
    }

    public class Camera : Behaviour {

        public float orthographicSize;
    }

    public class Canvas : Behaviour {
    }
}

namespace UnityEngine.UI {

    public class Text : Behaviour {

        public string text = string.Empty;
    }
}
