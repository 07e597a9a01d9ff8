/*
 * Lists the kinds of automatic procedure: none, or making ferment liquid.
 */
namespace Ferment4Core.Auto
{
    public enum AutoKind
    {
        None,
        MakeFerment
    }
}
