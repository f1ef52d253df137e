/*
 * Drives the scene camera: alt with left mouse orbits around a pivot pivotDist ahead, left or
 * middle mouse pans, alt with right mouse zooms, and GetMove flies the camera every frame. Fly
 * mode, active while the cursor is locked or the right button is held, rotates in place instead of
 * around the pivot.
 */
using UnityEngine;

public class EditorControls : bs
{
    public float pivotDist = 100;

    public bool flyMode {
        get {
            return Screen.lockCursor || Input.GetKey(KeyCode.Mouse1);
        }
    }

    public void FocusCamera(Vector3 pos) {
        // Places the camera pivotDist behind pos along its view direction, making pos the orbit
        // pivot.
        cameraTr.position = pos - cameraTr.forward * pivotDist;
    }

    public void Focus(Vector3 pos) {
        var vp = Camera.main.WorldToViewportPoint(pos);
        // Viewport z is depth along the camera's forward, so orbits then pivot at pos's depth.
        pivotDist = vp.z;
    }

    public void Awake() {
        editorControls = this;
    }

    void OnValidate() {
        editorControls = this;
    }

    public static bool escape {
        get => Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return);
    }

    public void FocusCamera(Vector3 pos, float dist) {
        pivotDist = dist;
        FocusCamera(pos);
    }

    // Update is called once per frame
    public void Update() {

        if (escape)
            Screen.lockCursor = false;

        // Holding LeftAlt frees the cursor for orbit and zoom; releasing it locks the cursor
        // again, restoring fly mode.
        if (Input.GetKeyDown(KeyCode.LeftAlt))
            Screen.lockCursor = false;

        if (Input.GetKeyUp(KeyCode.LeftAlt))
            Screen.lockCursor = true;

        alt = Input.GetKey(KeyCode.LeftAlt);

        bool lmb = Input.GetMouseButton(0);
        bool rmb = Input.GetMouseButton(1);
        bool mmb = Input.GetMouseButton(2);
        bool shift = Input.GetKey(KeyCode.LeftShift);


        // Pan and move speed scale with zoom: with pivotDist 100 the factor is 0.05*100*0.5=2.5.
        var speedMod = flyMode ? 0.3f : camera.orthographic ? 0.05f * camera.orthographicSize : 0.05f * pivotDist * 0.5f;

        if (camera.orthographic)
            camera.orthographicSize = Mathf.Max(0.001f, camera.orthographicSize - (rmb ? (mouseMove.x - mouseMove.y) * 0.1f : 0) * camera.orthographicSize);
        else {
            // Zoom equals mouse x minus y movement; pivotDist stays at least 1 while the camera
            // still moves by the full zoom.
            var zoom= (alt & rmb ? (mouseMove.x - mouseMove.y) * 0.1f : 0) * 10;
            pivotDist -= zoom;
            pivotDist = Mathf.Max(1f, pivotDist);
            camera.transform.localPosition += cameraTr.forward * zoom;
        }

        // Outside fly mode only yaw is kept, so keyboard movement stays horizontal.
        var horRot = flyMode ? cameraTr.rotation : Quaternion.Euler(0, cameraTr.rotation.eulerAngles.y, 0);


        // Parsed as (alt & lmb) || (focused && flyMode && !alt).
        if (alt & lmb || Application.isFocused && flyMode && !alt) {
            Vector3 center = flyMode  ? cameraTr.position : cameraTr.position + cameraTr.forward * pivotDist;
            cameraTr.RotateAround(center, cameraTr.right, -mouseMove.y * 5);
            cameraTr.RotateAround(center, Vector3.up, mouseMove.x * 5);
        } 
        else if (lmb || mmb) {
            cameraTr.position -= cameraTr.rotation * (flyMode ? new Vector3(mouseMove.x, mouseMove.y, 0) : new Vector3(mouseMove.x, mouseMove.y, 0) * speedMod);
        }

        if(!alt)
            cameraTr.position += horRot * GetMove() * Time.deltaTime * speedMod * (shift ? 150: 30);

    }
}
