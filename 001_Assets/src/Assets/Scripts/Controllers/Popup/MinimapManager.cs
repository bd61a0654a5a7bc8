// Draws the thumbnail of a saved layout: puts a MeshData into the mesh of its object's MeshFilter.
using UnityEngine;

public class MinimapManager : MonoBehaviour
{
	private Mesh mesh;

	private Mesh GetMesh()
	{
		if (mesh == null)
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter == null)
			{
				filter = gameObject.AddComponent<MeshFilter>();
			}
			mesh = filter.mesh;
		}
		return mesh;
	}

	public void RenderMesh(MeshData meshData)
	{
		Mesh target = GetMesh();
		target.Clear();
		target.vertices = meshData.vertices.ToArray();
		target.uv = meshData.uv.ToArray();
		target.triangles = meshData.triangles.ToArray();
		target.RecalculateNormals();
	}

	public void ClearMesh()
	{
		GetMesh().Clear();
	}
}
