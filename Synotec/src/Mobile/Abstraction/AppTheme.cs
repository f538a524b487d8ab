/*
 * Classic or Flat theme; Classic is 0 and the default.
 */
using Synotec.Common;

namespace Synotec.Mobile.Abstraction
{
    public enum AppTheme
    {
        Classic,
        Flat
    }
}
