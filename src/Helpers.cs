using UnityEngine;

public static class Helpers {

	const string Issue = "issue 3: Helpers, the part catalogue, HoloBullet and the texts";

	public static float GetMaxHealth (int id) { throw new System.NotImplementedException (Issue); }
	public static float GetPartWeight (int id) { throw new System.NotImplementedException (Issue); }
	public static float GetPartSpeed (int id) { throw new System.NotImplementedException (Issue); }
	public static float GetPartDamage (int id) { throw new System.NotImplementedException (Issue); }
	public static float GetPartFirerate (int id) { throw new System.NotImplementedException (Issue); }
	public static float GetPartDistance (int id) { throw new System.NotImplementedException (Issue); }
	public static float GetPartResistance (int id) { throw new System.NotImplementedException (Issue); }
	public static int GetDroppedPart (int tier) { throw new System.NotImplementedException (Issue); }
	public static int GetFighterPartID (int areaID, Parts.PartType partType) { throw new System.NotImplementedException (Issue); }
	public static int GetTrashAward (int area) { throw new System.NotImplementedException (Issue); }
	public static int GetChampAward (int areaID, int result, string champ) { throw new System.NotImplementedException (Issue); }
	public static void SetLayer (int layer, Transform target) { throw new System.NotImplementedException (Issue); }
	public static void SetSortingLayer (string layerName, Transform target) { throw new System.NotImplementedException (Issue); }
	public static string FormatSeconds (float seconds) { throw new System.NotImplementedException (Issue); }
	public static string FormatMinutes (float seconds) { throw new System.NotImplementedException (Issue); }
	public static string GenerateUniqueID () { throw new System.NotImplementedException (Issue); }
	public static bool CheckOverlap (Bounds bounds, Vector2 position) { throw new System.NotImplementedException (Issue); }
	public static Vector2 InsideCollider (PolygonCollider2D collider) { throw new System.NotImplementedException (Issue); }
}
