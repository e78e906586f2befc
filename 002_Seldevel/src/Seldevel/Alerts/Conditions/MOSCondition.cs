/*
 * Raises a quality alert for one host when a score computed from its recent trace statistics drops
 * below the MOS threshold. NewSampleAsync pulls statistics for the window of SecondsToExamine
 * seconds ending at the sample time and keeps this host's entry in Stats. It then scores that
 * entry with CalculateValue and sets the condition state inside a profile transaction. The score
 * comes from the default column named "PacketLoss". If that column carries a JavaScript
 * definition, the script runs in the shared Jint engine; otherwise the column computes the value
 * itself.
 */
using System;
using System.Linq;
using Collector;

namespace Seldevel.Alerts.Conditions {
    [System.Reflection.ObfuscationAttribute(ApplyToMembers = true)]
    public class MOSCondition : AlertCondition {
        private float mos;
        private double secondsToExamine;
        private int samplesNeededToAlert;
        private string[] statsNeeded;

        private Seldevel.Model.IRouteHostStat currentStats;

        public override string TypeID {
            get {
                return "MOSCondition";
            }
        }

        public override string TypeName {
            get {
                return "Quality";
            }
        }

        [Seldevel.Settings.Setting(4.0)]
        public float MOS {
            get {
                return mos;
            }

            set {
                mos = value;
            }
        }


        [Seldevel.Settings.Setting(3600)]
        public double SecondsToExamine {
            get {
                return secondsToExamine;
            }

            set {
                secondsToExamine = value;
            }
        }


        [Seldevel.Settings.Setting(10)]
        public int SamplesNeededToAlert {
            get {
                return samplesNeededToAlert;
            }

            set {
                samplesNeededToAlert = value;
            }
        }


        /// <summary>
        /// This is zero while Stats is null, so no alert can fire before the first statistics
        /// arrive unless SamplesNeededToAlert is zero or less.
        /// </summary>
        public double TotalPacketCount => Stats?.StatDefs.TotalPacketCount(stats: Stats) ?? 0;

        public string[] StatsNeeded {
            get {
                return statsNeeded;
            }

            set {
                statsNeeded = value;
            }
        }


        public Seldevel.Model.IRouteHostStat Stats {
            get {
                return currentStats;
            }

            set {
                currentStats = value;
            }
        }

        /// <summary>
        /// The engine lives as long as the condition, so globals set by earlier evaluations persist
        /// into later ones.
        /// </summary>
        private Jint.Engine engine = new Jint.Engine();
        private Jint.Engine Engine {
            get {
                return engine;
            }

            set {
                engine = value;
            }
        }


        public MOSCondition() {
        }

        public override async System.Threading.Tasks.Task NewSampleAsync(float sample, System.DateTime timeStamp) {
            // With the default of 3600 seconds and a sample at 12:00, statistics cover 11:00 to
            // 12:00.
            var timeSpan = TimeSpan.FromSeconds(this.SecondsToExamine);
            var t = timeStamp;
            var start = t - timeSpan;
            var stats = await this.Collector.GetTraceStatsByHostIDsAsync(new int[1] { this.Host.HostID }, start, t,
                Array.Empty<int>());
            var arr = stats?.Stats;
            if (arr == null)
                return;
            // Stats is overwritten on each sample, and CalculateValue and TotalPacketCount read it
            // later.
            this.Stats = arr.FirstOrDefault((Seldevel.Model.IRouteHostStat s) => s.HostID == this.Host.HostID);
            if (this.Stats == null)
                return;
            using (await this.Collector.Profile().BeginTransactionAsync((object)timeStamp)) {
                var value = CalculateValue(this.Stats);
                // Both tests must hold. For example, with MOS 4.0, a score of 3.6 with 12 packets
                // alerts at the default of 10 needed. The same score with 8 packets clears.
                this.CurrentConditionState = value < this.MOS && this.TotalPacketCount >= this.SamplesNeededToAlert
                    ? Events2.AlertState.Alert
                    : Events2.AlertState.Clear;
            }
        }

        public double CalculateValue(Seldevel.Model.IRouteHostStat stats) {
            // If no column has this name, the method returns 0.
            var c = Seldevel.Common.UserDataManager.TypeDefaultColumns.FirstOrDefault(c => c.Name == "PacketLoss");
            if (c is ColumnDefJs) {
                var def = c as ColumnDefJs;

                // The script must define a function named Evaluate, which is invoked below.
                // Running the script again on each call redefines that function.
                Engine.Execute(((Newtonsoft.Json.Linq.JToken)def.JsonDef).Value<string>("JsFunction"));
                // StatsNeeded holds the names of the statistics the script reads as globals.
                StatsNeeded = ((Newtonsoft.Json.Linq.JContainer)(Newtonsoft.Json.Linq.JArray)def.JsonDef["StatsNeeded"]).Values<string>().ToArray();

                lock (Engine) {
                    // Each named statistic is looked up in the Stats property, not in the
                    // parameter, and is exposed to the script under its own name.
                    foreach (var s in StatsNeeded) {
                        var statDef = Stats?.StatDefs.GetStatDefByName(s);
                        var val = Stats?[statDef];
                        Engine.SetValue(s ?? "Statistic", val);
                    }

                    var result = Engine.Invoke("Evaluate", new Seldevel.Network.JsEvaluationContext());
                    if (result != null) {
                        if (result.IsNumber()) {
                            return result.AsNumber();
                        }
                        else if (result.IsString()) {
                            // Double.Parse throws if the script returns text that is not a number.
                            return Double.Parse(result.AsString());
                        }
                        else {
                            throw new Exception("Function Returned Non-Double");
                        }
                    }
                    else
                        return 0;
                }
            }

            // This covers a column that is not scripted. The parameter is used here.
            return c != null ? c.GetValue<double>(stats) : 0;
        }
    }
}
