using System;

namespace welreTix.client.ServiceModels
{
    /// <summary>
    /// One agent release with its patch notes (patch notes window).
    /// </summary>
    public class AgentVersionInfo
    {
        public string AgentVersion { get; set; }
        public DateTime InsertDate { get; set; }
        public string PatchNodes { get; set; }
    }

    /// <summary>
    /// The agent version the backend offers this device.
    /// </summary>
    public class AgentVersionState
    {
        public string AgentVersion { get; set; }
    }

    /// <summary>
    /// The terms of use the user has to accept.
    /// </summary>
    public class AgbDataDto
    {
        public Guid AgbMandantId { get; set; }
        public Guid AgbResellerId { get; set; }
        public Guid? AgbCustomerId { get; set; }
        public string AgbText { get; set; }
    }

    /// <summary>
    /// The device's maintenance window.
    /// </summary>
    public class MaintenanceDto
    {
    }

    /// <summary>
    /// A ticket group of the device's customer.
    /// </summary>
    public class ResellerCustomerClientGroupDto
    {
    }

    /// <summary>
    /// Starts an attachment upload of PackageSize bytes.
    /// </summary>
    public class UploadAttachmentModel
    {
    }
}
