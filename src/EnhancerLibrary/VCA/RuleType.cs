/*
 * Numeric rule-type codes. There is no code 7, and Invalid is -1; EnhancerExample sends these
 * codes as ints under "ruleType".
 */
namespace EnhancerLibrary
{
    enum RuleType
    {
        ExclusiveArea = 0,
        LineCrossingDetection = 1,
        RunningDetection = 2,
        SmartTrackingDetection = 3,
        FaceDetection = 4,
        UnattendedObjectDetection = 5,
        MissingObjectDetection = 6,
        IntrusionDetection = 8,
        LoiteringDetection = 9,
        CrowdDetection = 10,
        MotionDetection = 11,
        ParkingViolationDetection = 12,
        RestrictedZoneDetection = 13,
        Empty = 14,
        Invalid = -1
    }
}
