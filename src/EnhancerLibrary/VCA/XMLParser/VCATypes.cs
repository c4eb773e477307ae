/*
 * Enumerations for parsed VCA content. ContentType's first four names match the "Tag" values the
 * reader and parser switch on, and every enum except EventType ends with Invalid.
 */
namespace EnhancerLibrary.VCA.XMLParser
{
    enum ContentType { Event, MetaData, Project, Rule, Invalid }

    enum EventType { BehaviorAlarmInfo, CellMotionInfo }

    enum EdgeEvent { Rising, Falling, Normal, Invalid }

    enum CellMotionStatus { Normal, Trigger, Invalid }

    enum TriggerType { Human, Motion, Invalid }

    enum MetaDataBehaviourType { Unknown, Missing, Unattended, Invalid }

    enum MetadataObjectType { Human, Face, Vehicle, Invalid }

    enum DirectionType { In, Out, Invalid }

    enum SmartTrackingType { Zone, Full, Invalid }

    enum WalkingDirection { OutToIn, InToOut, Invalid }
}
