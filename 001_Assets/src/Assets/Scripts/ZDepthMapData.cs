/*
 * Holds one ZDepthMap.Type together with the z depth value paired with it.
 */
using UnityEngine;

public class ZDepthMapData 
{
    public ZDepthMap.Type type;
    public float zDepth;

    public ZDepthMapData(ZDepthMap.Type mType, float mZDepth)
    {
        type = mType;
        zDepth = mZDepth;
    }
}
