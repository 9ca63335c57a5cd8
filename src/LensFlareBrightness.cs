using UnityEngine;

public class LensFlareBrightness : MonoBehaviour {

	private Light _light;
	private LensFlare lensflare;

	public float multiplier = 2f;

	// Use this for initialization
	void Start ()
    {
		_light = GetComponent<Light> ();
		lensflare = GetComponent<LensFlare> ();
	}
	
	// Update is called once per frame
	void Update ()
    {
		// Copied every frame so the flare tracks light changes. Example: intensity 1.5 with
		// multiplier 2 gives brightness 3.
		lensflare.brightness = _light.intensity * multiplier;
		lensflare.color = _light.color;
	}
}
