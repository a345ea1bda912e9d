/*
 * Describes a temporary or rented move of device RefDeviceId. It records the old and new mandant,
 * reseller, customer and optional customer group, along with a runtime and its type, time fields,
 * and flags for the move back and for deployments.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data;

public class TempOrRentDeviceMappingDto
{
    public Guid Id { get; set; }
    public Guid RefDeviceId { get; set; }
    public TempOrRentDeviceMappingType MappingType { get; set; }
    public TempOrRentDeviceMappingRuntimeType RuntimeType { get; set; }
    public int Runtime { get; set; }
    /// <summary>
    /// StartDateUTC, EndDateUTC and TriggeredUTC are nullable, so each stays null until it is set.
    /// </summary>
    public DateTime? StartDateUTC { get; set; }
    public DateTime? EndDateUTC { get; set; }
    public Guid Old_MandantId { get; set; }
    public Guid Old_ResellerId { get; set; }
    public Guid Old_CustomerId { get; set; }
    public Guid? Old_CustomerGroupId { get; set; }
    public Guid New_MandantId { get; set; }
    public Guid New_ResellerId { get; set; }
    public Guid New_CustomerId { get; set; }
    public Guid? New_CustomerGroupId { get; set; }
    public bool TriggerDeploymentsAfterReturn { get; set; }
    public string OrderedDeploymentList { get; set; }
    public bool BackMoveTriggered { get; set; }
    public DateTime? TriggeredUTC { get; set; }
}
