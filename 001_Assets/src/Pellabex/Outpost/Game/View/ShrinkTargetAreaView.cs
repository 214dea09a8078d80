/*
 * Builds and shows a ring-shaped mesh around the transform. The profile points are swept 360
 * degrees about the Y axis at the given radius, split into arcs of roughly arcLength, and written
 * into one reused Mesh. UpdateTargetArea moves the object, sets the radius and rebuilds the mesh,
 * calling Reset first if nothing is set up yet. Show starts a fade-in that Update drives by
 * writing alpha to the shared material, and Hide drops alpha back to zero. Because it runs in edit
 * mode, Update and Reset can also fire in the editor.
 */
using System.Collections.Generic;
using Pellabex.Outpost.Graphics;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
	[ExecuteInEditMode]
	public class ShrinkTargetAreaView : MonoBehaviour
	{
		// Target Area
		[Header("Target Area")]

		[SerializeField]
		[Range(1, 100)]
		private float radius;

		[SerializeField]
		private Vector3 position = new Vector3();

		[SerializeField]
		[Range(0.01f, 3f)]
		private float arcLength;

		[SerializeField]
		private float uvScale = 0.1f;

		[SerializeField]
		private Vector3[] targetAreaMeshProfile = new Vector3[]
		{
			new Vector3(0f, 0f, 0f),
			new Vector3(0f, 2f, 0f),
		};

		private Mesh targetAreaMesh;
		private List<Vector3> targetAreaVertices;
		private List<Vector2> targetAreaUvs;
		private List<int> targetAreaTriangles;

		private bool initialised = false;
		private MeshFilter meshFilter;
		private MeshRenderer meshRenderer;

		[SerializeField]
		private float alphaSpeed = 1;
		private float targetAlpha;
		private float currentAlpha;

		private void Update()
		{
			// Eases alpha toward the target each frame and stops writing once it reaches 0.99.
			// Because this is sharedMaterial, every renderer using that material fades together.
			if (initialised && currentAlpha < 0.99f)
			{
				currentAlpha = Mathf.Lerp(currentAlpha, targetAlpha, alphaSpeed * Time.deltaTime);
				meshRenderer.sharedMaterial.SetFloat(ShaderProperties.Alpha, currentAlpha);
			}
		}

		public void Reset()
		{
			initialised = true;

			meshFilter = GetComponent<MeshFilter>();
			meshRenderer = GetComponent<MeshRenderer>();
			targetAreaMesh = new Mesh();

			// The lists are dropped so the next mesh build allocates them again at its own sizes.
			targetAreaVertices = null;
			targetAreaTriangles = null;
			targetAreaUvs = null;
		}

		public void UpdateTargetArea(Vector3 position, float radius)
		{
			this.radius = radius;
			transform.position = position;

			if (!initialised)
			{
				Reset();
			}

			UpdateTargetAreaMesh();
		}

		private void UpdateTargetAreaMesh()
		{
			Vector3 pivot = Vector3.zero;

			float arcLength = this.arcLength;
			// Arcs get longer on bigger rings: the length is multiplied by floor(radius / 4),
			// never less than 1. With arcLength 0.5 and radius 10 that gives 0.5 × 2 = 1.
			arcLength *= Mathf.Max(1f, Mathf.Floor(this.radius / 4));
			float radialCircumferenceArc = 2f * Mathf.PI * radius;

			// Example at radius 10 and arc length 1: a circumference of 62.83 gives 62 full arcs
			// plus a 0.83 remainder, so 63 arcs in all.
			float targetArcCount = radialCircumferenceArc / arcLength;
			int floorArcCount = Mathf.FloorToInt(targetArcCount);
			float arcCountRemainder = targetArcCount % 1;
			bool hasFraction = arcCountRemainder > 0;
			int arcCount = floorArcCount + (hasFraction ? 1 : 0);

			// Each full arc spans 1/10 radian, about 5.73 degrees. The last arc takes what is left
			// of 360, about 4.77 degrees, so the ring closes exactly.
			float arcSegmentAngle = (arcLength / this.radius) * Mathf.Rad2Deg;
			float finalArcSegmentAngle = 360 - (arcSegmentAngle * floorArcCount);

			// There is one column of profile vertices per arc boundary, with both ends of the seam
			// counted, and six indices per profile gap per arc. For a two-point profile and 63
			// arcs that is 128 vertices and 378 indices.
			int verticesCount = targetAreaMeshProfile.Length * (arcCount + 1);
			int trianglesCount = arcCount * (targetAreaMeshProfile.Length - 1) * 6;
			// The first build after Reset fills the lists with placeholders, so the indexed writes
			// below have slots to write into.
			if (targetAreaVertices == null)
			{
				targetAreaVertices = new List<Vector3>(verticesCount);
				targetAreaUvs = new List<Vector2>(verticesCount);
				for (int i = 0; i < verticesCount; ++i)
				{
					targetAreaVertices.Add(new Vector3());
					targetAreaUvs.Add(new Vector2());
				}

				targetAreaTriangles = new List<int>(trianglesCount);
				for (int i = 0; i < trianglesCount; ++i)
				{
					targetAreaTriangles.Add(0);
				}
			}

			// resize if zone changes
			if (verticesCount < targetAreaVertices.Count)
			{
				int actionCount = targetAreaVertices.Count - verticesCount;
				targetAreaVertices.RemoveRange(verticesCount, actionCount);
				targetAreaUvs.RemoveRange(verticesCount, actionCount);
			}
			else if (verticesCount > targetAreaVertices.Count)
			{
				int actionCount = verticesCount - targetAreaVertices.Count;
				for (int i = 0; i < actionCount; ++i)
				{
					targetAreaVertices.Add(new Vector3());
					targetAreaUvs.Add(new Vector2());
				}
			}

			// Trimming or padding makes each list exactly the size this build writes, so no
			// entries from a larger ring are left over.
			if (trianglesCount < targetAreaTriangles.Count)
			{
				targetAreaTriangles.RemoveRange(trianglesCount, targetAreaTriangles.Count - trianglesCount);
			}
			else if (trianglesCount > targetAreaTriangles.Count)
			{
				int actionCount = trianglesCount - targetAreaTriangles.Count;
				for (int i = 0; i < actionCount; ++i)
				{
					targetAreaTriangles.Add(0);
				}
			}

			float totalArcLength = radialCircumferenceArc;
			float arcSegmentLength = arcLength;
			float finalArcSegmentLength = arcCountRemainder * arcLength;
			// U starts at minus half the circumference and grows by one arc length per column
			// before being multiplied by uvScale.
			float arcChipDistance = -totalArcLength * 0.5f;
			// Runs arcCount + 1 times, because the last column repeats the first position at 360
			// degrees with its own U value.
			for (int arcIndex = 0; arcIndex <= arcCount; ++arcIndex)
			{
				int arcIndexVertexBase = arcIndex * targetAreaMeshProfile.Length;
				int nextArcIndexVertexBase = (arcIndex + 1) * targetAreaMeshProfile.Length;
				int trianglesBase = arcIndex * (targetAreaMeshProfile.Length - 1) * 6;

				for (int profileVertexIndex = 0; profileVertexIndex < targetAreaMeshProfile.Length; ++profileVertexIndex)
				{
					float arcAngle;
					float arcChipDist;
					if (hasFraction && arcIndex == arcCount)
					{
						// if at end of arc, but circumference is not cleanly divisible by arcLength, then last arcIndex is fraction of arcLength
						arcAngle = arcSegmentAngle * (arcIndex - 1) + finalArcSegmentAngle;
						arcChipDist = arcChipDistance + (arcSegmentLength * (arcIndex - 1)) + finalArcSegmentLength;
					}
					else
					{
						arcAngle = arcSegmentAngle * arcIndex;
						arcChipDist = arcChipDistance + (arcSegmentLength * arcIndex);
					}

					Vector3 pointOnCurve = targetAreaMeshProfile[profileVertexIndex] + new Vector3(0, 0, this.radius);
					Vector3 angles = new Vector3(0, arcAngle, 0);
					Vector3 newPoint = RotatePointAroundPivot(pointOnCurve, pivot, angles);

					// Vertices are stored column by column: the arc index times the profile
					// length, plus the profile index.
					int vertexIndex = (arcIndex * targetAreaMeshProfile.Length) + profileVertexIndex;
					targetAreaVertices[vertexIndex] = newPoint;
					targetAreaUvs[vertexIndex] = new Vector2(arcChipDist * uvScale, (float)profileVertexIndex / (targetAreaMeshProfile.Length - 1));

					// Each quad links profile points j and j+1 in this column to the same points
					// in the next column. The last column and the last profile point therefore
					// start no quad.
					if (arcIndex < arcCount && profileVertexIndex < targetAreaMeshProfile.Length - 1)
					{
						int bottomLeftIndex = arcIndexVertexBase + profileVertexIndex;
						int topLeftIndex = nextArcIndexVertexBase + profileVertexIndex;

						int t = trianglesBase + (profileVertexIndex * 6);
						targetAreaTriangles[t + 0] = bottomLeftIndex;
						targetAreaTriangles[t + 1] = bottomLeftIndex + 1;
						targetAreaTriangles[t + 2] = topLeftIndex + 1;

						targetAreaTriangles[t + 3] = bottomLeftIndex;
						targetAreaTriangles[t + 4] = topLeftIndex + 1;
						targetAreaTriangles[t + 5] = topLeftIndex;
					}
				}
			}

			// Clearing first keeps old triangle indices from pointing past a shorter vertex list
			// while the new data is set.
			targetAreaMesh.Clear();
			targetAreaMesh.SetVertices(targetAreaVertices);
			targetAreaMesh.SetTriangles(targetAreaTriangles, 0);
			targetAreaMesh.SetUVs(0, targetAreaUvs);
			meshFilter.mesh = targetAreaMesh;
		}

		private static Vector3 RotatePointAroundPivot(Vector3 point, Vector3 pivot, Vector3 angles)
		{
			return Quaternion.Euler(angles) * (point - pivot) + pivot;
		}

		/// <summary>
		/// Needs Reset to have run, since meshRenderer is only looked up there.
		/// </summary>
		public void Hide()
		{
			gameObject.SetActive(false);
			meshRenderer.sharedMaterial.SetFloat(ShaderProperties.Alpha, 0f);
			currentAlpha = 0f;
		}

		public void Show()
		{
			gameObject.SetActive(true);
			if (!initialised)
			{
				Reset();
			}

			// Starting at 0 with a target of 1 restarts the fade-in, which Update runs until alpha
			// reaches 0.99.
			meshRenderer.sharedMaterial.SetFloat(ShaderProperties.Alpha, 0f);
			currentAlpha = 0f;
			targetAlpha = 1f;
		}
	}
}
