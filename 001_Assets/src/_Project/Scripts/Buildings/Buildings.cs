/*
 * Builds one textured quad for a sprite into a shared MeshData. Buildingdata hands off to the
 * overridable Data, which adds four corner vertices and the quad's triangles, then appends
 * matching UVs from FaceUVs. Vertices and UVs are both listed bottom-left, bottom-right,
 * top-right, top-left, so an override of one must keep the other in the same corner order.
 */
using UnityEngine;
using System.Collections.Generic;

public class Building
{
    
    
    public Sprite building;
    float scaleRatio;
    private Vector2 spriteCoordinate = new Vector2(0f, 0f);
    private Vector2 coordinate = new Vector2(0f, 0f);
    Vector2 textureSize;
    private float scale = 2;
    
    const float tileSize = 0.30f;

    public enum Direction { north, east, south, west, up, down };
    public struct Tile { public int x, y; }

    public Building(Sprite sprite)
    {
        this.building= sprite;
    }

    public virtual MeshData Buildingdata(float x, float y, float z, MeshData meshData)
    {
        meshData = Data(x, y, z, meshData);
        return meshData;
    }
    
    protected virtual MeshData Data(float x, float y, float z, MeshData meshData)
    {
        // With scale at 2 the divisor is 4, so each half-extent is a quarter of the sprite's pixel
        // size and the quad spans half of it. For a 64x32 rect at x=8, y=4 the center is (2, 1)
        // and the corners run from (-14, -7) to (18, 9), pushed 10 units out in z.
        scaleRatio = scale*2;
        meshData.AddVertex(new Vector3(x / 4 - building.textureRect.width / scaleRatio, y / 4 - building.textureRect.height / scaleRatio, z + 10));
        meshData.AddVertex(new Vector3(x / 4 + building.textureRect.width / scaleRatio, y / 4 - building.textureRect.height / scaleRatio, z + 10));
        meshData.AddVertex(new Vector3(x / 4 + building.textureRect.width / scaleRatio, y / 4 + building.textureRect.height / scaleRatio, z + 10));
        meshData.AddVertex(new Vector3(x / 4 - building.textureRect.width / scaleRatio, y / 4 + building.textureRect.height / scaleRatio, z + 10));
        meshData.AddQuadTriangles();
        meshData.uv.AddRange(FaceUVs());
        return meshData;
    }

    public virtual Vector2[] FaceUVs()
    {
        Vector2[] UVs = new Vector2[4];
        textureSize = new Vector2(building.texture.width, building.texture.height);
        // UVs are the sprite's rect divided by the full texture size, so an atlas sprite samples
        // only its own region. A 64x32 rect at (128, 0) in a 256x256 texture gives origin (0.5, 0)
        // and size (0.25, 0.125).
        coordinate = new Vector2(building.textureRect.x / textureSize.x, building.textureRect.y / textureSize.y);
        spriteCoordinate = new Vector2(building.textureRect.width / textureSize.x, building.textureRect.height / textureSize.y);
        UVs[0] = new Vector2(coordinate.x, coordinate.y);
        UVs[1] = new Vector2(coordinate.x + spriteCoordinate.x, coordinate.y);
        UVs[2] = new Vector2(coordinate.x + spriteCoordinate.x, coordinate.y + spriteCoordinate.y);
        UVs[3] = new Vector2(coordinate.x, coordinate.y + spriteCoordinate.y);
        return UVs;
    }
    
}
