/*
 * Reads typed values out of dictionaries of dynamic values, falling back to null, 0, "" or false
 * when a key is missing or holds another type. GetField turns a list of x/y dictionaries into WPF
 * Points, and GetFields does this for a list of such lists. GetUTCDateTime parses text into UTC
 * time.
 */
using System;
using System.Collections.Generic;
using System.Windows;


namespace EnhancerLibrary.VCA
{
    static class Utility
    {
        static public int? GetNullableInteger(string key, Dictionary<string, dynamic> dict)
        {
            dynamic res;
            // The "is int" test is exact: a value held as long or double, such as 5L, is not
            // matched and yields null.
            if (dict.TryGetValue(key, out res) && res is int)
            {
                return (int)res;
            }
            return null;
        }

        static public int GetInteger(string key, Dictionary<string, dynamic> dict)
        {
            dynamic res;
            // Same exact int test as GetNullableInteger, but a miss gives 0, so a missing key and
            // a stored 0 look alike.
            if (dict.TryGetValue(key, out res) && res is int)
            {
                return (int)res;
            }
            return 0;
        }

        static public string GetString(string key, Dictionary<string, dynamic> dict)
        {
            dynamic res;
            if (dict.TryGetValue(key, out res))
            {
                // Non-string values such as numbers are not converted to text; they give "".
                var resString = res as string;
                if (resString != null) return resString;
            }
            return "";
        }

        static public bool GetBool(string key, Dictionary<string, dynamic> dict)
        {
            dynamic res;
            if (dict.TryGetValue(key, out res) && res is bool)
            {
                return (bool)res;
            }
            return false;
        }
        
        /// <summary>
        /// Returns null when the argument is not an IList. A list whose items are not string-keyed
        /// dictionaries gives an empty list, since such items are skipped. A missing or non-int x
        /// or y becomes 0.
        /// </summary>
        static public List<Point> GetField(dynamic fieldObj)
        {
            List<Point> resField = null;
            if (fieldObj is System.Collections.IList)
            {
                resField = new List<Point>();
                var fieldArray = fieldObj as System.Collections.IList;
                foreach (var item in fieldArray)
                {
                    var fieldDict = item as Dictionary<string, dynamic>;
                    if (fieldDict != null)
                    {
                        var p = new Point() { X = GetInteger("x", fieldDict), Y = GetInteger("y", fieldDict) };
                        resField.Add(p);
                    }
                }
            }
            return resField;
        }

        static public List<Point> GetField(string key, Dictionary<string, dynamic> ruleContent)
        {
            List<Point> resField = null;
            dynamic fieldObj;
            if(ruleContent.TryGetValue(key, out fieldObj))
            {
                resField = GetField(fieldObj);
            }
            return resField;
        }

        static public List<List<Point>> GetFields(string key, Dictionary<string, dynamic> ruleContent)
        {
            List<List<Point>> resFields = null;
            dynamic fieldObj;
            if (ruleContent.TryGetValue(key, out fieldObj))
            {
                var fieldObjectArray = fieldObj as System.Collections.IList;
                // An absent key, a non-list value or an empty list gives null. Inner entries that
                // are not lists are dropped, so two valid fields among three entries give a list
                // of two.
                if (fieldObjectArray != null && fieldObjectArray.Count > 0)
                {
                    resFields = new List<List<Point>>();
                    for (int i = 0; i < fieldObjectArray.Count; ++i)
                    {
                        var field = GetField(fieldObjectArray[i]);
                        if (field != null)
                        {
                            resFields.Add(field);
                        }
                    }
                }
            }
            return resFields;
        }

        static public DateTime GetUTCDateTime(string dateTime)
        {
            DateTime eventDateTime;
            // TryParse gives text without an offset the Unspecified kind, which ToUniversalTime
            // treats as local time.
            if (DateTime.TryParse(dateTime, out eventDateTime))
            {
                return eventDateTime.ToUniversalTime();
            }
            // Unparseable or empty text gives DateTime.MinValue rather than throwing.
            return default(DateTime);
        }

        static public DateTime GetUTCDateTime(string key, Dictionary<string, dynamic> dict)
        {
            return GetUTCDateTime(GetString(key, dict));
        }
    }
}
