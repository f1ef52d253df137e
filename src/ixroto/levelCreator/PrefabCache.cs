/*
 * Builds a static cache of prefab assets once, on first use, indexed by id and grouped by
 * directory, with a search string added for each directory.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ixroto.levelCreator
{

	public static class PrefabCache
	{
		public static List<PrefabData> prefabs;
		public static Dictionary<int, PrefabData> prefabsDict = new Dictionary<int, PrefabData>();
		public static List<string> searches = new List<string>() { "", "corner", "stairs"};
		public static IGrouping<string, PrefabData>[] dirs;
		static PrefabCache()
		{
			// Keeps only assets outside any valid scene whose group version matches, ordered so
			// prefabs with more nearby entries come first.
			prefabs = Resources.FindObjectsOfTypeAll<PrefabData>().Where(a => !a.gameObject.scene.IsValid() && bs.levelCreator.version == a.prefabGroup.version).OrderByDescending(a => a.nearby.Count).ToList();
			// With duplicate ids, the later prefab in this order wins.
			foreach (var item in prefabs) prefabsDict[item.id] = item;
			dirs = prefabs.GroupBy(a => a.dir).ToArray();
			// A dir "walls" adds "/walls/ ", and an empty dir adds nothing.
			foreach(var x in dirs) if (!string.IsNullOrEmpty(x.Key)) searches.Add("/" + x.Key + "/ ");
		}	
	}
}
