/*
 * Draws part of a filled circle as a UI graphic, filling symmetrically from the bottom as fraction
 * goes from 0 to 1. Setting fraction or color marks the vertices dirty only when the value
 * changes.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UICircle : Graphic
{
	public float fraction
	{
		get
		{
			return _fraction;
		}
		set
		{
			if (value != _fraction)
			{
				_fraction = value;
				SetVerticesDirty();
			}
		}
	}

	public float radius;
	[Range(0.01f, 0.2f)]
	public float anglePerStep = 0.1f;

	private float _fraction = -99999f;
	private Color _color = Color.white;

	public Color color
	{
		get
		{
			return _color;
		}
		set
		{
			if (value != _color)
			{
				_color = value;
				SetVerticesDirty();
			}
		}
	}

	public Vector2 center = new Vector2(0, 0);

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();

		if (_fraction == 0)
		{
			return;
		}

		// Both ends start at -pi/2 (straight down) and move apart by fraction*pi each, so they sit
		// at the same height. The fill is therefore cut off by a horizontal chord: 0.5 gives the
		// lower half disc and 1 the full disc.
		float angle1 = Mathf.Lerp(-Mathf.PI / 2, Mathf.PI / 2, _fraction);
		float angle2 = Mathf.Lerp(-Mathf.PI / 2, -Mathf.PI * 3 / 2, _fraction);

		var vert = UIVertex.simpleVert;
		vert.color = _color;

		Vector2 pos = rectTransform.rect.center + new Vector2(center.x * rectTransform.rect.width, center.y * rectTransform.rect.height);

		float scale = Mathf.Min(rectTransform.rect.width, rectTransform.rect.height);

		// A full turn with anglePerStep 0.1 gives 62+2 = 64 arc points.
		int steps = (int)(Mathf.Abs(angle2 - angle1) / anglePerStep) + 2;

		for (int i = 0; i < steps; i++)
		{
			float fraction = (float)i / (steps - 1);

			float angle = Mathf.Lerp(angle1, angle2, fraction);

			vert.position.Set(pos.x, pos.y, 0);

			vert.position.x += Mathf.Cos(angle) * radius * scale;
			vert.position.y += Mathf.Sin(angle) * radius * scale;

			vh.AddVert(vert);
		}

		// The fan is anchored at the first arc point rather than the centre, because every vertex
		// lies on the arc.
		for (int i = 1; i < steps - 1; i++)
		{
			vh.AddTriangle(0, i, i + 1);
		}
	}
}
