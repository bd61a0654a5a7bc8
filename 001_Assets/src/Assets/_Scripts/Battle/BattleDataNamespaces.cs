// The battle data namespaces that battle scripts import; nothing in them is called.
namespace BattleData
{
}

namespace BattleDataSerializer
{
}
