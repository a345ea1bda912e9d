// Stand-in for the Intel AMT SDK (a device): KVM setup of the device.
using System.Security;
using Intel.Manageability.Exceptions;

namespace Intel.Manageability.KVM
{
    public enum KVMPortsState
    {
        OnlySecure,
        BothSecureAndNonsecure,
        KVMEnabled_OptInServicePolicyDisabled,
        KVMEnabled_OptInServicePolicyEnabled
    }

    public class KVMCapabilities
    {
        public bool IsDefaultPortEnable { get; set; }
        public bool OptInPolicyEnable { get; set; }
    }

    public interface IKVMSetup
    {
        KVMCapabilities GetCapabilities();
        void SetInterfaceState(bool enabled);
        void SetPortsState(KVMPortsState state);
        void SetOptInPolicy(bool enabled);
        void SetRFBPassword(SecureString password);
    }

    internal class KVMSetup : IKVMSetup
    {
        private readonly AmtDevice _device;

        internal KVMSetup(AmtDevice device)
        {
            _device = device;
        }

        public KVMCapabilities GetCapabilities()
        {
            return _device.Read(d => new KVMCapabilities
            {
                IsDefaultPortEnable = d.KvmInterfaceEnabled && d.KvmPortsState != nameof(KVMPortsState.OnlySecure),
                OptInPolicyEnable = d.KvmOptInPolicy
            });
        }

        public void SetInterfaceState(bool enabled)
        {
            _device.Change(d => d.KvmInterfaceEnabled = enabled);
        }

        public void SetPortsState(KVMPortsState state)
        {
            if (!_device.Read(d => d.KvmInterfaceEnabled))
            {
                throw new ManageabilityException("KVM interface is disabled");
            }
            _device.Change(d => d.KvmPortsState = state.ToString());
        }

        public void SetOptInPolicy(bool enabled)
        {
            _device.Change(d => d.KvmOptInPolicy = enabled);
        }

        /// <summary>
        /// The RFB password of port 5900 must be exactly 8 characters.
        /// </summary>
        public void SetRFBPassword(SecureString password)
        {
            if (password == null || password.Length != 8)
            {
                throw new ManageabilityException("RFB password must be 8 characters");
            }
            _device.Change(d => d.KvmRfbPasswordSet = true);
        }
    }
}
