/*
 * Holds the data shared by every variant of a prefab source: its mirror type, normals, per-side
 * areas and a list of nearby snap points. The nearbyHash property builds a Slot-keyed lookup over
 * the nearby list on first access. It then reuses that lookup until m_nearbyHash is set back to
 * null, so later edits to nearby are not reflected in it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
namespace ixroto.levelCreator {
	/// <summary>
	/// Created for every prefab source object with "PrefabData" component.<br />
	/// Shared between all "variants" of source object.
	/// </summary>
	public class PrefabDataGroup : ScriptableObject {
		public Mirror type;
		public bool upMirror;
		public Vector3 avrgNormal;
		public List<Vector3> mirrorNormal = new List<Vector3>();
		public List<PrefabData> variants = new List<PrefabData>();
		public List<PrefabDataInstance> nearby = new List<PrefabDataInstance>();
		public bool autoDetectNormals = true;
		[FormerlySerializedAs("frameUpdated")]
		public int version;
		internal bool cubic => type == Mirror.Cube;
		internal bool rect => type == Mirror.rect || type == Mirror.Cube;
		internal bool corner => type == Mirror.CornerA || type == Mirror.CornerB;
		public Dictionary<Vector3Int, float> area = new Dictionary<Vector3Int, float>();
		/// <summary>Does not change when prefab is rotated. Only transforms between sides</summary>
		/// <param name="v">vector</param>
		public float GetSideArea(Vector3 v) {
			// Rounds v and adds the areas of both opposite faces, for example (0.9,0,0) becomes
			// (1,0,0) and the result is area[(1,0,0)] + area[(-1,0,0)]. The indexer throws
			// KeyNotFoundException if either key is absent.
			var iv = Vector3Int.RoundToInt(v);
			return area[iv] + area[-iv];
		}
		public bool symmetric => type != Mirror.None;
		internal Dictionary<Slot, PrefabDataInstance> m_nearbyHash;
		internal Dictionary<Slot, PrefabDataInstance> nearbyHash {
			get {
				if (m_nearbyHash == null) {
					m_nearbyHash = new Dictionary<Slot, PrefabDataInstance>();
					foreach (var pdi in nearby) {
						var slot = new Slot(pdi.PrefabData.prefabGroup, pdi.pos, pdi.rot);
						// When two entries map to the same slot, only the first one in the list is
						// kept.
						if (!m_nearbyHash.ContainsKey(slot)) m_nearbyHash.Add(slot, pdi);
					}
				}
				return m_nearbyHash;
			}
		}
	}
}
