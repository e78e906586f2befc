using System;
using System.Globalization;
using System.Linq;
using App.Common;
using Newtonsoft.Json.Linq;
using Seldevel.Model;

namespace Seldevel
{
    /// <summary>
    /// A column defined by a licensed package in JavaScript: its definition (<see cref="JsonDef"/>)
    /// holds the script (JsFunction), the statistics it reads (StatsNeeded, each set as a script
    /// variable under its name) and the column's name. The script's Evaluate function, called
    /// with a <see cref="Network.JsEvaluationContext"/>, gives the value (a number or numeric text).
    /// </summary>
    public class ColumnDefJs : UserColumnDef
    {
        private readonly object engineLock = new object();
        private Jint.Engine engine;

        public ColumnDefJs(JObject jsonDef)
            : base(NameOf(jsonDef), CaptionOf(jsonDef), ColumnAlignment.Right, WidthOf(jsonDef))
        {
            JsonDef = jsonDef ?? new JObject();
        }

        public JObject JsonDef { get; }

        /// <summary>The names of the statistics the script reads.</summary>
        public string[] StatsNeeded
        {
            get
            {
                var needed = JsonDef["StatsNeeded"] as JArray;
                return needed == null ? Array.Empty<string>() : needed.Values<string>().ToArray();
            }
        }

        protected override object Evaluate(IRouteHostStat stats)
        {
            var script = JsonDef.Value<string>("JsFunction");
            if (string.IsNullOrEmpty(script))
                return null;
            lock (engineLock)
            {
                if (engine == null)
                {
                    engine = new Jint.Engine();
                    engine.Execute(script);
                }
                foreach (var name in StatsNeeded)
                {
                    var statDef = stats.StatDefs?.GetStatDefByName(name);
                    var value = statDef == null ? null : stats[statDef];
                    engine.SetValue(name ?? "Statistic", value);
                }
                var result = engine.Invoke("Evaluate", new Network.JsEvaluationContext());
                if (result == null || result.IsNull() || result.IsUndefined())
                    return null;
                if (result.IsNumber())
                    return result.AsNumber();
                if (result.IsString())
                    return double.Parse(result.AsString(), CultureInfo.InvariantCulture);
                throw new Exception("Function Returned Non-Double");
            }
        }

        private static string NameOf(JObject def) => def?.Value<string>("Name") ?? string.Empty;

        private static string CaptionOf(JObject def) => def?.Value<string>("Caption") ?? NameOf(def);

        private static double WidthOf(JObject def) => def?.Value<double?>("Width") ?? 60d;
    }
}
