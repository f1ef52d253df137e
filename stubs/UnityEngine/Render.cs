// Engine stand-in: meshes, renderers, camera, lights, textures and sound, plain: nothing is drawn
// or played. Own code, only the members the project calls.
using System;
using System.Linq;

namespace UnityEngine {
    public class Mesh : Object {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Bounds bounds {
            get {
                if (vertices.Length == 0) return new Bounds();
                var b = new Bounds(vertices[0], Vector3.zero);
                foreach (var v in vertices) b.Encapsulate(v);
                return b;
            }
        }

        // A box of 24 vertices, each face wound so that (b-a)x(c-a) points outwards.
        internal static Mesh Box(Vector3 center, Vector3 size) {
            var m = new Mesh { name = "Cube" };
            var dirs = new[] { Vector3.forward, Vector3.back, Vector3.left, Vector3.right, Vector3.up, Vector3.down };
            var verts = new Vector3[24]; var tris = new int[36];
            for (int f = 0; f < 6; f++) {
                var n = dirs[f]; var u = n.y != 0 ? Vector3.forward : Vector3.up; var v = Vector3.Cross(n, u);
                var corners = new[] { n - u - v, n + u - v, n + u + v, n - u + v };
                for (int i = 0; i < 4; i++) verts[f * 4 + i] = center + Vector3.Scale(corners[i], size) * 0.5f;
                var t = new[] { 0, 1, 2, 0, 2, 3 };
                for (int i = 0; i < 6; i++) tris[f * 6 + i] = f * 4 + t[i];
            }
            m.vertices = verts; m.triangles = tris;
            return m;
        }
    }

    public class MeshFilter : Component {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Renderer : Component {
        [SerializeField] bool m_Enabled = true;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        /// <summary>
        /// A renderer with no override of its own, such as LineRenderer here, has empty bounds at
        /// its position; Unity's bounds enclose what the renderer draws.
        /// </summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class MeshRenderer : Renderer {
        public override Bounds bounds => GetComponent<MeshFilter>()?.sharedMesh is Mesh m ? transform.WorldBounds(m.bounds) : base.bounds;
    }

    public class LineRenderer : Renderer { }
    public class Light : Behaviour { }
    public class Texture : Object { }
    public class Texture2D : Texture {
        /// <summary>
        /// Width and height are ignored in this stub, while Unity makes a texture of that size.
        /// </summary>
        public Texture2D(int width, int height) { }
        public static Texture2D whiteTexture { get; } = new Texture2D(4, 4) { name = "white" };
    }
    public class TextAsset : Object { }
    public class AudioClip : Object { }
    public class RuntimeAnimatorController : Object { }

    public class AudioSource : Behaviour {
        public void PlayOneShot(AudioClip clip) { }
    }

    public class Camera : Behaviour {
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5, m_FieldOfView = 60;
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float aspect => Screen.width / (float)Screen.height;

        /// <summary>
        /// Takes the first enabled camera of any tag, where Unity takes the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);

        // Half the view's height at distance 1 (perspective) or in world units (orthographic).
        float halfHeight => orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Vector3 WorldToViewportPoint(Vector3 position) {
            var d = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var div = orthographic ? 1 : d.z;
            return new Vector3(0.5f + d.x / (div * halfHeight * aspect) / 2, 0.5f + d.y / (div * halfHeight) / 2, d.z);
        }

        public Ray ScreenPointToRay(Vector3 pos) {
            float x = (pos.x / Screen.width - 0.5f) * 2 * halfHeight * aspect, y = (pos.y / Screen.height - 0.5f) * 2 * halfHeight;
            return orthographic
                ? new Ray(transform.position + transform.rotation * new Vector3(x, y, 0), transform.forward)
                : new Ray(transform.position, transform.rotation * new Vector3(x, y, 1));
        }
    }

    public static class Gizmos {
        public static Color color { get; set; }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0) { }
    }
}
