/*
 * Merges the quads of registered shadow and obstacle clients into one mesh on this object's
 * MeshFilter, and rebuilds it on every OnUpdate. Init must run first: it takes the mesh, keeps a
 * copy of it and empties both lists, and OnUpdate does nothing while the mesh is null. Clients
 * register through AddShadow and AddObstacle, which turn away any client without a sprite or whose
 * material is missing or differs from this receiver's material. Each OnUpdate first updates every
 * client, then GenerateShadows packs the shadows first and the obstacles after them, at four
 * vertices and six indices per client.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShadowReceiver : MonoBehaviour {
	public List<ShadowClient> shadowReceivers = new List<ShadowClient>();
	public List<ObstacleClient> ObstacleClients = new List<ObstacleClient>();
	public float depth;
	public ShadowManager.Type type;
	public Material material;
	private Mesh mesh;
	private Mesh oldMesh;
	private Vector3[] verticeList = null;
	private int[] triangleList = null;
	private Vector2[] uvList = null;
	private Color[] colors = null;
	private Vector3[] tmpVerticeList = new Vector3[4];
	private int[] tmpTriangleList = new int[6];
	private Vector2[] tmpUvList = new Vector2[4];
	private Color[] tmpColors = new Color[4];
	private ShadowClient client;
	private ObstacleClient obstacle;
	
	public void Init() {
		mesh = GetComponent<MeshFilter>().mesh;
		// The copy lets ResetMesh restore the normals, colors, bounds and tangents from the
		// starting mesh.
		oldMesh = Instantiate(mesh) as Mesh;
		shadowReceivers.Clear();
		ObstacleClients.Clear();
	}
	
	/// <summary>
	/// Returns the client's slot in the list. A client that is already registered gets its existing
	/// index and is not added twice. A rejected client logs a warning and also returns 0.
	/// </summary>
	public int AddShadow(ShadowClient client) {
		if (client.material == null || client.sprite == null || (client.material != null && client.material != material)) {
			Debug.LogWarning("material of client incorrect ", (client).gameObject);
			return 0;
		}
		int total = shadowReceivers.Count;
		for (int i = 0; i < total; i++) {
			if (shadowReceivers[i] == client) {
				return i;
			}
		}
		shadowReceivers.Add(client);
		return total;
	}
	
	public int AddObstacle(ObstacleClient client) {
		if (client.material == null || client.sprite == null || (client.material != null && client.material != material)) {
			return 0;
		}
		int total = ObstacleClients.Count;
		for (int i = 0; i < total; i++) {
			if (ObstacleClients[i] == client) {
				return i;
			}
		}
		// The tint is set only when the obstacle is first added. On LEVEL3 floors it gets a fixed
		// colour, and on other floors it gets white.
		if (Global.floorType == Floor.BG_Type.LEVEL3) {
			client.color = new Color(150f/255f, 156f/255f, 204f/255f, 1f);
		} else {
			client.color = Color.white;
		}
		
		ObstacleClients.Add(client);
		
		return total;
	}
	
	public float GetDepth() {
		return depth;
	}
	
	private void ResetMesh()
	{
		mesh.normals = oldMesh.normals;
		mesh.colors = oldMesh.colors;
		mesh.colors32 = oldMesh.colors32;
		mesh.bounds = oldMesh.bounds;
		mesh.tangents = oldMesh.tangents;
	}
	
	public void RemoveShadow(ShadowClient client) {
		if (shadowReceivers.Contains(client)) {
			shadowReceivers.Remove(client);
		}
	}
	
	public void RemoveObstacle(ObstacleClient client) {
		if (ObstacleClients.Contains(client)) {
			ObstacleClients.Remove(client);
		}
	}
	
	public void OnUpdate() {
		if (mesh == null) return;
		int total = shadowReceivers.Count;
		for (int i = 0; i < total; i++) {
			shadowReceivers[i].OnUpdate ();
		}
		total = ObstacleClients.Count;
		for (int i = 0; i < total; i++) {
			ObstacleClients[i].OnUpdate ();
		}
		GenerateShadows ();
	}
	
	public void GenerateShadows() {
		int total = shadowReceivers.Count;
		int index = 0;
		verticeList = null;
		triangleList = null;
		uvList = null;
		colors = null;
		// Buffers hold every client. For example, 2 shadows plus 1 obstacle give 12 vertices, 12
		// UVs, 12 colours and 18 triangle indices.
		verticeList = new Vector3[(total + ObstacleClients.Count) * 4];
		triangleList = new int[(total + ObstacleClients.Count) * 6];
		uvList = new Vector2[(total + ObstacleClients.Count) * 4];
		colors = new Color[verticeList.Length];
		
		for (int i = 0; i < total; i++) {
			client = shadowReceivers[i];
			// Only the first four entries of each client array are read, so every client must
			// supply at least four.
			tmpVerticeList = client.verticeList;
			for (int j = 0; j < 4; j++) {
				verticeList[i * 4 + j] = tmpVerticeList[j];
			}
			tmpUvList = client.uvList;
			for (int j = 0; j < 4; j++) {
				uvList[i * 4 + j] = tmpUvList[j];
			}
			// The quad's corners 0 to 3 become the triangles (0,1,3) and (1,2,3), so shadow i uses
			// vertices 4i to 4i+3.
			triangleList[i * 6] = i * 4; 
			triangleList[i * 6 + 1] = i * 4 + 1;
			triangleList[i * 6 + 2] = i * 4 + 3;
			triangleList[i * 6 + 3] = i * 4 + 1;
			triangleList[i * 6 + 4] = i * 4 + 2;
			triangleList[i * 6 + 5] = i * 4 + 3;
			tmpColors = client.colors;
			for (int j = 0; j < 4; j++) {
				colors[i * 4 + j] = tmpColors[j];
			}
		}
		
		total = shadowReceivers.Count + ObstacleClients.Count;
		// Obstacles follow the shadows, so obstacle k goes in slot shadowCount + k. With 2
		// shadows, the first obstacle uses vertices 8 to 11.
		index = shadowReceivers.Count;
		for (int i = index; i < total; i++) {
			obstacle = ObstacleClients[i - index];
			tmpVerticeList = obstacle.verticeList;
			for (int j = 0; j < 4; j++) {
				verticeList[i * 4 + j] = tmpVerticeList[j];
			}
			tmpUvList = obstacle.uvList;
			for (int j = 0; j < 4; j++) {
				uvList[i * 4 + j] = tmpUvList[j];
			}
			triangleList[i * 6] = i * 4; 
			triangleList[i * 6 + 1] = i * 4 + 1;
			triangleList[i * 6 + 2] = i * 4 + 3;
			triangleList[i * 6 + 3] = i * 4 + 1;
			triangleList[i * 6 + 4] = i * 4 + 2;
			triangleList[i * 6 + 5] = i * 4 + 3;
			tmpColors = obstacle.colors;
			for (int j = 0; j < 4; j++) {
				colors[i * 4 + j] = tmpColors[j];
			}
		}
		
		// Clearing first drops the old triangles, so they can't point past a shorter new vertex
		// array when it is assigned.
		mesh.Clear();
		mesh.vertices = verticeList;
		mesh.uv = uvList;
		mesh.triangles = triangleList;
		mesh.colors = colors;
		mesh.Optimize();
		mesh.RecalculateNormals();
	}
}
