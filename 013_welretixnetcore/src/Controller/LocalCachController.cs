using welreTix.netcore.Data;
using welreTix.netcore.Enum;
using welreTix.netcore.Interfaces;
using Newtonsoft.Json;
using NLog;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// The device cache: LocalDeviceCache is the state last persisted to GlobalData.PATH_AGENT_LOCALCACHE,
    /// ActualDeviceCache the state the agent reads now. CompareAndSendCacheData persists the actual state
    /// when it differs.
    /// </summary>
    public class LocalCacheController
    {
        private readonly object _cacheLock = new object();

        public LocalCacheData LocalDeviceCache { get; private set; }

        public LocalCacheData ActualDeviceCache { get; private set; }

        /// <summary>
        /// Creating an instance has no side effects; InitLocalCache loads the cache.
        /// </summary>
        public LocalCacheController()
        {

        }

        /// <summary>
        /// Loads the persisted cache; a missing or unreadable file starts an empty one.
        /// </summary>
        public void InitLocalCache()
        {
            LocalCacheData loaded = null;
            try
            {
                if (File.Exists(GlobalData.PATH_AGENT_LOCALCACHE))
                {
                    loaded = JsonConvert.DeserializeObject<LocalCacheData>(File.ReadAllText(GlobalData.PATH_AGENT_LOCALCACHE));
                }
            }
            catch (Exception ex)
            {
                LogManager.GetCurrentClassLogger().Error("InitLocalCache: " + ex.Message);
            }
            lock (_cacheLock)
            {
                LocalDeviceCache = loaded ?? new LocalCacheData();
                ActualDeviceCache = Clone(LocalDeviceCache);
            }
        }

        public void UpdateActualCache(Action<LocalCacheData> update)
        {
            lock (_cacheLock)
            {
                update(ActualDeviceCache);
            }
        }

        /// <summary>
        /// Writes the actual cache to disk when it differs from the persisted one; true once both agree.
        /// </summary>
        public async Task<bool> CompareAndSendCacheData()
        {
            string actualJson;
            lock (_cacheLock)
            {
                actualJson = JsonConvert.SerializeObject(ActualDeviceCache);
                if (actualJson == JsonConvert.SerializeObject(LocalDeviceCache))
                {
                    return true;
                }
            }
            string tempPath = GlobalData.PATH_AGENT_LOCALCACHE + ".tmp";
            Directory.CreateDirectory(Path.GetDirectoryName(GlobalData.PATH_AGENT_LOCALCACHE));
            await File.WriteAllTextAsync(tempPath, actualJson);
            File.Move(tempPath, GlobalData.PATH_AGENT_LOCALCACHE, true);
            lock (_cacheLock)
            {
                LocalDeviceCache = JsonConvert.DeserializeObject<LocalCacheData>(actualJson);
            }
            return true;
        }

        private static LocalCacheData Clone(LocalCacheData data) =>
            JsonConvert.DeserializeObject<LocalCacheData>(JsonConvert.SerializeObject(data));
    }
}
