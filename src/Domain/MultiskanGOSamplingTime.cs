namespace Brimerel.MIP.Reader.MultiskanGO.Domain
{
    /// <summary>
    /// The sampling time sent with the measurement parameters. The device knows two: fast, which
    /// the fast measurement modes require, and precision.
    /// </summary>
    public enum MultiskanGOSamplingTime
    {
        FastMeasurement = 0,
        PrecisionMeasurement = 1
    }
}
