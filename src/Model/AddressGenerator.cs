/*
 * Hands out one machine address per call, either as consecutive IPv4 address strings or as host
 * names built from a prefix and a running number. The mode is checked on every call. NextIpAddress
 * and LastHostIndex carry each sequence's position between calls, so switching modes leaves the
 * other sequence where it stopped.
 */
using System;
using System.Net;

using Neurotec.ClusterConfigurator.ComponentModel;

namespace Neurotec.ClusterConfigurator.Model
{
	public class AddressGenerator : PropertyNotificationImplementation
	{
		#region Private fields

		private bool _useIpAddresses = true;
		private string _nextIpAddress = "192.168.0.1";
		private string _hostNamePrefix = "host";
		private int _lastHostIndex;

		#endregion

		#region Public properties

		public bool UseIpAddresses
		{
			get
			{
				return _useIpAddresses;
			}
			set
			{
				SetProperty("UseIpAddresses", ref _useIpAddresses, value);
			}
		}

		public string NextIpAddress
		{
			get
			{
				return _nextIpAddress;
			}
			set
			{
				SetProperty("NextIpAddress", ref _nextIpAddress, value);
			}
		}

		public string HostNamePrefix
		{
			get
			{
				return _hostNamePrefix;
			}
			set
			{
				SetProperty("HostNamePrefix", ref _hostNamePrefix, value);
			}
		}

		public int LastHostIndex
		{
			get
			{
				return _lastHostIndex;
			}
			set
			{
				SetProperty("LastHostIndex", ref _lastHostIndex, value);
			}
		}

		#endregion

		private string GetNextIpAddress(string address)
		{
			IPAddress ipaddr = IPAddress.Parse(address);

			Byte[] addrBytes = ipaddr.GetAddressBytes();
			addrBytes[3]++;

			if (addrBytes[3] == 255)
			{
				addrBytes[3] = 1;
				addrBytes[2]++;
				if (addrBytes[2] == 255)
				{
					addrBytes[2] = 0;
					addrBytes[1]++;
					if (addrBytes[1] == 255)
					{
						addrBytes[1] = 0;
						addrBytes[0]++;
						if (addrBytes[0] == 255)
						{
							throw new Exception("Failed to generate new IP address");
						}
					}
				}
			}

			return new IPAddress(addrBytes).ToString();
		}

		public string GetNextMachineAddress()
		{
			if (UseIpAddresses)
			{
				string addr = NextIpAddress;
				NextIpAddress = GetNextIpAddress(addr);
				return addr;
			}
			else
			{
				// Increments the field directly, bypassing the LastHostIndex setter; with prefix
				// "host" and index 0 this returns "host_1".
				_lastHostIndex++;
				return string.Format("{0}_{1}", _hostNamePrefix, _lastHostIndex);
			}
		}
	}
}
