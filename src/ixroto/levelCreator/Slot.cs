/*
 * Identifies a placement by group, position and rotation so that it can serve as a dictionary or
 * hash-set key.
 */
using System;
using UnityEngine;
namespace ixroto.levelCreator {
/// <summary>Location identifier. Used in spawn history hashset.
/// <br />Location precision is 1cm.
/// </summary>
public struct Slot : System.IEquatable<Slot> {
	public PrefabDataGroup pd;
	public Vector3Int m_pos, m_rot;
	public Slot(PrefabDataGroup group, Vector3 pos, Quaternion rot) {
		pd = group;
		// Scaling by 100 before rounding gives 1cm cells, so (1.234,0,0) becomes (123,0,0).
		m_pos = Vector3Int.RoundToInt(pos * 100);
		// Rotation is compared as Euler angles rounded to whole degrees.
		m_rot = Vector3Int.RoundToInt(rot.eulerAngles);
	}
	public bool Equals(Slot other) => object.Equals(pd, other.pd) && m_pos.Equals(other.m_pos) && m_rot.Equals(other.m_rot);
	public override bool Equals(object obj) => obj is Slot i && Equals(i);
	public override int GetHashCode() {
		// A null group hashes as 0.
		int x = pd != null ? pd.GetHashCode() : 0;
		x = (x*397) ^ m_pos.GetHashCode();
		x = (x*397) ^ m_rot.GetHashCode();
		return x;
	}
}
}
