/*
 * Holds a penalty factor's tolerance, good and bad multiples and scale factor as JSON properties,
 * with defaults 5, 0, 1 and 1. Equality compares only the tolerances when both are set, and
 * otherwise requires both tolerances null and all three multiples equal. The hash mixes all four
 * values with the multiply-by-397-and-xor pattern.
 */
using Newtonsoft.Json;

namespace DataCollection
{
    /// <summary>
    /// Only members marked JsonProperty are serialized, so the private backing fields are not
    /// written on their own.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class QualityFactor
    {
        [JsonProperty]
        public float? Tolerance
        {
            get => tolerance;
            set => tolerance = value;
        }

        [JsonProperty]
        public float GoodMultiple
        {
            get => goodMultiple;
            set => goodMultiple = value;
        }

        [JsonProperty]
        public float BadMultiple
        {
            get => badMultiple;
            set => badMultiple = value;
        }

        [JsonProperty]
        public float ScaleFactor
        {
            get => scaleFactor;
            set => scaleFactor = value;
        }

        public override bool Equals(object other) => IsSameAs(other as QualityFactor);

        protected bool IsSameAs(QualityFactor other)
        {
            if (other == null)
                return false;
            // With both tolerances set, matching tolerances alone decide equality and the
            // multiples are not compared.
            if (Tolerance != null && other.Tolerance != null)
            {
                if (Tolerance.Equals(other.Tolerance))
                    return true;
            }
            else
                if (Tolerance.Equals(other.Tolerance) && GoodMultiple.Equals(other.GoodMultiple) && BadMultiple.Equals(other.BadMultiple) && ScaleFactor.Equals(other.ScaleFactor))
                return true;
            return false;
        }
        public override int GetHashCode()
        {
            var hash = Tolerance.GetHashCode();
            hash = (hash * 397) ^ GoodMultiple.GetHashCode();
            hash = (hash * 397) ^ BadMultiple.GetHashCode();
            hash = (hash * 397) ^ ScaleFactor.GetHashCode();
            return hash;
        }

        private float? tolerance = 5;
        private float goodMultiple;
        private float badMultiple = 1f;
        private float scaleFactor = 1f;
    }
}
