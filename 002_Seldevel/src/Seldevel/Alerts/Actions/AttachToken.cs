/*
 * Plain data holder that pairs a token and a content id with a dictionary of named parameters,
 * exposed as read/write properties over private fields with no validation.
 */
using System.Collections.Generic;
using System.Reflection;
using Seldevel.Settings;
using Seldevel.Common;
using Seldevel.Model;

namespace Seldevel.Alerts.Actions
{
	[Obfuscation(ApplyToMembers = true)]
	public class AttachToken
	{
		private string _token;
		private string _contentId;
		private Dictionary<string, object> _params;

		public string Token
		{
			get => _token;
			set => _token = value;
		}
		
		public string ContentId
		{
			get => _contentId;
			set => _contentId = value;
		}
		
		public Dictionary<string, object> Params
		{
			get => _params;
			set => _params = value;
		}

	}
}
