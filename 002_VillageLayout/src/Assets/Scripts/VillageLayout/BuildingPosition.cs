/*
 * Holds one building's placement as a protobuf-net contract; field numbers 1 to 6 fix each field's
 * tag on the wire. The empty constructor lets the deserializer create an instance before it fills
 * the fields.
 */
using ProtoBuf;

namespace VillageLayout
{
    [ProtoContract]
    public class BuildingPosition
    {
        [ProtoMember(1)]
        public int type;

        [ProtoMember(2)]
        public string uId;

        [ProtoMember(3)]
        public int level;

        [ProtoMember(4)]
        public int xPos;

        [ProtoMember(5)]
        public int yPos;

        [ProtoMember(6)]
        public int numbTiles;

        public BuildingPosition()
        {
        }

        public BuildingPosition(int type, string uId, int level, int xPos, int yPos, int numbTile)
        {
            this.type = type;
            this.uId = uId;
            this.level = level;
            this.xPos = xPos;
            this.yPos = yPos;
            this.numbTiles = numbTile;
        }
    }
}
