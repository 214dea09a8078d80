/*
 * Draws a straight aiming strip of fixed width from a weapon forward, until the first hit or the
 * full range. SetParams sets range and offset. Reset then builds the four-vertex quad and must run
 * before Update. Each frame, Update casts rays from both long edges, stretches the far vertices to
 * the hit distance and issues a one-frame DrawMesh. Enable and Disable switch the component and
 * its object together.
 */
using Pellabex.Outpost.Graphics;
using Pellabex.Senso.Physics;
using System.Collections.Generic;
using UnityEngine;

namespace Pellabex.Outpost.Game.View
{
	public class StraightReticleView : MonoBehaviour, IReticleView
	{
		private float range;
		private float width;

		[SerializeField]
		private Material arcMaterial;

		private Mesh mesh;
		private List<Vector3> vertices;

		private float halfWidth;
		private Vector3 offset;

		private bool initialised = false;

		public void SetParams(float range, float[] height)
		{
			this.range = range;
			this.width = 0.2f;
			// Height needs at least three entries, which are read as the x, y and z of the offset.
			this.offset = new Vector3(height[0], height[1], height[2]);
		}

		private void Update()
		{
			var forward = transform.forward;
			// Each edge point is the offset moved by halfWidth along Z and then turned -90 degrees
			// about Y, so the half-width ends up across the forward direction.
			var p1LocalPosition = Quaternion.Euler(0, -90, 0) * (new Vector3(offset.x, offset.y, offset.z) + new Vector3(0, 0, halfWidth));
			var p2LocalPosition = Quaternion.Euler(0, -90, 0) * (new Vector3(offset.x, offset.y, offset.z) - new Vector3(0, 0, halfWidth));

			var p1 = transform.TransformPoint(p1LocalPosition);
			var p2 = transform.TransformPoint(p2LocalPosition);

			Ray ray1 = new Ray(p1, forward);
			Ray ray2 = new Ray(p2, forward);
			CollisionPoint cp;
			// The first edge that hits decides the length; the second edge is only tried when the
			// first misses.
			if (ReticleUtils.Raycast(ray1, out cp, this.range))
			{
				// Distance runs from the edge point to the hit tile, taken at the offset's height.
				var position = new Vector3(cp.TileX, offset.y, cp.TileZ);
				var distance = Vector3.Distance(position, p1);

				vertices[0] = new Vector3(0, 0, 0) + p1LocalPosition;
				vertices[1] = new Vector3(0, 0, distance) + p1LocalPosition;

				vertices[2] = new Vector3(0, 0, 0) + p2LocalPosition;
				vertices[3] = new Vector3(0, 0, distance) + p2LocalPosition;

				// Changes the material asset itself, so every user of arcMaterial sees this scale.
				arcMaterial.mainTextureScale = GetTextureScale(distance);
			}
			else if (ReticleUtils.Raycast(ray2, out cp, this.range))
			{
				var position = new Vector3(cp.TileX, offset.y, cp.TileZ);
				var distance = Vector3.Distance(position, p2);

				vertices[0] = new Vector3(0, 0, 0) + p1LocalPosition;
				vertices[1] = new Vector3(0, 0, distance) + p1LocalPosition;

				vertices[2] = new Vector3(0, 0, 0) + p2LocalPosition;
				vertices[3] = new Vector3(0, 0, distance) + p2LocalPosition;

				arcMaterial.mainTextureScale = GetTextureScale(distance);
			}
			else
			{
				vertices[0] = new Vector3(0, 0, 0) + p1LocalPosition;
				vertices[1] = new Vector3(0, 0, range) + p1LocalPosition;

				vertices[2] = new Vector3(0, 0, 0) + p2LocalPosition;
				vertices[3] = new Vector3(0, 0, range) + p2LocalPosition;

				arcMaterial.mainTextureScale = GetTextureScale(range);
			}

			mesh.MarkDynamic();
			mesh.SetVertices(vertices);

			// Graphics.DrawMesh draws for one frame only, so it is called every Update. Only the
			// yaw of the transform is applied.
			UnityEngine.Graphics.DrawMesh(mesh, transform.position, Quaternion.Euler(0, transform.eulerAngles.y, 0), arcMaterial, 0);
		}

		private Vector2 GetTextureScale(float d)
		{
			// Repeats the texture along the length once per twice the width. With width 0.2, a
			// distance of 4 gives (1, 10).
			return new Vector2(1f, d * (1 / width) * 0.5f);
		}

		public void Disable()
		{
			if (!this.enabled)
			{
				return;
			}

			this.enabled = false;
			gameObject.SetActive(false);
		}

		public void Enable()
		{
			if (this.enabled)
			{
				return;
			}

			this.enabled = true;
			gameObject.SetActive(true);
		}

		public void Reset()
		{
			mesh = new Mesh();
			vertices = new List<Vector3>(4);
			var uvs = new Vector2[4];
			var triangles = new int[6];

			// Stored as a negative value, so for width 0.2 the long edges sit at x = 0.1 and x =
			// -0.1. SetParams must run first, or width is still 0.
			halfWidth = -width / 2f;

			vertices.Add(new Vector3(-halfWidth, 0, 0) + offset);
			vertices.Add(new Vector3(-halfWidth, 0, range) + offset);

			vertices.Add(new Vector3(halfWidth, 0, 0) + offset);
			vertices.Add(new Vector3(halfWidth, 0, range) + offset);

			// The two triangles cover the quad, with vertices 0 and 1 on one long edge and 2 and 3
			// on the other.
			triangles[0] = 2;
			triangles[1] = 1;
			triangles[2] = 0;

			triangles[3] = 2;
			triangles[4] = 3;
			triangles[5] = 1;

			uvs[0] = new Vector2(0f, 0f);
			uvs[1] = new Vector2(0f, 1f);
			uvs[2] = new Vector2(1f, 0f);
			uvs[3] = new Vector2(1f, 1f);

			mesh.MarkDynamic();
			mesh.SetVertices(vertices);
			mesh.triangles = triangles;
			mesh.uv = uvs;

			arcMaterial.mainTextureScale = GetTextureScale(range);

			if (!initialised)
			{
				UnityEngine.Graphics.DrawMesh(mesh, new Vector3(1000f, 0f, 0f), transform.rotation, arcMaterial, 0);
				initialised = true;
			}
		}
	}
}
