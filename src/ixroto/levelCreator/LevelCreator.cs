/*
 * Runs an in-game level editor. Each frame it casts rays from the camera into the main scene to
 * find the placed piece under the aim, and into a separate local-physics scene to collect nearby
 * preview pieces that could be placed. It then picks one of those previews according to the active
 * tool: Create drags and confirms previews, Delete turns placed pieces back into hidden previews,
 * and Free moves a ghost copy snapped to the grid in front of the camera. Update, SwapTool and the
 * IMGUI panel all share preview, prefered, selection, page and previewList, and Update reads the
 * panel's hover on the next frame. Placement goes through Instantiate2, which keys pieces by slot
 * in occupied, and Save and Load write and rebuild the visible pieces as a packet stream.
 */
using UnityEngine;
using UnityEngine.Networking;
using ixroto;
using System.IO;
using System.Collections;
using SFB;
using System;
using System.Collections.Generic;
using RuntimeDebugDraw;
using UnityEngine.SceneManagement;
using System.Linq;

namespace ixroto.levelCreator
{
    /// <summary>
    /// Awake must run before Update and FreeToolAssign, because both read the physics and preview
    /// scenes it creates.
    /// </summary>
    public class LevelCreator : GameManager
    {
        public string rootDirectoryName;
        /// <summary>
        /// Set by SelectMode. When true, previews are looked up in the locked selection's own
        /// physics scene, deleted pieces are kept rather than destroyed, and the selection hint
        /// line and text are drawn.
        /// </summary>
        public bool optimized = false;
        public Scene m_mainScene; public Scene scene2, previewScene;
        #region static access
        public PhysicsScene Physics2 { get { return scene2.GetPhysicsScene(); } }
        public PhysicsScene PhysicsMain { get { return mainScene.GetPhysicsScene(); } }
        /// <summary>
        /// Caches the active scene the first time it is read while m_mainScene is still invalid, so
        /// later scene switches do not change it.
        /// </summary>
        public Scene mainScene { get { return m_mainScene.IsValid() ? m_mainScene : (m_mainScene = SceneManager.GetActiveScene()); } }
        #endregion

        public TextAsset help;
        public int version;
        public override void OnValidate()
        {
            base.OnValidate();
            // Registers only the first non-prefab instance as the shared level creator and leaves
            // an existing one in place.
            if (!SharedState._LevelCreator && !isPrefab)
                SharedState._LevelCreator = this;
        }
        public void Awake()
        {
            // Each scene gets its own local 3D physics, so casts through Physics2 see only
            // colliders in the physics scene, never those of the main scene.
            scene2 = SceneManager.CreateScene("physics", new CreateSceneParameters(LocalPhysicsMode.Physics3D));
            previewScene = SceneManager.CreateScene("preview", new CreateSceneParameters(LocalPhysicsMode.Physics3D));
        }

        public void SelectMode(bool simple)
        {
            optimized = !simple;
        }
        Tool tool;
        public enum Tool
        {
            Create,
            Delete,
            Free
        }
        Vector3 mousePosition;
        /// <summary>
        /// Ray directions are unit length, so the cross product's magnitude is the perpendicular
        /// distance. For a ray from the origin along x, the point (2,3,0) gives (0,0,3), a distance
        /// of 3.
        /// </summary>
        public static float DistanceToLine(Ray ray, Vector3 point)
        {
            return Vector3.Cross(ray.direction, point - ray.origin).magnitude;
        }
        internal bool m_lockSelection = false;
        internal bool lockSelection
        {
            get
            {
                return m_lockSelection;
            }
            set
            {
                m_lockSelection = value;
            }
        }
        PrefabData m_selection;
        internal PrefabData selection
        {
            get => m_selection;
            set
            {
                // page is zeroed on every assignment, null included, so scrolling and variant
                // cycling restart from the first entry after a new selection.
                page = 0;
                if (tool == Tool.Create)
                {
                    prefered = null;
                }
                if (value)
                {
                    // When snapToRot is off and a creator exists, the creator is stored instead.
                    // The hit point is read from the stored piece but written onto the passed one.
                    // A null value clears the selection and resets page and, in Create tool, prefered.
                    m_selection = (!value.snapToRot && value.creator) ? value.creator : value;
                    value.selectionHitPoint = m_selection.hit;
                    // Focuses the camera controls on the passed piece even when the stored
                    // selection is its creator.
                    editorControls.Focus(value.transform.position);
                }
                else m_selection = null;
                // Selecting a piece that is still a preview makes it generate.
                if (value && value.IsPreview)
                {
                    value.Generate();
                }
            }
        }
        public AudioClip[] sounds;

        public AudioClip delete, select, deselect;
        internal PrefabData preview;

        public PrefabData previewF;
        public Vector3 previewRotation, previewOffset;
        public float previewDistance;
        int cnt;
        internal List<PrefabData> previewList = new List<PrefabData>();
        internal float distance = 3f;
        public float scoreDistance = 4f;
        public int blockinVersion = -1;
        /// <summary>
        /// Shared buffer for every cast in Update. When a cast fills all 10000 entries, Update logs
        /// "limit reached" and any further hits are lost.
        /// </summary>
        RaycastHit[] hits = new RaycastHit[10000];
        bool allowAllMaterials = true;
        bool altPressed;
        public LineRenderer lineRenerer;
        private int page;
        internal PrefabData prefered;
        private string m_search = "";
        /// <summary>
        /// Only a real change of text triggers the reorder, and only while limit is on. Each placed
        /// piece then recomputes its order from its generated neighbours.
        /// </summary>
        public string search
        {
            get
            {
                return m_search;
            }
            set
            {
                if (m_search != value)
                {
                    m_search = value;
                    if (limit)
                    {
                        foreach (var item in placed)
                        {
                            item.UpdateOrder( item.nearbyGenerated);
                        }
                    }
                }
            }
        }
        Vector2 scroll;
        public GUISkin skin;
        bool toggleHelp;
        PrefabData mouseOverGUI;
        bool limit = false;
        internal bool enableBlockingColliders = true;
        public void Update()
        {
            if (Input.GetKeyDown(KeyCode.H))
                toggleHelp = !toggleHelp;
            // Aim-at-centre mode: either the cursor is locked, or alt was pressed and then
            // released. Clicks, right clicks and scrolling only count in this mode, so using the
            // panel with a free cursor does not edit the level.
            bool lockDreamPanelMouseUp = Screen.lockCursor || (altPressed && !alt);
            // Also true on the frame of release, so Create still drags the preview on that frame
            // before mouseLeftUp confirms it.
            bool mouseLeft = Input.GetKey(KeyCode.Mouse0) || Input.GetKeyUp(KeyCode.Mouse0);
            bool mouseLeftUp = Input.GetKeyUp(KeyCode.Mouse0) && lockDreamPanelMouseUp;
            // A left release only selects when a preview is not already held with a selection, so
            // confirming a drag does not also reselect. A middle press selects as well.
            bool selectClick = (mouseLeftUp && !(selection && preview)) || (Input.GetKeyDown(KeyCode.Mouse2) && lockDreamPanelMouseUp);
            bool mouseRightDown = Input.GetKeyDown(KeyCode.Mouse1) && lockDreamPanelMouseUp;

            if (Application.isEditor && Input.GetKeyDown(KeyCode.F) && selection)
                editorControls.FocusCamera(selection.transform.position, 10f);
            if (Screen.lockCursor || EditorControls.escape)
                altPressed = false;// this thing is because when lockdreampanel mode is off and alt is pressed then you go into lockdream mode and if you don't click it will be stuck, but before that there was a problem where the cursor is stuck when toggleing lockdream mode with mouse, because of this line it has to be here.
            if (alt)
                return;//not in camera control mode
            if (tool == Tool.Free)
            {
                // Entering Free with a Create preview still held makes that piece prefered, so the
                // ghost starts as the same piece.
                if (!previewF && preview)
                    prefered = preview;
                var held = mouseOverGUI ? mouseOverGUI : prefered;
                // The ghost is rebuilt only when the held piece's id differs from the ghost's,
                // which avoids instantiating a copy every frame.
                if (held && (!previewF || held.id != previewF.id))
                {
                    GameManager.Destroy(previewF);
                    FreeToolAssign(held);
                }
                mouseOverGUI = null;
                if (previewF)
                {
                    var offset = previewOffset;
                    // Aims a point previewDistance ahead of the camera and subtracts the collider
                    // centre's offset from the pivot, so the bounds centre lands there. It then
                    // rounds to whole units and adds previewOffset back to keep an off-grid
                    // piece's fraction.
                    Vector3 to = Vector3Int.RoundToInt(cameraTr.position + cameraTr.forward * previewDistance - (previewF.col.bounds.center - previewF.pos)) + offset;
                    // Eases toward the target at 30 times delta time, but jumps straight there on
                    // release, so the placed copy sits exactly on the grid point.
                    previewF.pos = Vector3.Lerp(previewF.pos, to, mouseLeftUp ? 1f : 30f * Time.deltaTime);
                    previewF.rot = Quaternion.Lerp(previewF.rot, Quaternion.Euler(previewRotation + viewRotation), mouseLeftUp ? 1f : Time.deltaTime * 30f);
                }
                if (mouseLeftUp && previewF)
                {
                    PlaySound();
                    // The ghost stays alive after placing, so each further release places another
                    // copy at the ghost's pose.
                    Instantiate2(previewF, previewF.pos, previewF.rot);
                }
            }
            else
                GameManager.Destroy(previewF);
            // A held Create preview is hidden and dropped as soon as the button is no longer down.
            if (preview && !mouseLeft)
            {
                preview.visible = false;
                preview = null;
            }
            if (lockDreamPanelMouseUp)
                mousePosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
            Ray ray = UnityEngine.Camera.main.ScreenPointToRay(mousePosition); PrefabData mouseOver = null;


            previewList.Clear();
            // The main-scene raycast finds the nearest placed mesh. Its distance, at most 35,
            // limits how far the preview cast below may reach.
            cnt = PhysicsMain.Raycast(ray.origin, ray.direction,
                hits, Mathf.Infinity, Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
            float scoreDistance = 35;
            for (int i = 0; i < cnt; i++)
            {
                var hit = hits[i];
                // With >= a later hit at an equal distance replaces the earlier one. Only
                // MeshColliders count, so trigger or primitive colliders never become mouseOver.
                if (scoreDistance >= hit.distance && hit.collider is MeshCollider)
                {
                    scoreDistance = hit.distance;
                    // The public scoreDistance field is only overwritten when the nearest hit is
                    // closer than 4.
                    if (scoreDistance < 4)
                        this.scoreDistance = scoreDistance;
                    mouseOver = hit.collider.GetComponentInParent<PrefabData>();
                }
            }
            RuntimeDebugDraw.Draw.DrawLine(ray.GetPoint(0), ray.GetPoint(scoreDistance));

            // This cast uses the default physics scene. A hit at 2.5 gives distance 1.5, and no
            // hit within 3 units gives 2.
            if (UnityEngine.Physics.SphereCast(ray, .3f, out RaycastHit hit2, 3f))
                distance = hit2.distance - 1f;
            else
                distance = 2f;

            // The preview cast is skipped in Delete and on select clicks; cnt and hits then still
            // hold the main-scene raycast. Optimized mode with a locked selection in a valid scene
            // casts in that scene's physics instead of Physics2.
            if (tool != Tool.Delete && !selectClick)
                cnt = !optimized || !lockSelection || !selection.scene.IsValid() ? Physics2.SphereCast(ray.origin, .3f, ray.direction, hits, scoreDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal) : selection.scene.GetPhysicsScene().SphereCast(ray.origin, .3f, ray.direction, hits, scoreDistance, Physics.DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
            // Outside optimized mode, previews are only gathered while a selection is locked.
            if (!optimized && !lockSelection) cnt = 0;
            if (cnt == hits.Length) Debug.Log("limit reached");
            for (int i = 0; i < cnt; i++)
            {
                var hit = hits[i];
                if (!(hit.collider is MeshCollider))
                    continue;
                PrefabData data = hit.collider.gameObject.GetComponentInParent<PrefabData>();
                if (data)
                {

                    // Each piece is processed once per frame, however many of its colliders are
                    // hit. Its hit is cleared first, so it never carries last frame's value.
                    if (data.frameUpdated != Time.frameCount)
                    {
                        data.frameUpdated = Time.frameCount;
                        data.hit = null;
                        // A piece becomes a candidate only when no preview is held, it is still a
                        // preview, it lies at least 0.01 in front of the nearest solid surface,
                        // and it is not the Free ghost.
                        if (!preview && data.IsPreview && hit.distance < scoreDistance - .01f && data != previewF)
                            if (allowAllMaterials || (data.sameMaterial && data.blockingColliders.Count == 0))
                            {
                                // With limit on, pieces of order 15 or higher are dropped unless
                                // they share prefered's id. Optimized mode also drops pieces whose
                                // slot is occupied.
                                bool skip = limit && data.id != prefered?.id && data.order >= 15;
                                if (!skip && (!optimized || !data.IsOccupied))
                                    previewList.Add(data);

                            }
                    }
                    // Keeps the closest hit of the piece across all of its colliders this frame.
                    if (hit.distance < (data.hit?.distance ?? 9999f))
                        data.hit = hit;
                }
            }

            if (selectClick)
            {
                // Clicking empty space unlocks the selection, because lockSelection becomes true
                // only when a piece is under the aim.
                lockSelection = mouseOver;
                if (mouseOver)
                {
                    selection = mouseOver;
                    PlaySound(select);
                }
            }
            if (!string.IsNullOrEmpty(search))
                previewList = previewList.FindAll(a => a.Search(search));
            if (tool == Tool.Create)
            {
                // Create shows the candidate nearest the aim first, since preview falls back to
                // previewList's first entry.
                previewList = previewList.OrderBy(p => p.GetDistanceFromMouseScore()).ToList();
            }

            if (tool == Tool.Create)
            {

                // Hovering a non-prefab button in the panel previews that exact piece.
                // mouseOverGUI was set by the previous OnGUI.
                if (mouseOverGUI && !mouseOverGUI.isPrefab)
                {
                    preview = mouseOverGUI;
                    mouseOverGUI = null;
                }
                else if (prefered && !mouseLeft)
                {
                    // Matches prefered by reference first, then by id, so a different instance of
                    // the same prefab can stand in.
                    preview = previewList.FirstOrDefault(a => a == prefered);
                    if (!preview)
                        preview = previewList.FirstOrDefault(a => a.id == prefered?.id);
                }
                if (!preview && !mouseLeft)
                    preview = previewList.FirstOrDefault();
                if (preview && !mouseLeft)
                {
                    // While the button is up, this records the preview's offset from the camera
                    // and the camera's forward direction. During the drag that offset is rotated
                    // by the change in forward, so the preview swings with the view at a fixed
                    // distance.
                    holdOffset = preview.pos - cameraTr.position;
                    holdRotation = cameraTr.forward;
                }
                if (mouseLeft && preview)
                {
                    preview.pos = cameraTr.position + Quaternion.FromToRotation(holdRotation, cameraTr.forward) * holdOffset;
                }
                if (preview)
                    preview.visible = true;
            }
            if (Application.isEditor && Input.GetKeyDown(KeyCode.Mouse3) && preview)
                preview.ignore++;
            // Fast mouse movement, over 25 units per second of smoothed frame time, or a negative
            // page in Create resets paging.
            if ((tool == Tool.Create && page < 0) || (mouseMove.magnitude / Time.smoothDeltaTime) > 25)
                page = 0;
            if (lockDreamPanelMouseUp)
                if (mouseScrollWheel < 0)
                {
                    // Scrolling down advances page and picks the candidate at index page minus 1.
                    // For example, the first scroll gives page 1 and the first candidate.
                    page++;
                    if (tool == Tool.Create)
                        prefered = previewList.Skip(page - 1).FirstOrDefault();
                }
                else if (mouseScrollWheel > 0)
                {
                    page--;
                    if (tool == Tool.Create)
                    {
                        // Scrolling back to page 0 or below clears prefered, so preview falls back
                        // to the nearest candidate.
                        prefered = page <= 0 ? null : previewList.Skip(page - 1).FirstOrDefault();
                    }
                }


            // A right click deletes only while no selection is locked. With a lock, it unlocks
            // instead.
            if ((tool == Tool.Delete && mouseLeftUp) || (mouseRightDown && !lockSelection))
            {
                // Pieces with generateOnStart set are never deleted.
                if (mouseOver && !mouseOver.generateOnStart)
                {
                    Delete(mouseOver);
                }
            }
            else if (mouseRightDown)
            {
                lockSelection = false;
                PlaySound(deselect);
            }
            if (Application.isEditor)
                for (int i = 1; i <= 3; i++)
                {
                    // (Tool)i minus 1 maps keys 1, 2 and 3 to Create, Delete and Free.
                    if (Input.GetKeyDown(KeyCode.Alpha0 + i))
                        SetTool((Tool)i - 1);
                }
            if (Application.isEditor && Input.GetKeyDown(KeyCode.Alpha4))
                allowAllMaterials = !allowAllMaterials;
            SwapTool();

            if (optimized)
            {
                if (lockSelection)
                {
                    var a = m_selection.selectionHitPoint.Value.point; var b = ray.GetPoint(3); var c = preview?.boundsCenter ?? ray.GetPoint(3);
                    // The line fades from red to white as previews found approach a tenth of the
                    // selection's generated neighbours. For example, 1 of 20 gives 0.05 times 10,
                    // halfway.
                    var pcper = selection ? ((float)previewList.Count / selection.nearbyGenerated.Count) : 0;
                    RuntimeDebugDraw.Draw.DrawLine(a, b, Color.Lerp(Color.red, Color.white, pcper * 10));
                    if (!preview)
                        RuntimeDebugDraw.Draw.DrawText(c, string.IsNullOrEmpty(search) ? "Too far!\n1. Press right mouse button\n2. Point at something\n 3. Press left mouse button" : ("nothing found with \"" + search + "\""), Color.red, 20);
                    else
                        RuntimeDebugDraw.Draw.DrawText(preview.col.bounds.center, preview.name);
                }
            }

            if ((Application.isEditor || toggleHelp) && levelCreator.preview)
            {
                levelCreator.preview.OnDrawGizmosPreview();
            }
            // Releasing the button confirms the held preview as the new selection and shows its
            // source. The preview is then dropped, so the next frame picks a fresh one.
            if (mouseLeftUp)
            {
                if (preview != null)
                {
                    selection = preview;
                    preview.ShowSource();

                    PlaySound();
                }
                preview = null;
            }
        }
        /// <summary>
        /// Turns a placed piece back into a hidden preview instead of destroying it, and unlinks
        /// its generated neighbours.
        /// </summary>
        private void Delete(PrefabData mouseOver)
        {
            // In optimized mode a piece loaded into its own scene has that scene unloaded and its
            // slot freed.
            if (optimized && mouseOver.scene.IsValid() && mouseOver.scene != scene2)
            {
                SceneManager.UnloadSceneAsync(mouseOver.scene);
                occupied.Remove(mouseOver.slot);
            }

            // Reads creator's scene with no null check, so every piece passed here needs a
            // creator; Instantiate2 sets a new piece as its own creator.
            mouseOver.scene = mouseOver.creator.scene;
            mouseOver.IsPreview = true;
            mouseOver.visible = false;
            PlaySound(delete);
            // Iterates a copy so that destroying neighbours cannot disturb the list. Outside
            // optimized mode, a preview neighbour left with no generators is destroyed.
            foreach (var pd in mouseOver.nearbyGenerated.ToArray())
                if (pd && pd.IsPreview)
                {

                    pd.generatedBy.Remove(mouseOver);
                    if (!optimized)
                        if (pd.generatedBy.Count == 0)
                            pd.Destroy();
                }
            // This second pass also unlinks non-preview neighbours, which the first loop skipped.
            foreach (var pd in mouseOver.nearbyGenerated)
                pd.generatedBy.Remove(mouseOver);
            mouseOver.nearbyGenerated.Clear();
            // Both counters are bumped so code that compares versions can see that blocking has
            // changed.
            blockinVersion++;
            mouseOver.BlockingValue++;
        }
        void PlaySound(AudioClip ac)
        {
            GetComponent<AudioSource>().PlayOneShot(ac);
        }
        void PlaySound()
        {
            // Plays a random clip from sounds on the object's AudioSource.
            GetComponent<AudioSource>().PlayOneShot(this.sounds.Random());
        }
        void SetTool(Tool newTool)
        {
            // prefered is cleared only on a real tool change.
            if (newTool != tool) prefered = null;
            tool = newTool;
        }
        /// <summary>
        /// Cycles the held piece through the variants of its prefab group on Tab or a middle press,
        /// and only when the group has more than one variant.
        /// </summary>
        void SwapTool()
        {
            var p = tool == Tool.Free ? previewF : preview;
            if ((Input.GetKeyDown(KeyCode.Tab) || Input.GetKeyDown(KeyCode.Mouse2)) && p && p.prefabGroup.variants.Count > 1)
            {
                // The variant index is page modulo the variant count, counted up from 0 for a
                // negative page too. For example, page 5 with 3 variants picks index 2, and page -1
                // picks index 2. Because page is advanced below, repeated presses cycle through the
                // variants.
                var count = p.prefabGroup.variants.Count;
                var newPrefab = p.prefabGroup.variants[(page % count + count) % count];
                // In Free tool the variant becomes prefered, and the next Update swaps the ghost
                // for it as a catalogue click would.
                if (tool == Tool.Free)
                {
                    prefered = newPrefab;
                    this.page++;
                    return;
                }

                // The new instance takes over the old preview's links, hit data, order, counters
                // and scene, so candidate bookkeeping carries on as if it were the same piece.
                foreach (var item in p.generatedBy) item.nearbyGenerated.Remove(p);
                p.Destroy();
                var localP = p;
                preview =prefered = Instantiate(newPrefab, p.pos, p.rot);
                p = preview;
                p.generatedBy = localP.generatedBy;
                p.hit = localP.hit;
                p.hitCount = localP.hitCount;
                p.sameMaterial = localP.sameMaterial;
                p.source.pointsMatch = localP.source.pointsMatch;
                p.order = localP.order;
                p.cnt = localP.cnt;
                p.scene = localP.scene;
                p.IsPreview = true;
                foreach (var item in localP.generatedBy) item.nearbyGenerated.Add(p);
             
                // Outside optimized mode the swapped preview is registered in its slot.
                if (!optimized)
                    occupied.Add(preview.slot, preview);

                this.page++;
                // Clearing the candidates keeps stale references to the destroyed piece out of the
                // rest of the frame.
                previewList.Clear();
            }
        }
        /// <summary>
        /// Places a piece at a slot made of prefab group, position and rotation. If the slot is
        /// already occupied, the existing piece is revealed and made solid; otherwise a new
        /// instance is created, made its own creator, registered and left flagged as a preview.
        /// </summary>
        public PrefabData Instantiate2(PrefabData original, Vector3 pos, Quaternion rot)
        {
            Slot slot = new Slot(original.prefabGroup, pos, rot);

            if (occupied.TryGetValue(slot, out PrefabData pd))
            {

                pd.visible = true;
                pd.IsPreview = false;
                return pd;
            }
            else
            {
                PrefabData prefabData = Instantiate(original, pos, rot);
                prefabData.creator = prefabData;
                occupied.Add(slot, prefabData);

                blockinVersion++;
                prefabData.visible = true;
                prefabData.isPreview = true;
                return prefabData;
            }
        }
        /// <summary>
        /// Camera yaw snapped to the nearest quarter turn, plus a quarter turn per page, plus a
        /// half turn. For example, yaw 130 with page 1 gives 90 + 90 + 180 = 360.
        /// </summary>
        Vector3 viewRotation => new Vector3(0, Mathf.RoundToInt(cameraTr.eulerAngles.y / 90) * 90 + page * 90 +180);
        private void FreeToolAssign(PrefabData pd)
        {
            // Instantiate puts new root objects in the active scene, so the ghost is created with
            // previewScene active and then the main scene is restored.
            SceneManager.SetActiveScene(previewScene);
            previewF = Instantiate(pd); SceneManager.SetActiveScene(mainScene);

            // A placed piece keeps its current depth in view; a catalogue prefab is held at its
            // collider size plus 2.
            previewDistance = !pd.isPrefab ? Mathf.Abs(camera.WorldToViewportPoint(pd.pos).z) : pd.col.size.magnitude + 2;
            previewF.visible = true;
            // Stored relative to viewRotation, so Update's previewRotation plus viewRotation
            // reproduces the piece's own rotation at the current view.
            previewRotation = pd.eulerAngles - viewRotation;
            // Keeps each coordinate's fractional part, so 3.5 on x gives 0.5 and a piece off the
            // grid stays off it by the same amount.
            if (!pd.isPrefab) previewOffset = new Vector3(pd.pos.x % 1, pd.pos.y % 1, pd.pos.z % 1);
        }

        public static bool IsMouseOver()
        {
            // Only true during Repaint, when layout rects are final; on other events the last rect
            // is not reliable.
            return Event.current.type == EventType.Repaint && UnityEngine.GUILayoutUtility.GetLastRect().Contains(Event.current.mousePosition);
        }
        public void LockCursor()
        {
            Screen.lockCursor = true;
        }
        void OnGUI()
        {
            GUI.skin = skin;
            // The whole panel is disabled while the cursor is locked, so aiming cannot click
            // buttons.
            GUI.enabled = !Screen.lockCursor;
            using (new GUILayout.HorizontalScope())
            {
                using (new GUILayout.VerticalScope(GUILayout.Width(300)))
                    OnGUI2();
                using (new GUILayout.VerticalScope())
                {
                    GUILayout.Label(" page:" + page + " dist:" + distance + " Tool:" + tool + " lockSelection:" + lockSelection + " check:" + enableBlockingColliders + " show OnGrid " + limit + " prv:" + previewList.Count);
                    if (!Screen.lockCursor)
                        foreach (var item in PrefabCache.searches)
                        {

                            // Preset searches are labelled by their first word, and the empty
                            // preset is labelled none. Choosing one locks the cursor except in
                            // Free, where the panel stays usable.
                            if (GlowButton(new GUIContent(item == "" ? "none" : item.Split(' ')[0]), search == item, true, default, GUILayout.ExpandWidth(false), skin.button))
                            {
                                search = item;
                                Screen.lockCursor = (tool != Tool.Free);
                            }

                        }
                }
            }

        }
        void OnGUI2()
        {
            using (new GUILayout.VerticalScope(skin.box))
            {
                using (new GUILayout.HorizontalScope())
                {
                    GUILayout.Label("Tool");
                    GUILayout.FlexibleSpace();
                    if (Application.platform != RuntimePlatform.WebGLPlayer)
                    {
                        if (GUILayout.Button("Load"))
                        {
                            // Each chosen file is read whole and passed to Load, so choosing
                            // several files leaves only the last one loaded.
                            OpenFile.OpenFilePanelAsync("Load Map", mapsDir, new ExtensionFilter[] { new ExtensionFilter("brutal strike", "map", "bst") }, false, (string[] op) => { foreach (var f in op) { Load(File.ReadAllBytes(f)); } });

                        }
                        if (GUILayout.Button("Save"))
                        {
                            Directory.CreateDirectory(mapsDir);
                            // The suggested name combines the user name, scene name, month and
                            // day, and hour and minute. The saved file then gets its extension
                            // changed to .map.
                            var file = Environment.UserName + " " + gameObject.scene.name + " " + (DateTime.Now.Month) + "" + DateTime.Now.Day + " " + DateTime.Now.Hour + "-" + DateTime.Now.Minute + ".bst";
                            var p = new OpenFileDialog("BrutalStrike(*.map) |*.map;");
                            p.initialDir = mapsDir;
                            p.file = file;
                            if (p.Save())
                            {
                                var v = Path.ChangeExtension(p.file, ".map");
                                var bytes = Save();
                                File.WriteAllBytes(v, bytes);
                                // Uploading runs only in built players, not in the editor.
                                if (!Application.isEditor)
                                    StartCoroutine(Upload(v, bytes));
                            }
                        }
                    }

                }
            }
            if (GUI.enabled)
                using (new GUILayout.HorizontalScope())
                {
                    GUILayout.Label("Search:", GUILayout.ExpandWidth(false));
                    search = GUILayout.TextField(search);
                    // Adds the current text as a preset unless it is empty; duplicates are not
                    // checked.
                    if (GUILayout.Button("+", GUILayout.Width(20)) && !string.IsNullOrEmpty(search)) PrefabCache.searches.Add(search);
                    if (GUILayout.Button("clear"))
                    {
                        // Clear resets tool, preference, search and page and locks the cursor. The
                        // selection lock is kept in optimized mode.
                        Screen.lockCursor = true;

                        if (!optimized) lockSelection = false;
                        SetTool(Tool.Create);
                        prefered = null;
                        search = "";
                        page = 0;
                    }
                }
            else GUILayout.Label(search);
            if (GUILayout.Button("lock cursor")) Screen.lockCursor = true;
            // Draws a 2 by 2 pixel crosshair at the screen centre, where rays are aimed while the
            // cursor is locked.
            GUI.DrawTexture(new Rect(Screen.width / 2, Screen.height / 2, 2, 2), TempTexture.white);

            scroll = GUILayout.BeginScrollView(scroll, false, false, GUIStyle.none, skin.verticalScrollbar);
            int i = 0;
            GUILayout.BeginHorizontal();
            var candidates = previewList.GroupBy(a => a.prefabGroup);
            // The catalogue is limited to the first 30 prefab groups of the current version whose
            // variants include the prefab and that match the search.
            var catalogue = PrefabCache.prefabs.Where(pad => pad.Search(search) && pad.prefabGroup.version == version && pad.prefabGroup.variants.Contains(pad)).GroupBy(a => a.prefabGroup).Take(30);
            if (tool == Tool.Free) candidates = candidates.Concat(catalogue);
            // The current candidates are shown when the search is empty or the tool is Create, and
            // the catalogue otherwise. Free appends the catalogue to the candidates.
            foreach (var group in ((search.Length == 0 || tool == Tool.Create) ? candidates : catalogue))
            {
                var item = group.First();
                var content = new GUIContent(item.name + " x" + group.Count(), item.icon);

                // The button glows for the entry with prefered's id. Its count is the group size,
                // for example three candidates of one group show x3.
                if (GlowButton(content, prefered?.id == item.id, true, default, GUILayout.Height(64), GetStyle("item", skin.button)))
                {
                    prefered = item;
                    if (tool == Tool.Free)
                    {
                        GameManager.Destroy(previewF);
                        FreeToolAssign(item);
                        Screen.lockCursor = true;
                    }
                    else
                    {
                        tool = Tool.Create;
                        Screen.lockCursor = true;
                    }

                }
                // Records the hovered entry for the next Update, which previews it in Create or
                // turns it into the ghost in Free.
                if (IsMouseOver()) mouseOverGUI = item;
                // Closes the row after every fourth button.
                if (i++ % 4 == 3)
                {
                    GUILayout.EndHorizontal();
                    GUILayout.BeginHorizontal();
                }
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            GUILayout.EndScrollView();

        }

        Vector3 holdOffset, holdRotation;
        public RuntimeAnimatorController flicker;
        private static string mapsDir => Path.GetFullPath("maps/");

        IEnumerator Upload(string opFile, byte[] bytes)
        {
            WWWForm formData = new WWWForm();
            formData.AddField("MethodName", "UploadFile");
            // The remote name is the local file name plus a random number from 0 to 99998, quoted,
            // under bstMaps.
            formData.AddField("GetFileName", "\"" + "bstMaps" + "/" + Path.GetFileNameWithoutExtension(opFile) + UnityEngine.Random.Range(0, 99999) + ".bst" + "\"");
            formData.AddBinaryData("bytes", bytes, "file");
            using (UnityEngine.Networking.UnityWebRequest req = UnityWebRequest.Post("http://maps.example/cs/asp/", formData))
                yield return req.SendWebRequest();
        }



        /// <summary>
        /// Layout: a Version packet with int 2, then an Unknown packet holding format int 1, a
        /// count, and id, position and rotation for each visible piece but the preview and the
        /// Free tool ghost.
        /// </summary>
        public byte[] Save()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);

            bw.WritePacket(PacketType.Version);
            bw.Write(2);// version

            using (bw.WritePacketUsing(PacketType.Unknown))
            {
                bw.Write(1);//format

                // Only visible pieces are written, so hidden previews left by Delete are not
                // saved.
                PrefabData[] preFabs = FindObjectsOfType<PrefabData>().Where(a => a.visible && a != preview && a != previewF).ToArray();
                bw.Write(preFabs.Length);
                foreach (var item in preFabs)
                {
                    bw.Write(item.id);
                    bw.Write(item.pos);
                    bw.Write(item.rot);
                }
            }

            return ms.ToArray();
        }

        /// <summary>
        /// Replaces the level: every piece is destroyed, the preference and selection state is
        /// reset, and occupied is cleared before reading.
        /// </summary>
        public void Load(byte[] bytes)
        {
            foreach (var item in FindObjectsOfType<PrefabData>())
            {
                item.Destroy();
            }
            prefered = null;
            selection = null;
            lockSelection = false;
            occupied.Clear();
            MemoryStream ms = new MemoryStream(bytes);
            BinaryReader br = new BinaryReader(ms);
            // Data without a leading Version packet is read directly as a bare piece list.
            if (!br.NextPacketIs(PacketType.Version))
                LoadLevel(br);
            else
            {

                // Skips the version int, then each Unknown packet's format int, before reading the
                // list.
                br.ReadInt32();
                foreach (var packet in br.ReadPackets())
                {
                    if (packet.type == PacketType.Unknown)
                    {
                        br.ReadInt32();
                        LoadLevel(br);
                    }

                }
            }
        }

        /// <summary>
        /// Reads a count followed by id, position and rotation per piece.
        /// </summary>
        private void LoadLevel(BinaryReader br)
        {
            int count = br.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                int id = br.ReadInt32();
                var pos = br.ReadVector3();
                var rot = br.ReadQuaternion();
                PrefabData pd;
                // Unknown ids are logged and skipped. Known ones go through Instantiate2, so two
                // entries in the same slot share one piece.
                if (PrefabCache.prefabsDict.TryGetValue(id, out pd))
                    Instantiate2(pd, pos, rot);
                else
                    Debug.LogError("not found " + id);

            }
            // Clears candidates that may point at pieces destroyed by Load.
            previewList.Clear();
        }

        /// <summary>
        /// Pieces reordered by the search setter while limit is on.
        /// </summary>
        public List<PrefabData> placed = new List<PrefabData>();

    }
}
