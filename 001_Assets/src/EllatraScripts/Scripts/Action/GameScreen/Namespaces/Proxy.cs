// Namespace Proxy: named in a using by the screens; it holds nothing the game calls.
namespace Proxy
{
}
