using Microsoft.Extensions.Logging;
using welreTix.netcore.Data;

namespace welreTix.netcore.Controller
{
    /// <summary>
    /// Takes over the customer and group the backend assigned in its answer to a device identity.
    /// </summary>
    public class ManageCustomerAssignedValues
    {
        private readonly ILogger<object> _logger;

        public ManageCustomerAssignedValues(ILogger<object> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// changedCustomerId is the new customer when the answer moved the device, else null.
        /// </summary>
        public bool UpdateCustomerAssignedValues(OcrDataResult result, out Guid? changedCustomerId)
        {
            changedCustomerId = null;
            if (result == null)
                return false;

            if (result.CustomerId.HasValue && result.CustomerId != GlobalData.CustomerId)
            {
                _logger.LogInformation($"Customer changed: {GlobalData.CustomerId} -> {result.CustomerId}");
                GlobalData.CustomerId = result.CustomerId;
                changedCustomerId = result.CustomerId;
            }

            if (result.GroupId.HasValue)
                GlobalData.GroupId = result.GroupId;

            return true;
        }
    }
}
