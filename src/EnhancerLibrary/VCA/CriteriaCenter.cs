/*
 * Collects the settings of one video analytics rule in a string-keyed map and hands them to the
 * native rule setters. The constructor copies the caller's entries and adds a point count for a
 * custom points array. It then fills any missing keys with per-rule defaults, so later reads can
 * index the map directly. SetCriteria reads the rule type back, pins the points array and builds
 * the criteria struct for that rule. It returns the wrapper's result, or false for crowd and other
 * types and for any exception on the way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using EnhancerLibrary.DllLoader;


namespace EnhancerLibrary.VCA
{
    /// <summary>
    /// Only the constructor and its fill helpers write the map, so SetCriteria can be called
    /// repeatedly with the same data.
    /// </summary>
    class CriteriaCenter
    {
        // ===============================================
        /* For Smart Motion Parameter */
        LibvcaPoint2I[] _smartMotionPoints = new LibvcaPoint2I[] { new LibvcaPoint2I() { x = 0, y = 0 }, new LibvcaPoint2I() { x = 10000, y = 0 }, new LibvcaPoint2I() { x = 10000, y = 10000 }, new LibvcaPoint2I() { x = 0, y = 10000 } };
        // ===============================================


        // ===============================================
        /* For Intrusion Detection Parameter */
        LibvcaPoint2I[] _intrusionPoints = new LibvcaPoint2I[] { new LibvcaPoint2I() { x = 0, y = 0 }, new LibvcaPoint2I() { x = 10000, y = 0 }, new LibvcaPoint2I() { x = 10000, y = 10000 }, new LibvcaPoint2I() { x = 0, y = 10000 } };
        // ===============================================

        // ===============================================
        /* For LineCrossing Detection Parameter */
        LibvcaPoint2I[] _lineCrossingPoints = new LibvcaPoint2I[] { new LibvcaPoint2I() { x = 2500, y = 0 }, new LibvcaPoint2I() { x = 2500, y = 1000 }, new LibvcaPoint2I() { x = 2500, y = 2500 }, };
        // ===============================================


        // ===============================================
        /* For Loitering Detection Parameter */
        LibvcaPoint2I[] _loiteringPoints = new LibvcaPoint2I[] { new LibvcaPoint2I() { x = 0, y = 0 }, new LibvcaPoint2I() { x = 10000, y = 0 }, new LibvcaPoint2I() { x = 10000, y = 10000 }, new LibvcaPoint2I() { x = 0, y = 10000 } };
        // ===============================================

        private Dictionary<string, object> _map = new Dictionary<string, object>();

        /// <summary>
        /// Without a "ruleType" key the map stays empty and no defaults are filled, so GetRuleType
        /// later throws KeyNotFoundException and SetCriteria returns false. Defaults never replace
        /// a value the caller supplied.
        /// </summary>
        public CriteriaCenter(Dictionary<string, object> criteria)
        {
            if(criteria.ContainsKey("ruleType"))
            {
                // Entry values are stored by reference, so a points array passed in is the same
                // array that is later pinned and sent to the native setter.
                foreach(var kv in criteria)
                {
                    var key = kv.Key;
                    var value = kv.Value;
                    if(!_map.ContainsKey(key))
                    {
                        _map.Add(key, value);
                    }
                    else
                    {
                        _map[key] = value;
                    }
                }

                // A custom points array that comes without its count is counted here.
                if (_map.TryGetValue("ptPoints", out var points) && points is Array array && !_map.ContainsKey("iPointsCount"))
                {
                    // For example, a caller array of 5 points gets iPointsCount 5; a
                    // caller-supplied count is kept even if it differs from the array length.
                    // Adding the count here also stops the fill helpers from replacing the custom
                    // points, since they need both keys absent.
                    _map.Add("iPointsCount", array.Length);
                }

                // An unboxing cast: a value that cannot be unboxed to RuleType throws
                // InvalidCastException out of the constructor, which has no catch.
                var ruleType = (RuleType)criteria["ruleType"];
                // Motion, intrusion and line-crossing rules also get speed defaults; loitering
                // gets only its own defaults.
                switch(ruleType)
                {
                    case RuleType.MotionDetection:
                        {
                            FillDefaultSpeedOption();
                            FillDefaultSmartMotionCriteria();
                            break;
                        }
                    case RuleType.IntrusionDetection:
                        {
                            FillDefaultSpeedOption();
                            FillDefaultIntrusionCriteria();
                            break;
                        }
                    case RuleType.LineCrossingDetection:
                        {
                            FillDefaultSpeedOption();
                            FillDefaultLineCrossingCriteria();
                            break;
                        }
                    case RuleType.LoiteringDetection:
                        {
                            FillDefaultLoiteringCriteria();
                            break;
                        }
                    // No defaults are filled, and SetCriteria has no crowd branch, so it returns
                    // false for this rule.
                    case RuleType.CrowdDetection:
                        {
                            break;
                        }
                }                
            }
        }

        /// <summary>
        /// Unboxes the stored rule type; throws KeyNotFoundException when the constructor got no
        /// "ruleType" key.
        /// </summary>
        public RuleType GetRuleType()
        {
            return (RuleType)_map["ruleType"];
        }

        /// <summary>
        /// Returns a SpeedOption boxed as object, which the motion branch casts back. A missing or
        /// false "bEnableSpeed" yields only bEnable = 0 and leaves the other fields at their
        /// defaults. True yields bEnable = 1 with level and count unboxed as int, so a level stored
        /// as a long throws InvalidCastException.
        /// </summary>
        private Object GetSpeedOption()
        {
            if (!_map.ContainsKey("bEnableSpeed") || ((bool)_map["bEnableSpeed"] == false))
            {
                return new SpeedOption() { bEnable = 0 };
            }
            else
            {
                return new SpeedOption()
                {
                    bEnable = Convert.ToInt32(_map["bEnableSpeed"]),
                    iSpeedLevel = (int)_map["iSpeedLevel"],
                    iNumberOfPeopleRunning = (int)_map["iNumberOfPeopleRunning"]
                };
            }
        }


        /// <summary>
        /// Builds the criteria for the stored rule type and passes it, with the camera project
        /// string, to the matching libVCA setter, returning its result. Any exception is swallowed
        /// and reported as false: a missing key, a value of the wrong type, or a delay outside
        /// 0..65535 in Convert.ToUInt16. The map is only read here.
        /// </summary>
        unsafe public bool SetCriteria(string proj, VCASmartSearchWrapper libVCA)
        {
            try
            {
                var ruleType = GetRuleType();
                switch (ruleType)
                {
                    case RuleType.IntrusionDetection:
                        {
                            // fixed pins the managed points array so its address stays valid while
                            // the native setter runs inside the block. A missing "ptPoints", for
                            // example when only a count was supplied, throws and gives false.
                            fixed (LibvcaPoint2I* ptPoints = (LibvcaPoint2I[])_map["ptPoints"])
                            {
                                // bIsOutToIn must be a boxed bool and is sent as 1 or 0. The
                                // delays go through Convert.ToUInt16, so any numeric type works:
                                // 30 becomes 30, but 70000 overflows and the method returns false.
                                return libVCA.IntrusionCheckerSetCriteria(
                                    new IntrusionCriteria()
                                    {
                                        strCameraProject = proj,
                                        bIsOutToIn = Convert.ToInt32((bool)_map["bIsOutToIn"]),
                                        uiEnterDelay = Convert.ToUInt16(_map["uiEnterDelay"]),
                                        uiLeaveDelay = Convert.ToUInt16(_map["uiLeaveDelay"]),
                                        ptPoints = (IntPtr)ptPoints,
                                        iPointsCount = (int)_map["iPointsCount"]
                                    });
                            }                            
                        }
                    case RuleType.LineCrossingDetection:
                        {
                            fixed (LibvcaPoint2I* ptPoints = (LibvcaPoint2I[])_map["ptPoints"])
                            {
                                // eDirection is unboxed straight to ObjectDirect, so it must be
                                // stored as that enum; the default is eAny.
                                return libVCA.LineCrossingCheckerSetCriteria(
                                    new LineCrossingCriteria()
                                    {
                                        strCameraProject = proj,
                                        eDirection = (ObjectDirect)_map["eDirection"],
                                        ptPoints = (IntPtr)ptPoints,
                                        iPointsCount = (int)_map["iPointsCount"]
                                    });
                            }                            
                        }                        
                    case RuleType.LoiteringDetection:
                        {
                            fixed (LibvcaPoint2I* ptPoints = (LibvcaPoint2I[])_map["ptPoints"])
                            {
                                // uiStayTime is converted like the intrusion delays, so values
                                // above 65535 make the method return false.
                                return libVCA.LoiteringCheckerSetCriteria(
                                    new LoiteringCriteria()
                                    {
                                        strCameraProject = proj,
                                        uiStayTime = Convert.ToUInt16(_map["uiStayTime"]),
                                        ptPoints = (IntPtr)ptPoints,
                                        iPointsCount = (int)_map["iPointsCount"]
                                    });
                            }                            
                        }
                        
                    case RuleType.MotionDetection:
                        {
                            fixed (LibvcaPoint2I* ptPoints = (LibvcaPoint2I[])_map["ptPoints"])
                            {
                                // The three integer settings are unboxed as int and the two
                                // detection flags as bool sent as 1 or 0. This is the only setter
                                // that also receives the speed option.
                                return libVCA.SmartMotionCheckerSetCriteria(
                                    new MotionCriteria()
                                    {
                                        strCameraProject = proj,
                                        MinActivityDuration = (int)_map["MinActivityDuration"],
                                        ActivityMergeInterval = (int)_map["ActivityMergeInterval"],
                                        Sensitivity = (int)_map["Sensitivity"],
                                        EnableHumanDetection = Convert.ToInt32((bool)_map["EnableHumanDetection"]),
                                        EnableVehicleDetection = Convert.ToInt32((bool)_map["EnableVehicleDetection"]),
                                        ptPoints = (IntPtr)ptPoints,
                                        iPointsCount = (int)_map["iPointsCount"]
                                    }, (SpeedOption)GetSpeedOption());
                            }                            
                        }
                    // CrowdDetection and any other rule type land here.
                    default:
                        {
                            return false;
                        }
                }
            }            
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Speed defaults are: disabled, level 3, one running person; each key is added only when
        /// absent.
        /// </summary>
        void FillDefaultSpeedOption()
        {
            if (!_map.ContainsKey("bEnableSpeed"))
            {
                _map.Add("bEnableSpeed", false);
            }
            if (!_map.ContainsKey("iSpeedLevel"))
            {
                _map.Add("iSpeedLevel", 3);
            }
            if (!_map.ContainsKey("iNumberOfPeopleRunning"))
            {
                _map.Add("iNumberOfPeopleRunning", 1);
            }
        }

        /// <summary>
        /// Intrusion defaults are: outside-to-inside direction, zero enter and leave delays stored
        /// as ushort, and the four-corner region (0,0), (10000,0), (10000,10000), (0,10000).
        /// </summary>
        void FillDefaultIntrusionCriteria()
        {
            if (!_map.ContainsKey("bIsOutToIn"))
            {
                _map.Add("bIsOutToIn", true);
            }
            if (!_map.ContainsKey("uiEnterDelay"))
            {
                _map.Add("uiEnterDelay", Convert.ToUInt16(0));
            }
            if (!_map.ContainsKey("uiLeaveDelay"))
            {
                _map.Add("uiLeaveDelay", Convert.ToUInt16(0));
            }
            // Points and count are filled together only when both are missing, so supplied points
            // are never replaced; a count given without points is left as is and later makes
            // SetCriteria return false.
            if (!_map.ContainsKey("ptPoints") && !_map.ContainsKey("iPointsCount"))
            {
                _map.Add("ptPoints", _intrusionPoints);
                _map.Add("iPointsCount", _intrusionPoints.Length);
            }
        }

        /// <summary>
        /// Line-crossing defaults are: any direction, and the three points (2500,0), (2500,1000),
        /// (2500,2500), all on x = 2500, with count 3.
        /// </summary>
        void FillDefaultLineCrossingCriteria()
        {
            if (!_map.ContainsKey("eDirection"))
            {
                _map.Add("eDirection", ObjectDirect.eAny);
            }
            if (!_map.ContainsKey("ptPoints") && !_map.ContainsKey("iPointsCount"))
            {
                _map.Add("ptPoints", _lineCrossingPoints);
                _map.Add("iPointsCount", _lineCrossingPoints.Length);
            }
        }

        /// <summary>
        /// Loitering defaults are: stay time 5 stored as ushort, and the same four-corner region as
        /// intrusion.
        /// </summary>
        void FillDefaultLoiteringCriteria()
        {
            if (!_map.ContainsKey("uiStayTime"))
            {
                _map.Add("uiStayTime", Convert.ToUInt16(5));
            }
            if (!_map.ContainsKey("ptPoints") && !_map.ContainsKey("iPointsCount"))
            {
                _map.Add("ptPoints", _loiteringPoints);
                _map.Add("iPointsCount", _loiteringPoints.Length);
            }
        }

        /// <summary>
        /// Motion defaults are: MinActivityDuration 500, ActivityMergeInterval 1500, Sensitivity 2,
        /// human and vehicle detection off, and the four-corner region from (0,0) to (10000,10000).
        /// </summary>
        void FillDefaultSmartMotionCriteria()
        {
            if (!_map.ContainsKey("MinActivityDuration"))
            {
                _map.Add("MinActivityDuration", 500);
            }
            if (!_map.ContainsKey("ActivityMergeInterval"))
            {
                _map.Add("ActivityMergeInterval", 1500);
            }
            if (!_map.ContainsKey("Sensitivity"))
            {
                _map.Add("Sensitivity", 2);
            }
            if (!_map.ContainsKey("EnableHumanDetection"))
            {
                _map.Add("EnableHumanDetection", false);
            }
            if (!_map.ContainsKey("EnableVehicleDetection"))
            {
                _map.Add("EnableVehicleDetection", false);
            }
            if (!_map.ContainsKey("ptPoints") && !_map.ContainsKey("iPointsCount"))
            {
                _map.Add("ptPoints", _smartMotionPoints);
                _map.Add("iPointsCount", _smartMotionPoints.Length);
            }
        }
    }
}
