/*
 * Raises an alert when the route to a host changes and adds hops that are not allowed. Each sample
 * looks up the route entry recorded at its timestamp. A route is used only if its device exists in
 * route storage. The route is compared with the one seen before, and an optional IP mask decides
 * which new hops are acceptable.
 */
using System;
using System.Linq;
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
	public class RouteChangedCondition : AlertCondition
	{
		public override string TypeID { get { return "RouteChangedCondition"; } }
		public override string TypeName { get { return StringTable.RouteChangedCondition; } }

		[Setting]
		public string RouteMask { get; set; } // for IPs

		[MetaUI.MetaSettingIgnore]
		RouteEntry PreviousRoute { get; set; }

		public override async Task NewSampleAsync( float sample, DateTime timeStamp )
		{
			IpMaskRule matchRule = null;
			// The mask is parsed again on every sample, so a change to RouteMask takes effect at
			// once.
			if( !String.IsNullOrEmpty( RouteMask ) )
				matchRule = IpMaskRule.Create( RouteMask );

			using var sql = await Collector.Profile().BeginTransactionAsync( timeStamp );

			var map = Collector.Profile().GetRouteCreationMap();
			Sample entry;
			// If no route was recorded at this timestamp, the state and the remembered route stay
			// as they were.
			if( map.TryGetValue( timeStamp, out entry ) )
			{
				var route = entry.Reference();
				bool okForMatch = Collector.Profile().GetRouteStorage().TryGetDevice( route.GetID() ) != null;
				if( okForMatch )
				{
					// The first route seen, or an unchanged route, only clears the state and is
					// stored.
					if( PreviousRoute != null && PreviousRoute != route )
					{
						foreach( var kvp in route.GetIpByTTLList() )
						{
							// Only TTL and IP pairs absent from the previous route count as new
							// hops.
							if( !PreviousRoute.GetIpByTTLList().Contains( kvp ) )
							{
								if( matchRule != null )
								{
									// With a mask, a new hop that matches it is accepted, and the
									// loop moves on to the next hop. A new hop outside the mask
									// alerts at once.
									CurrentConditionState = matchRule.IsMatch( kvp.Value.IPAddress ) ? AlertState.Clear : AlertState.Alert;

									if( CurrentConditionState == AlertState.Alert )
									{
										PreviousRoute = route;
										return;
									}
									else
										continue;
								}
								else
								{
									PreviousRoute = route;
									CurrentConditionState = AlertState.Alert;
									return;
								}
							}
						}

						// Every new hop was accepted by the mask. The state is clear, but
						// PreviousRoute is not replaced, so the next sample still compares against
						// the older route.
						CurrentConditionState = AlertState.Clear;
					}
					else
					{
						CurrentConditionState = AlertState.Clear;
						PreviousRoute = route;
					}
				}
			}

		}
	}
}
