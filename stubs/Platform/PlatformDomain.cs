// Stand-in for the host platform (Brimerel.MIP.Platform.Domain): command types, replies, protocol
// steps, the instrument description and report types, as the driver uses them. Not the real platform.
using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Platform.Domain
{
    public enum CommandType
    {
        CmdUnknown,
        PlateIn,
        PlateOut,
        Measure,
        Set,
        Ready,
        CuvettePositionSelect,
        SelectPlate,
        SelectFilters,
        ErrorAcknowlege,
        Reports,
        ReadNVMemory,
        GetNVMemory,
        WriteNVMemory,
        Quit,
        StatusReports,
        GetTemperatures,
        MeasurementParameters,
        Time,
        BlankData,
        QueryBlank,
        BlankAction,
        ShakePlate,
        Abort,
        Wait,
        Log,
        PowerParameter
    }

    public interface ICommandInformation
    {
        Guid Id { get; }

        CommandType CommandType { get; }

        string CommandString { get; }
    }

    public enum Severity
    {
        Info,
        Warning,
        Error
    }

    public class RunLogData
    {
        public Severity Severity { get; set; }

        public string Message { get; set; }
    }

    public interface IMeasurementData
    {
        bool Saturation { get; set; }
        int ExcitationWavelength { get; set; }
        double MeasurementValue { get; set; }
        int RelativeMeasurementTime { get; set; }
        Guid PlateId { get; set; }
        Guid StepID { get; set; }
        int WellX { get; set; }
        int WellY { get; set; }
        int WellPointX { get; set; }
        int WellPointY { get; set; }
        int Iteration { get; set; }
    }

    /// <summary>
    /// One reply line of the device, as the driver's mapper parsed it.
    /// </summary>
    public interface IResponse
    {
        string ResponseString { get; }
        CommandType CommandType { get; }
        bool IsInformationOnly { get; }
        bool HasData { get; }
        bool IsExecuting { get; }
        bool IsExecuted { get; }
        bool IsError { get; }
        bool IsWarning { get; }
        int StatusCode { get; }

        /// <summary>
        /// True for the reply that ends its command.
        /// </summary>
        bool IsCompleted { get; }

        Guid CommandId { get; set; }
        IMeasurementData MeasurementData { get; set; }
        double IncubatorTemperature { get; set; }
        double CuvetteTemperature { get; set; }

        /// <summary>
        /// Set only for information-only replies.
        /// </summary>
        RunLogData RunLogData { get; }
    }

    public class StepIterationChangedEventArgs : EventArgs
    {
        public bool IsInsideWellLoop { get; set; }
        public bool IsWellLoopIterationChanged { get; set; }
        public bool IsKineticIterationChanged { get; set; }
        public Guid DomainStepId { get; set; }
        public Guid? KineticLoopStepId { get; set; }
        public int? WellLoopCount { get; set; }
        public int? KineticLoopCount { get; set; }
        public int Iteration { get; set; }
        public int? WellLoopIteration { get; set; }
        public bool IsKineticLoopTimeLimited { get; set; }
        public Guid? WellLoopStepId { get; set; }
    }

    public enum StepType
    {
        PlateIn,
        PlateOut,
        Shaking,
        Pause,
        KineticLoop,
        PhotometricMeasurement,
        PhotometricLuminescenceMeasurement,
        PhotometricSpectrumMeasurement
    }

    public interface IProtocolStep
    {
        Guid Id { get; }

        StepType Type { get; }

        string Name { get; }
    }

    public class ProtocolStep : IProtocolStep
    {
        public ProtocolStep(StepType type)
        {
            Type = type;
        }

        public Guid Id { get; } = Guid.NewGuid();

        public StepType Type { get; private set; }

        public string Name { get; set; }
    }

    public class Protocol
    {
        public List<IProtocolStep> ProtocolSteps { get; } = new List<IProtocolStep>();
    }

    public enum CheckStatus
    {
        None = 0,
        Passed = 1,
        Failed = 2
    }

    public enum PowerSaveMode
    {
        Off = 0,
        LampOff = 1,
        StandBy = 2
    }

    public class PowerSave
    {
        public PowerSaveMode Mode { get; set; }

        /// <summary>
        /// Delay in minutes.
        /// </summary>
        public uint UiDelay { get; set; }
    }

    public class ExtraInstrumentSettings
    {
        public PowerSave PowerSave { get; set; }

        public bool PowerSaveSet { get; set; }
    }

    public class InstrumentType
    {
        public int Identifier { get; set; }
    }

    public static class InstrumentIdentification
    {
        public const int MULTISKAN_GO_ID = 1;

        public static InstrumentType GetInstrumentType(int identifier)
        {
            return new InstrumentType { Identifier = identifier };
        }
    }

    public enum InstrumentModuleType
    {
        Reader,
        Incubator,
        Optical,
        Cuvette
    }

    [Flags]
    public enum MeasurementTechnologyTypes
    {
        None = 0,
        Photometric = 1
    }

    [Flags]
    public enum MeasurementMethods
    {
        None = 0,
        Absolute = 1
    }

    public class InstrumentModule
    {
        public Guid Id { get; set; }
        public InstrumentModuleType InstrumentModuleType { get; set; }
        public MeasurementTechnologyTypes MeasurementTechnologyTypes { get; set; }
        public MeasurementMethods MeasurementMethods { get; set; }
    }

    /// <summary>
    /// The description of a connected instrument that the host keeps.
    /// </summary>
    public class Instrument
    {
        public Guid Id { get; set; }
        public InstrumentType InstrumentType { get; set; }
        public string SerialNumber { get; set; }
        public short MajorVersion { get; set; }
        public short MinorVersion { get; set; }
        public short Build { get; set; }
        public int IncubatorSetTemperature { get; set; }
        public ICollection<InstrumentModule> InstrumentModules { get; } = new List<InstrumentModule>();
        public ExtraInstrumentSettings ExtraSettings { get; private set; }

        public void UpdateExtraSettings(ExtraInstrumentSettings settings)
        {
            ExtraSettings = settings;
        }
    }

    public enum ReportType
    {
        SystemInformation,
        StartupStatus,
        MemoryUsage,
        Report,
        Temperatures,
        TemperatureControlParameters,
        SettleDelays,
        XYPositionInfo,
        ADconverterInfo,
        GratingConstants,
        SignalLevels,
        ErrorLog,
        AssayFastStart,
        AssayIncubation,
        AssayReplicate,
        AssaySOR,
        Raw,
        Reduced
    }

    public class ErrorLogData
    {
        public uint Id { get; set; }
        public DateTime ErrorDate { get; set; }
        public string Description { get; set; }
    }

    public class ReportSection
    {
        public string Header { get; set; }
        public Dictionary<string, string> Data { get; set; }
        public Dictionary<uint, ErrorLogData> ErrorLogDatas { get; } = new Dictionary<uint, ErrorLogData>();
    }

    public class ReportData
    {
        public ReportType ReportType { get; set; }
        public List<ReportSection> Sections { get; } = new List<ReportSection>();
    }
}
