/*
 * Maps macOS network interfaces to display names, hardware types, routes and Wi-Fi signal data. It
 * does this by running networksetup and system_profiler and parsing their text or JSON output.
 * Names come from two passes merged in GetRegisteredNameForInterface: one listing of all hardware
 * ports, and per-service lookups driven by the service order list. On duplicate devices the first
 * pass wins. Each helper starts a process, waits for it to exit, then reads stdout and stderr,
 * echoing any stderr to the console.
 */
using System;
using System.Collections.Generic;
using MagHubClient;
using System.Linq;
using System.Net;
using System.Diagnostics;
using Newtonsoft.Json.Linq;
using CoreWlan;
using App.StringTables;
namespace GraphWidgets
{
	public class MacNetworkInterfaceLogic : MagHubClient.NetworkInterfacePlatformSpecificLogic
	{
		List<string> GetNetworkInterfacesUsingNetworkSetup()
		{
			var process2 = new Process()
			{
				StartInfo = new ProcessStartInfo
				{
					FileName = "/usr/sbin/networksetup",
					Arguments = "-listnetworkserviceorder",
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false,
					CreateNoWindow = true,
				}
			};
			process2.Start();
			process2.WaitForExit();
			var output2 = process2.StandardOutput.ReadToEnd();
			var errors2 = process2.StandardError.ReadToEnd();
			if (!String.IsNullOrEmpty(errors2))
			{

				Console.Write(process2.StartInfo.FileName + " " + process2.StartInfo.Arguments + StringCache.ErrorOutputSeparator() + errors2);
			}
			// Skip(1) drops the header line, and the remaining lines are returned unfiltered, so
			// InterfaceNamesInOrder gets this same raw list.
			var enumerable = output2.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Skip(1).ToList();
			return enumerable;
		}

		Dictionary<string, string> GetInterfacesStupid()
		{
			//interface to name.  
			var map = new Dictionary<string, string>();
			foreach(var index in GetNetworkInterfacesUsingNetworkSetup())
			{
				if (string.IsNullOrEmpty(index))
				{
					continue;
				}
				// Lines starting with '(' are skipped; every other line is appended to the
				// -listallhardwareports argument for its own process run.
				if (index.StartsWith("("))
				{
					continue;
				}
				var process = new Process()
				{
					StartInfo = new ProcessStartInfo
					{
						FileName = "/usr/sbin/networksetup",
						Arguments = "-listallhardwareports " 
						+ index + StringCache.HardwarePortArgumentSuffix(),
						RedirectStandardOutput = true,
						RedirectStandardError = true,
						UseShellExecute = false,
						CreateNoWindow = true,
					}
				};
				process.Start();
				process.WaitForExit();
				var output = process.StandardOutput.ReadToEnd();
				
				var errors = process.StandardError.ReadToEnd();
				if (!String.IsNullOrEmpty(errors))
				{

					Console.Write(process.StartInfo.FileName + " " + process.StartInfo.Arguments + StringCache.ErrorOutputSeparator() + errors);
				}
				// Each line is split at its first colon into a trimmed key and value, so 'Device:
				// en0' becomes (Device, en0). Lines without a colon, or with an empty side, are
				// dropped.
				var enumerable =
					output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(a => a.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries))
					.Where(a => a.Length == 2).Select(a => new KeyValuePair<string, string>(a[0].Trim(), a[1].Trim()));
				foreach (var keyValuePair in enumerable)
				{
					if (keyValuePair.Key.StartsWith("Device"))
					{
						// The key is the lowercased device so it matches the other pass when
						// merged, e.g. en0 maps to the service line plus ' (Interface: en0)'.
						map[keyValuePair.Value.ToLowerInvariant()] = index + " (Interface: " + keyValuePair.Value + ")";
					}
				}
			}
			return map;
		}

		Dictionary<string, string> GetInterfacesSmart()
		{
			//interface to name.  
			var map = new Dictionary<string, string>();
			// If anything throws, the entries added so far are still returned.
			try
			{
				var process = new Process()
				{
					StartInfo = new ProcessStartInfo
					{
						FileName = "/usr/sbin/networksetup",
						Arguments = "-listallhardwareports",
						RedirectStandardOutput = true,
						RedirectStandardError = true,
						UseShellExecute = false,
						CreateNoWindow = true,
					}
				};
				process.Start();
				process.WaitForExit();
				var output = process.StandardOutput.ReadToEnd();

				var errors = process.StandardError.ReadToEnd();
				if (!String.IsNullOrEmpty(errors))
				{

					Console.Write(process.StartInfo.FileName + " " + process.StartInfo.Arguments + StringCache.ErrorOutputSeparator() + errors);
				}
				var enumerable2 =
					output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
					.Select(a => a.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries))
					.Where(a => a.Length == 2).Select(a => new KeyValuePair<string, string>(a[0].Trim(), a[1].Trim()));
				// This relies on the port name line coming just before its Device line: 'Hardware
				// Port: Wi-Fi' then 'Device: en0' maps en0 to 'Wi-Fi (Interface: en0)'.
				var lastName = string.Empty;
				foreach (var keyValuePair in enumerable2)
				{

					if (keyValuePair.Key.Equals("Device", StringComparison.OrdinalIgnoreCase))
					{
						map[keyValuePair.Value.ToLowerInvariant()] = lastName + " (Interface: " + keyValuePair.Value + ")";
					}
					lastName = keyValuePair.Value;
				}
			}
			catch 
			{
				//let's not worry if this doesn't work.
			}
			return map;
		}

		public Dictionary<string, string> GetRegisteredNameForInterface()
		{
			var map2 = GetInterfacesSmart();
			var map = GetInterfacesStupid();
			var array = new Dictionary<string, string>();
			foreach(var pair in map2)
			{
				// Add cannot collide here because map2's keys are already unique; TryAdd then
				// keeps the first pass's entry when both passes find a device.
				array.Add(pair.Key, pair.Value);
			}
			foreach(var pair in map)
			{
				array.TryAdd(pair.Key, pair.Value);
			}
			return array;
		}

		public Dictionary<string, string> GetInterfaceTypeForInterfaceMap()
		{
			var process = new Process()
			{
				StartInfo = new ProcessStartInfo
				{
					FileName = "/usr/sbin/system_profiler",
					Arguments = "SPNetworkDataType -json",
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					UseShellExecute = false,
					CreateNoWindow = true,
				}
			};
			process.Start();
			process.WaitForExit();
			var output = process.StandardOutput.ReadToEnd();
			var errors = process.StandardError.ReadToEnd();
			if (!String.IsNullOrEmpty(errors))
			{

				Console.Write(process.StartInfo.FileName + " " + process.StartInfo.Arguments + StringCache.ErrorOutputSeparator() + errors);
			}

			var json = JObject.Parse(output);
			// Takes the first property's array, then its first element, and reads that element's
			// _items array; any missing level yields an empty map.
			var roonObj = json.Children().FirstOrDefault()?.Children().FirstOrDefault()?.Children().FirstOrDefault();
			var interfacesArray = roonObj?.Value<JArray>("_items");
			var map = new Dictionary<string, string>();
			if (interfacesArray == null)
			{
				return map;
			}
			foreach (var child in interfacesArray.Children())
			{
				var deviceName = child.Value<string>("interface");
				var typeForDevice = child.Value<string>("hardware");
				if (string.IsNullOrEmpty(deviceName))
				{
					continue;
				}
				// TryAdd keeps the first entry for a repeated interface; these keys are not
				// lowercased, unlike the name maps.
				map.TryAdd(deviceName, typeForDevice);
			}
			return map;
		}

		public string GetIdForInterfaceUsedForTarget(string targetIp)
		{
			IPAddress addyRef;
			// A host name is resolved through DNS, and its first returned address is used.
			if (!IPAddress.TryParse(targetIp, out addyRef))
			{
				addyRef = System.Net.Dns.GetHostAddresses(targetIp).FirstOrDefault();

			}
			var networkInterface = F.NetworkInterfaceLocator.GetNetworkInterfaceForTraceroute(addyRef);
			var id = networkInterface.Id;

			return id;
		}

		public List<WirelessNetworkInterfaceSignalInformation> GetWirelessNetworkInterfaceSignalQuality()
		{
			var client = CWWiFiClient.SharedWiFiClient;

			var returnArray = new List<WirelessNetworkInterfaceSignalInformation>();
			foreach (var intr in client.Interfaces)
			{
				// Only attached interfaces with a current SSID are reported, with RSSI and noise
				// cast to int; every interface is disposed whether reported or not.
				if (intr.DeviceAttached && !String.IsNullOrEmpty(intr.Ssid))
				{

					returnArray.Add(new WirelessNetworkInterfaceSignalInformation(intr.Name, (int)intr.RssiValue, (int)intr.NoiseMeasurement));
				}
				
				intr.Dispose();
			}
			return returnArray;
		}

		public List<string> InterfaceNamesInOrder()
		{
			return GetNetworkInterfacesUsingNetworkSetup();
		}
	}
}
