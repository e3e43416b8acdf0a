/*
 * Each frame scales the plank to dimensions and repeats its texture to match, giving one tile per
 * unit.
 */
using UnityEngine;

public partial class PlankManager : MonoBehaviour 
{
	public Vector2 dimensions = new Vector2 (1f, 1f);
	public GameObject plank;

	void Update()
	{
		Material mat = plank.GetComponent<MeshRenderer> ().material;

		if (mat != null) 
		{
			mat.mainTextureScale = dimensions;
			// Only x is kept: dimensions (4, 2) give offset (-2, 0).
			mat.mainTextureOffset = (-dimensions/2) * Vector2.right;
		}

		plank.transform.localScale = new Vector3 (dimensions.x, 0.01f, dimensions.y);
	}
}
