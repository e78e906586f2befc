/*
 * Raises an alert when the route recorded at a sample's time passes through a given IP address, or
 * through any address matching an optional mask. A route is checked only if its device exists in
 * route storage. If no route was recorded at that time, the state is left unchanged.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;

using CacheEntries;
using Events2;
using Seldevel.Common;
using Seldevel.Language;
using Seldevel.Network;
using Seldevel.Settings;

namespace Seldevel.Alerts.Conditions
{
	[Obfuscation( ApplyToMembers = true )]
	public class RouteHasIPCondition : AlertCondition
	{
		public override string TypeID { get { return "RouteHasIPCondition"; } }
		public override string TypeName { get { return StringTable.RouteHasIp; } }

		[Setting( "203.0.113.10" )]
		public string UserEnteredIP { get; set; }

		[Setting]
		public string AlertIPMask { get; set; } // for IPs

		public override async Task NewSampleAsync( float sample, DateTime timeStamp )
		{
			// IPAddress.Parse throws if UserEnteredIP is null or is not a valid address, so a bad
			// setting fails every sample.
			var IPForAlert = IPAddress.Parse( UserEnteredIP );

			IpMaskRule mask = null;
			if( !String.IsNullOrEmpty( AlertIPMask ) )
				mask = IpMaskRule.Create( AlertIPMask );

			using var sql = await Collector.Profile().BeginTransactionAsync( timeStamp );

			if( Collector.Profile().GetRouteCreationMap().TryGetValue( timeStamp, out var entry ) )
			{
				var route = entry.Reference();
				bool okForMatch = Collector.Profile().GetRouteStorage().TryGetDevice( route.GetID() ) != null;

				if( okForMatch )
				{
					if( mask != null )
					{
						// With a mask, a hop alerts if it falls inside the mask or equals the
						// entered address exactly.
						CurrentConditionState = route.GetIpByTTLList().Any( s => mask.IsMatch( s.Value.IPAddress ) ||
						s.Value.IPAddress.Equals( IPForAlert ) ) ?
												AlertState.Alert : AlertState.Clear;
					}
					else
					{
						// Without a mask, hops are compared with AddressClassifier.AreEqual
						// instead of Equals.
						CurrentConditionState = route.GetIpByTTLList().Any( s => global::A.AddressClassifier.AreEqual( s.Value.IPAddress, IPForAlert ) ) ?
												AlertState.Alert : AlertState.Clear;
					}
				}
			}
		}
	}
}
