// Engine stand-in: scenes and plain physics (colliders tested by their world bounds). Own code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement {
    public enum LocalPhysicsMode { None = 0, Physics2D = 1, Physics3D = 2 }
    public struct CreateSceneParameters {
        public LocalPhysicsMode localPhysicsMode;
        public CreateSceneParameters(LocalPhysicsMode physicsMode) { localPhysicsMode = physicsMode; }
    }

    public struct Scene : IEquatable<Scene> {
        readonly int handle;
        internal Scene(int handle) { this.handle = handle; }
        internal int Handle => handle;
        SceneManager.Data data { get { var h = handle; return SceneManager.loaded.FirstOrDefault(s => s.handle == h); } }
        public bool IsValid() => handle != 0 && data != null;
        public string name => data?.name;
        public PhysicsScene GetPhysicsScene() => new PhysicsScene(data?.physics ?? 0);
        public bool Equals(Scene other) => handle == other.handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => handle;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
    }

    public static class SceneManager {
        internal class Data { public string name; public int handle, physics; }
        internal static List<Data> loaded = new List<Data>();
        static int lastHandle;
        internal static int activeHandle;

        public static Scene CreateScene(string sceneName) => CreateScene(sceneName, new CreateSceneParameters(LocalPhysicsMode.None));
        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters) {
            var d = new Data { name = sceneName, handle = ++lastHandle };
            // A scene with its own 3D physics gets a physics scene of its own; the others share the default one (0).
            if ((parameters.localPhysicsMode & LocalPhysicsMode.Physics3D) != 0) d.physics = d.handle;
            loaded.Add(d);
            return new Scene(d.handle);
        }
        public static Scene GetActiveScene() => new Scene(activeHandle);
        public static bool SetActiveScene(Scene scene) {
            if (!scene.IsValid()) return false;
            activeHandle = scene.Handle;
            return true;
        }
        public static void MoveGameObjectToScene(GameObject go, Scene scene) {
            if (!scene.IsValid()) throw new ArgumentException("Scene is invalid");
            // Given a child, this stub moves the child's whole root hierarchy, while Unity accepts
            // only root objects here.
            go.transform.root.gameObject.sceneHandle = scene.Handle;
        }
        public static AsyncOperation UnloadSceneAsync(Scene scene) {
            foreach (var go in Object.all.OfType<GameObject>().Where(g => !g.destroyed && g.scene == scene).ToArray()) Object.DestroyImmediate(go);
            loaded.RemoveAll(s => s.handle == scene.Handle);
            if (activeHandle == scene.Handle) activeHandle = loaded.FirstOrDefault()?.handle ?? 0;
            // The unload is finished before this returns, whereas Unity's completes over later
            // frames.
            return new AsyncOperation { isDone = true };
        }
        internal static void Reset() {
            loaded.Clear();
            activeHandle = 0;
        }
    }
}

namespace UnityEngine {
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit {
        public Collider collider { get; internal set; }
        public float distance { get; set; }
        public Vector3 point { get; set; }
    }

    public class Collider : Component {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        public override Bounds bounds => transform.WorldBounds(new Bounds(m_Center, m_Size));
    }

    public class MeshCollider : Collider {
        [SerializeField] Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        internal override void OnAdded() => m_Mesh = GetComponent<MeshFilter>()?.sharedMesh;
        public override Bounds bounds => m_Mesh ? transform.WorldBounds(m_Mesh.bounds) : base.bounds;
    }

    public struct PhysicsScene {
        readonly int handle;
        internal PhysicsScene(int handle) { this.handle = handle; }

        IEnumerable<Collider> Colliders() {
            var h = handle;
            return Object.all.OfType<Collider>().Where(c => !c.destroyed && c.enabled && c.gameObject.activeInHierarchy && c.gameObject.scene.IsValid() && c.gameObject.scene.GetPhysicsScene().handle == h);
        }

        public int Raycast(Vector3 origin, Vector3 direction, RaycastHit[] raycastHits, float maxDistance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => SphereCast(origin, 0, direction, raycastHits, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>
        /// Colliders are tested by their axis-aligned world bounds rather than their shape. The
        /// layerMask and queryTriggerInteraction arguments are ignored, so triggers are always hit,
        /// unlike Unity.
        /// </summary>
        public int SphereCast(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            var dir = direction.normalized;
            int n = 0;
            foreach (var c in Colliders()) {
                if (n >= results.Length) break;
                var b = c.bounds;
                b.Expand(radius * 2);
                // A collider that contains the origin is hit at distance 0 here, while Unity's
                // casts do not detect a collider the origin starts inside.
                if (Physics.RayBox(origin, dir, b, out var d) && d <= maxDistance)
                    results[n++] = new RaycastHit { collider = c, distance = d, point = origin + dir * d };
            }
            return n;
        }

        /// <summary>
        /// The rotated box is widened to its axis-aligned bounds before testing, and the layer and
        /// trigger arguments are ignored, unlike Unity.
        /// </summary>
        public int OverlapBox(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation, int layerMask = Physics.DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) {
            var box = new Bounds(center, Vector3.zero);
            for (int i = 0; i < 8; i++)
                box.Encapsulate(center + orientation * new Vector3((i & 1) == 0 ? -halfExtents.x : halfExtents.x, (i & 2) == 0 ? -halfExtents.y : halfExtents.y, (i & 4) == 0 ? -halfExtents.z : halfExtents.z));
            int n = 0;
            foreach (var c in Colliders()) {
                if (n >= results.Length) break;
                if (c.bounds.Intersects(box)) results[n++] = c;
            }
            return n;
        }
    }

    public static class Physics {
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity) {
            var hits = new RaycastHit[1000];
            int n = new PhysicsScene(0).SphereCast(ray.origin, radius, ray.direction, hits, maxDistance);
            hitInfo = hits.Take(n).OrderBy(h => h.distance).FirstOrDefault();
            return n > 0;
        }

        // Slab test; a ray starting inside the box hits at distance 0.
        internal static bool RayBox(Vector3 o, Vector3 d, Bounds b, out float dist) {
            float tmin = 0, tmax = float.PositiveInfinity;
            var min = b.min; var max = b.max;
            for (int i = 0; i < 3; i++) {
                float oi = i == 0 ? o.x : i == 1 ? o.y : o.z, di = i == 0 ? d.x : i == 1 ? d.y : d.z;
                float lo = i == 0 ? min.x : i == 1 ? min.y : min.z, hi = i == 0 ? max.x : i == 1 ? max.y : max.z;
                if (Math.Abs(di) < 1e-9f) {
                    if (oi < lo || oi > hi) { dist = 0; return false; }
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) (t1, t2) = (t2, t1);
                tmin = Math.Max(tmin, t1);
                tmax = Math.Min(tmax, t2);
                if (tmin > tmax) { dist = 0; return false; }
            }
            dist = tmin;
            return true;
        }
    }
}
