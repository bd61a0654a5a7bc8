// Namespaces the chapter runner names in its usings; nothing of them is used.
namespace TNetworkProtoV3 { }
namespace MTools { }
namespace CustomLog { }
