using Microsoft.Extensions.Logging;

namespace welreTix.netcore.Controller.VirtualMachineController
{
    /// <summary>
    /// Holds the one virtual machine controller of this host (GlobalData.GlobalVirtualMachineController):
    /// Hyper-V on Windows, Proxmox where its `qm` tool is installed, otherwise QEMU (libvirt's `virsh`).
    /// </summary>
    public class GlobalVirtualMachineController
    {
        private readonly ILogger<object> _logger;

        public IVirtualMachineController VirtualMachineController { get; private set; }

        public VirtualDeviceControllerType ControllerType { get; private set; } = VirtualDeviceControllerType.None;

        public GlobalVirtualMachineController(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Picks the controller for this host and loads its machines; false when there is none.
        /// </summary>
        public async Task<bool> InitGlobalVirtualMachineController()
        {
            if (OperatingSystem.IsWindows())
            {
                VirtualMachineController = new HyperVController(_logger);
                ControllerType = VirtualDeviceControllerType.HyperV;
            }
            else if (ToolExists("qm"))
            {
                VirtualMachineController = new ProxmoxController(_logger);
                ControllerType = VirtualDeviceControllerType.Proxmox;
            }
            else if (ToolExists("virsh"))
            {
                VirtualMachineController = new QemuController(_logger);
                ControllerType = VirtualDeviceControllerType.QEMU;
            }
            else
            {
                _logger.LogInformation("GlobalVirtualMachineController: No supported virtualization platform detected.");
                return false;
            }
            _logger.LogInformation("GlobalVirtualMachineController: {ControllerType} controller registered.", ControllerType);
            return await VirtualMachineController.InitVirtualMachineController();
        }

        private static bool ToolExists(string tool)
        {
            string path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
            return path.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries)
                       .Any(dir => File.Exists(Path.Combine(dir, tool)));
        }
    }
}
