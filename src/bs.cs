using System.Collections.Generic;
using ixroto.levelCreator;
using UnityEngine;

/// <summary>
/// Base of the project's behaviours: shared state, input helpers and transform shortcuts.
/// </summary>
public class bs : MonoBehaviour {
    public static LevelCreator levelCreator => SharedState._LevelCreator;
    public static bool optimized => levelCreator.optimized;
    /// <summary>
    /// The one map of taken slots.
    /// </summary>
    public static Dictionary<Slot, PrefabData> occupied = new Dictionary<Slot, PrefabData>();
    public static EditorControls editorControls;
    public static bool alt;
    public static Camera camera => SharedState.cam;
    public static Transform cameraTr => SharedState.camTr;

    public static Vector2 mouseMove => new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
    public static float mouseScrollWheel => Input.GetAxis("Mouse ScrollWheel");
    public static Vector3 GetMove() {
        return new Vector3(Key(KeyCode.D) - Key(KeyCode.A), 0, Key(KeyCode.W) - Key(KeyCode.S));
    }
    static int Key(KeyCode k) => Input.GetKey(k) ? 1 : 0;

    public static Vector3 ZeroY(Vector3 v) {
        return new Vector3(v.x, 0, v.z);
    }
    /// <summary>
    /// Union of the renderers' bounds; an empty array gives an empty Bounds.
    /// </summary>
    public static Bounds GetBounds(MeshRenderer[] renderers) {
        if (renderers.Length == 0) return new Bounds();
        var b = renderers[0].bounds;
        foreach (var r in renderers) b.Encapsulate(r.bounds);
        return b;
    }
    public static void SetDirty(Object o) {
        UnityEditor.EditorUtility.SetDirty(o);
    }

    public Transform tr => transform;
    public Vector3 pos { get => transform.position; set => transform.position = value; }
    public Quaternion rot { get => transform.rotation; set => transform.rotation = value; }
    public Vector3 eulerAngles => transform.eulerAngles;
    public bool isPrefab => !gameObject.scene.IsValid();

    public virtual void Awake() {
    }
    public virtual void OnValidate() {
    }

    /// <summary>
    /// A layout button tinted while glow (glowColor, or a highlight when default) and disabled while
    /// not enabled.
    /// </summary>
    public bool GlowButton(GUIContent content, bool glow, bool enabled, Color glowColor, GUILayoutOption option, GUIStyle style) {
        var color = GUI.backgroundColor;
        var wasEnabled = GUI.enabled;
        if (glow) GUI.backgroundColor = glowColor == default ? Color.yellow : glowColor;
        GUI.enabled = wasEnabled && enabled;
        var pressed = GUILayout.Button(content, style, option);
        GUI.backgroundColor = color;
        GUI.enabled = wasEnabled;
        return pressed;
    }
    public GUIStyle GetStyle(string name, GUIStyle fallback) {
        return GUI.skin.FindStyle(name) ?? fallback;
    }
}
