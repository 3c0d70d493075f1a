/*
 * Draws a ring sector between innerRadius and outerRadius, from startAngle to endAngle, as a UI
 * graphic. It is built as a strip of paired inner and outer vertices. The angle, colour and centre
 * setters mark the vertices dirty only on change. Both angles start at -99999, so nothing is drawn
 * until endAngle exceeds startAngle.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class UISegment : Graphic
{
	public float startAngle
	{
		get
		{
			return _startAngle;
		}
		set
		{
			if (value != _startAngle)
			{
				_startAngle = value;
				SetVerticesDirty();
			}
		}
	}

	public float endAngle
	{
		get
		{
			return _endAngle;
		}
		set
		{
			if (value != _endAngle)
			{
				_endAngle = value;
				SetVerticesDirty();
			}
		}
	}

	public float inset;
	public float innerRadius;
	public float outerRadius;

	[Range(0.01f, 0.2f)]
	public float anglePerStep = 0.1f;

	private float _startAngle = -99999f;
	private float _endAngle = -99999f;
	private Color _color = Color.white;
	public Vector2 _center;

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

	public Vector2 center
	{
		get
		{
			return _center;
		}
		set
		{
			if (value != _center)
			{
				_center = value;
				SetVerticesDirty();
			}
		}
	}

	protected override void OnPopulateMesh(VertexHelper vh)
	{
		vh.Clear();

		if (_endAngle <= _startAngle)
		{
			return;
		}

		var vert = UIVertex.simpleVert;
		vert.color = _color;

		Vector2 pos = rectTransform.rect.center + new Vector2(_center.x * rectTransform.rect.width, _center.y * rectTransform.rect.height);

		float scale = Mathf.Min(rectTransform.rect.width, rectTransform.rect.height);

		int steps = (int)((_endAngle - _startAngle) / anglePerStep) + 2;

		float anglePerInset = inset;

		// Trims each end by the same arc length on both edges. The inner edge loses inset radians
		// and the outer edge loses inset*innerRadius/outerRadius. With inner 0.5, outer 1 and
		// inset 0.1, that is 0.1 and 0.05 radians, both 0.05 units of arc.
		float anglePerInsetInner = innerRadius * anglePerInset / outerRadius;

		// The Min and Max calls keep each trimmed end inside the original start-to-end range.
		float angleStartInner = Mathf.Min(_startAngle + anglePerInset, _endAngle);
		float angleEndInner = Mathf.Max(_endAngle - anglePerInset, _startAngle);

		float angleStartOuter = Mathf.Min(_startAngle + anglePerInsetInner, _endAngle);
		float angleEndOuter = Mathf.Max(_endAngle - anglePerInsetInner, _startAngle);

		for (int i = 0; i < steps; i++)
		{
			float fraction = (float)i / (steps - 1);

			float angle1 = Mathf.Lerp(angleStartInner, angleEndInner, fraction);
			float angle2 = Mathf.Lerp(angleStartOuter, angleEndOuter, fraction);

			vert.position.Set(pos.x, pos.y, 0);

			vert.position.x += Mathf.Cos(angle1) * innerRadius * scale;
			vert.position.y += Mathf.Sin(angle1) * innerRadius * scale;

			vh.AddVert(vert);

			vert.position.Set(pos.x, pos.y, 0);

			vert.position.x += Mathf.Cos(angle2) * outerRadius * scale;
			vert.position.y += Mathf.Sin(angle2) * outerRadius * scale;

			vh.AddVert(vert);
		}

		// At step i, vertex 2i is on the inner edge and 2i+1 on the outer edge, so each pair of
		// triangles fills the quad between step i and step i+1.
		for (int i = 0; i < steps - 1; i++)
		{
			int base_i = i * 2;
			vh.AddTriangle(base_i, base_i + 2, base_i + 1);
			vh.AddTriangle(base_i + 1, base_i + 3, base_i + 2);
		}
	}
}
