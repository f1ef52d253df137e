/*
 * Declares an empty component flagged to also run in edit mode.
 */
using UnityEditor;
using UnityEngine;

[ExecuteInEditMode]
public class ProjectViewDisabler : MonoBehaviour {
}
