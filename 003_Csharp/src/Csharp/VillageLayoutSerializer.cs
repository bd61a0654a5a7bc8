/*
 * Converts LayoutMap and BuildingPosition objects to and from the protobuf wire format through
 * protobuf-net's TypeModel. The knownTypes array gives each supported type a key equal to its
 * index (0, 1 and 2), and GetKeyImpl, Serialize and Deserialize dispatch on that key to the typed
 * Write and Read overloads. A LayoutMap's dictionary goes out as repeated field-1 sub-messages,
 * each a key/value pair whose value nests a BuildingPosition. Writers omit zero and null members,
 * and readers create their target lazily, so an empty message still yields a fresh instance.
 */
using VillageLayout;public sealed class VillageLayoutSerializer:global::ProtoBuf.Meta.TypeModel{public VillageLayoutSerializer(){}private static readonly global::System.Type[]knownTypes=
new global::System.Type[]{typeof(LayoutMap),typeof(BuildingPosition),typeof(global::System.Collections.Generic.KeyValuePair<string,BuildingPosition>)};
private static void Write(LayoutMap value,global::ProtoBuf.ProtoWriter writer){
// The type must match exactly, so a subclass of LayoutMap is rejected rather than written as its
// base.
if(value.GetType()!=typeof(LayoutMap))global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(LayoutMap),value.GetType());
global::System.Collections.Generic.Dictionary<string,BuildingPosition>map=value.layoutMap;
if(map!=null){
// Entries follow the dictionary's enumeration order, and each one becomes a separate
// length-prefixed field-1 message that EndSubItem closes.
foreach(var entry in map){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(1,global::ProtoBuf.WireType.String,writer);
global::ProtoBuf.SubItemToken token=global::ProtoBuf.ProtoWriter.StartSubItem((object)null,writer);
Write(entry,writer);
global::ProtoBuf.ProtoWriter.EndSubItem(token,writer);}}
var index=value.index;
// A zero index writes nothing, so reading it back leaves whatever value the target already holds.
if(index!=0){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(2,global::ProtoBuf.WireType.Variant,writer);
global::ProtoBuf.ProtoWriter.WriteInt32(index,writer);}
var updatedAt=value.updatedAt;
if(updatedAt!=0){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(3,global::ProtoBuf.WireType.Variant,writer);
global::ProtoBuf.ProtoWriter.WriteInt64(updatedAt,writer);}
int[]walls=value.walls;
if(walls!=null){
// Walls go out unpacked, with one field-4 header per element and zeros included; for example,
// {3,0} produces two records.
foreach(int wall in walls){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(4,global::ProtoBuf.WireType.Variant,writer);
global::ProtoBuf.ProtoWriter.WriteInt32(wall,writer);}}
}
private static LayoutMap Read(LayoutMap value,global::ProtoBuf.ProtoReader reader){
int field;
// ReadFieldHeader returns 0 at the end of the message, which ends the loop; unknown field numbers
// are skipped.
while((field=reader.ReadFieldHeader())>0)switch(field){
default:
if(value==null){
LayoutMap created=new LayoutMap();
// NoteObject registers the new instance with the reader, and every case repeats this creation
// because any field may arrive first.
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
reader.SkipField();break;
case 1:
if(value==null){
LayoutMap created=new LayoutMap();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
var map=value.layoutMap;
// replacement keeps the original reference so the dictionary is assigned back only when a new one
// had to be created; otherwise entries merge into the existing map.
var replacement=map;
if(map==null){
map=new global::System.Collections.Generic.Dictionary<string,BuildingPosition>();
}
int number=reader.FieldNumber;
// TryReadFieldHeader keeps consuming consecutive field-1 records in this one pass.
do{
var target=map;
var empty=default(global::System.Collections.Generic.KeyValuePair<string,BuildingPosition>);
// Each entry starts from an empty pair, so a record without a key yields a null key, which
// Dictionary rejects, and a repeated key makes Add throw.
var seed=empty;
global::ProtoBuf.SubItemToken token=global::ProtoBuf.ProtoReader.StartSubItem(reader);
var entry=Read(seed,reader);
global::ProtoBuf.ProtoReader.EndSubItem(token,reader);
((global::System.Collections.Generic.ICollection<global::System.Collections.Generic.KeyValuePair<string,BuildingPosition>>)target).Add(entry);}while(reader.TryReadFieldHeader(number));
replacement=object.ReferenceEquals(replacement,map)?null:map;
if(replacement!=null){
value.layoutMap=replacement;
}
break;
case 2:
if(value==null){
LayoutMap created=new LayoutMap();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
number=reader.ReadInt32();
value.index=number;break;
case 3:
if(value==null){
LayoutMap created=new LayoutMap();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
long updatedAt=reader.ReadInt64();
value.updatedAt=updatedAt;break;
case 4:
if(value==null){
LayoutMap created=new LayoutMap();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
int[]existing=value.walls;
int[]combined;
var items=new global::System.Collections.Generic.List<int>();
// Both encodings are accepted: separate Variant records, or one length-delimited packed block of
// varints.
if(reader.WireType!=global::ProtoBuf.WireType.String){
number=reader.FieldNumber;
do{
items.Add(reader.ReadInt32());}while(reader.TryReadFieldHeader(number));
}else{var packed=global::ProtoBuf.ProtoReader.StartSubItem(reader);
while(global::ProtoBuf.ProtoReader.HasSubValue(global::ProtoBuf.WireType.Variant,reader))items.Add(reader.ReadInt32());
global::ProtoBuf.ProtoReader.EndSubItem(packed,reader);}
// New values are appended after the existing array; for example, existing {1,2} plus a read of {5}
// gives {1,2,5}, and each run allocates a new array.
int[]previous=existing;number=previous==null?0:previous.Length;combined=new int[number+items.Count];
if(number!=0)existing.CopyTo(combined,0);
items.CopyTo(combined,number);
if(combined!=null){
value.walls=combined;
}
break;}
// Reached when the message had no fields at all.
if(value==null){
LayoutMap created=new LayoutMap();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;}
return value;}
/// <summary>
/// Writes fields 1 to 6 in ascending order; zero integers and a null uId are omitted, but an empty
/// uId is still written.
/// </summary>
private static void Write(BuildingPosition value,global::ProtoBuf.ProtoWriter writer){
if(value.GetType()!=typeof(BuildingPosition))global::ProtoBuf.Meta.TypeModel.ThrowUnexpectedSubtype(typeof(BuildingPosition),value.GetType());
var type=value.type;
if(type!=0){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(1,global::ProtoBuf.WireType.Variant,writer);
global::ProtoBuf.ProtoWriter.WriteInt32(type,writer);
}
var uid=value.uId;
if(uid!=null){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(2,global::ProtoBuf.WireType.String,writer);
global::ProtoBuf.ProtoWriter.WriteString(uid,writer);}
var level=value.level;
if(level!=0){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(3,global::ProtoBuf.WireType.Variant,writer);
global::ProtoBuf.ProtoWriter.WriteInt32(level,writer);}
var xPos=value.xPos;
if(xPos!=0){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(4,global::ProtoBuf.WireType.Variant,writer);
global::ProtoBuf.ProtoWriter.WriteInt32(xPos,writer);}
var yPos=value.yPos;
if(yPos!=0){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(5,global::ProtoBuf.WireType.Variant,writer);
global::ProtoBuf.ProtoWriter.WriteInt32(yPos,writer);}
var tiles=value.numbTiles;
if(tiles!=0){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(6,global::ProtoBuf.WireType.Variant,writer);
global::ProtoBuf.ProtoWriter.WriteInt32(tiles,writer);
}
}
/// <summary>
/// For repeated scalar fields the last value read wins, and a null string leaves the existing uId
/// in place.
/// </summary>
private static BuildingPosition Read(BuildingPosition value,global::ProtoBuf.ProtoReader reader){
int field;
while((field=reader.ReadFieldHeader())>0)switch(field){
default:
if(value==null){
BuildingPosition created=new BuildingPosition();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
reader.SkipField();break;
case 1:
if(value==null){
BuildingPosition created=new BuildingPosition();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
var number=reader.ReadInt32();
value.type=number;break;
case 2:
if(value==null){
BuildingPosition created=new BuildingPosition();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
string uid=reader.ReadString();
if(uid!=null){
value.uId=uid;}
break;
case 3:
if(value==null){
BuildingPosition created=new BuildingPosition();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
number=reader.ReadInt32();
value.level=number;break;
case 4:
if(value==null){
BuildingPosition created=new BuildingPosition();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
number=reader.ReadInt32();
value.xPos=number;break;
case 5:
if(value==null){
BuildingPosition created=new BuildingPosition();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
number=reader.ReadInt32();
value.yPos=number;break;
case 6:
if(value==null){
BuildingPosition created=new BuildingPosition();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;
}
number=reader.ReadInt32();
value.numbTiles=number;break;}
if(value==null){
BuildingPosition created=new BuildingPosition();
global::ProtoBuf.ProtoReader.NoteObject(created,reader);
value=created;}
return value;}
/// <summary>
/// The key goes in field 1 and the position in nested field 2; a null key or a null value is simply
/// left out.
/// </summary>
private static void Write(global::System.Collections.Generic.KeyValuePair<string,BuildingPosition>pair,global::ProtoBuf.ProtoWriter writer){
string key=pair.Key;
if(key!=null){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(1,global::ProtoBuf.WireType.String,writer);
global::ProtoBuf.ProtoWriter.WriteString(key,writer);
}
BuildingPosition position=pair.Value;
if(position!=null){
global::ProtoBuf.ProtoWriter.WriteFieldHeader(2,global::ProtoBuf.WireType.String,writer);
global::ProtoBuf.SubItemToken token=global::ProtoBuf.ProtoWriter.StartSubItem(position,writer);
Write(position,writer);
global::ProtoBuf.ProtoWriter.EndSubItem(token,writer);}
}
/// <summary>
/// KeyValuePair is immutable, so key and position build up in locals and a new pair is made at the
/// end. A repeated field 2 merges into the position read before it.
/// </summary>
private static global::System.Collections.Generic.KeyValuePair<string,BuildingPosition>Read(global::System.Collections.Generic.KeyValuePair<string,BuildingPosition>pair,global::ProtoBuf.ProtoReader reader){
string key=pair.Key;
BuildingPosition position=pair.Value;
int field;
while((field=reader.ReadFieldHeader())>0)switch(field){
default:
reader.SkipField();break;case 1:
string readKey=reader.ReadString();
if(readKey!=null){
key=readKey;}
break;case 2:
BuildingPosition current=position;
global::ProtoBuf.SubItemToken token=global::ProtoBuf.ProtoReader.StartSubItem(reader);
var result=Read(current,reader);
global::ProtoBuf.ProtoReader.EndSubItem(token,reader);
if(result!=null){
position=result;}
break;}
pair=new global::System.Collections.Generic.KeyValuePair<string,BuildingPosition>(key,position);
return pair;}
/// <summary>
/// Keys are 0 for LayoutMap, 1 for BuildingPosition and 2 for the pair; any other type gets -1.
/// </summary>
protected override int GetKeyImpl(global::System.Type type)=>
global::System.Array.IndexOf(knownTypes,type);
/// <summary>
/// An unknown key writes nothing.
/// </summary>
protected override void Serialize(int key,object value,global::ProtoBuf.ProtoWriter writer){
switch(key){case 0:Write((LayoutMap)value,writer);break;
case 1:Write((BuildingPosition)value,writer);break;
case 2:Write((global::System.Collections.Generic.KeyValuePair<string,BuildingPosition>)value,writer);
break;}
}
/// <summary>
/// For key 2 a null value is replaced by a default pair, because unboxing null into the struct
/// would throw; keys outside 0 to 2 return null.
/// </summary>
protected override object Deserialize(int key,object value,global::ProtoBuf.ProtoReader reader)=>
key==0?Read((LayoutMap)value,reader):key==1?Read((BuildingPosition)value,reader):key==2?(object)(value!=null?
Read((global::System.Collections.Generic.KeyValuePair<string,BuildingPosition>)value,reader):
Read(default(global::System.Collections.Generic.KeyValuePair<string,BuildingPosition>),reader)):null;}
