/*
 * Holds static references for the editor: camera accessors that re-read Camera.main on each
 * access, the scene's LevelCreator found once on first use, and a hidden scratch transform.
 */
using UnityEngine;

namespace ixroto.levelCreator {
    public static class SharedState
	{
		public static Camera cam => Camera.main;
		public static Transform camTr => Camera.main.transform;
		public static LevelCreator _LevelCreator;
		public static Transform tempTransform;
		static SharedState()
		{
			_LevelCreator = Object.FindObjectOfType<LevelCreator>();
			tempTransform = new GameObject("tmpTransform").transform;
			// HideAndDontSave keeps this helper object out of the hierarchy and out of saved
			// scenes.
			tempTransform.gameObject.hideFlags = HideFlags.HideAndDontSave;
		}

	}
}

internal static class ObjectType
{
	public const byte Int = 1;
	public const byte Float = 2;
	public const byte String = 3;
	public const byte Enum = 4;
	public const byte Bool = 5;
	public const byte Bytes = 6;
}

public enum PacketType
{
	Items, Version, RoomProperty, Destroyed, DefaultItems, MapStat, Unknown,
}
