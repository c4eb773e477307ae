/*
 * Builds a Project from a project message held as a dictionary, copying camera values and
 * calibration arrays into typed fields. Scalar values are read as text and parsed. Flag values are
 * integers, where nonzero means true. Nested numeric lists become fixed-size double arrays. After
 * every field is read, the whole input dictionary is also serialized into the JSON field, so keys
 * the parser ignores are still kept there.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace EnhancerLibrary.VCA.XMLParser
{
    /// <summary>
    /// Numbers read from the "CylindStitch" entry. Project.Create sizes each Cam3DToLens3D matrix 3
    /// by 4, each Lens2DToStream matrix 3 by 3, and K at 12 values.
    /// </summary>
    class ProjectCylindStitch
    {
        public List<double[,]> Cam3DToLens3D;
        public int Cx;
        public int Cy;
        public int F;
        public double[] K;
        public List<double[,]> Lens2DToStream;
        public double R;
        public double Scale;
    }

    class Project : VCAContent
    {
        public int CamHeight;
        public bool IsFishEye;
        public string ModuleName;
        public int ORGHeight;
        public int ORGWidth;
        public double RollAngle;
        public double TiltAngle;
        public double ZoomPos;

        public double[,] M1;
        public double[] D1;
        public bool IsCylindStitch;
        /// <summary>
        /// Created along with the Project, so it is non-null even when the input has no
        /// "CylindStitch" entry; its members then stay null or zero.
        /// </summary>
        public ProjectCylindStitch CylindStitch = new ProjectCylindStitch();

        public string JSON;

        public Project(string type, string dateTime) : base(type, dateTime)
        {

        }

        public static Project Create(Dictionary<string, object> projectContent)
        {
            // Tag and UtcTime are read with the indexer, so unlike every other key they are
            // required. A missing one throws KeyNotFoundException before any field is parsed.
            var project = new Project((dynamic)projectContent["Tag"], (dynamic)projectContent["UtcTime"]);

            object objectValue;
            if (projectContent.TryGetValue("CamHeight", out objectValue))
            {
                project.CamHeight = int.Parse(objectValue.ToString());
            }

            if (projectContent.TryGetValue("IsFishEye", out objectValue))
            {
                // The flag is stored as an integer, so "1" or "2" become true and "0" becomes
                // false. Text such as "true" makes int.Parse throw.
                project.IsFishEye = Convert.ToBoolean(int.Parse(objectValue.ToString()));
            }

            object obj;
            // D1 arrives as a list of one-element lists, and only the first entry of each inner
            // list is kept: [[0.1], [0.2], [0.3]] gives {0.1, 0.2, 0.3}. An element that is not a
            // list leaves 0 at its index because i still advances, which keeps later values in
            // their positions. An empty list leaves D1 null.
            if (projectContent.TryGetValue("D1", out obj))
            {
                IList array1 = obj as IList;
                if (array1 != null && array1.Count > 0)
                {
                    var d1Result = new double[array1.Count];

                    int i = 0;
                    foreach (object array2Val in array1)
                    {
                        IList array2 = array2Val as IList;
                        if (array2 != null)
                            d1Result[i] = double.Parse(array2[0].ToString());
                        i++;
                    }
                    project.D1 = d1Result;
                }
            }

            // M1 is always a 3 by 3 matrix, filled row by row from nested lists. Short rows leave
            // zeros, while a fourth row or column runs past the array and throws
            // IndexOutOfRangeException. An empty outer list leaves M1 null.
            if (projectContent.TryGetValue("M1", out obj))
            {
                IList array1 = obj as IList;
                if (array1 != null && array1.Count > 0)
                {
                    var m1Result = new double[3, 3];

                    int row = 0;
                    foreach (object array2Val in array1)
                    {
                        IList array2 = array2Val as IList;
                        if (array2 != null)
                        {
                            for (int col = 0; col < array2.Count; col++)
                            {
                                m1Result[row, col] = double.Parse(array2[col].ToString());
                            }
                        }
                        row++;
                    }
                    project.M1 = m1Result;
                }
            }

            if (projectContent.TryGetValue("ModuleName", out objectValue))
            {
                project.ModuleName = objectValue.ToString();
            }

            if (projectContent.TryGetValue("ORGHeight", out objectValue))
            {
                project.ORGHeight = int.Parse(objectValue.ToString());
            }

            if (projectContent.TryGetValue("ORGWidth", out objectValue))
            {
                project.ORGWidth = int.Parse(objectValue.ToString());
            }

            if (projectContent.TryGetValue("RollAngle", out objectValue))
            {
                project.RollAngle = double.Parse(objectValue.ToString());
            }

            if (projectContent.TryGetValue("TiltAngle", out objectValue))
            {
                project.TiltAngle = double.Parse(objectValue.ToString());
            }

            if (projectContent.TryGetValue("ZoomPos", out objectValue))
            {
                project.ZoomPos = double.Parse(objectValue.ToString());
            }

            if (projectContent.TryGetValue("IsCylindStitch", out objectValue))
            {
                project.IsCylindStitch = Convert.ToBoolean(int.Parse(objectValue.ToString()));
            }

            // Every part of "CylindStitch" is optional. A missing part keeps its default in the
            // CylindStitch object created with the Project.
            if (projectContent.TryGetValue("CylindStitch", out objectValue))
            {
                var cylindStitchDict = objectValue as Dictionary<string, object>;
                if (cylindStitchDict != null)
                {
                    object value;
                    // Each outer element is one matrix given as a list of rows. It is read into a
                    // 3 by 4 array with the same row and column limits as M1. Elements that are
                    // not lists are skipped rather than added as empty matrices.
                    if (cylindStitchDict.TryGetValue("Cam3DToLens3D", out value))
                    {
                        IList array1 = value as IList;
                        if (array1 != null)
                        {
                            var cam3DToLens3D = new List<double[,]>();

                            foreach (object element in array1)
                            {
                                IList array2 = element as IList;
                                if (array2 != null)
                                {
                                    var input = new double[3, 4];

                                    int row = 0;
                                    foreach (object array2Val in array2)
                                    {
                                        IList array3 = array2Val as IList;
                                        if (array3 != null)
                                        {
                                            for (int col = 0; col < array3.Count; col++)
                                            {
                                                input[row, col] = double.Parse(array3[col].ToString());
                                            }
                                        }
                                        row++;
                                    }
                                    cam3DToLens3D.Add(input);
                                }
                            }
                            project.CylindStitch.Cam3DToLens3D = new List<double[,]>(cam3DToLens3D);
                        }
                    }

                    if (cylindStitchDict.TryGetValue("Cx", out value))
                    {
                        project.CylindStitch.Cx = int.Parse(value.ToString());
                    }

                    if (cylindStitchDict.TryGetValue("Cy", out value))
                    {
                        project.CylindStitch.Cy = int.Parse(value.ToString());
                    }

                    if (cylindStitchDict.TryGetValue("F", out value))
                    {
                        project.CylindStitch.F = int.Parse(value.ToString());
                    }

                    // Uses the same column shape as D1 but always yields 12 slots. Fewer entries
                    // leave trailing zeros, and more than 12 throw IndexOutOfRangeException.
                    if (cylindStitchDict.TryGetValue("K", out value))
                    {
                        IList array1 = value as IList;
                        if (array1 != null && array1.Count > 0)
                        {
                            var kResult = new double[12];

                            int i = 0;
                            foreach (object element in array1)
                            {
                                IList array2 = element as IList;
                                if (array2 != null)
                                    kResult[i] = double.Parse(array2[0].ToString());
                                i++;
                            }
                            project.CylindStitch.K = kResult;
                        }
                    }

                    // Same layout and skipping rules as Cam3DToLens3D, but each matrix is 3 by 3.
                    if (cylindStitchDict.TryGetValue("Lens2DToStream", out value))
                    {
                        IList array1 = value as IList;
                        if (array1 != null)
                        {
                            var lens2DToStream = new List<double[,]>();

                            foreach (object element in array1)
                            {
                                IList array2 = element as IList;
                                if (array2 != null)
                                {
                                    var input = new double[3, 3];

                                    int row = 0;
                                    foreach (object array2Val in array2)
                                    {
                                        IList array3 = array2Val as IList;
                                        if (array3 != null)
                                        {
                                            for (int col = 0; col < array3.Count; col++)
                                            {
                                                input[row, col] = double.Parse(array3[col].ToString());
                                            }
                                        }
                                        row++;
                                    }
                                    lens2DToStream.Add(input);
                                }
                            }
                            project.CylindStitch.Lens2DToStream = new List<double[,]>(lens2DToStream);
                        }
                    }

                    if (cylindStitchDict.TryGetValue("R", out value))
                    {
                        project.CylindStitch.R = double.Parse(value.ToString());
                    }

                    if (cylindStitchDict.TryGetValue("Scale", out value))
                    {
                        project.CylindStitch.Scale = double.Parse(value.ToString());
                    }
                }
            }

            // Runs only after every parse step has succeeded. JSON therefore holds the full input,
            // including keys not mapped to fields, with nested dictionaries and lists written as
            // JSON objects and arrays.
            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
            project.JSON = serializer.Serialize(projectContent);
            return project;
        }
    }
}
