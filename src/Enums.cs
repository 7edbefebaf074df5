/*
 * Named integer codes for the reader instrument: run states, measurement and shake modes, report
 * selectors, measurement device, sampling times, startup check items and a non-volatile parameter.
 * Renumbering a member changes what any integer stored or exchanged under that name means.
 */
namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public enum ReportStatus
    {
        Idle = 0,
        Working = 1,
        Measuring = 2,
        WaitingKineticIntervalExpiration = 3,
        WaitingTimerExpiration = 4,
        Shaking = 5,
        WaitingTemperature = 6,
        RunningPlateIn = 7,
        RunningPlateOut = 8,
        Aborting = 9
    }

    /// <summary>
    /// The values encode two choices: the low bit picks fast over precision and the next bit picks
    /// platewise over wellwise, so PlatewiseFastMode is 2 + 1 = 3.
    /// </summary>
    public enum MeasurementMode
    {
        WellwisePrecisionMode = 0,
        WellwiseFastMode = 1,
        PlatewisePrecisionMode = 2,
        PlatewiseFastMode = 3
    }

    public enum Reports
    {
        InstrumentSerialNumber = 0,
        InstrumentName = 1,
        DefaultPlate = 2,
        TemperatureControlParameters = 3,
        PositioningOffsets = 4,
        ADConverterInformation = 5,
        CurrentStepPositionsInSteppers = 6,
        StartupStatus = 7,
        TemperatureADOffsetsAndLimits = 8,
        MemoryPoolUsage = 9,
        ReportStatistics = 10,
        DefaultPlateSettleDelays = 11,
        PlateOutSensorState = 12,
        FanSpeedParameters = 13,
        MeasurementPeaks = 14,
        FlashAmplitudeAndADConverterGain = 15,
        GratingConstants = 16,
        CurrentIncubatorTemperature = 17,
        SignalLevels = 18,
        /// <summary>
        /// Written in hex, 0x15 is 21, so the numbering skips 19 and 20 after SignalLevels.
        /// </summary>
        CurrentPowerSaveSetup = 0x15
    }

    public enum ShakeMode
    {
        Background = 0,
        OnTimeAtEnd = 1,
        OnTimeAtBeginning = 2
    }

    public enum MeasurementDevice
    {
        Plate = 0,
        Cuvette = 1
    }

    /// <summary>
    /// Each step doubles the time in the member's name, from 10 ms at 0 to 160 ms at 4.
    /// </summary>
    public enum SamplingTime
    {
        SamplingTime10ms = 0,
        SamplingTime20ms = 1,
        SamplingTime40ms = 2,
        SamplingTime80ms = 3,
        SamplingTime160ms = 4
    }

    public enum StartupStatusReportItem
    {
        /// <summary>
        /// Undefined and CurrentSystemTickCountCheck share the value 0, so a 0 cannot tell them
        /// apart and converting 0 back to a name yields only one of them.
        /// </summary>
        Undefined = 0,
        CurrentSystemTickCountCheck = 0,
        PlateMovementStartupCheck = 1,
        PlateHeadMovementStartupCheck = 2,
        GratingMovementStartupCheck = 3,
        DiffractionFilterStartupCheck = 4,
        NonVolatileMemoryCheck = 5,
        ADConverterOffsetCheck = 6,
        ADConverterBackroundNoiseCheck = 7,
        TemperatureMeasurementElectronicsCheck = 8,
        LampOperationCheck = 9,
        IntegratorsOperationCheck = 10,
        PlatePositionStartupCheck = 11,
        CuvetteHardwareDetectionAndSerialNumberCheck = 12
    }

    public enum NonVolativeParameters
    {
        PowerSaveSetup = 5
    }
}
