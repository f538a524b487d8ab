/*
 * None is 0 and the default; HostedGet is the only other connector.
 */
namespace Synotec.Mobile.Models
{
    public enum DataSourceConnectorType
    {
        None,
        HostedGet
    }
}
