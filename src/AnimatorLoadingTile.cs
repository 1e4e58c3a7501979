/*
 * Spins the object about its local Y axis at one turn per second while enabled; each enable picks
 * the tile texture from DefineConstants.IsRalrelia and restarts the spin from zero.
 */
using Game;
using UnityEngine;

public class AnimatorLoadingTile : MonoBehaviour
{
	[SerializeField]
	private Material _materialTile;

	[SerializeField] private Texture _calvirelTexture;
	[SerializeField] private Texture _ralreliaTexture;

	private const float ROTATION_SPEED = 360f;
	private float _rotation = 0;

	private void Reset()
	{
		if (DefineConstants.IsRalrelia)
		{
			_materialTile.mainTexture = _ralreliaTexture;
		}
		else
		{
			_materialTile.mainTexture = _calvirelTexture;
		}

		_rotation = 0;
		transform.localEulerAngles = Vector3.zero;
	}

	void OnEnable ()
	{
		Reset();
	}

	// Update is called once per frame
	void Update ()
	{
		_rotation += ROTATION_SPEED*Time.deltaTime;
		// Keeps the angle below 720, so it never grows without bound; 720 and 0 give the same
		// pose.
		_rotation = _rotation%(2*360f);
		transform.localEulerAngles = new Vector3(0f, _rotation, 0f);
	}
}
