/*
 * When fired, renders the configured comment template and stores it as a new timegraph comment at
 * the trace event's time. A test run does the same at five seconds before now, and returns the
 * rendered text embedded in a JSON object. Both paths go through AddCommentToTimegraph, which
 * returns the rendered text.
 */
namespace Seldevel.Alerts.Actions
{
	[System.Reflection.Obfuscation(ApplyToMembers = true)]
	public class AddComment : AlertAction
	{
		public override string TypeID
		{
			get
			{
				return App.Strings.StringTable.PO();
			}
		}
		
		public override string TypeName
		{
			get
			{
				return App.Strings.StringTable.Po();
			}
		}

        private string comment;
		
		/// <summary>
		/// Holds the template text that is rendered on each call, not the final comment.
		/// </summary>
		[Seldevel.Settings.Setting]
		public string Comment
		{
			get
			{
				return comment;
			}
			set
			{
				comment = value;
			}
		}
		public override bool CloudAccessible 
		{
			get
			{
				return true;
			}
		}
		
		public override async System.Threading.Tasks.Task PerformActionAsync(Events2.AlertState state, bool didChange, Model.ITraceEventArgs traceEventArgs)
		{
			await AddCommentToTimegraph(traceEventArgs.TraceDate);
		}
		
		public override async System.Threading.Tasks.Task<string> PerformTestAlertAsync()
		{
			Newtonsoft.Json.Linq.JObject jObject = new Newtonsoft.Json.Linq.JObject();
			// Back-dated five seconds from the current UTC time, so 12:00:05 places the comment at
			// 12:00:00.
			string text = await AddCommentToTimegraph(global::Utils.Clock.UtcNow - System.TimeSpan.FromSeconds(5.0));
			jObject[App.Strings.StringTable.lJ()] = App.Strings.StringTable.qr() + text + App.Strings.StringTable.qS();
			return jObject.ToString();
		}
		
		public async System.Threading.Tasks.Task<string> AddCommentToTimegraph(System.DateTime dateTime)
		{
			string result = await RenderTemplateAsync(Comment, null, null, false);
			// Uses CommentAction.Create, so every call adds another comment record.
			await Collector.UpdateCommentAsync(new global::Collector.CommentRecord(dateTime, result), Seldevel.Model.CommentAction.Create);
			return result;
		}
	}
}
