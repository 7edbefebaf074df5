using System;
using System.Collections.Generic;

using System.Globalization;
using System.Linq;
using System.Text;

using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Domain;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
	public static class InstrumentCmdParser
	{
		public enum ADConverterInfo {
			Offset,
			OffsetErrorLimit,
			Noise,
			NoiseErrorLimit
		};

		public enum GratingConstants {
			Plate,
			Cuvette
		};

		public enum MemoryUsage {
			PeakAllocated,
			CurrentlyAllocated,
			FileSystemFree
		};

		public enum PositioningOffsets {
			HeadStep,
			TrackStep,
			HeadOffsetFactory,
			TrackOffsetFactory,
			HeadOffsetCurrent,
			TrackOffsetCurrent,
			HeadAlignment,
			TrackAlignment,
			PlateOutOffset,
			DriftLimit,
			AlignmentLimit
		};

		public enum SettleDelays {
			CurrentDelay96,
			CurrentDelay384,
			CurrentDelayHead,
			CurrentDelayGrating,
			DefaultDelay96,
			DefaultDelay384,
			DefaultDelayHead,
			DefaultDelayGrating
		};

		public enum SignalLevels {
			PlateMeasureChannelMax,
			PlateMeasureChannelMin,
			PlateReferenceChannelMax,
			PlateReferenceChannelMin,
			CuvetteMeasureChannelMax,
			CuvetteMeasureChannelMin,
			CuvetteReferenceChannelMax,
			CuvetteReferenceChannelMin,
			FullScale
		};

		public enum StatisticsReport {
			OnTime,
			WorkTime,
			FlashCount,
			Plate96Count,
			Plate384Count,
			WellCount
		};

		public enum TemperatureADOffsetsLimits {
			Range1Offset,
			Range2Offset,
			MinSetTemperature,
			MaxSetTemperature,
			OffsetErrorLimit
		};

		public enum TemperatureElements {
			BottomFront,
			BottomRear,
			TopRear,
			TopFront,
			CuvetteStation,
			InstrumentInternal
		};

		const int MIN_KINETIC_COUNT = 1;
		const int MAX_KINETIC_COUNT = 1000;

		const char SEPARATOR_PARMS = ' ';

		/// <summary>
		/// These three-letter codes are the wire protocol. Both command building and reply parsing
		/// depend on them, so changing one breaks both directions.
		/// </summary>
		public static string CommandTypeToString(CommandType commandType)
		{
			switch (commandType) {
			case CommandType.PlateIn:
				return "PIN";
			case CommandType.PlateOut:
				return "POU";
			case CommandType.Measure:
				return "MEA";
			case CommandType.Set:
				return "SET";
			case CommandType.Ready:
				// The Ready type is sent as "VER", so the version query doubles as a readiness
				// check.
				return "VER";
			case CommandType.CuvettePositionSelect:
				return "SEL";
			case CommandType.SelectPlate:
				return "PLA";
			case CommandType.SelectFilters:
				return "FIL";
			case CommandType.ErrorAcknowlege:
				return "EAK";
			case CommandType.Reports:
				return "REP";
			case CommandType.ReadNVMemory:
				return "REA";
			case CommandType.GetNVMemory:
				return "GET";
			case CommandType.WriteNVMemory:
				return "PUT";
			case CommandType.Quit:
				return "QIT";
			case CommandType.StatusReports:
				return "SRE";
			case CommandType.GetTemperatures:
				return "TEM";
			case CommandType.MeasurementParameters:
				return "MPA";
            case CommandType.Time:
                return "TIM";			
            case CommandType.BlankData:
				return "BLD";
			case CommandType.QueryBlank:
				return "BLQ";
			case CommandType.BlankAction:
				return "BLA";
			case CommandType.ShakePlate:
				return "SHA";
			case CommandType.Abort:
				return "ABO";
			case CommandType.Wait:
				return "WAI";
			case CommandType.Log:
				return "LOG";
			case CommandType.PowerParameter:
				return "PAR";
			default:
				throw new NotImplementedException("Unkonwn command type");
			}
		}

		public static CommandType StringToCommandType(string command)
		{
			// Each code is a three-letter prefix, so "PIN" and "PINX" both map to PlateIn. Each
			// test must stay in step with CommandTypeToString. A null command throws
			// NullReferenceException.
			if (command.StartsWith(CommandTypeToString(CommandType.PlateIn)))
				return CommandType.PlateIn;
			else if (command.StartsWith(CommandTypeToString(CommandType.PlateOut)))
				return CommandType.PlateOut;
			else if (command.StartsWith(CommandTypeToString(CommandType.Measure)))
				return CommandType.Measure;
			else if (command.StartsWith(CommandTypeToString(CommandType.Set)))
				return CommandType.Set;
            else if (command.StartsWith(CommandTypeToString(CommandType.CuvettePositionSelect)))
                return CommandType.CuvettePositionSelect;
            else if (command.StartsWith(CommandTypeToString(CommandType.SelectPlate)))
                return CommandType.SelectPlate;
			else if (command.StartsWith(CommandTypeToString(CommandType.SelectFilters)))
				return CommandType.SelectFilters;
			else if (command.StartsWith(CommandTypeToString(CommandType.Ready)))
				return CommandType.Ready;
			else if (command.StartsWith(CommandTypeToString(CommandType.ErrorAcknowlege)))
				return CommandType.ErrorAcknowlege;
			else if (command.StartsWith(CommandTypeToString(CommandType.Reports)))
				return CommandType.Reports;
			else if (command.StartsWith(CommandTypeToString(CommandType.ReadNVMemory)))
				return CommandType.ReadNVMemory;
			else if (command.StartsWith(CommandTypeToString(CommandType.GetNVMemory)))
				return CommandType.GetNVMemory;
			else if (command.StartsWith(CommandTypeToString(CommandType.WriteNVMemory)))
				return CommandType.WriteNVMemory;
			else if (command.StartsWith(CommandTypeToString(CommandType.Quit)))
				return CommandType.Quit;
			else if (command.StartsWith(CommandTypeToString(CommandType.StatusReports)))
				return CommandType.StatusReports;
			else if (command.StartsWith(CommandTypeToString(CommandType.GetTemperatures)))
				return CommandType.GetTemperatures;
			else if (command.StartsWith(CommandTypeToString(CommandType.MeasurementParameters)))
				return CommandType.MeasurementParameters;
            else if (command.StartsWith(CommandTypeToString(CommandType.Time)))
                return CommandType.Time;

            else if (command.StartsWith(CommandTypeToString(CommandType.BlankData)))
				return CommandType.BlankData;
			else if (command.StartsWith(CommandTypeToString(CommandType.QueryBlank)))
				return CommandType.QueryBlank;
			else if (command.StartsWith(CommandTypeToString(CommandType.BlankAction)))
				return CommandType.BlankAction;
			else if (command.StartsWith(CommandTypeToString(CommandType.ShakePlate)))
				return CommandType.ShakePlate;
			else if (command.StartsWith(CommandTypeToString(CommandType.Abort)))
				return CommandType.Abort;
			else if (command.StartsWith(CommandTypeToString(CommandType.Wait)))
				return CommandType.Wait;
			else if (command.StartsWith(CommandTypeToString(CommandType.Log)))
				return CommandType.Log;
			else if (command.StartsWith(CommandTypeToString(CommandType.PowerParameter)))
				return CommandType.PowerParameter;
			else
				throw new NotImplementedException("Commantype is unknown");
		}

		/// <summary>
		/// Parses a status response from the instrument.
		/// </summary>
		public static void ParseResponse(string response, out CommandType commandType, out bool isInformationOnly, out bool hasData, out bool isExecuting, out bool isExecuted, out bool isError, out bool isWarning, out uint statusCode)
		{
            // Replies are split on single spaces after trimming, so two spaces in a row produce an
            // empty token and shift every later index by one.
            string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

            // Command type should always be there.
            commandType = InstrumentCmdParser.StringToCommandType(parameters[0]);

			// Evaluate if the command is executing.
			if (parameters.Length == 1)
			{
				isInformationOnly = false;
				isExecuting = true;
				isExecuted = false;
				isError = false;
				isWarning = false;
				statusCode = 0;
				hasData = false;
			}

			// Evaluate if the command is executed.
			else if (parameters.Length == 3
					 && parameters[1] == "END")
			{
				isInformationOnly = false;
				isExecuting = false;
				isExecuted = true;
				hasData = false;

				// Evaluate if there is an error.
				statusCode = Convert.ToUInt32(parameters[2]);
				// The status code is split into three bands: 0 means success, 1 to 99 is an error,
				// and 100 or more is a warning. For example, "TEM END 105" gives isWarning true
				// and statusCode 105.
				if (statusCode == 0)
				{
					isError = false;
					isWarning = false;
				}
				else if (statusCode < 100)
				{
					isError = true;
					isWarning = false;
				}
				else
				{
					isError = false;
					isWarning = true;
				}
			}

			else
			{
                // execution pending command response
				isInformationOnly = InstrumentCmdParser.IsInformationOnly(commandType);
				isExecuting = true;
				isExecuted = false;
				isError = false;
				isWarning = false;
				statusCode = 0;

				// IsDataCarryingCommand throws for a command type that is not listed in its
				// switch, so every new CommandType has to be added there as well.
				hasData = InstrumentCmdParser.IsDataCarryingCommand(commandType);
			}		
        }

		/// <summary>
		/// Checks if the command is only for getting information.
		/// </summary>
		static List<CommandType> _onlyInfoCommands =new List<CommandType> { CommandType.StatusReports, CommandType.GetTemperatures};
		/// <summary>
		/// StatusReports and TemperatureGet replies only report state. Everything else is treated
		/// as part of a command's result.
		/// </summary>
		public static bool IsInformationOnly(CommandType commandType)
		{
			if (_onlyInfoCommands.Contains(commandType))
				return true;

			return false;
		}

		public static bool IsDataCarryingCommand(CommandType commandType)
		{
			switch (commandType)
			{
				case CommandType.Measure:
				case CommandType.ErrorAcknowlege:
				case CommandType.Reports:
				case CommandType.ReadNVMemory:
				case CommandType.GetNVMemory:
				case CommandType.GetTemperatures:
				case CommandType.Time:
				case CommandType.Ready:
				case CommandType.QueryBlank:
				case CommandType.Log:
					return true;

				case CommandType.PlateIn:
				case CommandType.PlateOut:
				case CommandType.Set:
				case CommandType.CuvettePositionSelect:
				case CommandType.SelectPlate:
				case CommandType.SelectFilters:
				case CommandType.WriteNVMemory:
				case CommandType.StatusReports:
				case CommandType.MeasurementParameters:
				case CommandType.Wait:
				case CommandType.Quit:
				case CommandType.BlankData:
				case CommandType.BlankAction:
				case CommandType.ShakePlate:
				case CommandType.Abort:
				case CommandType.PowerParameter:
					return false;

				default:
					throw new ArgumentOutOfRangeException("Unknown command type");
			}

		}

        public static void ParseCmdLog(out CommandType commandType, out string commandString)
        {
			commandType = CommandType.Log;
			commandString = CommandTypeToString(commandType);
        }

		public static void ParseRpyLog(string response, out uint errorCode, out bool isError, out bool isWarning, out DateTime date, out string module, out string line)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);
			int numParameters = parameters.Length;

			// The log reply layout is "LOG code date time [module] [line]". The code uses the same
			// bands as status codes: 0 is none, 1 to 99 is an error, 100 or more is a warning.
			errorCode = Convert.ToUInt32(parameters[1]);

			// Evaluate if there is an error.

			if (errorCode == 0)
			{
				isError = false;
				isWarning = false;
			}
			else if (errorCode < 100)
			{
				isError = true;
				isWarning = false;
			}
			else
			{
				isError = false;
				isWarning = true;
			}

			// Tokens 2 and 3 are rejoined so FromInstrumentDateTime can split them again. A reply
			// shorter than four tokens throws IndexOutOfRangeException.
			date = FromInstrumentDateTime(String.Format("{0} {1}", parameters[2], parameters[3]));
			// The module and line tokens are optional. A missing token yields an empty string
			// rather than null. With seven or more tokens the line stays empty, because only
			// exactly six tokens fill it.
			if (numParameters >= 5)
				module = parameters[4];
			else
				module = string.Empty;

			if (numParameters == 6)
				line = parameters[5];
			else
				line = string.Empty;

		}

		public static void ParseRpyLog(string response, out string info)
		{
			string temp = response.Trim();

			// Strip first word.
			int index = temp.IndexOf(SEPARATOR_PARMS);

			// It must be "LOG".
			if (index != 3)
				throw new Exception("Wrong format");

			string commandString = temp.Substring(0, index);

			CommandType commandType = InstrumentCmdParser.StringToCommandType(commandString);

			if (commandType != CommandType.Log)
				throw new Exception("Wrong command type");

			// Strip again first word (until next separator) and space.
			info = temp.Substring(index + 1);
		}

		/// <summary>
		/// Parses a PIN command which will move the plate into the instrument.
		/// The command doesn't need any additional parameters.
		/// </summary>
		public static void ParseCmdPlateIn(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.PlateIn;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses a POU command which will move the plate out of the instrument.
		/// The command doesn't need any additional parameters.
		/// </summary>
		public static void ParseCmdPlateOut(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.PlateOut;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses an EAK command which will acknowledge the error.
		/// The command doesn't need any additional parameters.
		/// </summary>
		public static void ParseCmdErrorAcknowledge(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.ErrorAcknowlege;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses a VER command which will query the instrument info.
		/// The command doesn't need any additional parameters.
		/// </summary>
		public static void ParseCmdGetVersion(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.Ready;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses a QIT command which will put the instrument into the stand-by mode.
		/// The command doesn't need any additional parameters.
		/// </summary>
		public static void ParseCmdQuit(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.Quit;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses the response of the VER command ("VER ..."). It returns the 
		/// VER command type, the instrument name, major and minor version number, 
		/// build no and the serial number.
		/// </summary>
		public static void ParseResponseGetVersion(string response, out string instrumentName, out uint majorVersion, 
													out uint minorVersion, out uint build, out string serialNumber)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			// Instrument name.
			instrumentName = parameters[1];

			// Version number.
			string[] version = parameters[2].Split('.');
			majorVersion = Convert.ToUInt32(version[0]);
			minorVersion = Convert.ToUInt32(version[1]);
			build = Convert.ToUInt32(version[2]);

			// Serial number should be included.
			if (parameters.Length == 4)
				serialNumber = parameters[3];
			else
				serialNumber = String.Empty;
		}

		/// <summary>
		/// Parses a MEA command which will start a measuring.
		/// </summary>
		public static void ParseCmdMeasure(uint device, out CommandType commandType, out string commandString)
		{
			commandType = CommandType.Measure;
			commandString = String.Format("{0} {1}", CommandTypeToString(commandType), device);
		}

		/// <summary>
		/// Parses the response of a MEA command. It returns the command type, 
		/// the absorbance value, the reference time, the current row and column, 
		/// current wavelength and a repeat number.
		/// </summary>
		public static void ParseResponseMeasure(string response, out double absorbance, 
												out uint refTime, out uint row, out uint column, out uint wavelength, out uint repeat)
		{
			// The measurement reply has a fixed order: absorbance, reference time, row, column,
			// wavelength and repeat, in tokens 1 to 6.
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			// Absorbance is parsed with a dot as the decimal separator, whatever the current
			// culture. For example, "0.1234" gives 0.1234 even on a comma-decimal system.
			absorbance = StringToDouble(parameters[1]);
			refTime = Convert.ToUInt32(parameters[2]);
			row = Convert.ToUInt32(parameters[3]);
			column = Convert.ToUInt32(parameters[4]);
			wavelength = Convert.ToUInt32(parameters[5]);
			repeat = Convert.ToUInt32(parameters[6]);
		}

		/// <summary>
		/// Parses a PLA command which sets the plate dimensions
		/// </summary>
		public static void ParseCmdDefinePlate(uint rearLeftX, uint rearLeftY, uint frontRightX, uint frontRightY,
													uint columns, uint rows, out CommandType commandType,
													out string commandString)
		{
			commandType = CommandType.SelectPlate;

			StringBuilder cmdString = new StringBuilder();
			cmdString.Append(CommandTypeToString(commandType));
			cmdString.Append(" ");
			cmdString.Append(rearLeftX);
			cmdString.Append(" ");
			cmdString.Append(rearLeftY);
			cmdString.Append(" ");
			cmdString.Append(frontRightX);
			cmdString.Append(" ");
			cmdString.Append(frontRightY);
			cmdString.Append(" ");
			cmdString.Append(columns);
			cmdString.Append(" ");
			cmdString.Append(rows);

			commandString = cmdString.ToString();
		}

		public static void ParseCmdSetMeasureParameters(uint kineticCount, ulong kineticInterval, MultiskanGOSamplingTime samplingTime,
														MeasurementMode mode, out CommandType commandType, out string commandString)
		{
			commandType = CommandType.MeasurementParameters;

			// The kinetic count must lie in 1 to 1000 inclusive. Values outside that range throw
			// before any command text is built.
			if (kineticCount < MIN_KINETIC_COUNT)
				throw new CommandParsingException("Kinetic count under the accepted range for this instrument: " + kineticCount);

			if (kineticCount > MAX_KINETIC_COUNT)
				throw new CommandParsingException("Kinetic count above the accepted range for this instrument: " + kineticCount);

			// Both fast modes accept only the FastMeasurement sampling time. Any other combination
			// is rejected here rather than by the instrument.
			if (mode == MeasurementMode.WellwiseFastMode && samplingTime != MultiskanGOSamplingTime.FastMeasurement)
				throw new CommandParsingException("The measurement mode " + mode + " requires sampling time " + MultiskanGOSamplingTime.FastMeasurement);

			if (mode == MeasurementMode.PlatewiseFastMode && samplingTime != MultiskanGOSamplingTime.FastMeasurement)
				throw new CommandParsingException("The measurement mode " + mode + " requires sampling time " + MultiskanGOSamplingTime.FastMeasurement);

			StringBuilder cmdString = new StringBuilder();
			cmdString.Append(CommandTypeToString(commandType));
			cmdString.Append(" ");
			cmdString.Append(kineticCount);
			cmdString.Append(" ");
			cmdString.Append(kineticInterval);
			cmdString.Append(" "); 
			// The sampling time and mode are sent as their numeric enum values, so the enum
			// numbering has to match the instrument's codes.
			cmdString.Append((int)samplingTime);
			cmdString.Append(" ");
			cmdString.Append((int)mode);

			commandString = cmdString.ToString();
		}

		/// <summary>
		/// Parses a SEL command which will select the measure positions defined as a word-sized bit mask that 
		/// can be split into multiple commands if required.
		/// </summary>
		public static bool ParseCmdSelectMeasurePoints(bool[,] wellGrid, uint cmdMaxLength, IEnumerable<Point2D> wellLocations,
														uint numberOfColumnsInPlate, uint numberOfRowsInPlate,
														out CommandType commandType, out string commandString)
		{
			commandType = CommandType.CuvettePositionSelect;

			bool isRequestTruncated;
			// Four characters are reserved for the "SEL " prefix, so the masks fit cmdMaxLength
			// once the prefix is added. A cmdMaxLength below 4 wraps around as an unsigned value.
			// The return value reports whether not all wells fit into this command.
			string maskString = BoolArrayToHexMaskConverter.PointSequenceToHexMasks(wellGrid, cmdMaxLength - 4, wellLocations, numberOfColumnsInPlate, numberOfRowsInPlate, out isRequestTruncated, true, true);
			
			commandString = String.Format("{0} {1}", CommandTypeToString(commandType), maskString);

			return isRequestTruncated;
		}

		/// <summary>
		/// Parses a FIL command which will select the photometric wavelengths given.
		/// </summary>
		public static bool ParseCmdSelectPhotometricWavelengths(IEnumerable<uint> wavelengths, uint cmdMaxLength
															, out CommandType commandType, out string cmdString)
		{
			bool isCommandCreated = false;
			bool wavelengthFound = false;

			commandType = CommandType.SelectFilters;

			StringBuilder commandStringBuilder = new StringBuilder();

			commandStringBuilder.Append(CommandTypeToString(commandType));
			// Wavelengths are sent in ascending order, whatever order the caller gives them in.
			// Duplicates are kept.
			foreach (var wavelength in wavelengths.OrderBy(o => o))
			{
				commandStringBuilder.Append(" ");
				commandStringBuilder.Append(wavelength);
				wavelengthFound = true;
			}
			// No command is produced for an empty wavelength list, or when the full text would
			// exceed cmdMaxLength. In that case the result is false and the string is empty. For
			// example, "FIL 340 405 450" is 15 characters and needs cmdMaxLength of at least 15.
			if (!wavelengthFound || commandStringBuilder.Length > cmdMaxLength)
			{
				cmdString = String.Empty;
			}
			else
			{
				cmdString = commandStringBuilder.ToString();
				isCommandCreated = true;
			}
			
			return isCommandCreated;
		}
		
		/// <summary>
		/// Parses a FIL command which will select the photometric spectrum given.
		/// </summary>
		public static void ParseCmdSelectPhotometricSpectrum(uint startWavelength, uint stopWavelength, uint wavelengthStep,
															 out CommandType commandType, out string cmdString)
		{
			// The step is checked first, because the modulo below would divide by zero when it is
			// 0.
			if (wavelengthStep == 0)
				throw new CommandParsingException("Wavelength step must be > 0");
		
			if (startWavelength == stopWavelength)
				throw new CommandParsingException("Start and stop wavelengths can not be the same: start wavelength -> " + startWavelength + ", stop wavelength -> " + stopWavelength);
			
			// The span must be an exact multiple of the step. For example, 400 to 700 with step 5
			// is accepted, but step 7 leaves 6 over and throws. The subtraction is unsigned, so a
			// stop below the start wraps around before the modulo is taken.
			if (((stopWavelength - startWavelength) % wavelengthStep) != 0)
				throw new CommandParsingException("When stepping through the spectrum, stepping cannot exceed the range. Check the step value.");
			
			commandType = CommandType.SelectFilters;
			// A spectrum is sent as a range token, for example "FIL 400-700 5".
			cmdString = string.Format("{0} {1}-{2} {3}", CommandTypeToString(commandType), startWavelength, stopWavelength, wavelengthStep);
		}
		
		/// <summary>
		/// Parses a REP command which will query all Status report data available.
		/// </summary>
		public static void ParseCmdGetAllReports(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.Reports;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses a REP command which will query all specified reports in the given array.
		/// </summary>
		public static void ParseCmdGetSelectedReports(IEnumerable<Reports> reports,
													out CommandType commandType, out string commandString)
		{
			commandType = CommandType.Reports;
			StringBuilder commandStringBuilder = new StringBuilder(CommandTypeToString(commandType));

			foreach (Reports item in reports)
				commandStringBuilder.Append(string.Format(" {0}", (int)item));

			commandString = commandStringBuilder.ToString();
		}

		public static Reports GetReportResponseType(string response)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			// Token 1 of a report reply is the report number. The values in report replies start
			// at token 2.
			int reportType = Convert.ToInt32(parameters[1]);

			return (Reports)reportType;
		}
		
		/// <summary>
		/// Parses the response to REP 0 command.
		/// It returns the serial number of the instrument. This response is only returned if the HIL v1.0 command set is supported.
		/// </summary>
		public static void ParseResponseReportSerialNumber(string response,
				out string serialNumber)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			serialNumber = parameters[2];
		}

		/// <summary>
		/// Parses the response to REP 1 command.
		/// It returns the name of the instrument. This response is only returned if the HIL v1.0 command set is supported.
		/// </summary>
        public static void ParseResponseReportInstrumentName(string response,
                out string instrumentName)
        {
            string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

            // Spaces inside the name arrive as '&', so the name can travel as a single token. They
            // are turned back into spaces here.
            instrumentName = InstrumentCmdParser.FromInstrumentString(parameters[2]);
        }

		/// <summary>
		/// Parses the response to REP 3 command.
		/// It returns the actual temperature control values for heater and heat sink.
		/// </summary>
		public static void ParseResponseReportTemperatureControlParameters(string response, Dictionary<TemperatureElements, TemperatureRawData> temperatureData, out TemperatureElements element, out HeatingElementParameter values)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			// Token 2 selects the heating element by its TemperatureElements ordinal. Tokens 3 to
			// 5 are hundredths, so for example "150" becomes 1.5.
			element = (TemperatureElements)Convert.ToInt16(parameters[2]);
			values = new HeatingElementParameter()
			{
				Offset = InstrumentCmdParser.StringToFloat(parameters[3]) / 100,
				SlopeStart = InstrumentCmdParser.StringToFloat(parameters[4]) / 100,
				Slope = InstrumentCmdParser.StringToFloat(parameters[5]) / 100,
				LastChange = InstrumentCmdParser.FromInstrumentDateTime(String.Format("{0} {1}", parameters[6], parameters[7]))
			};

			TemperatureRawData rawTemp;
			// Without a raw reading for this element, Temperature is left at its default. Raw
			// readings are in tenths of a degree, so 372 becomes 37.2.
			temperatureData.TryGetValue(element, out rawTemp);
			if (rawTemp != null)
				values.Temperature = rawTemp.Temperature / 10f;
		}

		/// <summary>
		/// Parses the response to REP 4 command.
		/// It returns the current X/Y stepping and positioning offset values.
		/// </summary>
		public static void ParseResponseReportPositioningOffsets(string response, out float headStep, out float trackStep,
									out int headOffsetFactory, out int trackOffsetFactory, out int headOffsetCurrent, out int trackOffsetCurrent,
									out int headAlignment, out int trackAlignment, out int plateOutOffset, out uint driftLimit, out uint alignmentLimit)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			headStep = StringToFloat(parameters[2]);
			trackStep = StringToFloat(parameters[3]);
			// These offsets are parsed as 16-bit values, so a token outside the Int16 range throws
			// OverflowException even though the outputs are int.
			headOffsetFactory = Convert.ToInt16(parameters[4]);
			trackOffsetFactory = Convert.ToInt16(parameters[5]);
			headOffsetCurrent = Convert.ToInt16(parameters[6]);
			trackOffsetCurrent = Convert.ToInt16(parameters[7]);
			headAlignment = Convert.ToInt16(parameters[8]);
			trackAlignment = Convert.ToInt16(parameters[9]);
			plateOutOffset = Convert.ToInt16(parameters[10]);
			driftLimit = Convert.ToUInt16(parameters[11]);
			alignmentLimit = Convert.ToUInt16(parameters[12]);
		}

		/// <summary>
		/// Parses the response to REP 5 command
		/// It returns the current AD converter offset and noise values.
		/// </summary>
		public static void ParseResponseReportADConverterInfo(string response, out long offset, 
                out float noise, out long offsetLimit, out float noiseLimit)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			offset = Convert.ToInt64(parameters[2]);
			noise = StringToFloat(parameters[3]);
			offsetLimit = Convert.ToInt64(parameters[4]);
			noiseLimit = InstrumentCmdParser.StringToFloat(parameters[5]);
		}

		public static void ParseResponseReportStartupStatus_prev(string response, out uint reportItem, out ulong reportValue)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			reportItem = Convert.ToUInt32(parameters[2]);
			reportValue = Convert.ToUInt64(parameters[3]);
		}

		public static void ParseResponseReportStartupStatus(string response, out StartupStatusReportItem reportItem, out ulong reportValue)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			reportItem = (StartupStatusReportItem)Convert.ToUInt32(parameters[2]);
			reportValue = Convert.ToUInt64(parameters[3]);
		}

		/// <summary>
		/// Parses the response to REP 8 command.
		/// It returns the current temperature AD converter calibration offset and temperature error limit.
		/// </summary>
		public static void ParseResponseReportTemperatureADOffsetsAndLimits(string response, out int offset1, out int offset2, out uint minTemp, out uint maxTemp, out int offsetLimit)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			offset1 = Convert.ToInt32(parameters[2]);
			offset2 = Convert.ToInt32(parameters[3]);
			minTemp = Convert.ToUInt32(parameters[4]);
			maxTemp = Convert.ToUInt32(parameters[5]);
			offsetLimit = Convert.ToInt32(parameters[6]);
		}

		/// <summary>
		/// Parses the response to REP 9 command.
		/// It returns the current memory pool usage values.
		/// </summary>
		public static void ParseResponseReportMemoryPoolUsage(string response, out List<ulong> values)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			// Every token from index 2 onward becomes one entry, so the list length follows the
			// reply. The MemoryUsage enum gives the expected positions.
			var enumerator = parameters.Skip(2).GetEnumerator();
			var tempValues = new List<ulong>();

			while (enumerator.MoveNext())
			{
				string item = enumerator.Current;
				tempValues.Add(Convert.ToUInt64(item));
			}

			values = tempValues;
		}

		/// <summary>
		/// Parses the response to REP 10 command.
		/// It returns the current statistic values.
		/// </summary>
		public static void ParseResponseReportStatistics(string response, out List<ulong> values)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			// Entries are positional, in StatisticsReport order. An empty reply body gives an
			// empty list.
			var enumerator = parameters.Skip(2).GetEnumerator();
			var tempValues = new List<ulong>();

			while (enumerator.MoveNext())
			{
				string item = enumerator.Current;
				tempValues.Add(Convert.ToUInt64(item));
			}

			values = tempValues;
		}

		/// <summary>
		/// Parses the response to REP 11 command.
		/// It returns the current settle delay values.
		/// </summary>
		public static void ParseResponseReportSettleDelays(string response, out List<uint> values)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			var enumerator = parameters.Skip(2).GetEnumerator();
			var tempValues = new List<uint>();

			while (enumerator.MoveNext())
			{
				string item = enumerator.Current;
				// Each delay must fit in 16 bits, otherwise an OverflowException is thrown. The
				// SettleDelays enum gives the order.
				tempValues.Add(Convert.ToUInt16(item));
			}

			values = tempValues;
		}

		/// <summary>
		/// Parses the response to REP 16 command.
		/// It returns the currently used grating constant values.
		/// </summary>
		public static void ParseResponseReportGratingConstants(string response, out List<float> values)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			var enumerator = parameters.Skip(2).GetEnumerator();
			var tempValues = new List<float>();

			while (enumerator.MoveNext())
			{
				string item = enumerator.Current;
				// Grating constants are parsed with a dot as the decimal separator. The
				// GratingConstants enum gives the order.
				tempValues.Add(StringToFloat(item));
			}

			values = tempValues;
		}

		/// <summary>
		/// Parses the response to REP 17 command.
		/// It returns the current incubator temperature in hundredths of a degree Celsius.
		/// </summary>
		public static void ParseResponseReportIncubatorTemperature(string response, out uint temperature)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			temperature = Convert.ToUInt32(parameters[2]);
		}

		/// <summary>
		/// Parses the response to REP 18 command.
		/// It returns the maximum and minimum signal levels for plate and cuvette measurements and the full scale signal value.
		/// </summary>
		public static void ParseResponseReportSignalLevels(string response, out List<ulong> values)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			var enumerator = parameters.Skip(2).GetEnumerator();
			var tempValues = new List<ulong>();

			while (enumerator.MoveNext())
			{
				string item = enumerator.Current;
				// Entries follow the SignalLevels order, with full scale last.
				tempValues.Add(Convert.ToUInt64(item));
			}

			values = tempValues;
		}

		/// <summary>
		/// Parses the response to REP 21 command.
		/// It returns the current power setup.
		/// </summary>
		public static void ParseResponseReportCurrentPowerSaveSetup(string response, out PowerSaveMode mode, out uint delay)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			mode = (PowerSaveMode)Convert.ToUInt32(parameters[2]);
			delay = Convert.ToUInt32(parameters[3]);
		}

		/// <summary>
		/// Parses a TIM command which will read the instrument clock
		/// </summary>
		public static void ParseCmdGetDateTime(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.Time;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses a TIM command with parameters.
		/// </summary>
		public static bool ParseCmdSetDateTime(DateTime dt, out CommandType commandType, out string commandString)
		{
			bool ret = true;

			commandType = CommandType.Time;
			// The instrument clock accepts only years 1980 to 2107. Outside that range the method
			// returns false with an empty command instead of throwing.
			if (dt.Year < 1980 || dt.Year > 2107)
			{
				ret = false;
				commandString = string.Empty; 
			}
			else
			{
				// The date is sent as "dd.MM.yyyy HH:mm:ss", for example "TIM 05.03.2021
				// 14:07:09".
				commandString = String.Format("{0} {1}", CommandTypeToString(commandType), ToInstrumentDateTime(dt));
			}

			return ret;
		}

		/// <summary>
		/// Parses the response to TIM command.
		/// </summary>
		public static void ParseResponseDateTime(string response, out DateTime instrumentDateTime)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);
			string dateString = String.Format("{0} {1}", parameters[1], parameters[2]);
			instrumentDateTime = FromInstrumentDateTime(dateString);
		}

		/// <summary>
		/// Parses a BLD command which will invalidate cuvette blanks.
		/// </summary>
		public static void ParseCmdInvalidateCuvetteBlanks(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.BlankData;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses a BLQ command which will query cuvette blanks.
		/// </summary>
		public static void ParseCmdQueryCuvetteBlanks(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.QueryBlank;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses a BLQ command with UL_ID argument.
		/// </summary>
		public static void ParseCmdQueryCuvetteBlanks(out CommandType commandType, out string commandString, int ul_id)
		{
			commandType = CommandType.QueryBlank;
			commandString = String.Format("{0} {1}", CommandTypeToString(commandType), ul_id);
		}

		/// <summary>
		/// Parses the response to BLQ command.
		/// </summary>
		public static void ParseResponseQueryCuvetteBlanks(string response, out uint age)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			age = Convert.ToUInt32(parameters[1]);
		}

		/// <summary>
		/// Parses a BLA command which will ask to calibrate cuvette blanks.
		/// </summary>
		public static void ParseCmdCuvetteBlanks(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.BlankAction;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses a BLA command with UL_ID argument.
		/// </summary>
		public static void ParseCmdCuvetteBlanks(out CommandType commandType, out string commandString, int ul_id)
		{
			commandType = CommandType.BlankAction;
			commandString = String.Format("{0} {1}", CommandTypeToString(commandType), ul_id);
		}

		/// <summary>
		/// Parses a SRE command which will turn on / off the status report monitoring.
		/// </summary>
		public static void ParseCmdSetStatusReport(bool onOff, out CommandType commandType, out string commandString)
		{
			commandType = CommandType.StatusReports;
			// The monitoring on/off state is sent as "1" or "0".
			commandString = String.Format("{0} {1}", CommandTypeToString(commandType), FlagToString(onOff));
		}

		public static ReportStatus GetStatusReportStatus(string response)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			// Token 1 of an SRE reply selects the status kind. The kind-specific values start at
			// token 2.
			int statusType = Convert.ToInt32(parameters[1]);

			return (ReportStatus)statusType;
		}
		
		/// <summary>
		/// Parses the response to SRE 4 command.
		/// It returns time left until the kinetic interval wait expiration in milliseconds.
		/// </summary>
		public static void ParseStatusReportWaitKineticIntervalExpiration(string response, out ulong timeLeft)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			timeLeft = Convert.ToUInt64(parameters[2]);
		}

		/// <summary>
		/// Parses the response to SRE 5 command.
		/// It returns the WCLST(n) timer ID and the time left until the timer expiration in milliseconds.
		/// </summary>
		public static void ParseStatusReportWaitTimerExpiration(string response, out uint timer, out ulong timeLeft)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			timer = Convert.ToUInt32(parameters[2]);
			timeLeft = Convert.ToUInt64(parameters[3]);
		}

		/// <summary>
		/// Parses the response to SRE 7 command.
		/// It returns time left until the shaking has finished in milliseconds.
		/// </summary>
		public static void ParseStatusReportShaking(string response, out ulong timeLeft)
		{
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			timeLeft = Convert.ToUInt64(parameters[2]);
		}

		/// <summary>
		/// Parses a TEM command which will get the current temperature.
		/// </summary>
		public static void ParseCmdGetTemperature(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.GetTemperatures;
			commandString = CommandTypeToString(commandType);
		}

		/// <summary>
		/// Parses a TEM command which will set the target temperature.
		/// </summary>
		public static void ParseCmdSetTemperature(uint temperature, out CommandType commandType, out string commandString)
		{
			// Setting a target temperature reuses the TEM code. The value is passed on unscaled.
			commandType = CommandType.GetTemperatures;
			commandString = String.Format("{0} {1}", CommandTypeToString(commandType), temperature);
		}

		/// <summary>
		/// Parses a TEM command which will set the target temperature.
		/// The call will set the instrument to wait until the target temperature is reached.
		/// </summary>
		public static void ParseCmdSetTemperature(uint temperature, bool wait, out CommandType commandType, out string commandString)
		{
			commandType = CommandType.GetTemperatures;
			commandString = String.Format("{0} {1} {2}", CommandTypeToString(commandType), temperature, FlagToString(wait));
		}			

		/// <summary>
		/// Parses a TEM command which will set the target temperature.
		/// The call will set the instrument to wait until the target temperature is reached.
		/// Monitoring interval can be set here as well.
		/// </summary>
		public static void ParseCmdSetTemperature(uint temperature, bool wait, uint monitoringInterval, out CommandType commandType, out string commandString)
		{
			commandType = CommandType.GetTemperatures;
			// The wait flag is sent as "1" or "0", followed by the monitoring interval, for
			// example "TEM 370 1 60".
			commandString = String.Format("{0} {1} {2} {3}", CommandTypeToString(commandType), temperature, FlagToString(wait), monitoringInterval);
		}

		/// <summary>
		/// Parses the response to TEM command.
		/// It returns all temperature readings of the instrument.
		/// </summary>
		public static void ParseResponseTemperature(string response, out uint bottomFrontHeaterTemperature, out bool bottomFrontHeaterTemperatureBelowRange, out bool bottomFrontHeaterTemperatureOverRange,
													out uint bottomRearHeaterTemperature, out bool bottomRearHeaterTemperatureBelowRange, out bool bottomRearHeaterTemperatureOverRange,
													out uint topRearHeaterTemperature, out bool topRearHeaterTemperatureBelowRange, out bool topRearHeaterTemperatureOverRange,
													out uint topFrontHeaterTemperature, out bool topFrontHeaterTemperatureBelowRange, out bool topFrontHeaterTemperatureOverRange,
													out uint cuvetteStationTemperature, out bool cuvetteStationTemperatureBelowRange, out bool cuvetteStationTemperatureOverRange,
													out uint instrumentInternalTemperature, out bool instrumentInternalTemperatureBelowRange, out bool instrumentInternalTemperatureOverRange)
		{
			// The TEM reply gives six readings in a fixed order: bottom front, bottom rear, top
			// rear, top front, cuvette station and instrument internal.
			string[] parameters = response.Trim().Split(SEPARATOR_PARMS);

			ParseTemperature(parameters[1], out bottomFrontHeaterTemperature, out bottomFrontHeaterTemperatureBelowRange, out bottomFrontHeaterTemperatureOverRange);
			ParseTemperature(parameters[2], out bottomRearHeaterTemperature, out bottomRearHeaterTemperatureBelowRange, out bottomRearHeaterTemperatureOverRange);
			ParseTemperature(parameters[3], out topRearHeaterTemperature, out topRearHeaterTemperatureBelowRange, out topRearHeaterTemperatureOverRange);
			ParseTemperature(parameters[4], out topFrontHeaterTemperature, out topFrontHeaterTemperatureBelowRange, out topFrontHeaterTemperatureOverRange);

			ParseTemperature(parameters[5], out cuvetteStationTemperature, out cuvetteStationTemperatureBelowRange, out cuvetteStationTemperatureOverRange);

			ParseTemperature(parameters[6], out instrumentInternalTemperature, out instrumentInternalTemperatureBelowRange, out instrumentInternalTemperatureOverRange);
		}

		/// <summary>
		/// Parses the response to TEM command.
		/// It returns the average result of the instrument chamber and
		/// cuvette temperature readings.
		/// If the cuvette temperature or any one of the other temperatures shows
		/// an out of range value, NaN is returned.
		/// N.B. The overall temperature average does not include the cuvette station and the heat sink temperature
		/// </summary>
		public static void ParseResponseTemperatureAverages(string response, out float chamberAverageTemperature,
															out float cuvetteTemperature)
		{
			chamberAverageTemperature = 0;
			cuvetteTemperature = 0;

			uint bottomFrontHeaterTemperature;
			bool bottomFrontHeaterTemperatureBelowRange;
			bool bottomFrontHeaterTemperatureOverRange;
			uint bottomRearHeaterTemperature;
			bool bottomRearHeaterTemperatureBelowRange;
			bool bottomRearHeaterTemperatureOverRange;
			uint topRearHeaterTemperature;
			bool topRearHeaterTemperatureBelowRange;
			bool topRearHeaterTemperatureOverRange;
			uint topFrontHeaterTemperature;
			bool topFrontHeaterTemperatureBelowRange;
			bool topFrontHeaterTemperatureOverRange;
			uint cuvetteStationTemperature;
			bool cuvetteStationTemperatureBelowRange;
			bool cuvetteStationTemperatureOverRange;
			uint instrumentInternalTemperature;
			bool instrumentInternalTemperatureBelowRange;
			bool instrumentInternalTemperatureOverRange;

			float averageTemp = 0;
			int numActiveTemp = 0;

			ParseResponseTemperature(response, out bottomFrontHeaterTemperature, out bottomFrontHeaterTemperatureBelowRange, out bottomFrontHeaterTemperatureOverRange,
												out bottomRearHeaterTemperature, out bottomRearHeaterTemperatureBelowRange, out bottomRearHeaterTemperatureOverRange,
												out topRearHeaterTemperature, out topRearHeaterTemperatureBelowRange, out topRearHeaterTemperatureOverRange,
												out topFrontHeaterTemperature, out topFrontHeaterTemperatureBelowRange, out topFrontHeaterTemperatureOverRange,
												out cuvetteStationTemperature, out cuvetteStationTemperatureBelowRange, out cuvetteStationTemperatureOverRange,
												out instrumentInternalTemperature, out instrumentInternalTemperatureBelowRange, out instrumentInternalTemperatureOverRange);

			// Only the four heater readings count towards the chamber average. Out-of-range
			// readings are skipped rather than counted as 0. For example, 370, 372, "<MIN" and 374
			// average to 372.
			if (!(topFrontHeaterTemperatureBelowRange || topFrontHeaterTemperatureOverRange))
			{
				averageTemp += topFrontHeaterTemperature;
				++numActiveTemp;
			}

			if (!(bottomFrontHeaterTemperatureBelowRange || bottomFrontHeaterTemperatureOverRange))
			{
				averageTemp += bottomFrontHeaterTemperature;
				++numActiveTemp;
			}

			if (!(bottomRearHeaterTemperatureBelowRange || bottomRearHeaterTemperatureOverRange))
			{
				averageTemp += bottomRearHeaterTemperature;
				++numActiveTemp;
			}

			if (!(topRearHeaterTemperatureBelowRange || topRearHeaterTemperatureOverRange))
			{
				averageTemp += topRearHeaterTemperature;
				++numActiveTemp;
			}

			// An out-of-range cuvette reading is reported as NaN, not 0, so it cannot be mistaken
			// for a real temperature.
			if (!(cuvetteStationTemperatureBelowRange || cuvetteStationTemperatureOverRange))
			{
				cuvetteTemperature = cuvetteStationTemperature;
			}
			else
			{
				cuvetteTemperature = float.NaN;
			}
			// When all four heaters are out of range, NaN is returned instead of dividing by zero.
			if (numActiveTemp > 0)
			{
				chamberAverageTemperature = averageTemp / numActiveTemp;
			}
			else
			{
				chamberAverageTemperature = float.NaN;
			}
		}

		/// <summary>
		/// Parses a SHA command which will shake the plate.
		/// </summary>
		public static void ParseCmdShake(ulong totalTime, ulong onTime, ulong offTime, ushort amplitude,
										ushort frequency, ShakeMode mode, out CommandType commandType, out string commandString)
		{
			commandType = CommandType.ShakePlate;
			commandString = String.Format("{0} {1} {2} {3} {4} {5} {6}", CommandTypeToString(commandType), totalTime, 
										onTime, offTime, amplitude, frequency, (int)mode);
		}

		/// <summary>
		/// Parses a SHA command which will shake the plate.
		/// </summary>
		public static void ParseCmdShake(ulong totalTime, ulong onTime, ulong offTime, ShakeSpeed speed,
										 ShakeMode mode, out CommandType commandType, out string commandString)
		{
			ushort amplitude;
			ushort frequency;

			// Each speed maps to a fixed amplitude and frequency pair. The higher the speed, the
			// larger the amplitude and the lower the frequency value.
			switch (speed)
			{
				case ShakeSpeed.HighSpeed:
					amplitude = 15;
					frequency = 5;
					break;
				case ShakeSpeed.MedSpeed:
					amplitude = 3;
					frequency = 11;
					break;
				case ShakeSpeed.LowSpeed:
					amplitude = 1;
					frequency = 20;
					break;
				default:
					throw new ArgumentOutOfRangeException("Unknown shake speed");
			}

			ParseCmdShake(totalTime, onTime, offTime, amplitude, frequency, mode, out commandType, out commandString);
		}

		/// <summary>
		/// Parses a SHA command which will stop thing shaking.
		/// </summary>
		public static void ParseCmdStopShake(out CommandType commandType, out string commandString)
		{
			commandType = CommandType.ShakePlate;
			// The total, on and off times are all zero, with the medium-speed pair of 11 and 3
			// passed through unchanged.
			commandString = String.Format("{0} 0 0 0 11 3 0", CommandTypeToString(commandType));
		}

		/// <summary>
		/// Parses a WAI command which will activate countdown timer.
		/// </summary>
		public static void ParseCmdStartTimer(uint timer, uint time, out CommandType commandType, out string commandString)
		{
			commandType = CommandType.Wait;
			commandString = String.Format("{0} {1} {2}", CommandTypeToString(commandType), timer, time);
		}

		/// <summary>
		/// Parses a WAI command which will wait until countdown timer reaches zero.
		/// </summary>
		public static void ParseCmdWaitTimer(uint timer, out CommandType commandType, out string commandString)
		{
			commandType = CommandType.Wait;
			commandString = String.Format("{0} {1}", CommandTypeToString(commandType), timer);
		}

		/// <summary>
		/// Parses a PAR command which will set the power save mode.
		/// </summary>
		public static void ParseCmdSetPowerSaveSetup(PowerSave powerSaveSetup, out CommandType commandType, out string commandString)
		{
			commandType = CommandType.PowerParameter;
			// The PAR command names the power save parameter ahead of the mode number and the UI
			// delay.
			commandString = String.Format("{0} {1} {2} {3}", CommandTypeToString(commandType), (int)NonVolativeParameters.PowerSaveSetup, (int)powerSaveSetup.Mode, powerSaveSetup.UiDelay);
		}

		private static void ParseTemperature(string temperatureString, out uint temperature, out bool belowRange, out bool overRange)
		{
			// "<MIN" and ">MAX" are sentinel tokens. They set a flag and a temperature of 0. Any
			// other non-numeric text throws FormatException.
			if (temperatureString == "<MIN")
				belowRange = true;
			else
				belowRange = false;

			if (temperatureString == ">MAX")
				overRange = true;
			else
				overRange = false;

			if (belowRange || overRange)
				temperature = 0;
			else
				temperature = Convert.ToUInt32(temperatureString);
		}

		/// <summary>
		/// Any non-zero integer reads as true. Non-numeric text throws.
		/// </summary>
		private static bool StringtoFlag(string stringFlag)
		{
			if (Convert.ToInt32(stringFlag) == 0)
				return false;
			else
				return true;
		}

		private static string FlagToString(bool flag)
		{
			if (flag)
				return "1";
			else
				return "0";
		}

        private static double StringToDouble(string numericString)
        {
            // Parse doesn't handle the decimalpoint, so we do a work-around to make the
            // decimalpoint a dot.
            NumberFormatInfo numFormatInfo = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            numFormatInfo.NumberDecimalSeparator = ".";
            return Double.Parse(numericString, numFormatInfo);
        }

		private static float StringToFloat(string numericString)
        {
            // Parse doesn't handle the decimalpoint, so we do a work-around to make the
            // decimalpoint a dot.
            NumberFormatInfo numFormatInfo = (NumberFormatInfo)CultureInfo.CurrentCulture.NumberFormat.Clone();
            numFormatInfo.NumberDecimalSeparator = ".";
			return float.Parse(numericString, numFormatInfo);
        }

		/// <summary>
		/// Spaces are replaced with '&amp;' so a string survives the space-separated protocol as a
		/// single token.
		/// </summary>
		private static string ToInstrumentString(string s)
		{
			return s.Replace(' ', '&');
		}

		private static string FromInstrumentString(string s)
		{
			return s.Replace('&', ' ');
		}

		/// <summary>
		/// This expects "dd.MM.yyyy HH:mm[:ss]", with seconds defaulting to 0. For example,
		/// "05.03.2021 14:07" gives 5 March 2021 14:07:00. An invalid day or month throws
		/// ArgumentOutOfRangeException.
		/// </summary>
		private static DateTime FromInstrumentDateTime(string dateString)
		{
			string[] strDateAndTime = dateString.Split(' ');
			string[] strDate = strDateAndTime[0].Split('.');
			int intDay = Convert.ToInt32(strDate[0]);
			int intMonth = Convert.ToInt32(strDate[1]);
			int intYear = Convert.ToInt32(strDate[2]);
			string[] strTime = strDateAndTime[1].Split(':');
			int intHour = Convert.ToInt32(strTime[0]);
			int intMinute = Convert.ToInt32(strTime[1]);
			int intSecond = 0;
			if (strTime.Length == 3)
				intSecond = Convert.ToInt32(strTime[2]);
			return new DateTime(intYear, intMonth, intDay, intHour, intMinute, intSecond);
		}

		private static string ToInstrumentDateTime(DateTime dt)
		{
			return string.Format("{0:D2}.{1:D2}.{2} {3:D2}:{4:D2}:{5:D2}", dt.Day, dt.Month, dt.Year, dt.Hour, dt.Minute, dt.Second);
		}

		private static SamplingTime ConvertTimeSpanToSamplingTime(TimeSpan span)
		{
			// Only the milliseconds component is compared, so 1 s 10 ms also maps to 10 ms. Any
			// unmatched value falls back to 10 ms.
			if (span.Milliseconds == 10)
				return SamplingTime.SamplingTime10ms;
			else if (span.Milliseconds == 20)
				return SamplingTime.SamplingTime20ms;
			else if (span.Milliseconds == 40)
				return SamplingTime.SamplingTime40ms;
			else if (span.Milliseconds == 80)
				return SamplingTime.SamplingTime80ms;
			else if (span.Milliseconds == 160)
				return SamplingTime.SamplingTime160ms;
			else
				return SamplingTime.SamplingTime10ms;
		}
	}
}
