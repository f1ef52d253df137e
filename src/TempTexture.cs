/*
 * Exposes the engine's shared white texture under a short name.
 */
using UnityEngine;

public static class TempTexture {
    public static Texture2D white => Texture2D.whiteTexture;
}
