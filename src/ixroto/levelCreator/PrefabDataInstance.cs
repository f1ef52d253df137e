/*
 * Describes one snap point in a source prefab's local space, and Generate turns it into a placed
 * copy. Generate converts pos and rot to world space through the source's transform. Unless
 * optimized mode is on, it checks the occupied map for that Slot and reuses and credits any object
 * already there. It returns true only when it instantiates a new object.
 */
using System;
using UnityEngine;
namespace ixroto.levelCreator {
	/// <summary>Snap point data. Everything described in object's local space</summary>
	[Serializable]
	public class PrefabDataInstance {
		public string name;
		public int pointsMatch;
		public PrefabData PrefabData;
		public PrefabData PrefabSource;
		public Vector3 pos;
		public Vector3 sourcePos;
		public string at;
		public string bt;
		public Quaternion rot;
		public int cnt;
		/// <summary>
		/// Collider centre: the prefab's centre is scaled and rotated by its transform, then by
		/// rot, and offset by pos.
		/// </summary>
		public Vector3 cpos => pos + rot * PrefabData.transform.TransformVector(PrefabData.col.center);
		public Quaternion crot => PrefabData.prefabGroup.cubic ? Quaternion.identity : rot;
		public Quaternion GetRot(PrefabData pd) => pd.transform.rotation * rot;
		public Vector3 GetPos(PrefabData pd) => pd.transform.TransformPoint(pos);
		public bool Generate(PrefabData src, out PrefabData ret) {
			// While playing, a group version that differs from the current version stops
			// generation with a null result.
			if (src.prefabGroup.version != bs.levelCreator.version && Application.isPlaying) {
				Debug.Log("version missmatch " );
				ret = null; return false;
			}
			var wrot = GetRot(src);
			var wpos = src.transform.TransformPoint(pos);
			if (!bs.optimized && bs.occupied.TryGetValue(new Slot(PrefabData.prefabGroup, wpos, GetRot(src)), out var v)) {
				// A repeat from the same creator only adds cnt. A different source adds hit count
				// and points and links both objects to each other.
				var sp = v.creator == src;
				if (!sp) {
					v.hitCount++;
                    v.pointsMatch += pointsMatch;
                    v.generatedBy.Add(src);
					src.nearbyGenerated.Add(v);
                } else v.cnt += cnt;
				ret = v;
				return false;
			} else {
				PrefabData pd = UnityEngine.Object.Instantiate(PrefabData);
                pd.sameMaterial = PrefabSource.id == src.id;
				pd.name = PrefabData.name;
                pd.source = this;
                pd.pointsMatch = pointsMatch;
                pd.pos = wpos;
				pd.rot = wrot;
				pd.creator = src;
				pd.cnt = cnt;
				pd.generatedBy.Add(src);
				// Optimized mode skips both the lookup and this registration.
				if (!bs.optimized)
					bs.occupied.Add(pd.slot, pd);
				src.nearbyGenerated.Add(pd);
				ret = pd;
				return true;
			}
		}
    }
}
