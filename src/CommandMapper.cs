/*
 * Turns executable steps, single commands and instrument procedures into queues of instrument
 * commands, each of which sends one command string to the instrument when run. It also parses the
 * instrument's replies into responses and copies their data onto the instrument object and its
 * report generator. The handshake is staged: Handshake queues a fixed sequence, sets
 * HandshakeInProgress and starts a timer. When its last report command executes, an optional
 * sequence is added to NextCommands, and HandshakeDone runs after the last optional command or at
 * once if there is none. A timeout ends the handshake as failed, and an error reply received while
 * the handshake is in progress sets ErrorDuringHandshake, which HandshakeDone passes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Domain;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public partial class CommandMapper : BaseCommandMapper
    {
        #region Private definitions

        /// <summary>
        /// Passed unchanged as the monitoring-interval argument of every set-temperature command
        /// built here, both during the handshake and in the incubator update procedure.
        /// </summary>
        private const int TEMPERATURE_MONITORING_INTERVAL = 6000;
        /// <summary>
        /// Used to split a trimmed reply into tokens when checking whether a GetTemperatures reply
        /// has the seven-token form that the temperature parsing expects.
        /// </summary>
        private const char SEPARATOR_PARMS = ' ';

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor of command mapper
        /// </summary>
        public CommandMapper(IInstrument instrument) : base(instrument)
        {
        }
        #endregion

        /// <summary>
        /// The instrument seen as this reader's own Instrument type; because of the as-cast, it is
        /// null if the base instrument is of any other type.
        /// </summary>
        protected Instrument MultiskanGOInstrument
        {
            get { return Instrument as Instrument; }
        }

        #region Public API
        /// <summary>
        /// Returns an empty queue when GetCommands reports false, so callers never receive null.
        /// Otherwise it returns one command per command information object, in the order the step
        /// listed them.
        /// </summary>
        public override Queue<IInstrumentCommand> Map(IExecutableStep executableStep)
        {
            var commandsQueue = new Queue<IInstrumentCommand>();

            var commands = new List<ICommandInformation>();
            if (executableStep.GetCommands(commands))
            {
                foreach (var cmdInfo in commands)
                {
                    // The foreach variable is new on each pass, so each lambda keeps its own
                    // cmdInfo and sends its own command string, not the last one in the list.
                    var cmd = new InstrumentCommand(cmdInfo, () => Instrument.SendCommand(cmdInfo.CommandString));
                    commandsQueue.Enqueue(cmd);
                }
            }

            return commandsQueue;
        }

        /// <summary>
        /// Wraps a single command information object without queuing it; the string is read from
        /// cmdInfo only when the command runs.
        /// </summary>
        public override IInstrumentCommand Map(ICommandInformation cmdInfo)
        {
            return new InstrumentCommand(cmdInfo, () => Instrument.SendCommand(cmdInfo.CommandString));
        }

        /// <summary>
        /// Builds the start-up sequence in fixed order: version query, error acknowledge,
        /// temperature A/D offsets and start-up status reports, clock set to local time, status
        /// reporting on, then power save and incubator temperature reports.
        /// </summary>
        public override Queue<IInstrumentCommand> Handshake()
        {
            // Each entry below pairs a CommandInformation that carries only the command type with
            // a lambda that sends the string; report commands build their string as "REP "
            // followed by the integer value of the Reports member.
            var cmds = new Queue<IInstrumentCommand>();

            string cmdString;
            CommandType commandType;
            InstrumentCmdParser.ParseCmdGetVersion(out commandType, out cmdString);
            var getVersionInfo = new CommandInformation {CommandType = commandType};
            var cmdGetVersion = new InstrumentCommand(getVersionInfo, () => Instrument.SendCommand(cmdString));
            cmds.Enqueue(cmdGetVersion);

            cmds.Enqueue(CreateEAKCommand());

            var repTemperatureADOffsets = new CommandInformation {CommandType = CommandType.Reports};
            var cmdRepTemperatureADOffsets = new InstrumentCommand(repTemperatureADOffsets, () => Instrument.SendCommand("REP " + (int)Reports.TemperatureADOffsetsAndLimits));
            cmds.Enqueue(cmdRepTemperatureADOffsets);

            var repStartupStatus = new CommandInformation {CommandType = CommandType.Reports};
            var cmdRepStartupStatus = new InstrumentCommand(repStartupStatus, () => Instrument.SendCommand("REP " + (int)Reports.StartupStatus));
            cmds.Enqueue(cmdRepStartupStatus);

            string cmdStringSetDateTime;
            CommandType cmdTypeSetDateTime;
            // The clock command is formatted from DateTime.Now when the queue is built, not when
            // the command is sent.
            InstrumentCmdParser.ParseCmdSetDateTime(DateTime.Now, out cmdTypeSetDateTime, out cmdStringSetDateTime);
            var setDateTimeInfo = new CommandInformation {CommandType = cmdTypeSetDateTime};
            var cmdSetDateTime = new InstrumentCommand(setDateTimeInfo, () => Instrument.SendCommand(cmdStringSetDateTime));
            cmds.Enqueue(cmdSetDateTime);

            string cmdStringStatusReport;
            CommandType cmdTypeStatusReport;
            InstrumentCmdParser.ParseCmdSetStatusReport(true, out cmdTypeStatusReport, out cmdStringStatusReport);
            var setStatusReportInfo = new CommandInformation {CommandType = cmdTypeStatusReport};
            var cmdStatusReport = new InstrumentCommand(setStatusReportInfo, () => Instrument.SendCommand(cmdStringStatusReport));
            cmds.Enqueue(cmdStatusReport);

            var repPowerSave = new CommandInformation {CommandType = CommandType.Reports};
            var cmdRepPowerSave = new InstrumentCommand(repPowerSave, () => Instrument.SendCommand("REP " + (int)Reports.CurrentPowerSaveSetup));
            cmds.Enqueue(cmdRepPowerSave);

            var repIncubatorTemperature = new CommandInformation {CommandType = CommandType.Reports};
            var cmdRepIncubatorTemperature = new InstrumentCommand(repIncubatorTemperature, () => Instrument.SendCommand("REP " + (int)Reports.CurrentIncubatorTemperature));
            cmds.Enqueue(cmdRepIncubatorTemperature);

            // The optional sequence is built when this last report command fires Executed, not
            // now. It therefore reads HasCuvette and IncubatorSetTemperature at that time, after
            // the incubator temperature report has had its chance to set the latter.
            cmdRepIncubatorTemperature.Executed += (s, e) => NextCommands.Enqueue(OptionalHandshakeCommands());

            // HandshakeInProgress makes HandleReplyData record error replies as handshake errors
            // until HandshakeDone clears it; the timer's expiry calls HandleTimeout.
            HandshakeInProgress = true;
            StartTimer(TimeSpan.FromMilliseconds(10000));

            return cmds;
        }

        /// <summary>
        /// Builds zero, one or two commands: invalidate the cuvette blanks if the instrument has a
        /// cuvette, then resend the incubator set temperature if one is known. It also arranges for
        /// the handshake to finish after the last of these.
        /// </summary>
        private Queue<IInstrumentCommand> OptionalHandshakeCommands()
        {
            var cmds = new Queue<IInstrumentCommand>();
            CommandType commandType;

            if (MultiskanGOInstrument.HasCuvette)
            {
                string invalidateCmdString;
                CommandType invalidateType;
                InstrumentCmdParser.ParseCmdInvalidateCuvetteBlanks(out invalidateType, out invalidateCmdString);
                var invalidateCmdInfo = new CommandInformation {CommandType = invalidateType};
                var invalidateCmd = new InstrumentCommand(invalidateCmdInfo, () => Instrument.SendCommand(invalidateCmdString));
                cmds.Enqueue(invalidateCmd);
            }


            // int.MinValue stands for no known set temperature; Convert.ToUInt16 throws
            // OverflowException if the value is negative or above 65535.
            if (MultiskanGOInstrument.IncubatorSetTemperature != int.MinValue)
            {
                string temperatureCmdString;
                InstrumentCmdParser.ParseCmdSetTemperature(Convert.ToUInt16(MultiskanGOInstrument.IncubatorSetTemperature),false, TEMPERATURE_MONITORING_INTERVAL, out commandType, out temperatureCmdString);
                var temperatureCmdInfo = new CommandInformation {CommandType = commandType};
                var temperatureCmd = new InstrumentCommand(temperatureCmdInfo, () => Instrument.SendCommand(temperatureCmdString));
                cmds.Enqueue(temperatureCmd);
            }

            if (cmds.Count == 0)
            {
                // With nothing optional to send, the handshake ends here directly, because no
                // Executed event will arrive to call HandshakeDone.
                HandshakeDone();
            }
            else
            {
                // Hooking only the last command means HandshakeDone runs once, after every
                // optional command has executed.
                cmds.Last().Executed += (s, e) => { HandshakeDone(); };
            }

            return cmds;
        }

        /// <summary>
        /// Byebye cmd contains 2 commands: set status report and quit 
        /// <para>Set status report command  is not mandatory but good practice for the Mulltiskan family</para>
        /// </summary>
        /// <param name="isAppShutdown"></param>
        /// <returns></returns>
        public override Queue<IInstrumentCommand> Byebye(bool isAppShutdown = false)
        {
            // The status-report-off command is enqueued before quit, so it is sent while the
            // instrument still accepts commands.
            var commandsQueue = new Queue<IInstrumentCommand>();

            var cmdStringStatus = string.Empty;
            CommandType commandType;
            InstrumentCmdParser.ParseCmdSetStatusReport(false, out commandType, out cmdStringStatus);
            var setStatusReportCmdInfo = new CommandInformation {CommandType = commandType};
            var setStatusReportCmd = new InstrumentCommand(setStatusReportCmdInfo, () => Instrument.SendCommand(cmdStringStatus));

            var cmdStringQuit = string.Empty;
            InstrumentCmdParser.ParseCmdQuit(out commandType, out cmdStringQuit);
            var quitCmdInfo = new CommandInformation {CommandType = commandType};
            var quitCmd = new InstrumentCommand(quitCmdInfo, () => Instrument.SendCommand(cmdStringQuit));
            commandsQueue.Enqueue(setStatusReportCmd);
            commandsQueue.Enqueue(quitCmd);

            return commandsQueue;
        }

        /// <summary>
        /// Returns false for any error reply and true otherwise, including replies without data.
        /// Data replies are dispatched by command type: Ready carries version details, Log an error
        /// log entry, and Reports one of several report kinds.
        /// </summary>
        public override bool HandleReplyData(IResponse response)
        {
            // Any error while the handshake is in progress is only flagged here; HandshakeDone
            // later passes the flag to SetHandshakeDone and resets it.
            if (HandshakeInProgress && response.IsError)
            {
                ErrorDuringHandshake = true;
                return false;
            }

            if (response.IsError) return false;

            if (!response.HasData) return true;

            if (response.CommandType == CommandType.Ready)
            {
                // parse the version
                string versionName;
                uint majorVersion;
                uint minorVersion;
                uint build;
                string serialNumber;
                // Version name, serial number and the three version numbers are copied to the
                // instrument, and the handshake timer is then stopped.
                InstrumentCmdParser.ParseResponseGetVersion(response.ResponseString, out versionName, out majorVersion, out minorVersion, out build,
                    out serialNumber);
                MultiskanGOInstrument.Name = versionName;
                MultiskanGOInstrument.SerialNumber = serialNumber;
                MultiskanGOInstrument.MajorVersion = majorVersion;
                MultiskanGOInstrument.MinorVersion = minorVersion;
                MultiskanGOInstrument.Build = build;

                StopTimer();
            }
            else if (response.CommandType == CommandType.Log)
            {
                string logMessage, additionalInformation;
                uint logCompletionStatusCode;
                bool isError, isWarning;
                DateTime dateTime;

                InstrumentCmdParser.ParseRpyLog(response.ResponseString, out logCompletionStatusCode, out isError, out isWarning, out dateTime, out logMessage, out additionalInformation);

                // The completion status code is stored together with the readable message that
                // GetErrorMessage derives from it, the error and warning flags and false.
                MultiskanGOInstrument.ReportGenerator.AddErrorLog(logCompletionStatusCode, dateTime, MultiskanGOInstrument.GetErrorMessage((int)logCompletionStatusCode, isError, isWarning, false));
            }
            else if (response.CommandType == CommandType.Reports)
            {
                // Each if below tests the same report type, so at most one of them matches a given
                // reply; report types with no branch are accepted without storing anything.
                var reportResponseType = InstrumentCmdParser.GetReportResponseType(response.ResponseString);

                if (reportResponseType == Reports.TemperatureControlParameters)
                {
                    InstrumentCmdParser.TemperatureElements element;
                    HeatingElementParameter heatingElementParameter;
                    // The parser is given the temperature data elements already held by the report
                    // generator, and the parameter is stored only for the five heating-related
                    // elements listed below.
                    InstrumentCmdParser.ParseResponseReportTemperatureControlParameters(response.ResponseString, MultiskanGOInstrument.ReportGenerator.TemperatureDataElements, out element, out heatingElementParameter);
                    if (element == InstrumentCmdParser.TemperatureElements.BottomFront
                        || element == InstrumentCmdParser.TemperatureElements.BottomRear
                        || element == InstrumentCmdParser.TemperatureElements.TopRear
                        || element == InstrumentCmdParser.TemperatureElements.TopFront
                        || element == InstrumentCmdParser.TemperatureElements.CuvetteStation)
                    {
                        MultiskanGOInstrument.ReportGenerator.AddTemperatureControlParameter(element, heatingElementParameter);
                    }
                }

                if (reportResponseType == Reports.PositioningOffsets)
                {
                    float headStep, trackStep;
                    int headOffsetFactory, trackOffsetFactory, headOffsetCurrent, trackOffsetCurrent, headAlignment,
                        trackAlignment, plateOutOffset;
                    uint driftLimit, alignmentLimit;

                    InstrumentCmdParser.ParseResponseReportPositioningOffsets(response.ResponseString, out headStep, out trackStep, out headOffsetFactory, out trackOffsetFactory, out headOffsetCurrent, out trackOffsetCurrent, out headAlignment, out trackAlignment, out plateOutOffset, out driftLimit, out alignmentLimit);
                    // Raw positioning values are step counts converted to distances by multiplying
                    // with a step size; for example a head offset of 20 with a head step of 0.05
                    // is stored as 1.0. Track values, plate-out offset and alignment limit use the
                    // track step, while drift limit uses the head step.
                    var positionPositioningInfo = new PositioningOffsets
                    {
                        HeadStep = headStep,
                        TrackStep = trackStep,
                        HeadOffsetFactory = headOffsetFactory * headStep,
                        TrackOffsetFactory = trackOffsetFactory * trackStep,
                        HeadOffsetCurrent = headOffsetCurrent * headStep,
                        TrackOffsetCurrent = trackOffsetCurrent * trackStep,
                        HeadAlignment = headAlignment * headStep,
                        TrackAlignment = trackAlignment * trackStep,
                        PlateOutOffset = plateOutOffset * trackStep,
                        DriftLimit = driftLimit * headStep,
                        AlignmentLimit = alignmentLimit * trackStep
                    };
                    // Clearing before adding keeps only the latest positioning report; the same
                    // pattern is used for the A/D converter info below.
                    MultiskanGOInstrument.ReportGenerator.ClearXYPositionInfo();
                    MultiskanGOInstrument.ReportGenerator.AddXYPositionInfo(positionPositioningInfo);
                }

                if (reportResponseType == Reports.ADConverterInformation)
                {
                    long offset;
                    long repAdOffsetLimit;
                    float repAdNoise;
                    float repAdNoiseLimit;

                    InstrumentCmdParser.ParseResponseReportADConverterInfo(response.ResponseString, out offset, out repAdNoise, out repAdOffsetLimit, out repAdNoiseLimit);
                    var repADConverterInfo = new ADConverterInfo
                    {
                        Offset = offset,
                        Noise = repAdNoise,
                        OffsetLimit = repAdOffsetLimit,
                        NoiseLimit = repAdNoiseLimit
                    };
                    MultiskanGOInstrument.ReportGenerator.ClearADConverterInfo();
                    MultiskanGOInstrument.ReportGenerator.AddADConverterInfo(repADConverterInfo);
                }

                if (reportResponseType == Reports.StartupStatus)
                {
                    InstrumentCmdParser.ParseResponseReportStartupStatus(response.ResponseString, out StartupStatusReportItem checkItem, out ulong checkStatus);

                    // An Undefined item is left out of the report, but it is still passed on to
                    // SetStartupCheck as its integer value.
                    if (checkItem!= StartupStatusReportItem.Undefined)
                    {
                        MultiskanGOInstrument.ReportGenerator.AddStartupCheck(checkItem, (CheckStatus)checkStatus);
                    }

                    MultiskanGOInstrument.SetStartupCheck((int)checkItem, (CheckStatus)checkStatus);
                }

                if (reportResponseType == Reports.TemperatureADOffsetsAndLimits)
                {
                    int range1Offset, range2Offset;
                    uint minSet, maxSet;
                    int offsetLimit;
                    InstrumentCmdParser.ParseResponseReportTemperatureADOffsetsAndLimits(response.ResponseString, out range1Offset, out range2Offset, out minSet, out maxSet, out offsetLimit);
                    // Convert.ToInt16 throws OverflowException for minimum or maximum set
                    // temperatures above 32767.
                    MultiskanGOInstrument.ReportGenerator.AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits.MinSetTemperature, Convert.ToInt16(minSet));
                    MultiskanGOInstrument.ReportGenerator.AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits.MaxSetTemperature, Convert.ToInt16(maxSet));
                    MultiskanGOInstrument.ReportGenerator.AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits.Range1Offset, range1Offset);
                    MultiskanGOInstrument.ReportGenerator.AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits.Range2Offset, range2Offset);
                    MultiskanGOInstrument.ReportGenerator.AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits.OffsetErrorLimit, offsetLimit);
                }

                if (reportResponseType == Reports.MemoryPoolUsage)
                {
                    List<ulong> memories;
                    InstrumentCmdParser.ParseResponseReportMemoryPoolUsage(response.ResponseString, out memories);
                    // This loop and the similar ones below map list positions to enum values by
                    // casting the index, so the value at position 2 is stored under the enum value
                    // 2; the order of the parsed list must match the enum.
                    for (var i = 0; i < memories.Count(); i++)
                    {
                        MultiskanGOInstrument.ReportGenerator.AddMemoryUsage((InstrumentCmdParser.MemoryUsage)i, memories[i]);
                    }
                }

                if (reportResponseType == Reports.ReportStatistics)
                {
                    List<ulong> statistics;
                    InstrumentCmdParser.ParseResponseReportStatistics(response.ResponseString, out statistics);
                    for (var i = 0; i < statistics.Count(); i++)
                    {
                        MultiskanGOInstrument.ReportGenerator.AddStatisticsReport((InstrumentCmdParser.StatisticsReport)i, statistics[i]);
                    }
                }

                if (reportResponseType == Reports.DefaultPlateSettleDelays)
                {
                    List<uint> delays;
                    InstrumentCmdParser.ParseResponseReportSettleDelays(response.ResponseString, out delays);
                    for (var i = 0; i < delays.Count(); i++)
                    {
                        MultiskanGOInstrument.ReportGenerator.AddSettleDelay((InstrumentCmdParser.SettleDelays)i, delays[i]);
                    }
                }

                if (reportResponseType == Reports.GratingConstants)
                {
                    List<float> gratingConstants;
                    InstrumentCmdParser.ParseResponseReportGratingConstants(response.ResponseString, out gratingConstants);
                    for (var i = 0; i < gratingConstants.Count(); i++)
                    {
                        MultiskanGOInstrument.ReportGenerator.AddGratingConstant((InstrumentCmdParser.GratingConstants)i, gratingConstants[i]);
                    }
                }

                if (reportResponseType == Reports.CurrentIncubatorTemperature)
                {
                    uint setTemperature;
                    InstrumentCmdParser.ParseResponseReportIncubatorTemperature(response.ResponseString, out setTemperature);
                    // Stores the set temperature on the instrument; OptionalHandshakeCommands
                    // compares it with int.MinValue to decide whether to resend it.
                    MultiskanGOInstrument.IncubatorSetTemperature = Convert.ToInt16(setTemperature);
                }

                if (reportResponseType == Reports.SignalLevels)
                {
                    List<ulong> signalLevels;
                    InstrumentCmdParser.ParseResponseReportSignalLevels(response.ResponseString, out signalLevels);
                    for (var i = 0; i < signalLevels.Count(); i++)
                    {
                        MultiskanGOInstrument.ReportGenerator.AddSignalLevel((InstrumentCmdParser.SignalLevels)i, signalLevels[i]);
                    }
                }

                if (reportResponseType == Reports.CurrentPowerSaveSetup)
                {
                    PowerSaveMode powerSaveMode;
                    uint uiDelay;
                    InstrumentCmdParser.ParseResponseReportCurrentPowerSaveSetup(response.ResponseString, out powerSaveMode, out uiDelay);

                    // The power-save mode and delay from the report are applied to the instrument,
                    // then GetInstrument is called.
                    MultiskanGOInstrument.SetPowerSave(powerSaveMode, uiDelay);
                    MultiskanGOInstrument.GetInstrument();
                }
            }

            return true;
        }

        /// <summary>
        /// Fills every response with the status flags parsed from the raw string. Only for
        /// temperature replies does it also store per-element raw data in the report generator and
        /// set the averaged incubator and cuvette temperatures.
        /// </summary>
        public override IResponse ParseResponse(string response)
        {
            CommandType commandType;
            bool isInformationOnly;
            bool hasData;
            bool isExecuting;
            bool isExecuted;
            bool isError;
            bool isWarning;
            uint statusCode;

            InstrumentCmdParser.ParseResponse(response, out commandType, out isInformationOnly, out hasData, out isExecuting,
                out isExecuted, out isError, out isWarning, out statusCode);

            var resultResponse = CreateResponse(response, commandType, isInformationOnly, hasData, isExecuting, isExecuted, isError, isWarning, (int) statusCode);

            // Temperature parsing BEGIN
            if (commandType == CommandType.GetTemperatures && response.Trim().Split(SEPARATOR_PARMS).Length == 7)
            {
                // Reached only for GetTemperatures replies that split into exactly seven
                // space-separated tokens after trimming; any other shape is returned with status
                // flags only.
                uint resultFirstMeasurement, resultSecondMeasurement, resultThirdMeasurement, resultFourthMeasurement, resultFifthMeasurement,
                    resultSixthMeasurement;
                bool resultFirstMeasurementBelowRange, resultSecondMeasurementBelowRange, resultThirdMeasurementBelowRange, resultFourthMeasurementBelowRange,
                    resultFifthMeasurementBelowRange, resultSixthMeasurementBelowRange;
                bool resultFirstMeasurementOverRange, resultSecondMeasurementOverRange, resultThirdMeasurementOverRange, resultFourthMeasurementOverRange,
                    resultFifthMeasurementOverRange, resultSixthMeasurementOverRange;

                InstrumentCmdParser.ParseResponseTemperature(response, out resultFirstMeasurement, out resultFirstMeasurementBelowRange, out resultFirstMeasurementOverRange, out resultSecondMeasurement, out resultSecondMeasurementBelowRange,
                    out resultSecondMeasurementOverRange, out resultThirdMeasurement, out resultThirdMeasurementBelowRange, out resultThirdMeasurementOverRange, out resultFourthMeasurement,
                    out resultFourthMeasurementBelowRange, out resultFourthMeasurementOverRange, out resultFifthMeasurement, out resultFifthMeasurementBelowRange, out resultFifthMeasurementOverRange,
                    out resultSixthMeasurement, out resultSixthMeasurementBelowRange, out resultSixthMeasurementOverRange);

                // Previous readings are cleared so the report generator holds only this reply's
                // six elements. Measurements are assigned in order to bottom front, bottom rear,
                // top rear, top front, cuvette station and instrument internal.
                MultiskanGOInstrument.ReportGenerator.ClearTemperatureDataElements();

                var valueBottomFront = new TemperatureRawData
                {
                    Temperature = resultFirstMeasurement,
                    TemperatureBelowRange = resultFirstMeasurementBelowRange,
                    TemperatureOverRange = resultFirstMeasurementOverRange
                };
                MultiskanGOInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.BottomFront, valueBottomFront);

                var valueBottomRear = new TemperatureRawData
                {
                    Temperature = resultSecondMeasurement,
                    TemperatureBelowRange = resultSecondMeasurementBelowRange,
                    TemperatureOverRange = resultSecondMeasurementOverRange
                };
                MultiskanGOInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.BottomRear, valueBottomRear);

                var valueTopRear = new TemperatureRawData
                {
                    Temperature = resultThirdMeasurement,
                    TemperatureBelowRange = resultThirdMeasurementBelowRange,
                    TemperatureOverRange = resultThirdMeasurementOverRange
                };
                MultiskanGOInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.TopRear, valueTopRear);

                var valueTopFront = new TemperatureRawData
                {
                    Temperature = resultFourthMeasurement,
                    TemperatureBelowRange = resultFourthMeasurementBelowRange,
                    TemperatureOverRange = resultFourthMeasurementOverRange
                };
                MultiskanGOInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.TopFront, valueTopFront);

                var valueCuvetteStation = new TemperatureRawData
                {
                    Temperature = resultFifthMeasurement,
                    TemperatureBelowRange = resultFifthMeasurementBelowRange,
                    TemperatureOverRange = resultFifthMeasurementOverRange
                };
                MultiskanGOInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.CuvetteStation, valueCuvetteStation);

                var valueInstrumentInternal = new TemperatureRawData
                {
                    Temperature = resultSixthMeasurement,
                    TemperatureBelowRange = resultSixthMeasurementBelowRange,
                    TemperatureOverRange = resultSixthMeasurementOverRange
                };
                MultiskanGOInstrument.ReportGenerator.AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements.InstrumentInternal, valueInstrumentInternal);


                float incubatorTemp;
                float cuvetteTemp;
                InstrumentCmdParser.ParseResponseTemperatureAverages(response, out incubatorTemp, out cuvetteTemp);
                // The averages are divided by ten and rounded to one decimal; for example a raw
                // incubator value of 372 becomes 37.2.
                resultResponse.IncubatorTemperature = Math.Round(incubatorTemp / 10.0, 1);
                resultResponse.CuvetteTemperature = Math.Round(cuvetteTemp / 10.0, 1);

                // Only when temperature logging is required and the response carries run log data
                // is that data given a message, and possibly a warning severity.
                if (Instrument.IsTemperatureLoggingRequired && resultResponse.RunLogData != null)
                {
                    // A below- or over-range flag on any of the four plate elements raises the
                    // severity to Warning. The cuvette element counts only on instruments with a
                    // cuvette, and the internal element is not checked.
                    if (resultFirstMeasurementBelowRange || resultFirstMeasurementOverRange || resultSecondMeasurementBelowRange || resultSecondMeasurementOverRange
                        || resultThirdMeasurementBelowRange || resultThirdMeasurementOverRange || resultFourthMeasurementBelowRange || resultFourthMeasurementOverRange
                        || (MultiskanGOInstrument.HasCuvette && (resultFifthMeasurementBelowRange || resultFifthMeasurementOverRange)))
                    {
                        resultResponse.RunLogData.Severity = MIP.Platform.Domain.Severity.Warning;
                    }

                    // The message holds both averages with one decimal in invariant culture,
                    // separated by a space, for example "37.2 25.0".
                    resultResponse.RunLogData.Message =
                        $"{resultResponse.IncubatorTemperature.ToString("F1", CultureInfo.InvariantCulture)} {resultResponse.CuvetteTemperature.ToString("F1", CultureInfo.InvariantCulture)}";
                }
            }
            // Temperature parsing END
            return resultResponse;
        }

        /// <summary>
        /// Report requests go to GetReports, and disconnect yields an empty queue so nothing is
        /// sent. Power-save and incubator updates share one handler, and every other procedure is
        /// left to the base mapper.
        /// </summary>
        public override Queue<IInstrumentCommand> ExecuteInstrumentProcedure(IInstrumentProcedure procedure)
        {
            var instrumentProcedure = procedure.Procedure;

            switch (instrumentProcedure)
            {
                case InstrumentAsyncProcedures.GetReports:
                    return GetReports();
                case InstrumentAsyncProcedures.Disconnect:
                    return new Queue<IInstrumentCommand>();
                case InstrumentAsyncProcedures.PowerUpdate:
                case InstrumentAsyncProcedures.IncubatorSetTemperature:
                    return InstrumentExtraSettingsUpdate(procedure);

                default:
                    return base.ExecuteInstrumentProcedure(procedure);
            }
        }

        protected override string GetCmdString(CommandType cmdType)
        {
            return InstrumentCmdParser.CommandTypeToString(cmdType);
        }

        #endregion

        #region Override abstract members in parent

        /// <summary>
        /// Supplies the error-acknowledge string and type that the base mapper's CreateEAKCommand
        /// uses, which Handshake places second in its sequence.
        /// </summary>
        protected override void ParseCmdErrorAcknowledge(out CommandType cmdTypeEAK, out string cmdStringEAK)
        {
            InstrumentCmdParser.ParseCmdErrorAcknowledge(out cmdTypeEAK, out cmdStringEAK);
        }
        /// <summary>
        /// A timeout before the handshake finishes reports it as unsuccessful through the same path
        /// as a normal finish.
        /// </summary>
        protected override void HandleTimeout()
        {
            HandshakeDone(false);
        }

        #endregion
        #region Private methods
        /// <summary>
        /// The timer is stopped on every call, but the instrument is told only once per handshake:
        /// the first call clears HandshakeInProgress, so a later timeout or completion adds
        /// nothing. ErrorDuringHandshake is reset so the next handshake starts clean.
        /// </summary>
        protected override void HandshakeDone(bool success = true, int errorCode = 0, string errorMessage = null)
        {
            StopTimer();
            if (HandshakeInProgress)
            {
                Instrument.SetHandshakeDone(success, ErrorDuringHandshake, errorCode, errorMessage);
                HandshakeInProgress = false;
                ErrorDuringHandshake = false;
            }
        }

        /// <summary>
        /// Applies the requested setting to the instrument object first and then builds one command
        /// that sends it. The command's Executing event reports progress and its Executed event
        /// reports completion with the error flag, completion code and message.
        /// </summary>
        private Queue<IInstrumentCommand> InstrumentExtraSettingsUpdate(IInstrumentProcedure procedure)
        {
            Instrument.InstrumentAsyncProcedureStart(procedure.Procedure);
            var commandType = CommandType.CmdUnknown;
            var cmdString = string.Empty;

            var cmdsGetInstrumentExtraSettings = new Queue<IInstrumentCommand>();
            switch (procedure.Procedure)
            {
                case InstrumentAsyncProcedures.PowerUpdate:
                    {
                        // The power-save values are stored on the instrument before the command is
                        // sent, so the stored state reflects the request even if the instrument
                        // later rejects it.
                        MultiskanGOInstrument.SetPowerSave(((ExtraDataUpdateProcedure)procedure).PowerSave.Mode,((ExtraDataUpdateProcedure)procedure).PowerSave.UiDelay);
                        InstrumentCmdParser.ParseCmdSetPowerSaveSetup(((ExtraDataUpdateProcedure) procedure).PowerSave,out commandType, out cmdString);
                        break;
                    }
                case InstrumentAsyncProcedures.IncubatorSetTemperature:
                    {
                        // The requested temperature goes through Int16 and then UInt16; values
                        // outside 0 to 32767 make Convert throw OverflowException before any
                        // command is built.
                        MultiskanGOInstrument.IncubatorSetTemperature = Convert.ToInt16(((ExtraDataUpdateProcedure)procedure).IncubatorSetTemperature);
                        MultiskanGOInstrument.GetInstrument().IncubatorSetTemperature = MultiskanGOInstrument.IncubatorSetTemperature;
                        InstrumentCmdParser.ParseCmdSetTemperature(Convert.ToUInt16(MultiskanGOInstrument.IncubatorSetTemperature), false, TEMPERATURE_MONITORING_INTERVAL, out commandType, out cmdString);
                        break;
                    }

            }

            MultiskanGOInstrument.GetInstrument();
            var cmdInfo = new CommandInformation {CommandType = commandType};
            var cmd = new InstrumentCommand(cmdInfo, () => Instrument.SendCommand(cmdString));
            // Executing and Executed are what report this procedure's progress and completion
            // through the instrument's asynchronous procedure calls.
            cmd.Executing += (s, e) => Instrument.InstrumentAsyncProcedureeProgress(procedure.Procedure);
            cmd.Executed += (s, e) =>
            {
                var cmdEventArgs = e as InstrumentCmdEventArgs;

                Instrument.InstrumentAsyncProcedureDone(procedure.Procedure, cmdEventArgs.IsError,
                    cmdEventArgs.CompletionStatusCode, MultiskanGOInstrument.GetErrorMessage(cmdEventArgs.CompletionStatusCode, cmdEventArgs.IsError, cmdEventArgs.IsWarning, true));
            };
            cmdsGetInstrumentExtraSettings.Enqueue(cmd);
            return cmdsGetInstrumentExtraSettings;
        }

        #endregion
    }
}
