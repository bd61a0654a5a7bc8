using System.Collections.Generic;
using System.IO;
using VillageLayout;
using Xunit;

public class VillageLayoutTests
{
    [Fact]
    public void LayoutRoundTripsThroughTheGeneratedSerializer()
    {
        // The zeros in walls and in b2's xPos check that default values come back as 0 and are not
        // dropped.
        var map = new LayoutMap { index = 2, updatedAt = 1733800000000L, walls = new[] { 4, 0, 7 } };
        map.layoutMap["b1"] = new BuildingPosition(3, "b1", 5, 12, 30, 9);
        map.layoutMap["b2"] = new BuildingPosition(1001, "b2", 1, 0, 44, 1);

        var model = new VillageLayoutSerializer();
        var stream = new MemoryStream();
        model.Serialize(stream, map);
        // The stream is rewound; read from its end, it would give nothing.
        stream.Position = 0;
        var back = (LayoutMap)model.Deserialize(stream, null, typeof(LayoutMap));

        Assert.Equal(2, back.index);
        Assert.Equal(1733800000000L, back.updatedAt);
        Assert.Equal(new[] { 4, 0, 7 }, back.walls);
        Assert.Equal(2, back.layoutMap.Count);
        var b1 = back.layoutMap["b1"];
        // The tuple compares all six fields of b1 in one assertion.
        Assert.Equal((3, "b1", 5, 12, 30, 9), (b1.type, b1.uId, b1.level, b1.xPos, b1.yPos, b1.numbTiles));
        Assert.Equal(0, back.layoutMap["b2"].xPos);
    }
}
