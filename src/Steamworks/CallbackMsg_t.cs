/*
 * Sequential struct packed to 8 bytes for native interop; its field order and types fix the memory
 * layout.
 */
using System;
using System.Runtime.InteropServices;

namespace Steamworks {
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
  public struct CallbackMsg_t {
    public int m_hSteamUser;

    public int m_iCallback;

    public IntPtr m_pubParam;

    public int m_cubParam;
  }
}
