/*
 * Holds the Windows warn limit checkers and turns incoming warn limit settings into alerts. The
 * constructor seeds the checkers through InitializeWarnLimits. That method matches settings to
 * checkers by Id, toggles their active state, and uses SetCurrentLimit to build checkers for
 * settings left unmatched. Ping lets active checkers measure. GetWarnLimitsToSend has each
 * checker's IsTicket evaluate the active settings of its type and returns only escalations or
 * battery alerts.
 */
using welreTix.netcore.Data;
using welreTix.netcore.DeviceInfo.HardwareLibrary.Windows;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace welreTix.netcore.DeviceInfo.Limits
{
	public class LimitsFactoryWindows : IFactory
	{
		/// <summary>
		/// Set while Ping walks the checkers, so a Ping arriving during that time does nothing.
		/// </summary>
		private bool IsinLock { get; set; }
		private List<WarnLimitsDto> CurrWarnLimits { get; set; }
		private List<WarnLimitsDto> WarnLimitsToSend { get; set; }
		private List<WarnLimitsDto> WarnLimitsToSendNotActiv { get; set; }

		private int MeasureCount { get; set; }

		private List<ILimit> Limits { get; set; }

		public void Ping()
		{
			if (!IsinLock)
			{
				IsinLock = true;
				// The result of ChangeLimitLevel is ignored. An exception from one checker is
				// swallowed so the others still measure.
				foreach (var Limit in Limits.Where(x => x.IsActivState))
				{
					try
					{
						Limit.ChangeLimitLevel();
					}
					catch (Exception)
					{
					}
				}

				IsinLock = false;
			}
		}

		private void InitializeWarnLimits(List<WarnLimitsDto> currWarnLimits)
		{
			try
            {
				int _i = 0;
				foreach (WarnLimitsDto item in Limits)
				{
					GlobalData.logger.LogInformation($"#LIMITS InitializeWarnLimits - Limits: {_i} {item.Name} - {DateTimeOffset.Now}");
					_i++;
				}

				Limits.ForEach(x =>
				{
					// A setting belongs to this checker when its Id appears in the checker's
					// CurrWarnLimit. A checker with no matching setting is deactivated and skips
					// the removal below.
					WarnLimitsDto limit = currWarnLimits.FirstOrDefault(y => x.CurrWarnLimit.Any(z => z.Id == y.Id));
					if(limit == null)
                    {
						x.IsActivState = false;
						return;
                    }
					else
					{
						x.IsActivState = true;
						var lim = x.CurrWarnLimit.FirstOrDefault(y => y.Id == limit.Id);
						GlobalData.logger.LogInformation($"#LIMITS InitializeWarnLimits - lim: {lim.Id} {lim.Name} - limit: {limit.Id} {limit.Name} - {DateTimeOffset.Now}");
						// The level is recomputed only when some incoming threshold lacks a
						// counterpart with the same Id and Level and a Value within 0.01. It
						// counts thresholds at or below CurrentValue, or at or above it when
						// reversed: thresholds 50, 70 and 90 with a value of 75 give 2, or 1
						// reversed.
						if (limit.WarnlimitList.Count(y => lim.WarnlimitList.Any(z => z.Id == y.Id && z.Level == y.Level && Math.Abs(y.Value - z.Value) < 0.01)) != limit.WarnlimitList.Count)
						{
							if (x.UseReverseValueOrder)
							{
								lim.CurrentLevel = limit.WarnlimitList.Count(y => y.Value >= lim.CurrentValue);
							}
							else
							{
								lim.CurrentLevel = limit.WarnlimitList.Count(y => y.Value <= lim.CurrentValue);

							}
						}
					}
					GlobalData.logger.LogInformation($"#LIMITS InitializeWarnLimits - Limit Removed: {limit.Name} - {DateTimeOffset.Now}");
					// Removing the setting from the caller's list leaves only settings that no
					// checker owns, and each of those gets a new checker below.
					currWarnLimits.Remove(limit);
				});

				if (currWarnLimits != null && currWarnLimits.Count > 0)
				{
					foreach (var item in currWarnLimits)
					{
						ILimit _newLimit = SetCurrentLimit(item);
						GlobalData.logger.LogInformation($"#LIMITS InitializeWarnLimits - Limit added: {_newLimit.GetType()} - {DateTimeOffset.Now}");

						Limits.Add(_newLimit);
					}
				}
			}
            catch(Exception ex)
            {
				// An exception ends the pass, so the checkers after the failing one are neither
				// updated nor added.
				GlobalData.logger.LogError("InitializeWarnLimits EX:" + ex.Message);
            }
		}

		/// <summary>
		/// Builds a checker that holds just this setting and starts active. Any type without its
		/// own case, HddTempWarnLimit included, gets a HddTempWarnLimitWindows.
		/// </summary>
		private ILimit SetCurrentLimit(WarnLimitsDto warnLimit)
		{
			switch (warnLimit.Type)
			{
				case WarnLimitsEnum.CpuWarnlimit:
					return new CpuWarnLimitWindows() { CurrWarnLimit = warnLimit == null ? new List<WarnLimitsDto>() : new List<WarnLimitsDto>() { warnLimit }, IsActivState = true };
				case WarnLimitsEnum.FanSpeedLimit:
					return new FanSpeedWarnLimitWindows() { CurrWarnLimit = warnLimit == null ? new List<WarnLimitsDto>() : new List<WarnLimitsDto>() { warnLimit }, IsActivState = true };
				case WarnLimitsEnum.HddWarnlimit:
					return new HddUsageWarnLimitWindows() { CurrWarnLimit = warnLimit == null ? new List<WarnLimitsDto>() : new List<WarnLimitsDto>() { warnLimit }, IsActivState = true };
				case WarnLimitsEnum.RamWarnlimit:
					return new RamUsageLimitWindows() { CurrWarnLimit = warnLimit == null ? new List<WarnLimitsDto>() : new List<WarnLimitsDto>() { warnLimit }, IsActivState = true };
				case WarnLimitsEnum.AccuLimit:
					return new AccuWarnLimit() { CurrWarnLimit = warnLimit == null ? new List<WarnLimitsDto>() : new List<WarnLimitsDto>() { warnLimit }, IsActivState = true };
				case WarnLimitsEnum.TempWarnlimit:
					return new FanTemperatureLimit() { CurrWarnLimit = warnLimit == null ? new List<WarnLimitsDto>() : new List<WarnLimitsDto>() { warnLimit }, IsActivState = true };
				default:
					return new HddTempWarnLimitWindows() { CurrWarnLimit = warnLimit == null ? new List<WarnLimitsDto>() : new List<WarnLimitsDto>() { warnLimit }, IsActivState = true };
			}
		}

		/// <summary>
		/// Limits is still empty here, so all six seed entries go unmatched and each becomes a new
		/// checker.
		/// </summary>
		public LimitsFactoryWindows(int measurecount)
		{
			WarnLimitsToSend = new List<WarnLimitsDto>();
			WarnLimitsToSendNotActiv = new List<WarnLimitsDto>();

			Limits = new List<ILimit>();

			InitializeWarnLimits(new List<WarnLimitsDto>()
			{
				new WarnLimitsDto() { Type = WarnLimitsEnum.CpuWarnlimit },
				new WarnLimitsDto() { Type = WarnLimitsEnum.FanSpeedLimit },
				new WarnLimitsDto() { Type = WarnLimitsEnum.HddTempWarnLimit },
				new WarnLimitsDto() { Type = WarnLimitsEnum.HddWarnlimit },
				new WarnLimitsDto() { Type = WarnLimitsEnum.RamWarnlimit },
				new WarnLimitsDto() { Type = WarnLimitsEnum.TempWarnlimit }
			});

			MeasureCount = measurecount;
		}



		public List<WarnLimitsDto> GetWarnLimitsToSend(List<WarnLimitsDto> new_Limits)
		{
			List<WarnLimitsDto> _warnLimitsResult = new List<WarnLimitsDto>();

			foreach (var _currWarnLimit in Limits)
			{
				// A checker's type comes from its first stored setting, and checkers without one
				// are skipped.
				var currentType = _currWarnLimit.CurrWarnLimit?.FirstOrDefault()?.Type;
				if (currentType != null)
				{
					var _elements = new_Limits.Where(x => x.Type == currentType).ToList();

					if (_elements.Count != 0 && _elements.Count > 0)
					{
						foreach (var item in _elements)
						{
							if (item != null && item.IsActive)
							{
								// Only active items are evaluated, and a MeasureCount of 50 is
								// passed as 0.5.
								var _warnlimitResult = _currWarnLimit.IsTicket(item, MeasureCount / 100d);
								if (_warnlimitResult != null)
								{
									// A battery checker reports whenever the item is above level
									// 0, sending a trimmed copy without thresholds. Other checkers
									// report only when the level rises.
									if (_currWarnLimit is AccuWarnLimit && item.CurrentLevel > 0)
									{
										_warnLimitsResult.Add(new WarnLimitsDto()
										{
											IsActive = true,
											DeviceId = item.DeviceId,
											Id = item.Id,
											WarnlimitList = null,
											Name = item.Name
										});
									}
									else if (_warnlimitResult.CurrentLevel > item.CurrentLevel)
									{
										if (_currWarnLimit.CurrWarnLimit.FirstOrDefault().Type == WarnLimitsEnum.HddTempWarnLimit ||
											_currWarnLimit.CurrWarnLimit.FirstOrDefault().Type == WarnLimitsEnum.HddWarnlimit)
										{
											_warnlimitResult.HddInfo = item.HddInfo;
										}
										GlobalData.logger.LogInformation($"{_warnlimitResult.Id}-{_warnlimitResult.Name} hinzugefügt");

										_warnLimitsResult.Add(_warnlimitResult);

										// Writing the new level back to the caller's item keeps
										// the same level from being reported again on the next
										// call.
										item.CurrentLevel = _warnlimitResult.CurrentLevel;
									}
								}
							}
						}
					}
				}
			}

			return _warnLimitsResult;
		}
	}
}
