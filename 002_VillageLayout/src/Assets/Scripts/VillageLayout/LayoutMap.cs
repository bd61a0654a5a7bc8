/*
 * Serializes a whole layout as a protobuf-net contract: string-keyed building positions, an index,
 * an update time and a wall array.
 */
using System.Collections.Generic;

using ProtoBuf;

namespace VillageLayout
{
    [ProtoContract]
    public class LayoutMap
    {
        /// <summary>
        /// Initialized inline so the map is empty rather than null when field 1 is absent.
        /// </summary>
        [ProtoMember(1)]
        public Dictionary<string, BuildingPosition> layoutMap = new Dictionary<string, BuildingPosition>();

        [ProtoMember(2)]
        public int index;

        [ProtoMember(3)]
        public long updatedAt;

        [ProtoMember(4)]
        public int[] walls;
    }
}
