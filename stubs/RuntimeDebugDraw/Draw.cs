// Stand-in for the runtime debug-draw library: texts go to the frame's text screen; lines and rays
// draw nothing.
using UnityEngine;

namespace RuntimeDebugDraw {
    public static class Draw {
        public static void DrawLine(Vector3 a, Vector3 b) { }
        public static void DrawLine(Vector3 a, Vector3 b, Color color) { }
        public static void DrawRay(Vector3 position, Vector3 direction, Color color) { }
        public static void DrawText(Vector3 pos, string text) => GUI.WriteLine(text);
        public static void DrawText(Vector3 pos, string text, Color color, int size = 12) => GUI.WriteLine(text);
    }
}
