// The vertices, triangles and texture coordinates of a mesh being built quad by quad (the thumbnail of a saved layout).
using System.Collections.Generic;
using UnityEngine;

public class MeshData
{
	public List<Vector3> vertices = new List<Vector3>();
	public List<int> triangles = new List<int>();
	public List<Vector2> uv = new List<Vector2>();

	public void AddVertex(Vector3 vertex)
	{
		vertices.Add(vertex);
	}

	// The two triangles of the quad made by the last four vertices.
	public void AddQuadTriangles()
	{
		int start = vertices.Count - 4;
		triangles.Add(start);
		triangles.Add(start + 1);
		triangles.Add(start + 2);
		triangles.Add(start);
		triangles.Add(start + 2);
		triangles.Add(start + 3);
	}
}
