/*
 * Rebuilds the attached mesh as a strip of quads, four vertices each, with every quad split into
 * two triangles, given UVs running from 0 to 1 and painted one colour. Awake caches the MeshFilter
 * mesh, so ChangeVertices only works after Awake.
 */
using UnityEngine;

public class BorderTile : MonoBehaviour
{
	Mesh		mesh;
	Vector3[]	verticeList;
	int[]		triangleList;
	Vector2[]	uvList;
	Color[]		colors;
	Vector2[] coordinates = new Vector2[4]{
		new Vector2(0, 1),
		new Vector2(0, 0),
		new Vector2(1, 0),
		new Vector2(1, 1)
	};
	
	public void Awake()
	{
		mesh = GetComponent<MeshFilter>().mesh;
	}
	
	/// <summary>
	/// vertices must hold numSegments*4 points, each group of four ordered as in coordinates: UV
	/// (0,1), (0,0), (1,0), (1,1). Segment 1 uses vertices 4 to 7, forming triangles (4,7,5) and
	/// (7,6,5).
	/// </summary>
	public void ChangeVertices(int numSegments, Vector3[] vertices, Color color)
	{
		mesh.Clear();
		verticeList 	=	vertices;
		
		triangleList	=	new int[numSegments * 6];
		uvList			=	new Vector2[numSegments * 4];
		colors			=	new Color[numSegments * 4];
		
		for (int i=0; i<numSegments; i++) 
		{			
			triangleList[i * 6] 		= i * 4;
			triangleList[i * 6 + 1] 	= i * 4 + 3;
			triangleList[i * 6 + 2] 	= i * 4 + 1;
			triangleList[i * 6 + 3] 	= i * 4 + 3;
			triangleList[i * 6 + 4] 	= i * 4 + 2;
			triangleList[i * 6 + 5] 	= i * 4 + 1;
			
			for(int j = 0; j < 4; j++){
				uvList[i * 4 + j] = coordinates[j];
			}
			
			for(int j = 0; j < 4; j++){
				colors[i * 4 + j] = color;
			}
		}
		
		mesh.Clear();
		// Vertices are assigned before triangles so that every index points inside the new vertex
		// array.
		mesh.vertices 	= verticeList;
		mesh.uv 		= uvList;
		mesh.triangles 	= triangleList;
		mesh.colors 	= colors;
		
		mesh.Optimize();
		mesh.RecalculateNormals();
	}
}
