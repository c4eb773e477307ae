/*
 * Declares sequential-layout structs and an enum that carry smart-search criteria as plain fields,
 * so they keep their declared field order when marshaled. Each criteria struct holds the camera
 * project as a string and its points as a pointer with a count, together with settings for its
 * rule kind.
 */
using System;
using System.Runtime.InteropServices;

namespace EnhancerLibrary.DllLoader
{
    /// <summary>
    /// No member is 0, so default(ObjectDirect) is not any of the named values.
    /// </summary>
    enum ObjectDirect
    {
        eIn = 1,
        eOut = 2,
        eAny = 3
    }

    [StructLayout(LayoutKind.Sequential)]
    struct LibvcaPoint2I
    {
        public int x;
        public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct SpeedOption
    {
        public int bEnable;
        public int iSpeedLevel;
        public int iNumberOfPeopleRunning;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct IntrusionCriteria
    {
        public string strCameraProject;
        public int bIsOutToIn;
        /// <summary>
        /// Both delays are ushort, limited to 0 through 65,535.
        /// </summary>
        public ushort uiEnterDelay;
        public ushort uiLeaveDelay;
        /// <summary>
        /// Paired with iPointsCount, this points to that many LibvcaPoint2I values, each made of
        /// two 32-bit ints, or 8 bytes.
        /// </summary>
        public IntPtr ptPoints;
        public int iPointsCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct LineCrossingCriteria
    {
        public string strCameraProject;
        public ObjectDirect eDirection;
        public IntPtr ptPoints;
        public int iPointsCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct LoiteringCriteria
    {
        public string strCameraProject;
        public ushort uiStayTime;
        public IntPtr ptPoints;
        public int iPointsCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct MotionCriteria
    {
        public string strCameraProject;
        public int MinActivityDuration;
        public int ActivityMergeInterval;
        public int Sensitivity;
        public int EnableHumanDetection;
        public int EnableVehicleDetection;
        public IntPtr ptPoints;
        public int iPointsCount;
    }

    [StructLayout(LayoutKind.Sequential)]
    struct SearchResultData
    {
    }
}
