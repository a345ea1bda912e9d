/*
 * Holds an event subscription field and a WSEventListener for every local address on port 443,
 * created whenever an instance is constructed. Its start methods have empty bodies and return
 * completed tasks.
 */
using Intel.Manageability.Events;
using HLAPI.Services;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace welreTix.amtnew
{
    class SocketTrasnsprotLog
    {
        private Subscription _subscriptions;
        private WSEventListener _listener = new WSEventListener(IPAddress.Any, 443);

        // Конструктор класса
        internal SocketTrasnsprotLog()
        {
            // Конструктор ничего не делает
        }

        public async Task StartKVMLog()
        {
        }

        public async Task StartIderLog()
        {
        }
        public async Task StartOCRLog()
        {
        }

        public async Task StartBoot()
        {
        }
        public async Task StartErase()
        {
        }
    }
}
