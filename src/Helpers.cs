using UnityEngine;

/// <summary>
/// The part catalogue and small shared tools. A part's id is 5 x set + type, the type being
/// 0 wheels, 1 battery, 2 shield, 3 gun, 4 other. Sets 0-2 belong to area 1, 3-5 to area 2,
/// 6-8 to area 3, 9-11 to area 4; set 12 is the champions' full set.
/// </summary>
public static class Helpers {

	public const int NoPart = 5000;

	// set 0 figures by type: wheels, battery, shield, gun, other
	static readonly float[] baseHealth = { 200f, 150f, 150f, 200f, 150f };
	static readonly float[] baseWeight = { 20f, 12f, 10f, 14f, 10f };

	static int Set (int id) {
		return id / 5;
	}

	static int Type (int id) {
		return id % 5;
	}

	// later sets are stronger by half of set 0 for each set
	static float Grade (int id) {
		return 1f + 0.5f * Set (id);
	}

	public static float GetMaxHealth (int id) {
		return baseHealth [Type (id)] * Grade (id);
	}

	public static float GetPartWeight (int id) {
		return baseWeight [Type (id)];
	}

	public static float GetPartSpeed (int id) {
		return Type (id) == 0 ? 500f * Grade (id) : 0f;
	}

	public static float GetPartDamage (int id) {
		return Type (id) == 3 ? 15f * Grade (id) : 0f;
	}

	public static float GetPartFirerate (int id) {
		return Type (id) == 3 ? 0.5f : 0f;
	}

	public static float GetPartDistance (int id) {
		return Type (id) == 3 ? 5f + 0.25f * Set (id) : 0f;
	}

	public static float GetPartResistance (int id) {
		return Type (id) == 2 ? 15f * Grade (id) : 0f;
	}

	static int TypeIndex (Parts.PartType partType) {
		switch (partType) {
			case Parts.PartType.Wheels: return 0;
			case Parts.PartType.Battery: return 1;
			case Parts.PartType.Shield: return 2;
			case Parts.PartType.Gun: return 3;
			default: return 4;
		}
	}

	// one of the area's three sets; grade 0..1 leans toward the better ones
	static int AreaSet (int area, float grade) {
		int best = Mathf.Clamp (Mathf.FloorToInt (grade * 3f), 0, 2);
		return (area - 1) * 3 + Random.Range (0, best + 1);
	}

	/// <summary>A random part of the area's sets, as the bases' wreckage holds.</summary>
	public static int GetDroppedPart (int area) {
		return AreaSet (area, 1f) * 5 + Random.Range (0, 5);
	}

	/// <summary>A random part of that type from the area's sets.</summary>
	public static int GetFighterPartID (int areaID, Parts.PartType partType) {
		return AreaSet (areaID, 1f) * 5 + TypeIndex (partType);
	}

	/// <summary>A part found in the trash of the area, or NoPart when nothing is found.</summary>
	public static int GetTrashAward (int area) {
		if (Random.value > 0.5f) {
			return NoPart;
		}
		return AreaSet (area, 0.4f) * 5 + Random.Range (0, 5);
	}

	/// <summary>
	/// A part for a championship result: the round reached in "Fight" (4 = champion) or the place
	/// in "Construct" (1 = best). Better results win more often and better parts; the champions of
	/// area 4 win a part of the champions' set. NoPart when nothing is won.
	/// </summary>
	public static int GetChampAward (int areaID, int result, string champ) {
		float grade = champ == "Fight" ? result / 4f : (9 - result) / 8f;
		if (Random.value > grade) {
			return NoPart;
		}
		if (areaID == 4 && grade >= 1f) {
			return 60 + Random.Range (0, 5);
		}
		return AreaSet (areaID, grade) * 5 + Random.Range (0, 5);
	}

	public static void SetLayer (int layer, Transform target) {
		target.gameObject.layer = layer;
		foreach (Transform child in target) {
			SetLayer (layer, child);
		}
	}

	public static void SetSortingLayer (string layerName, Transform target) {
		foreach (Renderer r in target.GetComponentsInChildren<Renderer> (true)) {
			r.sortingLayerName = layerName;
		}
	}

	public static string FormatSeconds (float seconds) {
		int s = seconds > 0f ? (int)seconds : 0;
		return (s / 3600).ToString ("00") + ":" + (s / 60 % 60).ToString ("00") + ":" + (s % 60).ToString ("00");
	}

	public static string FormatMinutes (float seconds) {
		int s = seconds > 0f ? (int)seconds : 0;
		return (s / 60).ToString ("00") + ":" + (s % 60).ToString ("00");
	}

	/// <summary>32 upper-case hex characters.</summary>
	public static string GenerateUniqueID () {
		return System.Guid.NewGuid ().ToString ("N").ToUpper ();
	}

	/// <summary>Whether a box of the bounds' size at the position overlaps a collider; touching edges don't count.</summary>
	public static bool CheckOverlap (Bounds bounds, Vector2 position) {
		Vector2 size = new Vector2 (bounds.size.x - 0.01f, bounds.size.y - 0.01f);
		return Physics2D.OverlapBox (position, size, 0f) != null;
	}

	/// <summary>A point inside the collider, away from its edges.</summary>
	public static Vector2 InsideCollider (PolygonCollider2D collider) {
		Bounds b = collider.bounds;
		for (int i = 0; i < 20; i++) {
			Vector2 p = new Vector2 (b.center.x + Random.Range (-0.25f, 0.25f) * b.size.x, b.center.y + Random.Range (-0.25f, 0.25f) * b.size.y);
			if (collider.OverlapPoint (p)) {
				return p;
			}
		}
		return b.center;
	}
}
