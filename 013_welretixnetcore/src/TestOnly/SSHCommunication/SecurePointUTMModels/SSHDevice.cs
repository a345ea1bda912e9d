/*
 * Holds a device's identity and hardware figures, with an identity comparison and a merge of
 * non-null identity fields.
 */
namespace welreTix.netcore.TestOnly.SSHCommunication.SecurePointUTMModels;

public class SSHDevice : IComparable<SSHDevice>
{
    public string? HostName { get; set; }
    public string? ProductName { get; set; }
    public string? SerialNumber { get; set; }
    public string? CPUName { get; set; }
    public double? CpuFrequency { get; set; }
    public double Memory { get; set; }
    public double? Storage { get; set; }

    /// <summary>
    /// Works as an identity check: 0 when other is null or when HostName, CPUName, ProductName and
    /// SerialNumber all match, 1 when any of them differs; CpuFrequency, Memory and Storage are not
    /// compared.
    /// </summary>
    public int CompareTo(SSHDevice? other)
    {
        if (other == null)
        {
            return 0;
        }
        if(this == null)
        {
            return -1;
        }
        else
        {
            if(other.HostName != HostName ||
               other.CPUName != CPUName ||
               other.ProductName != ProductName || 
               other.SerialNumber != SerialNumber)
            {
                return 1;
            }
            return 0;
        }


    }

    /// <summary>
    /// Overwrites each of the four identity fields with the given device's value when that value is
    /// non-null, so nulls never erase existing data and the hardware figures stay unchanged.
    /// </summary>
    public void Append(SSHDevice device)
    {
        if(device.HostName != null)
        {
           if(device.HostName != HostName)
            {
                HostName = device.HostName;
            } 
        }
        if (device.CPUName != null)
        {
            if (device.CPUName != CPUName)
            {
                CPUName = device.CPUName;
            }
        }
        if (device.ProductName != null)
        {
            if (device.ProductName != ProductName)
            {
                ProductName = device.ProductName;
            }
        }
        if (device.SerialNumber != null)
        {
            if (device.SerialNumber != SerialNumber)
            {
                SerialNumber = device.SerialNumber;
            }
        }

    }
}
