/*
 * Sends an HTTP request to a configured address whenever the alert fires. Template placeholders in
 * the query string, headers and body are filled in, and the body can be sent as form fields, JSON,
 * XML or plain text. PerformActionAsync builds each request and puts it on an unbounded channel,
 * and one background loop started by PerformStartAsync takes requests off that channel and sends
 * them one at a time. When a send throws, the loop can wait and queue the request again. A minimum
 * gap between requests and a mode that drops new alerts while a request is pending limit how much
 * is sent.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utils;
using A;
using App.Strings;
using Events2;
using Sessions;
using Seldevel.Alerts;
using Seldevel.Common;
using Seldevel.Model;
using Seldevel.Settings;

namespace Seldevel.Alerts.Actions
{
	[Obfuscation(ApplyToMembers = true)]
	public class WebRestCall : AlertAction
	{
		public override string TypeID
		{
			get => StringTable.pp();
		}

		public override string TypeName
		{
			get => StringTable.pQ();
		}

		public override bool CloudAccessible
		{
			get => true;
		}

		[Setting("https://api.rest-dummy.test/?hostname={{Host.PreferredName}}",ProductOS.NotSpecified, true)]
		public string RestAddress { get; set; }

		[Setting(null,ProductOS.NotSpecified, true)]
		public List<ApiCredentials> Headers { get; set; }

		[Setting("GET",ProductOS.NotSpecified, true)]
		public string RestMethod { get; set; }

		[Setting("Form",ProductOS.NotSpecified, true)]
		public string RestDataType { get; set; }

		[Setting("example_only=true\ntarget_description={{Host.FullDisplayName}}\nmessage=Alert on {{DestinationHost.PreferredName}}!",ProductOS.NotSpecified, true)]
		public string Body { get; set; }

		[Setting("60",ProductOS.NotSpecified, true)]
		public int RetrySeconds { get; set; }

		[Setting("true",ProductOS.NotSpecified, true)]
		public bool DiscardDuplicateFailures { get; set; }

		[Setting(0,ProductOS.NotSpecified, true)]
		public double MaxRequestFrequency { get; set; }

		/// <summary>
		/// Set at the moment a request is sent, not when it is queued, so the gap that
		/// MaxRequestFrequency enforces is measured from actual sends.
		/// </summary>
		public DateTime LastRequestDateTime { get; set; }

		/// <summary>
		/// Counts the alerts skipped by the frequency limit since the last one let through, and is
		/// passed to query-string templates.
		/// </summary>
		public int ConditionFailedCount { get; set; }

		private Channel<RestRequestIem> _restRequestQueue;

		/// <summary>
		/// True while the background loop is holding a request, including its retry wait. It is
		/// false only when the loop found the channel empty and is waiting for the next item.
		/// </summary>
		private bool _hasItemToDeliver;

		private readonly CancellationTokenSource _cancelToken = new CancellationTokenSource();

		private class RestRequestIem
		{
			public string Address { get; set; }
			public HttpContent Data { get; set; }
		}

		/// <summary>
		/// Sends one request directly, without the queue, the frequency limit or retries, so any
		/// exception reaches the caller. The response text is cut to its first 1000 characters and
		/// a suffix is added.
		/// </summary>
		public override async Task<string> PerformTestAlertAsync() {
			JObject response = new JObject();

			string responseString = await PerformRestRequestAsync(await CreateRestRequestItemAsync());
			
			if (responseString.Length > 1000) {
				responseString = responseString.Substring(0, 1000) + StringTable.Rn();
			}

			response[StringTable.lJ()] = responseString;
			response[StringTable.MZ()] = StringTable.RO();
			
			return response.ToString();
		}

		/// <summary>
		/// Rebuilds the query string one pair at a time. For "?a=x&amp;b", "a=x" has its value
		/// unescaped, rendered and escaped again, and "b", which has no '=', is copied as it is.
		/// Empty pieces are skipped, and a piece that starts with '=' is also copied unchanged.
		/// </summary>
		private async Task<RestRequestIem> CreateRestRequestItemAsync() {
			UriBuilder uriBuilder = new UriBuilder(RestAddress);
			string[] queryItems = uriBuilder.Query.TrimStart('?').Split('&');
			StringBuilder stringBuilder = new StringBuilder();
			foreach (string queryItem in queryItems) {
				if (string.IsNullOrEmpty(queryItem)) {
					continue;
				}
				int positionOfEqual = queryItem.IndexOf('=');
				if (stringBuilder.Length > 0) {
					stringBuilder.Append(StringTable.Fm());
				}
				if (positionOfEqual > 0) {
					string value = Uri.UnescapeDataString(queryItem.Substring(positionOfEqual+1));
					if (MaxRequestFrequency > 0) {
						value = Uri.EscapeDataString(await RenderTemplateAsync(value));
					}
					else {
						AlertTemplateDataSource dataSource = CreateDefaultTemplateDataSource();
						dataSource.ConditionFailedCount = ConditionFailedCount;
						value = Uri.EscapeDataString(await RenderTemplateAsync(value, dataSource));
					}
					stringBuilder.Append(queryItem.Substring(0, positionOfEqual) + StringTable.GetString168() + value);
				}
				else {
					stringBuilder.Append(queryItem);
				}
			}
			uriBuilder.Query = stringBuilder.ToString();
			string url = uriBuilder.ToString();
			HttpContent data = null;
			// No body is built when the method equals one StringTable value, and then the request
			// goes out without content.
			if (RestMethod != StringTable.Ro()) {
				data = await GetBodyAsync(Body, RestDataType);
			}
			RestRequestIem requestIem = new RestRequestIem {
				Address = url,
				Data = data
			};
			return requestIem;
		}

		private async Task<string> PerformRestRequestAsync(RestRequestIem restRequestItem) {
			HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(RestMethod), restRequestItem.Address);
			// User info written into the address, such as "user:pass@", is sent as a Base64 ASCII
			// Authorization header.
			string userInfo = new Uri(restRequestItem.Address).UserInfo;
			if (!string.IsNullOrEmpty(userInfo)) {
				byte[] basicAuthBytes = Encoding.ASCII.GetBytes(userInfo);
				string basicAuth = Convert.ToBase64String(basicAuthBytes);
				request.Headers.Authorization = new AuthenticationHeaderValue(StringTable.RP(), basicAuth);
			}
			if (Headers != null) {
				// Only entries with both a key and a value are sent. Add throws on a name it
				// rejects, which fails the whole send.
				foreach (ApiCredentials header in Headers.Where(h => h.HasBothKeys())) {
					HttpRequestHeaders headers = request.Headers;
					string headerKey = header.PrimaryKey;
					string headerValue = await RenderHeaderTemplateAsync(header.SecondaryKey);
					headers.Add(headerKey, headerValue);
				}
			}
			if (restRequestItem.Data != null) {
				request.Content = restRequestItem.Data;
			}

			HttpClient httpClient = HttpClientFactory.A(StringTable.Rp());
			// An error status does not throw. Only exceptions from sending, such as connection
			// failures, lead to the retry path in RestCallServicer.
			LastRequestDateTime = Clock.Now;
			
			using(HttpResponseMessage r = await httpClient.SendAsync(request))
			{
				string statusDescription = string.Format(StringTable.RQ(), (int)r.StatusCode, r.StatusCode.ToString(), Environment.NewLine, Environment.NewLine);
				try {
					statusDescription += await r.Content.ReadAsStringAsync();
				}
				catch (Exception e) {
					statusDescription += StringTable.Rq() + e.Message;
				}
				return statusDescription;
			}
		}

		/// <summary>
		/// A header value is rendered only when it starts with the marker, while body values are
		/// rendered when they contain it anywhere.
		/// </summary>
		private async Task<string> RenderHeaderTemplateAsync(string headerValue) {
			return headerValue.StartsWith(StringTable.Rd()) ?
				await RenderTemplateAsync(headerValue) :
				headerValue;
		}

		private async Task<FormUrlEncodedContent> BodyAsFormContentAsync(string body) {
			Dictionary<string, string> formValues = new Dictionary<string, string>();
			// Parses "key=value" lines. "a=b=c" splits only once, giving the value "b=c". "a="
			// loses its empty part and gets a StringTable value. Keys are trimmed but values are
			// not, and a repeated key keeps its last value.
			string[] lines = body.Split(new []{'\n'}, StringSplitOptions.RemoveEmptyEntries);
			foreach (string line in lines) {
				if (string.IsNullOrEmpty(line.Trim())) {
					continue;
				}
				string[] keyValue = line.Split(new [] {'='}, 2, StringSplitOptions.RemoveEmptyEntries);
				if (keyValue.Length == 2) {
					if (keyValue[1].Contains(StringTable.Rd())) {
						formValues[keyValue[0].Trim()] = await RenderTemplateAsync(keyValue[1]);
					}
					else {
						formValues[keyValue[0].Trim()] = keyValue[1];
					}
				}
				else {
					formValues[keyValue[0].Trim()] = StringTable.GetString10();
				}
			}
			return new FormUrlEncodedContent(formValues);
		}

		/// <summary>
		/// Walks the token tree. String property values that contain the marker are replaced with
		/// their rendered text, and properties holding arrays or objects, as well as nested
		/// containers, are visited recursively. Plain strings that sit directly in an array match
		/// no case and are left as written.
		/// </summary>
		private async Task RenderJsonAsTemplatesAsync(JToken input)
		{
			foreach (JToken thisItem in input)
			{
				switch (thisItem)
				{
					case JProperty prop when prop.Value.Type == JTokenType.String && prop.Value.ToString().Contains(StringTable.Rd()):
						prop.Value = await RenderTemplateAsync(prop.Value.ToString());
						break;
					case JProperty prop when prop.Value.Type == JTokenType.Array:
						await RenderJsonAsTemplatesAsync(prop);
						break;
					case JProperty prop when prop.Value.Type == JTokenType.Object:
						await RenderJsonAsTemplatesAsync(prop);
						break;
					case JContainer con:
						await RenderJsonAsTemplatesAsync(con);
						break;
				}
			}
		}

		private async Task<HttpContent> GetBodyAsync(string body, string type = null) {
			// An empty type or one StringTable value means form encoding. An unrecognised type
			// string is used as the media type of a plain text body.
			if (string.IsNullOrEmpty(type) || type == StringTable.RR()) {
				return await BodyAsFormContentAsync(body);
			}
			switch (type) {
				case string t when t == StringTable.Rr():
					return await BodyAsJsonAsync(body);
				case string t when t == StringTable.RS():
					return await BodyAsXMLAsync(body);
				case string t when t == StringTable.Rs():
					return await BodyAsStringTypeAsync(body, StringTable.GetString1049());
				case string t when t == StringTable.RT():
					return await BodyAsStringTypeAsync(body, StringTable.Fu());
				default:
					return await BodyAsStringTypeAsync(body, type);
			}
		}


		private async Task<StringContent> BodyAsJsonAsync(string body) {
			JObject json = JObject.Parse(body);
			await RenderJsonAsTemplatesAsync(json);
			return new StringContent(JsonConvert.SerializeObject(json), Encoding.UTF8, StringTable.Rt());
		}

		private async Task<StringContent> BodyAsXMLAsync(string body) {
			// With DTD processing prohibited and no resolver, a body that has a DOCTYPE fails to
			// load instead of resolving entities.
			XmlDocument doc = new XmlDocument { XmlResolver = null };
			XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
			using (XmlReader reader = XmlReader.Create(new MemoryStream(Encoding.UTF8.GetBytes(body)), readerSettings)) {
				doc.Load(reader);
			}
			XPathNavigator navigator = doc.CreateNavigator();
			XPathNodeIterator docNodes = navigator.Select(StringTable.RU());
			foreach (XPathNavigator rNode in docNodes)
			{
				if (rNode.Value?.Contains(StringTable.Rd()) ?? false) {
					rNode.SetValue(await RenderTemplateAsync(rNode.Value));
				}
			}
			XPathNodeIterator docNodes2 = navigator.Select(StringTable.Ru());
			foreach (XPathNavigator rNode in docNodes2)
			{
				if (rNode.HasAttributes) {
					// A clone is moved across the attributes, so rNode stays on its element while
					// the loop visits every attribute.
					XPathNavigator attNavigator = rNode.Clone();
					attNavigator.MoveToFirstAttribute();
					do {
						if (attNavigator.Value?.Contains(StringTable.Rd()) ?? false) {
							attNavigator.SetValue(await RenderTemplateAsync(attNavigator.Value));
						}
					} while (attNavigator.MoveToNextAttribute());
				}
			}
			return new StringContent(navigator.OuterXml, Encoding.UTF8, StringTable.RV());
		}

		private async Task<StringContent> BodyAsStringTypeAsync(string body, string type) {
			if (body.Contains(StringTable.Rd())) {
				body = await RenderTemplateAsync(body);
			}
			return new StringContent(body, Encoding.UTF8, type);
		}

		private async Task RestCallServicer() {
			while (!_cancelToken.IsCancellationRequested) {
				RestRequestIem restRequestItem;
				// The item is read before the flag is set, so the flag goes false only while the
				// loop is idle, waiting on an empty channel.
				bool hasItem = _restRequestQueue.Reader.TryRead(out restRequestItem);
				if (!hasItem) {
					_hasItemToDeliver = false;
					restRequestItem = await _restRequestQueue.Reader.ReadAsync();
				}
				
				_hasItemToDeliver = true;

				try {
					await PerformRestRequestAsync(restRequestItem);
				}
				catch (Exception e) {
					TriggerContextException(e);
					// A failed request waits RetrySeconds and is then put back at the end of the
					// channel. With zero or less it is dropped after the exception is reported.
					if (RetrySeconds > 0) {
						await Task.Delay(TimeSpan.FromSeconds(RetrySeconds), _cancelToken.Token);
						await _restRequestQueue.Writer.WriteAsync(restRequestItem);
					}
				}
			}
		}

		public override async Task PerformActionAsync(AlertState state, bool didChange, ITraceEventArgs traceEventArgs)
		{
			// The loop and channel are started lazily on the first alert if start was not called.
			if (_restRequestQueue == null) {
				await PerformStartAsync();
			}

			LastPerformResultDescription = StringTable.Rv();

			// While a request is being sent or waiting to retry, new alerts are discarded instead
			// of queued.
			if (DiscardDuplicateFailures && _hasItemToDeliver) {
				return;
			}

			if (MaxRequestFrequency > 0) {
				// With MaxRequestFrequency 30, a request sent at 10:00:00 and an alert at
				// 10:00:20, 10:00:30 is later than 10:00:20, so the alert is skipped and counted.
				if (LastRequestDateTime.ToUniversalTime() + TimeSpan.FromSeconds(MaxRequestFrequency) > traceEventArgs.TraceDate.ToUniversalTime()) {
					ConditionFailedCount++;
					return;
				}
				ConditionFailedCount = 0;
			}

			RestRequestIem restRequestItem = await CreateRestRequestItemAsync();
			await _restRequestQueue.Writer.WriteAsync(restRequestItem);
		}

		protected override Task PerformStartAsync() {
			_restRequestQueue = Channel.CreateUnbounded<RestRequestIem>();

#pragma warning disable 4008
			// StartNew is given an async delegate and is not awaited, and the loop runs on its own
			// until stopped. The long-running thread is held only until the first await.
			Task.Factory.StartNew(RestCallServicer, TaskCreationOptions.LongRunning);
#pragma warning restore
			
			return Task.CompletedTask;
		}

		protected override Task PerformStopAsync() {
			// Completing the writer stops new items, and cancelling ends the loop at its next
			// check or during a retry delay.
			_restRequestQueue.Writer.Complete();
			_cancelToken.Cancel();
			
			return Task.CompletedTask;
		}
	}
}
