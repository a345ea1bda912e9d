/*
 * Mandant starts at 1, so Reseller is 2 and Customer is 3.
 */
using System;

namespace welreTix.netcore.Enum;

public enum AItemAdminType
{
    Mandant = 1,

    Reseller,

    Customer
}
