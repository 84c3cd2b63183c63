/*
 * Two bytes laid out sequentially with 1-byte packing, so marshaling adds no padding.
 */
using System.Runtime.InteropServices;

namespace Steamworks {
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
  public struct ControllerDigitalActionData_t {
    public byte bState;

    public byte bActive;
  }
}
