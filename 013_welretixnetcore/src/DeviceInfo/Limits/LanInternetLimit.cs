/*
 * Samples LAN or internet throughput into the shared GlobalData.UsageRate history and grades that
 * history against the CurrentRate baseline. ChangeLimitLevel runs an upload/download test when a
 * matching adapter is up, and appends the best adapter rate. IsTicket jumps to the top level when
 * enough samples show zero traffic. Otherwise it smooths the history with Kalman filters and maps
 * the weaker rate ratio to a threshold level.
 */
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace welreTix.netcore.DeviceInfo.Limits 
{
	public class LanInternetLimit : ILimit
	{
		public bool UseReverseValueOrder { get; set; }
		public bool IsActivState { get; set; }

		private static List<NetworkInterfaceType> NetworkTypes = new List<NetworkInterfaceType>
		{
			NetworkInterfaceType.Ethernet,
			NetworkInterfaceType.Ethernet3Megabit,
			NetworkInterfaceType.FastEthernetT,
			NetworkInterfaceType.FastEthernetFx,
			NetworkInterfaceType.Wireless80211,
			NetworkInterfaceType.AsymmetricDsl,
			NetworkInterfaceType.RateAdaptDsl,
			NetworkInterfaceType.SymmetricDsl,
			NetworkInterfaceType.VeryHighSpeedDsl,
			NetworkInterfaceType.GigabitEthernet
		};

		/// <summary>
		/// Returns true when interfaces can't be listed or a matching adapter is up, whether or not
		/// a sample gets added, and false when none is up.
		/// </summary>
		public bool ChangeLimitLevel()
		{
			NetworkInterface[] allNetworkInterfaces = null;
			try
			{
				allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
			}
			catch { }

			if (allNetworkInterfaces != null)
            {
				 allNetworkInterfaces = allNetworkInterfaces.Where(x => x.OperationalStatus == OperationalStatus.Up &&
				NetworkTypes.Any(y => y == x.NetworkInterfaceType)).ToArray();

				if (allNetworkInterfaces.Length > 0)
                {
					#region Überflüssige Einträge löschen

					// Drops one oldest sample per call even if the test below fails, so the
					// history settles at 61 entries: 61 → 60 → add → 61.
					if (GlobalData.UsageRate.Count > 60)
					{
						GlobalData.UsageRate.Remove(GlobalData.UsageRate[0]);
					}
					#endregion

					if (GlobalData.remoteRestClient.UploadDownloadTest().GetAwaiter().GetResult())
					{
						INetWorkInformation NetworkInformation = null;
						NetworkInformation = new NetworkInformationWindows();
						Rate _usageRate = new Rate();

						foreach (NetworkInterface adapter in allNetworkInterfaces)
						{
							Rate? _currentRate = null;
							try
							{
								_currentRate = NetworkInformation.GetNetworkRateValue(adapter.Description);
							}
							catch { }

							if (_currentRate != null)
							{
								// An adapter replaces the best only when both of its rates are
								// higher; if none qualifies, the freshly created Rate is still
								// added.
								if (_usageRate.DownloadRate < _currentRate.DownloadRate && _usageRate.UploadRate < _currentRate.UploadRate)
								{
									_usageRate = _currentRate;
								}
							}
						}

						GlobalData.UsageRate.Add(_usageRate);
					}

					return true;
				}
				else
				{
					return false;
				}
            }
			else
			{
				return true;
			}
        }

		public Rate CurrentRate { get; set; }

		/// <summary>
		/// Replaces CurrWarnLimit on every call. On a match it also writes CurrentLevel and
		/// CurrentValue into the passed warnlimit, then returns a copy; it returns null when no
		/// threshold lies below the ratio.
		/// </summary>
		public WarnLimitsDto IsTicket(WarnLimitsDto warnlimit, double prozent)
		{
			CurrWarnLimit = new List<WarnLimitsDto> { warnlimit };

			// With prozent 2 and 60 samples, 30 samples with a zero download or upload trigger
			// this branch. An empty history passes too, because 0 >= 0. The branch is taken only
			// while a higher level exists.
			if (GlobalData.UsageRate.Where(x => x.DownloadRate == 0d || x.UploadRate == 0d).Count() * prozent >= GlobalData.UsageRate.Count && 
				warnlimit.CurrentLevel + 1 < warnlimit.WarnlimitList.Count)
			{
				warnlimit.CurrentValue = 0d;

				return new WarnLimitsDto() {
					WarnlimitList = warnlimit.WarnlimitList, 
					CurrentLevel = warnlimit.WarnlimitList.Count -1, 
					CurrentValue = warnlimit.CurrentValue, 
					DeviceId = warnlimit.DeviceId, 
					Id = warnlimit.Id, 
					IsActive = warnlimit.IsActive,
					Type = warnlimit.Type
				};
			}
			else
			{
				// Both filters start at the baseline and are fed every sample but the last, and
				// the filter output for the last sample is the smoothed value.
				var _uploadFilter = new KalmanFilterBase(CurrentRate.UploadRate);
				var _downloadFilter = new KalmanFilterBase(CurrentRate.DownloadRate);

				foreach (var rate in GlobalData.UsageRate.Take(GlobalData.UsageRate.Count - 1))
				{
					_uploadFilter.Output(rate.UploadRate);
					_downloadFilter.Output(rate.DownloadRate);
				}

				Rate _filterRate = new Rate();
				double val = 0d;
				_filterRate.DownloadRate = _downloadFilter.Output(GlobalData.UsageRate.LastOrDefault().DownloadRate);
				_filterRate.UploadRate = _uploadFilter.Output(GlobalData.UsageRate.LastOrDefault().UploadRate);

				// Keeps the smaller ratio: download 40/100 gives 0.4 and upload 8/10 gives 0.8, so
				// val is 0.4.
				if (_filterRate.DownloadRate / CurrentRate.DownloadRate >= _filterRate.UploadRate / CurrentRate.UploadRate)
				{
					val = _filterRate.UploadRate / CurrentRate.UploadRate;
				}
				else
				{
					val = _filterRate.DownloadRate / CurrentRate.DownloadRate;
				}

				// Takes the lowest level whose Value is below val. With val 0.4 and thresholds
				// 0.9, 0.5 and 0.2 at levels 0, 1 and 2, this picks level 2.
				var _currentWarnLimitState = warnlimit.WarnlimitList.OrderBy(x => x.Level).FirstOrDefault(x => x.Value < val);

				if (_currentWarnLimitState != null)
				{
					warnlimit.CurrentLevel = _currentWarnLimitState.Level;
					warnlimit.CurrentValue = val;

					return new WarnLimitsDto()
					{
						WarnlimitList = warnlimit.WarnlimitList,
						CurrentLevel = warnlimit.CurrentLevel,
						CurrentValue = warnlimit.CurrentValue,
						DeviceId = warnlimit.DeviceId,
						Id = warnlimit.Id,
						IsActive = warnlimit.IsActive,
						Type = warnlimit.Type
					};
				}
			}

			return null;

		}

		public List<WarnLimitsDto> CurrWarnLimit { get; set; } = new List<WarnLimitsDto>();
	}
}
