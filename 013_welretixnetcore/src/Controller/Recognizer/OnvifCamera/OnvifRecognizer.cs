using welreTix.netcore.Controller.Recognizer.OnvifDiscovery;
using welreTix.netcore.Controller.Recognizer.OnvifDiscovery.Models;

namespace welreTix.netcore.Controller.Recognizer.OnvifCamera
{
    /// <summary>Finds ONVIF cameras by WS-Discovery (see Discovery).</summary>
    public class OnvifRecognizer : IRecognizer
    {
        private readonly CancellationTokenSource _source = new CancellationTokenSource();

        public List<DiscoveryDevice> Devices { get; set; }
        public bool IsDone { get; set; }

        public void Start()
        {
            _ = Task.Run(async () =>
            {
                try
                {
                    Devices = (await new Discovery().Discover(4000, _source.Token)).ToList();
                }
                catch (Exception)
                {
                }
                IsDone = true;
            });
        }

        public void Stop()
        {
            _source.Cancel();
        }
    }
}
