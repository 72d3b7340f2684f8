/*
 * Places golf shot positions on a top-down distance chart image and draws the chart's fixed
 * guides. Awake puts the chart range in meters, derives an image-units-per-meter scale from the
 * image width, draws the axis arcs, segments and distance labels once, and then creates the
 * ellipse helper. WorldToImagePos turns a world point into image coordinates relative to the shot
 * start. Derived classes use it to place dots and fill _stopPositions, which feeds the ellipse.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class IVClubGrouping : MonoBehaviour
{
	[SerializeField] protected RectTransform _imageRectTransform;
	[SerializeField] protected IVClubGroupingDotPool _dotPool;

	[Space]
	[SerializeField] protected RectTransform[] _wDistanceText;

	[SerializeField] protected Color _highlight;
	[SerializeField] protected Color _normal;
	[SerializeField] protected Color _axisColor;

	[Space]
	[SerializeField] protected Texture _lineTexture;

	[Space]
	[SerializeField] protected float _maxWidth = 455f; // 410 + 45

	/// <summary>
	/// Distances where the three distance labels sit; DrawAxis converts them once when the unit is
	/// past meters.
	/// </summary>
	protected float _w100 = 100f;
	protected float _w200 = 200f;
	protected float _w300 = 300f;

	/// <summary>
	/// Image-space stop positions of the plotted shots, filled and cleared by derived classes and
	/// passed to the ellipse.
	/// </summary>
	protected readonly List<Vector2> _stopPositions = new List<Vector2>();

	/// <summary>
	/// Image units per meter, e.g. a 910-wide image over a 455 m range gives 2.
	/// </summary>
	protected float _meterPerUnit;
	protected bool _drawAxis;
	protected IVClubTypeEnum _currentClub;

	protected MinimumEnclosingEllipse _ellipse;

	protected virtual void Awake()
	{
		if (IVGameSettingManager.DistanceUnit != DistanceUnitOption.Meter)
		{
			_maxWidth = IVUtil.YardToMeter(_maxWidth);
		}

		// Must be set before DrawAxis, because every arc radius and axis point is scaled by it.
		_meterPerUnit = _imageRectTransform.rect.width / _maxWidth;

		DrawAxis();

		_ellipse = new MinimumEnclosingEllipse(_lineTexture, _imageRectTransform.gameObject);
	}

	protected void DrawAxis()
	{
		// Guards against redrawing, and against converting _w100/_w200/_w300 to meters a second
		// time.
		if(_drawAxis) return;
		_drawAxis = true;

		float ringSpacing = 50f;
		// Segments run 0–90, 110–190, 210–290 and 310–400, leaving 20-unit gaps centered on the
		// 100, 200 and 300 labels.
		float[] wLeft = new float[] { 0f, 110f, 210f, 310f };
		float[] wRight = new float[] { 90f, 190f, 290f, 400f };

		if (IVGameSettingManager.DistanceUnit > DistanceUnitOption.Meter)
		{
			ringSpacing = IVUtil.YardToMeter(ringSpacing);
			for (int i = 0; i < 4; i++)
			{
				wLeft[i] = IVUtil.YardToMeter(wLeft[i]);
				wRight[i] = IVUtil.YardToMeter(wRight[i]);
			}

			_w100 = IVUtil.YardToMeter(_w100);
			_w200 = IVUtil.YardToMeter(_w200);
			_w300 = IVUtil.YardToMeter(_w300);
		}

		// Only odd i draw, giving arcs at 50, 150, 250 and 350 units from the origin, each
		// spanning 80 to 100 degrees.
		for (int i = 1; i <= 7; i++)
		{
			if (i % 2 != 0)
			{
				VectorLine line = new VectorLine($"AxisRound{i * 50f}", new List<Vector2>(200), 3f, LineType.Continuous, Joins.Weld);

				line.SetMask(_imageRectTransform.gameObject);
				line.texture = _lineTexture;

				// Left-middle pivot and anchors put image (0,0) at the left edge's vertical
				// center, the origin that WorldToImagePos produces.
				line.rectTransform.pivot = new Vector2(0f, 0.5f);
				line.rectTransform.anchorMax = new Vector2(0f, 0.5f);
				line.rectTransform.anchorMin = new Vector2(0f, 0.5f);
				line.rectTransform.localPosition = Vector3.zero;
				line.rectTransform.anchoredPosition = Vector3.zero;
				line.rectTransform.localRotation = Quaternion.identity;
				line.rectTransform.localScale = Vector3.one;

				line.color = _axisColor;

				float r = ringSpacing * i * _meterPerUnit;
				float from = 80f;
				float to = 100f;
				line.MakeArc(
					WorldToImagePos(Vector3.zero, Vector3.zero, Vector3.right * 400f)
					, r
					, r
					, from
					, to
				);
				line.Draw();
			}
		}

		for (int i = 0; i < 4; i++)
		{
			VectorLine line = new VectorLine($"Axis{i}", new List<Vector2>(), 3f, LineType.Continuous, Joins.Weld);

			line.SetMask(_imageRectTransform.gameObject);
			line.texture = _lineTexture;

			line.rectTransform.pivot = new Vector2(0f, 0.5f);
			line.rectTransform.localPosition = Vector3.zero;
			line.rectTransform.anchorMax = new Vector2(0f, 0.5f);
			line.rectTransform.anchorMin = new Vector2(0f, 0.5f);
			line.rectTransform.anchoredPosition = Vector3.zero;
			line.rectTransform.localRotation = Quaternion.identity;
			line.rectTransform.localScale = Vector3.one;

			line.color = _axisColor;

			line.points2.Add(WorldToImagePos(Vector3.right * wLeft[i], Vector3.zero, Vector3.right * 400f));
			line.points2.Add(WorldToImagePos(Vector3.right * wRight[i], Vector3.zero, Vector3.right * 400f));

			line.Draw();
		}

		_wDistanceText[0].anchoredPosition = WorldToImagePos(Vector3.right * _w100, Vector3.zero, Vector3.right * 400f);
		_wDistanceText[1].anchoredPosition = WorldToImagePos(Vector3.right * _w200, Vector3.zero, Vector3.right * 400f);
		_wDistanceText[2].anchoredPosition = WorldToImagePos(Vector3.right * _w300, Vector3.zero, Vector3.right * 400f);
	}

	protected void DrawEllipse()
	{
	}

	/// <summary>
	/// Subtracts the start, then rotates about the up axis by the unsigned angle (0–180) between
	/// the flattened start-to-target direction and world right. It keeps x and z and scales them;
	/// e.g. with the target along +x the angle is 0, so (100,0,5) becomes (100,5)×_meterPerUnit.
	/// </summary>
	protected virtual Vector2 WorldToImagePos(Vector3 point, Vector3 startPosition, Vector3 targetPosition)
	{
		var directionVector = targetPosition - startPosition;
		// Zeroing y makes only the horizontal heading count toward the angle.
		directionVector.y = 0;

		var angle = Vector3.Angle(directionVector, Vector3.right);

		var pos = point - startPosition;
		pos = Quaternion.AngleAxis(angle, Vector3.up) * pos;

		return new Vector2(pos.x, pos.z) * _meterPerUnit;
	}
}
