/*
 * Metric or Imperial units; Metric is 0 and the default.
 */
namespace Synotec.Common.Utils
{
    public enum MeasurementType
    {
        Metric,
        Imperial
    }
}
