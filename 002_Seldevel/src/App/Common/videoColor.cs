/*
 * Holds a reading made of an integer level and a float scale, with an equality check that allows a
 * tolerance on the scale, plus a plain record of a label, a kind and an enabled flag.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace App.Common
{
    public partial class Reading
    {
        int _level;
        float _scale;

        public int Level { get { return _level; } set { _level = value; } }
        public float Scale { get { return _scale; } set { _scale = value; } }

        public Reading(int t, float d)
        {
            Level = t;
            Scale = d;
        }

        /// <summary>
        /// Two nulls count as equal and one null as unequal; otherwise the levels must match
        /// exactly and the scales are passed with tol to FloatComparer.IsEqual.
        /// </summary>
        public static bool NearlyEqual(Reading v1, Reading v2, float tol)
        {
            if (v1 == null && v2 == null) { return true; }
            if (v1 == null || v2 == null) { return false; }
            return ((v1.Level == v2.Level) && CacheEntries.FloatComparer.IsEqual(v1.Scale, v2.Scale, tol));
        }
    }

    public class Record
    {
        public string Label;
        public Collector.HostEntry Kind;
        public bool IsEnabled;

        public Record()
        {
        }
    }
}
