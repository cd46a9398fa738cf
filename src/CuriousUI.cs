// The namespace of the game's UI helpers that EndManager imports; none of its types are used here.
namespace CuriousUI
{
}
