// Stand-in for the namespace AssetKits.ParticleImage (outside library, not rebuilt): src imports it but uses none of its
// members, so the namespace is declared empty.
namespace AssetKits.ParticleImage
{
    /// <summary>
    /// A namespace only exists once it holds a type; this placeholder is that type and is never used.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}
