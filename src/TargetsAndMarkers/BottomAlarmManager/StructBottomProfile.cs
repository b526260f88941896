using System;
using System.Runtime.InteropServices;

namespace Lornevia.TargetsAndMarkers.BottomAlarmManager
{
    /// <summary>
    /// One point of a bottom profile, relative to the vessel.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct StructBottomProfilePoint
    {
        public double RelDistanceX;
        public double RelDistanceY;
        public double RelDistanceZ;
    }

    /// <summary>
    /// A bottom profile of one fan in one ping. Packed and fixed-size like StructBottomDepth:
    /// FanID holds MaxFanIdLength characters padded with '\0', ProfilePoints holds MaxPoints points
    /// of which the first ValidPoints are valid.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Ansi)]
    public struct StructBottomProfile
    {
        public const int MaxFanIdLength = 16;
        public const int MaxPoints = 64;

        public UInt32 PingNumber;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxFanIdLength)]
        public char[] FanID;
        public Int32 ValidPoints;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxPoints)]
        public StructBottomProfilePoint[] ProfilePoints;
    }
}
