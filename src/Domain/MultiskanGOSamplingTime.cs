namespace Brimerel.MIP.Reader.MultiskanGO.Domain
{
    /// <summary>
    /// The sampling time sent with the measurement parameters. The device knows two: fast, which
    /// the fast measurement modes require, and precision. The other names are the ones the
    /// measurement and blank steps use for the same two values.
    /// </summary>
    public enum MultiskanGOSamplingTime
    {
        FastMeasurement = 0,
        Measurement250 = FastMeasurement,
        MST18ms = FastMeasurement,
        SPEED_15ms = FastMeasurement,
        Measurement1000 = 1,
        MST300ms = Measurement1000,
        PRECISION_300ms = Measurement1000
    }
}
