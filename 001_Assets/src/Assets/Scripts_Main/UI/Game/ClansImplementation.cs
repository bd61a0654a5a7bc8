// Namespace named only in a using of UIViewProfile.cs.
namespace ClansImplementation
{
}
