/*
 * Routes a cross-platform effect to its platform-specific implementation by id.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace LanneVia.Effects
{
  public class SafeAreaPaddingEffect : RoutingEffect
  {
    /// <summary>
    /// The id must match a platform effect's registered group-qualified name, or nothing is
    /// applied.
    /// </summary>
    public SafeAreaPaddingEffect() : base("LanneVia.SafeAreaPaddingEffect")
    {
    }
  }
}
