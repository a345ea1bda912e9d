/*
 * Third-party license kinds for a customer, with None as the zero default.
 */
namespace welreTix.netcore.Data
{
    public enum CustomerThirdpartyLicenseType
    {
        None,
        SecurepointAV
    }
}
