/*
 * Eight-byte value type standing for a native string; Assign and Destroy take raw pointers and
 * hand them to native helpers in Module1, which do the work.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.VisualC;

namespace ATL
{
  [NativeCppClass]
  [StructLayout(LayoutKind.Sequential, Size = 8)]
  [MiscellaneousBits(64)]
  [DebugInfoInPDB]
  public struct MfcString
  {
    private long m_data;

    [SpecialName]
    public static unsafe void Assign(MfcString* b, MfcString* d)
    {
      Module1.AssignNativeString(b, d);
    }

    [SpecialName]
    public static unsafe void Destroy(MfcString* b)
    {
      Module1.DestroyNativeString(b);
    }
  }
}
