using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using WUApiLib;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// The technician's single-update jobs: delay an update for three days, ignore it, start its
    /// installation again. Delayed and ignored updates are hidden in Windows Update, so no search
    /// offers them; a delay older than three days is lifted at the next delay job.
    /// </summary>
    public partial class WindowsUpdateController
    {
        private const int UpdateDelayDaysForJob = 3;

        private static string DelayedUpdatesPath => Path.Combine(GlobalData.PATH_AGENT_DEPLOYMENTS, "WindowsUpdateDelays.json");

        public Task DelayUpdatesAsync(WindowsUpdateDelayData delayData)
        {
            var delayed = LoadDelayedUpdates();
            foreach (var expired in delayed.Where(x => (DateTime.UtcNow - x.LastDelayDate).TotalDays >= UpdateDelayDaysForJob).ToList())
            {
                SetUpdateHidden(expired.UpdateId, false);
                delayed.Remove(expired);
            }

            if (SetUpdateHidden(delayData.UpdateId, true))
            {
                delayed.RemoveAll(x => x.UpdateId == delayData.UpdateId);
                delayed.Add(delayData);
            }

            File.WriteAllText(DelayedUpdatesPath, JsonConvert.SerializeObject(delayed));
            return Task.CompletedTask;
        }

        public Task IngoreUpdatesAsync(WindowsUpdateIgnoreData ignoreData)
        {
            SetUpdateHidden(ignoreData.UpdateId, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts the installation of the named update again (title or KB number).
        /// </summary>
        public Task RestartUpdate(WindowsUpdateRestartData restartData)
        {
            return InitializeWindowsUpdatesTask(new List<string> { restartData.UpdateName }, new Progress<WindowsUpdateProgressData>(result =>
                _logger.LogInformation($"RestartUpdate {restartData.UpdateName}: {result.WuApiResult}")), new WindowsUpdateDelayData());
        }

        private List<WindowsUpdateDelayData> LoadDelayedUpdates()
        {
            try
            {
                if (File.Exists(DelayedUpdatesPath))
                    return JsonConvert.DeserializeObject<List<WindowsUpdateDelayData>>(File.ReadAllText(DelayedUpdatesPath)) ?? new List<WindowsUpdateDelayData>();
            }
            catch (Exception ex)
            {
                _logger.LogError("LoadDelayedUpdates: " + ex.Message);
            }
            return new List<WindowsUpdateDelayData>();
        }

        /// <summary>
        /// Hides (or shows again) the pending update with that id; false when Windows Update does
        /// not offer it.
        /// </summary>
        private bool SetUpdateHidden(Guid updateId, bool hidden)
        {
            try
            {
                var search = hidden ? PendingCriteria : PendingCriteria.Replace("IsHidden=0", "IsHidden=1");
                var updates = WindowsUpdateSearcher(search);
                if (updates == null)
                    return false;

                foreach (IUpdate update in updates)
                {
                    if (update?.Identity != null && Guid.TryParse(update.Identity.UpdateID, out var id) && id == updateId)
                    {
                        update.IsHidden = hidden;
                        _logger.LogInformation($"WUAPI update {update.Title} hidden: {hidden}");
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("SetUpdateHidden: " + ex.Message);
            }
            return false;
        }
    }
}
