/*
 * Menu button: hovering scales it by scaleFactor and tints its Image with overColor, leaving
 * restores scale 1 and the colour cached in Start, and pressing passes Triggered to Dispatch.
 */
using UnityEngine;
using System;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MenuOptionBtn : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler {
	
	public event Action Triggered;

	public float scaleFactor;
	public Color overColor;
	
	private Color startColor;

	private Image image;
	
	// Use this for initialization
	void Start () {
		image = GetComponent<Image>();
		startColor = image.color;
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void OnPointerDown(PointerEventData eventData) {
		Triggered.Dispatch();
	}

	public void OnPointerEnter(PointerEventData eventData) {
		transform.localScale = Vector3.one * scaleFactor;
		image.color = overColor;
	}

	public void OnPointerExit(PointerEventData eventData) {
		transform.localScale = Vector3.one;
		image.color = startColor;
	}
}
