/*
 * Builds a colored height image of one green per hole, for each hole number from _start to _end.
 * For each hole it moves only that hole's green meshes onto the Green layer and takes the centre
 * of their collider bounds. It then casts rays straight down over a 2048 by 2048 grid spaced 0.1
 * apart around that centre and maps each hit height through a color ramp read from _fieldColor[0].
 * The result is optionally blurred by GaussianFilter and written to disk as a JPG. Buffers are
 * allocated once and reused, so holes run one after another in a single coroutine.
 */
using UnityEngine;
using System.Collections;

public class IVCreateHeightMap : MonoBehaviour
{
	/// <summary>
	/// 1-based hole numbers, inclusive; _end may be at most 18 because _centerPos holds 18 entries.
	/// </summary>
	[SerializeField] private int _start = 1;
	[SerializeField] private int _end = 18;
	
	private int _ksize = 5;
	private float _sigma = 5.0f;
	private bool _filter_on = true;

	/// <summary>
	/// Raw hit heights for the current hole, row-major by world z then x, with -9999 marking a ray
	/// that missed.
	/// </summary>
	private float[] _heightMap = new float[2048 * 2048];
	private Vector3[] _centerPos = new Vector3[18];
	[SerializeField] private Texture2D[] _fieldColor;
	private Color32[] _minimapColorLine;
	[SerializeField] private Transform _root;

	/// <summary>
	/// Ramp colors per grid cell; GaussianFilter reads this and writes _heightMapBlur.
	/// </summary>
	private Color32[] _heightMapSrc = new Color32[2048 * 2048];
	private Color32[] _heightMapBlur = new Color32[2048 * 2048];

	private Texture2D _heightMapTex;

	private void Start()
	{
		_centerPos = new Vector3[18];
	}

	public void StartCreate()
	{
		StartCoroutine(CreateHeightMap());
	}

	private IEnumerator CreateHeightMap()
	{
		int max = 2048;
		float dx = 0.1f;

		int mask = LayerMask.NameToLayer("Green");

		_heightMapTex = new Texture2D(2048, 2048, TextureFormat.RGBA32, false);

		// hole is 0-based here, so ToString("00") on hole+1 matches names such as Hole03 or
		// hole03.
		for (int hole = _start - 1; hole < _end; hole++)
		{
			foreach (var tr in _root.GetComponentsInChildren<Transform>())
			{
				if (tr.name.Contains("Hole" + (hole + 1).ToString("00")) || tr.name.Contains("hole" + (hole + 1).ToString("00")))
				{
					if (tr.name.Contains("Green"))
					{
						// Every transform outside this hole's green goes to layer 0, so the
						// Green-masked raycasts below hit only the current green.
						tr.gameObject.layer = LayerMask.NameToLayer("Green");

						// Fringe meshes are layered as green for raycasts but not used for the
						// centre; with several matching meshes the last one visited sets the
						// centre.
						if (!tr.name.Contains("GreenFringe") && tr.name.Contains("Green"))
						{
							var col = tr.GetComponent<MeshCollider>();
							col.enabled = true;
							var bounds = col.bounds;

							var max_x = bounds.max.x;
							var max_z = bounds.max.z;
							var min_x = bounds.min.x;
							var min_z = bounds.min.z;

							var centerX = (max_x + min_x) / 2;
							var centerZ = (max_z + min_z) / 2;

							// If no mesh matches, the centre keeps its earlier value, which starts
							// at the origin.
							_centerPos[hole] = new Vector3(centerX, 0, centerZ);
						}
					}
					else
						tr.gameObject.layer = 0;
				}
				else
					tr.gameObject.layer = 0;
			}
			yield return new WaitForEndOfFrame();


			// 102.4 is half of 2048 cells times 0.1, so the grid spans 204.8 units centred on the
			// green.
			var min_x2 = ((_centerPos[hole].x) - 102.4f); // center x
			var min_z2 = ((_centerPos[hole].z) - 102.4f); // center z

			float y;
			float minY = 9999f;
			float maxY = -9999f;
			float x, z;

			for (int i = 0; i < max; i++)
				for (int j = 0; j < max; j++)
					_heightMap[i * max + j] = 0f;

			RaycastHit hit;
			int idx = 0;

			// create heightmap with used for laser-minimap
			for (int iz = 0; iz < max; iz++)
			{
				z = min_z2 + iz * dx;
				for (int ix = 0; ix < max; ix++)
				{
					x = (min_x2 + ix * dx);
					idx = iz * max + ix;

					// Rays start at height 10000 with no length limit, so the first hit is the top
					// surface of the green.
					if (Physics.Raycast(new Ray(new Vector3(x, 10000, z), Vector3.down), out hit, Mathf.Infinity, LayerMask.GetMask("Green")))
					{
						y = hit.point.y;
						_heightMap[idx] = y;

						if (minY > y)
							minY = y;
						if (maxY < y)
							maxY = y;
					}
					else
					{
						// minY and maxY take only real hits, so the sentinel does not stretch the
						// height range.
						_heightMap[idx] = -9999f;
					}
				}
			}

			// get minimap color with heightMap info
			_minimapColorLine = new Color32[_fieldColor[0].width];
			for (int i = 0; i < _minimapColorLine.Length; i++)
			{
				// The ramp is row 1 of the first field texture, one color per column.
				_minimapColorLine[i] = _fieldColor[0].GetPixel(i, 1);
			}

			float len = maxY - minY;
			int length = _minimapColorLine.Length;
			// Ramp cells per unit of height: a 256-wide ramp over heights 10 to 12 gives 128, so
			// 11 maps to index 128 and 12 to 256, which is clamped to 255.
			float adder = (float)length / len;


			Color32 col_back = new Color32(0, 0, 0, 0);
			int c_idx;
			// assign heightmap-color
			for (z = 0; z < max; z++)
			{
				for (x = 0; x < max; x++)
				{
					if (_heightMap[(int)((z) * max) + (int)(x)] == -9999f)
					{
						// Missed cells become fully transparent black.
						_heightMapSrc[(max * (int)(z)) + (int)(x)] = col_back;
						continue;
					}

					c_idx = (int)((_heightMap[(int)((z) * max) + (int)(x)] - minY) * adder);
					if (c_idx < 0)
					{
						c_idx = 0;
					}
					else if (c_idx >= length)
					{
						c_idx = length - 1;
					}

					_heightMapSrc[(max * (int)(z)) + (int)(x)] = _minimapColorLine[c_idx];
				}
			}


			// create heightmap image
			if (!_filter_on)
			{
				// Rows are written upside down, so grid row 0 (the smallest z) lands on the
				// texture's top row.
				for (z = 0; z < max; z++)
					for (x = 0; x < max; x++)
						_heightMapTex.SetPixel((int)x, (int)(max - z - 1), (Color)_heightMapSrc[(int)(max * z + x)]);
			}
			else
			{
				GaussianFilter(max);
				for (z = 0; z < max; z++)
					for (x = 0; x < max; x++)
						_heightMapTex.SetPixel((int)x, (int)(max - z - 1), (Color)_heightMapBlur[(int)(max * z + x)]);
			}

			_heightMapTex.Apply();
			yield return new WaitForEndOfFrame();
			var jpg = _heightMapTex.EncodeToJPG(95);

			// The file name carries the root object's name, the two-digit hole number and the
			// green centre x and z.
			System.IO.File.WriteAllBytes(
				string.Format("D:\\temp\\{0}_h{1}_heightmap_{2}_{3}_100.jpg", _root.transform.name
				, (hole + 1).ToString("00"), _centerPos[hole].x, _centerPos[hole].z), jpg);

			yield return new WaitForEndOfFrame();
		}

		Debug.Log("정상 종료");
	}

	/// <summary>
	/// Separable Gaussian with _ksize 5 and sigma 5: weights for offsets -2..2 are about 0.923,
	/// 0.980, 1, 0.980, 0.923, summing to about 4.81. Each pixel takes five horizontal weighted
	/// sums, one per row, weights those vertically, and multiplies by the reciprocal sum squared to
	/// normalise both passes.
	/// </summary>
	private void GaussianFilter(int max)
	{
		float[] weight = new float[_ksize];

		float k = -0.5f / (_sigma * _sigma);
		float sum = 0.0f;

		for (int i = 0; i < _ksize; i++)
		{
			float x = i - (_ksize - 1) * 0.5f;
			float w = Mathf.Exp(k * x * x);
			weight[i] = w;
			sum += w;
		}

		sum = 1.0f / sum;

		int kh = _ksize / 2;

		float[] tmp_r = new float[_ksize];
		float[] tmp_g = new float[_ksize];
		float[] tmp_b = new float[_ksize];

		int n = 0;
		float r = 0;
		float g = 0;
		float b = 0;

		for (int i = 0; i < max; i++)
		{
			for (int j = 0; j < max; j++)
			{
				_heightMapBlur[max * i + j].r = 0;
				_heightMapBlur[max * i + j].g = 0;
				_heightMapBlur[max * i + j].b = 0;
				_heightMapBlur[max * i + j].a = 0;
			}
		}

		// Starts and stops _ksize (5) pixels from each edge, more than the kernel's half width of
		// 2, so reads stay in range; those border pixels keep the cleared transparent black.
		for (int i = _ksize; i < max - _ksize; i++)
		{
			for (int j = _ksize; j < max - _ksize; j++)
			{
				for (int k2 = -kh; k2 <= kh; k2++)
				{
					tmp_r[k2 + kh] = 0.0f;
					tmp_g[k2 + kh] = 0.0f;
					tmp_b[k2 + kh] = 0.0f;

					n = 0;
					for (int k1 = -kh; k1 <= kh; k1++)
					{
						tmp_r[k2 + kh] += _heightMapSrc[(i + k2) * max + j + k1].r * weight[n];
						tmp_g[k2 + kh] += _heightMapSrc[(i + k2) * max + j + k1].g * weight[n];
						tmp_b[k2 + kh] += _heightMapSrc[(i + k2) * max + j + k1].b * weight[n];
						n++;
					}
				}

				r = 0.0f;
				g = 0.0f;
				b = 0.0f;

				for (int k1 = 0; k1 < _ksize; k1++)
				{
					r += tmp_r[k1] * weight[k1];
					g += tmp_g[k1] * weight[k1];
					b += tmp_b[k1] * weight[k1];
				}

				r = r * sum * sum;
				g = g * sum * sum;
				b = b * sum * sum;


				if (r < 0.0f) r = 0.0f;
				else if (r > 255.0f) r = 255.0f;
				if (g < 0.0f) g = 0.0f;
				else if (g > 255.0f) g = 255.0f;
				if (b < 0.0f) b = 0.0f;
				else if (b > 255.0f) b = 255.0f;

				_heightMapBlur[i * max + j].r = (byte)r;
				_heightMapBlur[i * max + j].g = (byte)g;
				_heightMapBlur[i * max + j].b = (byte)b;
				// Alpha is copied from the centre pixel, not blurred, so missed cells stay
				// transparent.
				_heightMapBlur[i * max + j].a = _heightMapSrc[i * max + j].a;
			}
		}
	}
}
