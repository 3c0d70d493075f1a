/*
 * Mirrors the hotspot's pointed value as this mesh's shader alpha and size each frame, holding
 * alpha at minAlphaValue while CarControllerButtonUI reports effects locked.
 */
using UnityEngine;

public class CarEffectIndicator : MonoBehaviour {
	public CarEffectHotspot hotspot;
	[Range(0.0f, 1.0f)]
	public float highlight;
	Material mat;

	float targetScale = 1;
	float currentScale = 1;

	public float minAlphaValue = 0.2f;

	Vector3 defaultScale;

	// Use this for initialization
	void Start () {
		mat = gameObject.GetComponent<MeshRenderer>().material;
		defaultScale = transform.localScale;
	}
	
	// Update is called once per frame
	void Update () {
		highlight = hotspot.pointed;
		if (!CarControllerButtonUI.Instance.effectLocked) {
			
			mat.SetFloat("_Alpha", Mathf.Max(minAlphaValue, highlight));
		} else {
			mat.SetFloat("_Alpha", minAlphaValue);
		}

		// Moves currentScale a quarter of the gap each frame toward 1 + 0.2 × highlight, so full
		// highlight aims at 1.2 times defaultScale.
		targetScale = 1 + highlight * 0.2f;

		float delta = targetScale - currentScale;
		if(Mathf.Abs(delta) < 0.01) {
			currentScale = targetScale;
		}
		currentScale += delta * 0.25f;

		transform.localScale = defaultScale * currentScale;
	}
}
