using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public partial class CommandMapper
    {
        /// <summary>
        /// The reports that HandleReplyData stores in the report generator.
        /// </summary>
        private static readonly Reports[] ReportsForReportGenerator =
        {
            Reports.TemperatureControlParameters,
            Reports.PositioningOffsets,
            Reports.ADConverterInformation,
            Reports.StartupStatus,
            Reports.TemperatureADOffsetsAndLimits,
            Reports.MemoryPoolUsage,
            Reports.ReportStatistics,
            Reports.DefaultPlateSettleDelays,
            Reports.GratingConstants,
            Reports.CurrentIncubatorTemperature,
            Reports.SignalLevels,
            Reports.CurrentPowerSaveSetup
        };

        /// <summary>
        /// Refills the report generator from the device: a temperature reading first, because the
        /// temperature control parameters take the raw temperatures, then the reports and the error
        /// log, which is read anew rather than added to. Start, progress and completion are
        /// reported to the instrument as in InstrumentExtraSettingsUpdate; completion follows the
        /// last command.
        /// </summary>
        private Queue<IInstrumentCommand> GetReports()
        {
            var procedure = InstrumentAsyncProcedures.GetReports;
            Instrument.InstrumentAsyncProcedureStart(procedure);
            MultiskanGOInstrument.ReportGenerator.ClearErrorLogs();

            CommandType temperatureType, reportsType, logType;
            string temperatureCmdString, reportsCmdString, logCmdString;
            InstrumentCmdParser.ParseCmdGetTemperature(out temperatureType, out temperatureCmdString);
            InstrumentCmdParser.ParseCmdGetSelectedReports(ReportsForReportGenerator, out reportsType, out reportsCmdString);
            InstrumentCmdParser.ParseCmdLog(out logType, out logCmdString);

            var cmds = new Queue<IInstrumentCommand>();
            cmds.Enqueue(Map(new CommandInformation { CommandType = temperatureType, CommandString = temperatureCmdString }));
            cmds.Enqueue(Map(new CommandInformation { CommandType = reportsType, CommandString = reportsCmdString }));
            cmds.Enqueue(Map(new CommandInformation { CommandType = logType, CommandString = logCmdString }));

            foreach (var cmd in cmds)
            {
                cmd.Executing += (s, e) => Instrument.InstrumentAsyncProcedureeProgress(procedure);
            }

            cmds.Last().Executed += (s, e) =>
            {
                var cmdEventArgs = e as InstrumentCmdEventArgs;

                Instrument.InstrumentAsyncProcedureDone(procedure, cmdEventArgs.IsError,
                    cmdEventArgs.CompletionStatusCode, MultiskanGOInstrument.GetErrorMessage(cmdEventArgs.CompletionStatusCode, cmdEventArgs.IsError, cmdEventArgs.IsWarning, true));
            };

            return cmds;
        }
    }
}
