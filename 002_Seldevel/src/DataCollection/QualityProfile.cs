/*
 * Holds three metric factors, an enabled flag, latency, jitter and loss limits, and good and poor
 * score thresholds (defaults 70 and 50) as a profile that round-trips through JSON. FromJson
 * builds a new profile and fills it through PopulateFrom, which then calls A() on each factor that
 * is set. Score subtracts each factor's A result for its metric from 100.
 */
using Newtonsoft.Json;
using Sessions;
using Seldevel.Model;
using LatencyFactorDef = Seldevel.Model.QualityMetricFactorPS;
using JitterFactorDef = Seldevel.Model.QualityMetricFactorPS;
using PacketLossFactorDef = Seldevel.Model.QualityMetricFactorPS;

namespace DataCollection
{
    public class QualityProfile
    {
        /// <summary>
        /// The three factor alias types all name QualityMetricFactorPS, so these fields differ only
        /// by role.
        /// </summary>
        private LatencyFactorDef latencyFactor;
        private JitterFactorDef jitterFactor;
        private PacketLossFactorDef packetLossFactor;
        private bool enabled;
        private double latencyLimit;
        private double jitterLimit;
        private double lossLimit;
        private float goodScore = 70;
        private float poorScore = 50;

        public LatencyFactorDef LatencyFactor
        {
            get => latencyFactor;
            set => latencyFactor = value;
        }

        public JitterFactorDef JitterFactor
        {
            get => jitterFactor;
            set => jitterFactor = value;
        }

        public PacketLossFactorDef PacketLossFactor
        {
            get => packetLossFactor;
            set => packetLossFactor = value;
        }

        public bool Enabled
        {
            get => enabled;
            set => enabled = value;
        }

        public float GoodScore
        {
            get => goodScore;
            set => goodScore = value;
        }

        public float PoorScore
        {
            get => poorScore;
            set => poorScore = value;
        }

        public double LatencyLimit
        {
            get => latencyLimit;
            set => latencyLimit = value;
        }

        public double JitterLimit
        {
            get => jitterLimit;
            set => jitterLimit = value;
        }

        public double LossLimit
        {
            get => lossLimit;
            set => lossLimit = value;
        }

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static QualityProfile FromJson(string json)
        {
            var profile = new QualityProfile();
            profile.PopulateFrom(json);
            return profile;
        }
        /// <summary>
        /// PopulateObject changes only values present in the JSON, so absent ones keep their
        /// current or default values; factors left null are skipped by the null-conditional calls.
        /// </summary>
        public void PopulateFrom(string json)
        {
            JsonConvert.PopulateObject(json, this);
            LatencyFactor?.A();
            JitterFactor?.A();
            PacketLossFactor?.A();
        }

        /// <summary>
        /// All three factors must be set; for example, A results of 10, 5 and 20 give a score of
        /// 65.
        /// </summary>
        public float Score(float latency, float jitter, float loss) => 100 - LatencyFactor.A(latency) - JitterFactor.A(jitter) - PacketLossFactor.A(loss);
    }
}
