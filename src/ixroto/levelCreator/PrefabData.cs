/*
 * Component placed on a level prefab that measures the prefab's mesh, spawns candidate neighbour
 * prefabs around it and ranks those candidates. ResetRefreshPrefab fills the shared
 * PrefabDataGroup with per-direction facing areas, mirror axes and an average normal. These are
 * stored in local space, so every variant sharing the group can turn them back into world
 * directions. Generate marks the object as placed, then asks each entry of the group's nearby list
 * to spawn a preview, which goes into a preview scene and is linked back through generatedBy and
 * nearbyGenerated. Overlap results are cached per instance and recomputed only after
 * levelCreator.blockinVersion changes, which Generate increments. GetDistanceFromMouseScore folds
 * these links, overlaps, normals and search filtering into one value per preview.
 */
using RuntimeDebugDraw;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;


namespace ixroto.levelCreator {
    /// <summary>
    /// this is attaches to main prefab
    /// </summary>
    public class PrefabData : bs {
        /// <summary>
        /// Compares points on a grid of 1/30 unit by rounding each component of a*30. For example,
        /// x=0.01 gives 0.3, which rounds to 0, and x=0.02 gives 0.6, which rounds to 1, so those
        /// two are unequal although only 0.01 apart. The hash uses the same rounded vector, so it
        /// stays consistent with Equals.
        /// </summary>
        public class V3Comparer : IEqualityComparer<Vector3> {
            /// <summary>
            /// CheckPoint also uses this step to size its neighbour probes.
            /// </summary>
            public const int stepsPerUnit = 30;

            public bool Equals(Vector3 a, Vector3 b) {
                return Vector3Int.RoundToInt(a * stepsPerUnit) == Vector3Int.RoundToInt(b * stepsPerUnit);
            }
            public int GetHashCode(Vector3 a) {
                return Vector3Int.RoundToInt(a * stepsPerUnit).GetHashCode();
            }
        }

        public Scene scene;
        internal GameObject handle;
        /// <summary>
        /// Captured once from the base hash in the constructor; Equals compares only this value, so
        /// equality is per instance.
        /// </summary>
        int hashCode;
        /// <summary>
        /// GetDistanceFromMouseScore reads hit.Value, so this must be set before a preview is
        /// scored.
        /// </summary>
        public RaycastHit? hit;
        internal int frameUpdated;
        /// <summary>
        /// Refreshed from occupied.ContainsKey(slot) whenever the blockingColliders cache is
        /// rebuilt.
        /// </summary>
        internal bool isOccupied;
        [FormerlySerializedAs("m_prefabData2")]
        public PrefabDataGroup mPrefabDataGroup;
        internal bool isPreview = false;
        public int id;
        public bool generateOnStart = false;
        public string name;
        public string dir = "";
        BaryCentricDistance m_bcd;
        internal PrefabData creator;
        bool m_visible = true;
        /// <summary>
        /// Added directly to the score divider, so each unit makes the preview rank worse.
        /// </summary>
        internal int ignore;
        /// <summary>
        /// These two lists are the two sides of one link: when a known neighbour overlaps this
        /// object, it goes into generatedBy here and this object goes into its nearbyGenerated.
        /// </summary>
        internal List<PrefabData> nearbyGenerated = new List<PrefabData>();
        internal List<PrefabData> generatedBy = new List<PrefabData>();
        /// <summary>
        /// Cached result of blockingColliders; it is valid while blockingVersion equals
        /// levelCreator.blockinVersion.
        /// </summary>
        List<PrefabData> m_blockingObstacles = new List<PrefabData>();
        float blockingValue = 0;
        int blockingVersion;
        public PrefabDataInstance source;
        public UnityEngine.Texture2D assetPreview;
        internal int order = int.MaxValue;
        /// <summary>
        /// Non-null only while OnDrawGizmosPreview computes the score, so Log collects text only
        /// for that call.
        /// </summary>
        static string logOut;

        public NormalType normalType;

        public PrefabData() {
            hashCode = base.GetHashCode();
        }

        internal bool sameMaterial;
        /// <summary>
        /// Adds min(cnt, 9)/9 to the score, so its effect stops growing at 9.
        /// </summary>
        internal int cnt;

        /// <summary>
        /// A value of zero or less adds 1 to the score divider.
        /// </summary>
        internal int pointsMatch;
        internal HashSet<Vector3> m_points;
        bool lastSearch = true;
        string lastSearchStr = "";
        internal RaycastHit? selectionHitPoint;

        public override bool Equals(object other) {
            return hashCode == ((PrefabData)other).hashCode;
        }

        /// <summary>
        /// The left operand reads blockingColliders first, which may refresh isOccupied before it
        /// is tested; 1000 or more blocking entries forces false.
        /// </summary>
        internal bool IsOccupied => blockingColliders.Count < 1000 && isOccupied;

        public PrefabDataGroup prefabGroup => mPrefabDataGroup;

        /// <summary>
        /// The list lives on the shared group, so all variants of one group read and clear the same
        /// nearby list.
        /// </summary>
        public List<PrefabDataInstance> nearby { get => prefabGroup.nearby; set => prefabGroup.nearby = value; }
        /// <summary>
        /// SetIsPreview runs only on a real change, so the placed set is never added to or removed
        /// from twice for the same state.
        /// </summary>
        public bool IsPreview {
            get => isPreview;
            set {
                if (isPreview != value) {
                    SetIsPreview(value);
                }
            }
        }
        public Vector3 avrgNormal { get => prefabGroup.avrgNormal; set => prefabGroup.avrgNormal = value; }

        /// <summary>
        /// In optimized mode each object lazily creates its own scene and keeps it while it stays
        /// valid; otherwise it always uses levelCreator.scene2.
        /// </summary>
        public Scene GetScene() {
            if (optimized) {
                if (!scene.IsValid()) scene = CreateScene();
                return scene;
            }
            return scene = levelCreator.scene2;
        }

        /// <summary>
        /// Builds an invisible, raycastable marker: a cube scaled to 0.01 near the collider centre.
        /// Seeding Random with id makes the jitter, at most 0.01, the same for the same id. The
        /// BoxCollider is swapped for a MeshCollider and the renderer is removed.
        /// </summary>
        [ContextMenu("create handle")]
        public void CreateHandle() {
            if (handle) Destroy(handle);
            UnityEngine.Random.InitState(id);
            handle = GameObject.CreatePrimitive(PrimitiveType.Cube);
            handle.transform.parent = transform;
            Destroy(handle.GetComponent<BoxCollider>());
            handle.gameObject.AddComponent<MeshCollider>();
            handle.transform.position = boundsCenter2 + UnityEngine.Random.insideUnitSphere * 0.01f;
            handle.transform.localScale = Vector3.one * 0.01f;
            DestroyImmediate(handle.GetComponent<MeshRenderer>());
        }

        /// <summary>
        /// Placed objects are tracked in levelCreator.placed, previews are not. In play mode
        /// previews move to GetScene() and placed objects move to levelCreator.mainScene.
        /// </summary>
        public void SetIsPreview(bool value) {
            isPreview = value;
            if (!value) levelCreator.placed.Add(this);
            else levelCreator.placed.Remove(this);

            if (Application.isPlaying)
                SceneManager.MoveGameObjectToScene(gameObject, value ? GetScene() : levelCreator.mainScene);

        }
        [ContextMenu(" ResetRefreshPrefab")]
        public void ResetRefreshPrefab() {
            // A random version from 0 to 9998 almost always differs from the stored one, which
            // forces the group's nearby and variants lists to be cleared.
            ResetRefreshPrefab(UnityEngine.Random.Range(0, 9999));
        }
        /// <summary>
        /// A new version clears the group's cached neighbours and variants. With autoDetectNormals
        /// it then recomputes facing areas, mirror axes and the normal type. Mirror type is
        /// classified while the mirror directions are still in world space; only afterwards are
        /// they converted to local space.
        /// </summary>
        public void ResetRefreshPrefab(int version) {
            if(id == 0) id = GetInstanceID();
            if (prefabGroup.version != version) {
                prefabGroup.version = version;
                nearby.Clear();
                prefabGroup.variants.Clear();
                SetDirty(prefabGroup);
            }
            if (prefabGroup.autoDetectNormals) {
                prefabGroup.area.Clear();
                // Each world axis is turned into the renderer's local frame and its facing area is
                // stored under the rounded local direction; area is cleared first so these keys
                // start fresh.
                foreach (var dir in new[] { Vector3.forward, Vector3.back, Vector3.left, Vector3.right, Vector3.up, Vector3.down }) {
                    Vector3 d = renderer.transform.InverseTransformDirection(dir);
                    prefabGroup.area.Add(Vector3Int.RoundToInt(d), CalculateFacingArea(mesh, d));
                }
                mirrorNormal = GetMirror();

                prefabGroup.type = GetMirrorType(mirrorNormal);
                avrgNormal = bcd.GetClosestTriangleAndPoint(boundsCenter).totalNormal;
                normalType = NormalType.none;
                if (avrgNormal != Vector3.zero) {
                    normalType = NormalType.oneWay;
                    // Snaps the normal to 45-degree steps of Euler angle. For example, a look
                    // rotation of (0, 100, 0) gives 100/45 = 2.22, which rounds to 2, so the angle
                    // becomes 90 and the normal becomes Vector3.right.
                    avrgNormal = Quaternion.Euler(Vector3Int.RoundToInt(Quaternion.LookRotation(avrgNormal).eulerAngles / 45f) * 45) * Vector3.forward;

                } else if (prefabGroup.corner) {
                    Debug.Log(prefabGroup.type + " mirror detected for " + name, gameObject);
                    normalType = NormalType.twoWay;
                    // A corner piece with no surface normal faces both ways along its first mirror
                    // axis.
                    avrgNormal = mirrorNormal[0];

                } else {
                    if (normalType != NormalType.oneWay) {
                        avrgNormal = BoundsBasedNormal();
                        if (avrgNormal != Vector3.zero) normalType = NormalType.twoWay;
                    }
                }

                Debug.DrawRay(boundsCenter, avrgNormal, Color.blue,10);

                // Stored in local space so the normal and MirrorNormal properties can map it back
                // with whatever transform each variant has.
                avrgNormal = transform.InverseTransformDirection(avrgNormal);
                for (int i = 0; i < mirrorNormal.Count; i++)
                    mirrorNormal[i] = transform.InverseTransformDirection(mirrorNormal[i]);
            }
            //should only be in preview, but is here in case version data got updated, so you don't need to reopen the scene.
            if (!prefabGroup.variants.Contains(this)) prefabGroup.variants.Add(this);
        }
        /// <summary>
        /// Picks a normal from the collider's dominant face in world size. The top face area is
        /// divided by 3 so flat tops need a clearer lead. For size (2, 0.1, 2), x = 4/3, y = 0.2
        /// and z = 0.2, so x takes 77% and the result is up. A unit cube gives fractions 0.14, 0.43
        /// and 0.43, none above 0.6, so the result is zero. A zero size gives NaN fractions, which
        /// also return zero.
        /// </summary>
        Vector3 BoundsBasedNormal() {
            var size = transform.TransformVector(col.size);
            float x = Mathf.Abs(size.x * size.z) / 3, y = Mathf.Abs(size.x * size.y), z = Mathf.Abs(size.z * size.y);
            float sum = x + y + z;
            x /= sum; y /= sum; z /= sum;
            float m = Mathf.Max(x, y, z);
            if (m > 0.6f) {
                if (m == x) return Vector3.up;
                if (m == y) return Vector3.forward;
                if (m == z) return Vector3.left;
            }
            return Vector3.zero;
        }

        List<Vector3> mirrorNormal { get => prefabGroup.mirrorNormal; set => prefabGroup.mirrorNormal = value; }


        /// <summary>
        /// Yields world-space unit directions lazily, one per stored local mirror axis.
        /// </summary>
        public IEnumerable<Vector3> MirrorNormal {
            get {
                foreach (var item in mirrorNormal)
                {
                    yield return transform.TransformDirection(item.normalized);
                }
            }
        }
        public Vector3 MirrorNormalC(int a)
        {
            return transform.TransformDirection(mirrorNormal[a].normalized);
        }

        /// <summary>
        /// Refuses on a prefab asset, where the scene is invalid, and leaves m_visible unchanged.
        /// Otherwise it toggles every Light and Renderer found in the active children.
        /// </summary>
        public bool visible {
            get { return m_visible; }
            set {
                if (!gameObject.scene.IsValid()) {
                    Debug.LogError(gameObject.name + " is prefab", gameObject);
                    return;
                }
                foreach (var item in GetComponentsInChildren<Light>()) {
                    item.enabled = value;
                }
                foreach (var item in GetComponentsInChildren<Renderer>()) {
                    item.enabled = value;
                }
                m_visible = value;
            }
        }
        /// <summary>
        /// Objects that wake within the first two frames become their own preview source in scene2.
        /// </summary>
        public override void Awake() {
            base.Awake();
            if (Time.frameCount <= 2) {
                isPreview = true;
                creator = this;
                scene = levelCreator.scene2;
                return;
            }
        }
        /// <summary>
        /// The flag is cleared before waiting, so this runs only once. After levelCreator is
        /// enabled, the object becomes the locked selection with an empty hit point.
        /// </summary>
        public IEnumerator Start() {
            if (generateOnStart) {
                generateOnStart = false;
                yield return new WaitWhile(() => !levelCreator.enabled);
                isPreview = true;
                levelCreator.selection = this;
                levelCreator.lockSelection = true;
                selectionHitPoint = new RaycastHit();
            }
            gameObject.isStatic = false;
        }
        /// <summary>
        /// Built on first use from the first child MeshFilter, then reused.
        /// </summary>
        BaryCentricDistance bcd => m_bcd ?? (m_bcd = new BaryCentricDistance(GetComponentInChildren<MeshFilter>()));

        /// <summary>
        /// Frees this object's slot in occupied before destroying it, so another prefab can claim
        /// that pose.
        /// </summary>
        public void Destroy() { 
            
            occupied.Remove(slot);

            Destroy(gameObject); 
        }
        [ContextMenu("CreateCollider2")]
        void CreateCollider2() { 
            
            CreateCollider(transform); 
            
        }

        /// <summary>
        /// Fits a trigger BoxCollider around all child meshes in the object's own frame. It first
        /// ensures each mesh has a MeshCollider, then measures a copy placed at the origin with
        /// identity rotation and unit root scale, so its world bounds equal local bounds. The
        /// bounds grow by 0.02 in total. There is no result when there are no renderers or the
        /// diagonal is 40 or more; for example, 30×30×20 gives about 47, so no collider is made.
        /// </summary>
        public static BoxCollider CreateCollider(Transform t) {
            if (!t) return null;

            foreach (var item in t.GetComponentsInChildren<MeshRenderer>()) {
                item.gameObject.GetOrAddComponent<MeshCollider>();
            }
            var t2 = Instantiate(t, Vector3.zero, Quaternion.identity);
            t2.localScale = Vector3.one;


            var renderers = t2.GetComponentsInChildren<MeshRenderer>();
            var b = GetBounds(renderers);
            b.Expand(.02f);
            DestroyImmediate(t2.gameObject);

            if (renderers.Length == 0 || b.size.magnitude >= 40) return null;
            var boxCollider = t.gameObject.GetOrAddComponent<BoxCollider>();
            boxCollider.isTrigger = true;
            boxCollider.enabled = true;
            boxCollider.center = b.center;
            boxCollider.size = b.size;
            return boxCollider;
        }
        public BoxCollider col => GetComponent<BoxCollider>();
        /// <summary>
        /// Shared result buffer of 100 entries; hits beyond 100 are dropped, and each call
        /// overwrites what the previous ArraySegment points at.
        /// </summary>
        public static Collider[] overlapColliders = new Collider[100];
        /// <summary>
        /// Overlap box uses world-space growth factors mapped into local axes: 1.1 horizontally,
        /// and vertically 1.1 or 0.5 with skipFloor. For axis-aligned rotations the 0.5 factor
        /// lands on whichever local axis points up. For a 2×2×2 collider at unit scale with
        /// skipFloor, the half extents are (1.1, 0.5, 1.1).
        /// </summary>
        public ArraySegment<Collider> OverlapCollider(Transform tr, BoxCollider boxCollider, bool skipFloor = false) {
            var center = tr.TransformPoint(boxCollider.center);
            var cnt = levelCreator.PhysicsMain.OverlapBox(center, Vector3.Scale(Vector3.Scale(boxCollider.size, tr.localScale).Abs(), tr.InverseTransformVector(new Vector3(1.1f, skipFloor ? 0.5f : 1.1f, 1.1f)).Abs()) / 2, overlapColliders, tr.rotation, Physics.DefaultRaycastLayers);
            return new ArraySegment<Collider>(overlapColliders, 0, cnt);
        }

        /// <summary>
        /// Reading the getter may rebuild the cache, which resets blockingValue, so the value is 0
        /// whenever nothing blocks. The setter stamps the current version, which stops the list
        /// from being rebuilt until the version next changes.
        /// </summary>
        public float BlockingValue {
            get => blockingColliders.Count > 0 ? blockingValue : 0;
            set {
                blockingValue = value;
                blockingVersion = levelCreator.blockinVersion;
            }
        }

        /// <summary> blocking collider, checks collider overlapp 
        /// </summary>
        public List<PrefabData> blockingColliders {
            // An overlapping placed prefab is a neighbour if its pose relative to this one is a
            // known nearby slot of this group, or this pose is in its nearby list. Tolerance is
            // 0.1 units and 1 degree. Neighbours are linked once into generatedBy and
            // nearbyGenerated; anything else blocks.
            get {
                if (levelCreator.blockinVersion != blockingVersion) {
                    isOccupied = occupied.ContainsKey(slot);

                    blockingValue = 0;
                    m_blockingObstacles.Clear();
                    var tr = transform;


                    // Each overlapped collider is mapped to its owning PrefabData, and previews
                    // are dropped; Distinct stops one prefab with several colliders from counting
                    // twice.
                    var processed = OverlapCollider(tr, col, true).Select(a => a.GetComponentInParent<PrefabData>()).Where(a => a != null && !a.IsPreview).Distinct().ToArray();

                    foreach (var pf in processed) {

                        // The object itself and the levelCreator.previewF object never block.
                        if (pf == this || pf.IsPreview || pf == levelCreator.previewF) continue;


                        if (!prefabGroup.nearbyHash.ContainsKey(new Slot(pf.prefabGroup, tr.InverseTransformPoint(pf.pos), Quaternion.Inverse(tr.rotation) * pf.rot))
                            && !pf.nearby.Any(a => a.PrefabData.prefabGroup == prefabGroup && Vector3.Distance(pf.tr.InverseTransformPoint(pos), a.pos) < 0.1f && Quaternion.Angle(Quaternion.Inverse(pf.tr.rotation) * rot, a.rot) < 1)) {

                            m_blockingObstacles.Add(pf);

                            //blockingValue may cause blockingValue to be different for two different values, because object 1 is affecting object 2 while object one when being calculated the value is 0, while after object 1 is calculated object 2 gets higher blocking value then before
                            blockingValue += .1f + (Intersection(pf.col.bounds, col.bounds) ?? 0);

                        } else {
                            if (!generatedBy.Contains(pf)) {
                                generatedBy.Add(pf);
                                pf.nearbyGenerated.Add(this);
                                hitCount++;
                            }
                        }
                    }
                    blockingVersion = levelCreator.blockinVersion;
                }
                return m_blockingObstacles;
            }
        }
        /// <summary>
        /// Pose key made of the group plus world position and rotation; occupied uses it to keep
        /// one placed prefab per pose.
        /// </summary>
        internal Slot slot => new Slot(prefabGroup, pos, rot);

        /// <summary>
        /// Returns the overlap volume as a fraction of the smaller box, or null when the boxes are
        /// apart on any axis; touching faces give 0. For two unit cubes offset by 0.5 on x, the
        /// overlap is 0.5×1×1, which gives 0.5.
        /// </summary>
        public static float? Intersection(Bounds a, Bounds b) {
            //https://darkproject.fandom.com/wiki/AABB_Intersection
            float xOverlap = Mathf.Min(a.max.x, b.max.x) - Mathf.Max(a.min.x, b.min.x);
            float yOverlap = Mathf.Min(a.max.y, b.max.y) - Mathf.Max(a.min.y, b.min.y);
            float zOverlap = Mathf.Min(a.max.z, b.max.z) - Mathf.Max(a.min.z, b.min.z);
            float va = Volume(a), vm = Volume(b);
            if (xOverlap >= 0 && yOverlap >= 0 && zOverlap >= 0) {
                return (xOverlap * yOverlap * zOverlap) / (va > vm ? vm : va);
            }
            return null;
        }

        static float Volume(Bounds a) { return a.size.x * a.size.y * a.size.z; }

        /// <summary>
        /// Area of the mesh's triangles that face dir, each counted by its projection on dir.
        /// </summary>
        static float CalculateFacingArea(Mesh mesh, Vector3 dir) {
            var v = mesh.vertices;
            var t = mesh.triangles;
            float area = 0;
            for (int i = 0; i + 2 < t.Length; i += 3)
                area += Mathf.Max(0, Vector3.Dot(Vector3.Cross(v[t[i + 1]] - v[t[i]], v[t[i + 2]] - v[t[i]]) / 2, dir.normalized));
            return area;
        }

        /// <summary>
        /// Always equals generatedBy.Count; the setter discards its value, so the count rises only
        /// when generatedBy grows.
        /// </summary>
        internal int hitCount { get => generatedBy.Count; set { } }

        public Texture icon => assetPreview;

        [ContextMenu("generateNearvy")]
        public void Generate() {
            if (!Application.isPlaying) {
                occupied.Clear();
                nearbyGenerated.Clear();
            }
            levelCreator.blockinVersion++;
            int cnt = 0, skip = 0;
            IsPreview = false;
            visible = true;
            scene = new Scene();
            if (!snapToRot) return;

            if (optimized && !occupied.ContainsKey(slot)) occupied.Add(slot, this);
            if (Application.isPlaying)
                scene = optimized ?CreateScene() : levelCreator.scene2;
            foreach (var item in nearby.OrderByDescending(a => a.PrefabSource.id == id).ThenByDescending(a => a.cnt).Distinct(a => new Slot(a.PrefabData.prefabGroup, a.cpos, a.crot)).ToArray()) {
                if (item.Generate(this, out var go)) {
                    // Outside optimized mode, non-corner previews get a hidden handle for
                    // raycasting.
                    if (!optimized && !prefabGroup.corner) go.CreateHandle();
                    cnt++;
                    go.visible = !Application.isPlaying;
                    // The scene is assigned before IsPreview, so the preview's own GetScene finds
                    // a valid scene instead of creating one.
                    go.scene = scene;

                    go.IsPreview = true;
                    if (Application.isPlaying)
                        SceneManager.MoveGameObjectToScene(go.gameObject, GetScene());

                } else skip++;

            }
            UpdateOrder(nearbyGenerated);
            Debug.Log(name + $" generated {cnt} skip:{skip} id:{id}", gameObject);
        }

        public Scene CreateScene() {
            // The frame count is appended to the name, so scenes made on different frames get
            // different names; the scene gets its own 3D physics.
            return SceneManager.CreateScene((base.name + Time.frameCount), new CreateSceneParameters( LocalPhysicsMode.Physics3D));
        }
        public void UpdateOrder(List<PrefabData> prefabDatas) {
        }

        static Transform tempTr => SharedState.tempTransform;
        /// <summary>
        /// Passes t through unchanged, appending a "label:value" line only while logOut is
        /// non-null.
        /// </summary>
        T Log<T>(T t, string s = null) { if (logOut != null) logOut += $"{s}:{t}\n";return t; }
        /// <summary>
        /// Combines distance from the viewport centre, distance from the preferred depth, links and
        /// blocking into one value. Each penalty adds to the value.
        /// </summary>
        public float GetDistanceFromMouseScore() {
            Vector3 v = camera.WorldToViewportPoint(boundsCenter2 + transform.forward * 0.1f);
            Vector2 v2 = v;
            // The normal's y is doubled before the dot with the camera forward, so vertical facing
            // counts double. For twoWay, -|dot| treats facing either side as facing the camera.
            var normalDot = Vector3.Dot(cameraTr.forward, Vector3.Scale(normal, new Vector3(1, 2, 1)));
            if(normalType == NormalType.twoWay) normalDot = - Mathf.Abs(normalDot);
            Vector2 nDot = v2 - Vector2.one / 2;
            var nearest = generatedBy.SelectMin(a => (boundsCenter2 - a.col.bounds.center).magnitude);
            float minDist = nearest ? (boundsCenter2 - nearest.col.bounds.center).magnitude : 1;
            // Previews of the current selection get 5 extra outside optimized mode. With hitCount
            // 2 and cnt 3, this gives 2 + 3/9 = 2.33.
            float hitCount2 = (selected && !optimized ? hitCount + 5 : hitCount) + Mathf.Min(cnt, 9) / 9f;
            // Because && binds tighter than ||, the 0 bonus applies either when locked and the
            // source id matches the selection, or when unlocked and sameMaterial. The normal term
            // is InverseLerp(-1, 0.3, dot): -0.35 gives 0.5. Example: with no bonuses missing,
            // pointsMatch 2, blocking off and normalType none, the divider is 1 + 0.5 = 1.5.
            float divider = ignore + (levelCreator.lockSelection && source.PrefabSource?.id == levelCreator.selection.id || !levelCreator.lockSelection && sameMaterial
                ? 0f : 0.3f) + (pointsMatch <= 0 ? 1 : 0) + (levelCreator.enableBlockingColliders ? BlockingValue * 10 : 0) + 1 + (normalType == NormalType.none ? 0.5f : Mathf.InverseLerp(-1f, 0.3f, normalDot));
            var dist = hit.Value.distance;
            // Deviation from the preferred depth: a hit at 7 with scoreDistance 5 gives 3.
            var dRatio = 1 + Mathf.Abs(dist - levelCreator.scoreDistance);
            float distFromTheCenter = (.1f + nDot.magnitude * Mathf.Sqrt(minDist)) * dRatio;
            
           Log(hit?.distance, "depth");
           Log(divider, "divider");
            Log(hitCount2, "score");
            Log(BlockingValue, "blockingValue");
            Log(pointsMatch, "pointsMatch");
            float score = (1 + hitCount2) / divider;
            // With no generators Any is false, so the preview takes the +10 search penalty.
            bool partOfSearch = generatedBy.Any(a=>a.Search(levelCreator.search));
            Log(partOfSearch, "partOfSearch");
            float sc2 = (distFromTheCenter / score);
            if (!partOfSearch) sc2 += 10;
            // A hit nearer than levelCreator.distance scaled by the squared length of ZeroY of the
            // camera forward takes another +10.
            if (dist < levelCreator.distance * ZeroY(cameraTr.forward).sqrMagnitude) sc2 += 10;
            Log(dRatio, "zxz");
            return sc2;
        }
        public bool onGrid => Vector3.Distance(Vector3Int.RoundToInt(pos), pos) < 0.01f;
        /// <summary>
        /// Each Euler angle divided by 90 must sit within 0.01 of an integer in combined distance,
        /// about 0.9 degrees. For example, 90.5 gives 1.0056 and passes, while 91 gives 1.011 and
        /// fails.
        /// </summary>
        public bool snapToRot => Vector3.Distance(Vector3Int.RoundToInt(rot.eulerAngles / 90f), rot.eulerAngles / 90f) < 0.01f;

        public Vector3 normal => transform.TransformDirection(avrgNormal.normalized);

        public Vector3 boundsCenter => col.bounds.center;
        public Vector3 boundsCenter2 => col.bounds.center;

        public bool selected => generatedBy.Contains(levelCreator.selection);
        
        /// <summary>
        /// Edit mode only: draws the normal in yellow, and only the first mirror axis in white
        /// because of the break; twoWay pieces get both directions.
        /// </summary>
        public void OnDrawGizmosSelected() {
            if (Application.isPlaying) return;
            if (normalType == NormalType.oneWay || normalType == NormalType.twoWay) {
                Gizmos.color = Color.yellow;
                Gizmos.DrawRay(boundsCenter, normal);
                if (normalType == NormalType.twoWay) Gizmos.DrawRay(boundsCenter, -normal);
                Gizmos.color = Color.white;
                foreach (var item in MirrorNormal) {
                    Gizmos.DrawRay(boundsCenter, item);
                    if (normalType == NormalType.twoWay) Gizmos.DrawRay(boundsCenter, -item);
                    break;
                }
            }
        }
        /// <summary>
        /// Lines go cyan or blue to generators when sameMaterial, otherwise grey fading to white as
        /// source.cnt reaches 3; red lines go to blockers. logOut is set to "" around the score
        /// call so its Log lines appear in the label.
        /// </summary>
        public void OnDrawGizmosPreview() {
            foreach (var item in generatedBy)
            {
                Draw.DrawLine(item.boundsCenter, boundsCenter2,
                    sameMaterial ? (selected ? Color.cyan : Color.blue) : Color.Lerp(Color.grey, Color.white, source.cnt / 3.0f));
            }

            foreach (var item in blockingColliders)
            {
                Draw.DrawLine(item.col.bounds.center, col.bounds.center, Color.red);
            }
            if (normal != Vector3.zero) Draw.DrawRay(boundsCenter, normal, Color.yellow);

            logOut = "";
            Draw.DrawText(col.bounds.center, name + $" hitCount:{hitCount} cnt:{cnt} score:{GetDistanceFromMouseScore()}\n" + logOut);
            logOut = null;

        }


        [ContextMenu("showSource")]
        public void ShowSource() {
            Debug.Log(source.name + " " + source.PrefabSource, source.PrefabSource);
        }

        public override string ToString()
        {
            return gameObject.name;
        }
        public void Swap<T>(ref T a, ref T b) {
            T t = a;
            a = b;
            b = t;
        }
        /// <summary>
        /// Smaller over larger, between 0 and 1 for positive inputs; Ratio(2, 8) = 0.25.
        /// </summary>
        public static float Ratio(float a, float b) { return Mathf.Min(a,b)/ Mathf.Max(a, b); }
        /// <summary>
        /// World-space vertex positions of the mesh, deduplicated on the 1/30 grid. The set is
        /// built on first use, or when empty, from the transform at that moment, and later movement
        /// does not refresh it.
        /// </summary>
        public HashSet<Vector3> points
        {
                get
                {
                    if (m_points == null || m_points.Count == 0)
                    {
                        m_points = new HashSet<Vector3>(new V3Comparer());
                        foreach (var item in mesh.vertices)
                        {
                            m_points.Add(renderer.transform.TransformPoint(item));
                        }
                        return m_points;
                    }
                    return m_points;
                }
        }

        Mesh mesh => renderer.GetComponent<MeshFilter>().sharedMesh;
        public new Transform transform => base.transform; 

        /// <summary>
        /// Tests mirror symmetry of the vertices about planes through the bounds centre. Index -1
        /// tests a horizontal plane; each dir tests a vertical plane containing dir, since
        /// Cross(forward, up) = (-1, 0, 0). A plane counts when over 95% of vertices have a
        /// reflected partner. Forward and left are swapped so the one with the larger side area is
        /// tested first.
        /// </summary>
        public List<Vector3> GetMirror() {
            var r = renderer;
            var center = r.bounds.center;
            Vector3[] dirs = new Vector3[] { Vector3.forward, Vector3.left, (Vector3.forward + Vector3.left).normalized, (Vector3.forward + Vector3.right).normalized };
            float areaF = prefabGroup.GetSideArea(transform.InverseTransformDirection(Vector3.forward));
            float areaL = prefabGroup.GetSideArea(transform.InverseTransformDirection(Vector3.left));
            if (areaF < areaL) Swap(ref dirs[0], ref dirs[1]);
            prefabGroup.upMirror = false;
            var success = new List<Vector3>();
            for (int i = -1; i < dirs.Length; i++)
            {
                var mirroredFraction = points.Average(a => CheckPoint(points, center + Vector3.Reflect(a - center, i == -1 ? Vector3.up : Vector3.Cross(dirs[i], Vector3.up)), 2) ? 1 : 0);
                if (mirroredFraction > 0.95f)
                {
                    if ( i == -1) prefabGroup.upMirror = true;
                    else success.Add(dirs[i]);
                }
            }
            // A single vertical mirror overrides an up-mirror result.
            if (success.Count == 1) prefabGroup.upMirror = false;
            // When one side area is under 40% of the other and the piece is not flat on top, only
            // the first of two mirrors is kept.
            if (success.Count == 2 && Ratio(areaL, areaF) < .4f &&  BoundsBasedNormal() != Vector3.up) success.RemoveAt(1);
            return success;
        }

        MeshRenderer renderer => GetComponentInChildren<MeshRenderer>();

        /// <summary>
        /// Compares world-space mirror directions, so it must run before they are converted to
        /// local space. Four mirrors give Cube, and forward then left gives rect. One mirror is
        /// named by its direction. Any other count or order gives None.
        /// </summary>
        Mirror GetMirrorType(List<Vector3> success) {
            if (success.Count == 4) return Mirror.Cube;
            else if (success.Count == 2 && success[0] == Vector3.forward && success[1] == Vector3.left) return Mirror.rect;
            else if (success.Count == 1) return success[0] == Vector3.forward ? Mirror.vertical : success[0] == Vector3.left ? Mirror.horizontal : success[0] == (Vector3.forward + Vector3.left).normalized ? Mirror.CornerA : Mirror.CornerB;
            else return Mirror.None;
        }

        /// <summary>
        /// Probes a 3×3 grid around `to` in the XZ plane; with cnt 2 the offsets are -1, 0 and 1
        /// steps of 1/30. This tolerates points that rounded into a neighbouring cell. Height is
        /// not probed, and the result is true if any probe hits.
        /// </summary>
        public static bool CheckPoint(HashSet<Vector3> points, Vector3 to, int cnt = 2) {
            bool flag = false;
            for (int i = 0; i < cnt + 1; i++) {
                for (int j = 0; j < cnt + 1; j++) {
                    var pp = new Vector3(i - cnt / 2, 0, j - cnt / 2) / V3Comparer.stepsPerUnit;
                    flag |= points.Contains(to + pp);
                }
            }
            return flag;

        }

        /// <summary>
        /// The same query string returns the cached result without searching the name again.
        /// </summary>
        public bool Search(string t) {
            if (lastSearchStr == t) return lastSearch;
            lastSearchStr = t;
            return lastSearch = Search2(t);
        }

        /// <summary>
        /// Space-separated terms, matched case-insensitively against name. Every plain term must
        /// appear and no "-term" may appear; if any "+term" exists, at least one must appear. "wall
        /// -broken +red +blue" matches "WallRed" but not "WallGreen". A lone "-" always rejects,
        /// because an empty substring is always found.
        /// </summary>
        bool Search2(string t)
        {
            if (string.IsNullOrEmpty(t)) return true;
            var split = t.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            bool onlyPositives = true;
            foreach (var item in split) {
                if (item.StartsWith("+")) {
                    continue;
                }
                if (item.StartsWith("-")) {
                    if (name.IndexOf(item.Substring(1), StringComparison.OrdinalIgnoreCase) != -1) return false;
                    continue;
                } else {
                    if (name.IndexOf(item, StringComparison.OrdinalIgnoreCase) == -1) return false;
                    continue;
                }
            }

            foreach (var item in split) {
                if(item.StartsWith("+")) {
                    if (name.IndexOf(item.Substring(1), StringComparison.OrdinalIgnoreCase) != -1) return true;
                    onlyPositives = false;
                    continue;
                }
            }
            return onlyPositives;
        }
    }
}
