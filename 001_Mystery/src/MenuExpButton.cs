/*
 * Menu button that opens an experience. Hovering enlarges and whitens it and fades its description
 * in, leaving fades the description out, and pressing raises Triggered with sceneID. The
 * description starts fully transparent, and only its faceColor is animated, through one tracked
 * tween.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class MenuExpButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler
{
	public event Action<SceneID> Triggered;

	public SceneID sceneID;
	public float scaleFactor;

	Image image;
	Color startColor, descriptionStartColor;
	Vector3 menuOrigin;

	public TextMeshProUGUI description;

	bool pointerCycle;

	private Tween colorTween;

	// Use this for initialization
	void Awake () {
		image = GetComponent<Image>();
		// Read before faceColor is cleared, so the hover fade has a visible colour to aim for.
		descriptionStartColor = description.color;

		description.faceColor = new Color(0,0,0,0);
		menuOrigin = description.transform.localPosition;

		// Effectively triggers a DOTween refresh which fixes the draw order.
		description.transform.DOBlendableLocalMoveBy(Vector3.up * 10f, 0.01f); 

		startColor = image.color;
	}

	public void OnPointerEnter(PointerEventData eventData) {
		transform.localScale = Vector3.one * scaleFactor;
		image.color = Color.white;

		MenuAudio.Hover();

		// Earlier tweens are stopped first so that no older fade keeps writing faceColor against
		// the new one. The DOTween.To tween is only reachable through colorTween.
		description.DOKill();
		colorTween?.Kill();
		colorTween = DOTween.To(() => description.faceColor, x => description.faceColor = x, descriptionStartColor, 0.25f);
	}
	

	public void OnPointerExit(PointerEventData eventData) {
		transform.localScale = Vector3.one;
		image.color = startColor;
		description.DOKill();

		// Fades to the start colour with alpha 0, taking 1.25 s against 0.25 s for the fade-in.
		Color transp = descriptionStartColor;
		transp.a = 0;

		colorTween?.Kill();
		colorTween = DOTween.To(() => description.faceColor, x => description.faceColor = x, transp, 1.25f);
	}

	public void OnPointerDown(PointerEventData eventData) {
		if(Triggered != null)
			Triggered(sceneID);

		MenuAudio.Click();
	}
}
