/*
 * Draws a filled disc on a UI canvas. Start creates one UISegment child that spans a full turn
 * from radius zero. Each frame then copies radius, position and colour into it. positionX and
 * positionY become offsets in fractions of the rect's width and height, and radius is scaled by
 * the rect's smaller side.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Canvas))]
[RequireComponent(typeof(CanvasRenderer))]
public class CarUIThumb : MonoBehaviour
{
	[Range(-1, 1)]
	public float positionX;
	[Range(-1, 1)]
	public float positionY;
	[Range(0, 1)]
	public float radius;
	public float anglePerStep = 0.1f;

	public Color color = Color.black;

	private UISegment segment;

	UISegment addSegment(float innerRadius, float outerRadius, float startAngle, float endAngle)
	{
		GameObject segmentPart = new GameObject();
		segmentPart.transform.parent = gameObject.transform;

		UISegment segmentScript = segmentPart.AddComponent<UISegment>();

		// Graphic components require a RectTransform, so the new object already has one. Anchors 0
		// to 1 with zero offsets stretch it over the whole parent rect.
		RectTransform rectTransform = segmentPart.GetComponent<RectTransform>();
		rectTransform.up = new Vector3(0, 0, 1);
		rectTransform.anchorMin = new Vector2(0, 0);

		rectTransform.anchorMax = new Vector2(1, 1);
		rectTransform.offsetMin = new Vector2(0, 0);
		rectTransform.offsetMax = new Vector2(0, 0);

		segmentScript.anglePerStep = this.anglePerStep;
		segmentScript.startAngle = startAngle;
		segmentScript.endAngle = endAngle;
		segmentScript.innerRadius = innerRadius;
		segmentScript.outerRadius = outerRadius;

		return segmentScript;
	}

	void Start()
	{
		segment = addSegment(0, this.radius, 0, 2 * Mathf.PI);
	}

	// Update is called once per frame
	void Update()
	{
		segment.innerRadius = 0;
		segment.outerRadius = radius;
		segment.center = new Vector2(positionX, positionY);
		segment.color = color;
	}
}
