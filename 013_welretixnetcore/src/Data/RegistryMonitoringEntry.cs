/*
 * Identifies one registry value by root hive, path and name, and carries its value type and its
 * content as a string.
 */
using welreTix.netcore.Enum;
using System;

namespace welreTix.netcore.Data;

public class RegistryMonitoringEntry
{
    public RegistryRootPath RootPath { get; set; }

    public RegistryValueType ValueType { get; set; }

    public string SUID { get; set; }

    public string ValuePath { get; set; }

    public string ValueName { get; set; }

    public string ValueContent { get; set; }


}
