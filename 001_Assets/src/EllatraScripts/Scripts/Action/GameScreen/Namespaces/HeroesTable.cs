// Namespace HeroesTable: named in a using by the screens; it holds nothing the game calls.
namespace HeroesTable
{
}
