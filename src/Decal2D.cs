/*
 * Stamps a black sprite as a child named Decal onto a target SpriteRenderer. It is placed at a
 * random point inside the target's bounds with random rotation and scale, and it is clipped to the
 * target's shape.
 */
using UnityEngine;

public class Decal2D : MonoBehaviour
{
	public SpriteRenderer sr;
	public Sprite sprite;

	public void MakeDecal(SpriteRenderer target)
	{
		// A SpriteMask on the target is reused if present and gets the target's sprite only when
		// it has none. With VisibleInsideMask, the decal shows only where that mask covers.
		SpriteMask spriteMask = target.gameObject.GetComponent<SpriteMask>();
		if (!spriteMask)
			spriteMask = target.gameObject.AddComponent<SpriteMask>();
		if (!spriteMask.sprite)
			spriteMask.sprite = target.sprite;
		GameObject decal = new GameObject();
		decal.name = "Decal";
		decal.transform.parent = target.gameObject.transform;
		SpriteRenderer spriteRenderer = decal.AddComponent<SpriteRenderer>();
		spriteRenderer.sprite = sprite;
		// One order above the target on the same sorting layer, so the decal draws on top.
		spriteRenderer.sortingOrder = target.sortingOrder + 1;
		spriteRenderer.sortingLayerID = target.sortingLayerID;
		spriteRenderer.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
		spriteRenderer.color = Color.black;
		Bounds bounds = target.bounds;
		float x = Random.Range(bounds.min.x, bounds.max.x);
		float y = Random.Range(bounds.min.y, bounds.max.y);
		decal.transform.position = new Vector3(x, y, 0);
		// Integer Random.Range gives whole degrees from 0 to 359.
		decal.transform.rotation = Quaternion.Euler(0, 0, Random.Range(0, 360));
		decal.transform.localScale = Vector3.one * Random.Range(0.51f, 1.51f);
	}
}
