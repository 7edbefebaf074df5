/*
 * Collects instrument diagnostics in keyed tables and turns them into labelled report sections on
 * request. Code elsewhere feeds values through the Add methods. Most tables are keyed by an enum,
 * so a repeated key overwrites. The Clear methods empty the tables again, and the properties hand
 * out the same live collections. BuildData reads that shared state for one ReportType at a time,
 * formats numbers as strings and returns a ReportData with its sections. Row labels come either
 * from generated resource properties or, by enum member name, from a ResourceManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Instrument.Resources;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Plain holder for the AD converter's measured offset and noise together with their limits;
    /// BuildData prints all four values as stored and does not compare them against the limits.
    /// </summary>
    public class ADConverterInfo
    {
        public long Offset
        {
            get; set;
        }

        public float Noise
        {
            get;set;
        }

        public long OffsetLimit
        {
            get;set;
        }

        public float NoiseLimit
        {
            get;set;
        }

    }

    public class ReportDataBuilder
    {
        #region Member
        /// <summary>
        /// The instrument whose name, serial number, version parts and cuvette flag fill the
        /// SystemInformation report; they are read at build time, so each report reflects the
        /// values at that moment.
        /// </summary>
        private readonly Instrument _instrument;

        /// <summary>
        /// These start as empty instances, so the reports work before any data arrives. The Clear
        /// methods put empty instances back.
        /// </summary>
        private PositioningOffsets _positioningOffsets = new PositioningOffsets();
        private ADConverterInfo _adConverterInfo = new ADConverterInfo();
        /// <summary>
        /// Startup check results keyed by item; GetStartupCheck falls back to None for items never
        /// added, and ClearAllReportData leaves this table untouched.
        /// </summary>
        private Dictionary<StartupStatusReportItem, CheckStatus> _startupChecks = new Dictionary<StartupStatusReportItem,CheckStatus>();

        /// <summary>
        /// Memory figures; the MemoryUsage report prints rows only when exactly three entries are
        /// present.
        /// </summary>
        private Dictionary<InstrumentCmdParser.MemoryUsage, ulong> _memoryUsage = new Dictionary<InstrumentCmdParser.MemoryUsage,ulong>();

        private Dictionary<InstrumentCmdParser.StatisticsReport, ulong> _statisticsReport = new Dictionary<InstrumentCmdParser.StatisticsReport, ulong>();

        /// <summary>
        /// Raw temperature readings per element; the Temperatures report prints only the five
        /// listed elements, with each stored value divided by ten.
        /// </summary>
        private Dictionary<InstrumentCmdParser.TemperatureElements, TemperatureRawData> _temperatureDataElements = new Dictionary<InstrumentCmdParser.TemperatureElements, TemperatureRawData>();
        private Dictionary<InstrumentCmdParser.TemperatureElements, HeatingElementParameter> _temperatureControlParameters = new Dictionary<InstrumentCmdParser.TemperatureElements, HeatingElementParameter>();
        /// <summary>
        /// Temperature AD offsets and limits; BuildData prints them only when exactly five entries
        /// are present.
        /// </summary>
        private Dictionary<InstrumentCmdParser.TemperatureADOffsetsLimits, int> _temperatureADOffsetsLimits = new Dictionary<InstrumentCmdParser.TemperatureADOffsetsLimits, int>();

        /// <summary>
        /// Settle delays; the report needs exactly eight entries but prints only the 96-well and
        /// 384-well default and current values.
        /// </summary>
        private Dictionary<InstrumentCmdParser.SettleDelays, uint> _settleDelays = new Dictionary<InstrumentCmdParser.SettleDelays, uint>();

        /// <summary>
        /// Grating constants; a missing or zero entry is shown as a fixed fallback string in the
        /// report.
        /// </summary>
        private Dictionary<InstrumentCmdParser.GratingConstants, float> _gratingConstants = new Dictionary<InstrumentCmdParser.GratingConstants, float>();

        /// <summary>
        /// Signal levels in raw units; the FullScale entry is the divisor that turns the other
        /// entries into percentages and is not printed itself.
        /// </summary>
        private Dictionary<InstrumentCmdParser.SignalLevels, ulong> _signalLevels = new Dictionary<InstrumentCmdParser.SignalLevels, ulong>();


        /// <summary>
        /// Error log entries keyed by (sequence number, error code). The sequence number is the
        /// entry count at the time of the add, so each AddErrorLog call makes a new key even for a
        /// repeated code.
        /// </summary>
        private Dictionary<Tuple<uint, uint>, Tuple<DateTime, String>> _errorLogs = new Dictionary<Tuple<uint, uint>, Tuple<DateTime, String>>();
        #endregion

        /// <summary>
        /// Requires an instrument; a null argument throws ArgumentNullException here rather than
        /// later inside BuildData.
        /// </summary>
        public ReportDataBuilder(Instrument instrument)
        {
            if(instrument == null)
            {
                throw new ArgumentNullException("instrument");
            }
            _instrument = instrument;
        }

        /// <summary>
        /// Returns the live dictionary, not a copy, so changes made through it show in the next
        /// report; the other dictionary properties below behave the same way.
        /// </summary>
        public Dictionary<StartupStatusReportItem, CheckStatus> Checks
        {
            get{
                return _startupChecks; }
        }
        public Dictionary<InstrumentCmdParser.MemoryUsage, ulong> MemoryUsage
        {
            get
            {
                return _memoryUsage;
            }
        }
         public Dictionary<InstrumentCmdParser.StatisticsReport, ulong> StatisticsReport
        {
            get
            {
                return _statisticsReport;
            }
        }
        public Dictionary<InstrumentCmdParser.TemperatureElements, TemperatureRawData>
            TemperatureDataElements
        {
            get{ return _temperatureDataElements;}
        }
        public Dictionary<InstrumentCmdParser.TemperatureElements, HeatingElementParameter>
            TemperatureControlParameters
        {
            get{ return _temperatureControlParameters; }
        }
        public Dictionary<InstrumentCmdParser.TemperatureADOffsetsLimits, int>
            TemperatureADOffsetsLimits
        {
            get{ return _temperatureADOffsetsLimits; }
        }
        public Dictionary<InstrumentCmdParser.SettleDelays, uint> SettleDelays
        {
            get{ return _settleDelays; }
        }
        /// <summary>
        /// Returns the object currently stored, which AddXYPositionInfo and ClearXYPositionInfo
        /// replace wholesale.
        /// </summary>
        public PositioningOffsets XYPositionInfo
        {
            get
            {
                return _positioningOffsets;
            }
        }
        public ADConverterInfo ADConverterInfo
        {
            get
            {
                return _adConverterInfo;
            }
        }
        public Dictionary<InstrumentCmdParser.GratingConstants, float> GratingConstants
        {
            get
            {
                return _gratingConstants;
            }
        }
        public Dictionary<InstrumentCmdParser.SignalLevels, ulong> SignalLevels
        {
            get
            {
                return _signalLevels;
            }
        }
        public Dictionary<Tuple<uint, uint>, Tuple<DateTime, String>> ErrorLogs {
            get{ return _errorLogs; }
        }

        /// <summary>
        /// Builds the report for one type by filling a label-to-value dictionary and attaching it
        /// to a section. Most types give one section; TemperatureControlParameters gives one per
        /// element plus an optional limits section. Dictionary.Add is used throughout, so two rows
        /// that resolve to the same label throw ArgumentException.
        /// </summary>
        public ReportData BuildData(ReportType type)
        {
            // The ReportType is set before the switch, so even the types that add no section
            // return a report that names its type.
            var data = new ReportData {ReportType = type};
            var text = new StringBuilder();
            var section = new ReportSection();
            var dictionary = new Dictionary<string, string>();

            // Used for rows whose labels are enum member names. GetString uses the current UI
            // culture and returns null for a name with no resource, which makes the following Add
            // throw ArgumentNullException.
            var resourceManager = new System.Resources.ResourceManager(
                "Brimerel.MIP.Reader.MultiskanGO.Instrument.Resources.MultiskanGO.Instrument",
                typeof(ReportDataBuilder).Assembly);

            switch (type)
            {
                case ReportType.SystemInformation:

                    dictionary.Add(Resources.MultiskanGO_Instrument.REP_GeneralInstrumentName, _instrument.Name);
                    dictionary.Add(Resources.MultiskanGO_Instrument.REP_GeneralSerialNumber, _instrument.SerialNumber);

                    // Builds the version as major, two-digit minor and build; for example 2, 5 and
                    // 17 give "2.05.17".
                    text.Clear();
                    text.Append(_instrument.MajorVersion);
                    text.Append(".");
                    text.Append(_instrument.MinorVersion.ToString("D2"));
                    text.Append(".");
                    text.Append(_instrument.Build);
                    dictionary.Add(Resources.MultiskanGO_Instrument.REP_GeneralSWVersion, text.ToString());
                    dictionary.Add(Resources.MultiskanGO_Instrument.REP_GeneralCuvetteModule,
                                   _instrument.HasCuvette ? Resources.MultiskanGO_Instrument.REP_Yes : Resources.MultiskanGO_Instrument.REP_No);

                    section.Data = dictionary;
                    section.Header = Resources.MultiskanGO_Instrument.REP_GeneralHeader;
                    data.Sections.Add(section);

                    break;
                case ReportType.StartupStatus:

                    // One row per recorded check, in the dictionary's enumeration order, labelled
                    // by the item's resource string and valued by the status enum name.
                    foreach (var item in Checks)
                    {
                        dictionary.Add(resourceManager.GetString(item.Key.ToString()), item.Value.ToString());
                    }
                    section.Header = Resources.MultiskanGO_Instrument.REP_StartupPrefaceHeader;
                    section.Data = dictionary;
                    data.Sections.Add(section);

                    break;
                case ReportType.MemoryUsage:
                    {
                        var memory = MemoryUsage;
                        // The three lookups run only when the table holds exactly three entries;
                        // with any other count the section is still added, carrying its header but
                        // no rows.
                        if (memory.Count() == 3)
                        {
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_MemoryUsageFileSystemFree,
                                           memory[InstrumentCmdParser.MemoryUsage.FileSystemFree].ToString());
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_MemoryUsageCurrentlyAllocated,
                                           memory[InstrumentCmdParser.MemoryUsage.CurrentlyAllocated].ToString());
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_MemoryUsagePeakAllocated,
                                           memory[InstrumentCmdParser.MemoryUsage.PeakAllocated].ToString());
                        }

                        section.Header = Resources.MultiskanGO_Instrument.REP_MemoryUsageHeader;
                        section.Data = dictionary;
                        data.Sections.Add(section);
                    }
                    break;
                case ReportType.Report:

                    // One row per recorded statistic, labelled by enum name through the resource
                    // manager and valued by the raw counter.
                    foreach (var report in StatisticsReport)
                    {
                        dictionary.Add(resourceManager.GetString(report.Key.ToString()), report.Value.ToString());
                    }
                    section.Header = Resources.MultiskanGO_Instrument.REP_ReportStatisticsHeader;
                    section.Data = dictionary;
                    data.Sections.Add(section);

                    break;
                case ReportType.Temperatures:
                    {

                        // Elements outside the five cases are skipped. The stored value is divided
                        // by ten as a float, so 372 is printed as 37.2.
                        foreach (var temperature in TemperatureDataElements)
                        {
                            switch (temperature.Key)
                            {
                                case InstrumentCmdParser.TemperatureElements.BottomFront:
                                case InstrumentCmdParser.TemperatureElements.BottomRear:
                                case InstrumentCmdParser.TemperatureElements.TopRear:
                                case InstrumentCmdParser.TemperatureElements.TopFront:
                                case InstrumentCmdParser.TemperatureElements.CuvetteStation:
                                    dictionary.Add(resourceManager.GetString(temperature.Key.ToString()),
                                                   (temperature.Value.Temperature / 10f).ToString());
                                    break;
                            }
                        }
                        section.Header = Resources.MultiskanGO_Instrument.REP_TemperaturesHeader;
                        section.Data = dictionary;
                        data.Sections.Add(section);
                    }
                    break;
                case ReportType.TemperatureControlParameters:
                    {
                        // Only the first element's section gets a header, so the per-element
                        // sections read as one block under a single heading.
                        int counter = 0;
                        foreach (var parameter in TemperatureControlParameters)
                        {
                            // A fresh dictionary and section for every element, because each
                            // section keeps its own Data reference and reusing one would merge the
                            // rows.
                            dictionary = new Dictionary<string, string>();
                            section = new ReportSection();

                            HeatingElementParameter heatingElementParameter = parameter.Value;
                            switch (parameter.Key)
                            {
                                case InstrumentCmdParser.TemperatureElements.BottomFront:
                                case InstrumentCmdParser.TemperatureElements.BottomRear:
                                case InstrumentCmdParser.TemperatureElements.TopRear:
                                case InstrumentCmdParser.TemperatureElements.TopFront:
                                case InstrumentCmdParser.TemperatureElements.CuvetteStation:
                                    // Each label is the element's resource name followed by a
                                    // suffix resource, giving four rows per element: offset,
                                    // slope, slope start and last change.
                                    dictionary.Add(resourceManager.GetString(parameter.Key.ToString()) +
                                                   Resources.MultiskanGO_Instrument.REP_TemperatureControlParamsOffset,
                                                   heatingElementParameter.Offset.ToString());
                                    dictionary.Add(resourceManager.GetString(parameter.Key.ToString()) +
                                                   Resources.MultiskanGO_Instrument.REP_TemperatureControlParamsSlope,
                                                   heatingElementParameter.Slope.ToString());
                                    dictionary.Add(resourceManager.GetString(parameter.Key.ToString()) +
                                                   Resources.MultiskanGO_Instrument.REP_TemperatureControlParamsSlopeStart,
                                                   heatingElementParameter.SlopeStart.ToString());
                                    dictionary.Add(resourceManager.GetString(parameter.Key.ToString()) +
                                                   Resources.MultiskanGO_Instrument.REP_TemperatureControlParamsSetDate,
                                                   heatingElementParameter.LastChange.ToString());
                                    break;
                            }
                           // A row of blanks closes each element's block as a visual spacer; an
                           // element outside the five cases gets only this row.
                           dictionary.Add(" "," ");
                           if (counter == 0)
                           {
                               section.Header = Resources.MultiskanGO_Instrument.REP_TemperatureControlParametersHeader;
                           }
                            section.Data = dictionary;
                            data.Sections.Add(section);
                            counter++;
                        }

                        var limits = TemperatureADOffsetsLimits;
                        // The limits section is added only when exactly five entries are present,
                        // and it has no header of its own.
                        if (limits.Count() == 5)
                        {
                            dictionary = new Dictionary<string, string>();
                            section = new ReportSection();

                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_TemperatureControlParamsOffset1,
                                           limits[InstrumentCmdParser.TemperatureADOffsetsLimits.Range1Offset].ToString());
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_TemperatureControlParamsOffset2,
                                           limits[InstrumentCmdParser.TemperatureADOffsetsLimits.Range2Offset].ToString());
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_TemperatureControlParamsOffsetErrorLimit,
                                           limits[InstrumentCmdParser.TemperatureADOffsetsLimits.OffsetErrorLimit].ToString());

                            // Set temperatures are divided by ten and printed with one decimal
                            // place, so 450 becomes "45.0".
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_TemperatureControlParamsMinTemperature,
                                           (limits[InstrumentCmdParser.TemperatureADOffsetsLimits.MinSetTemperature]/10.0).ToString("f1"));
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_TemperatureControlParamsMaxTemperature,
                                           (limits[InstrumentCmdParser.TemperatureADOffsetsLimits.MaxSetTemperature]/10.0).ToString("f1"));

                            section.Data = dictionary;
                            data.Sections.Add(section);
                        }
                    }
                    break;
                case ReportType.SettleDelays:
                    {
                        var settleDelays = SettleDelays;
                        // Exactly eight entries are required even though only four are printed;
                        // with any other count the section carries its header and no rows.
                        if (settleDelays.Count() == 8)
                        {
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_SettleDelays96WellDefault,
                                           settleDelays[InstrumentCmdParser.SettleDelays.DefaultDelay96].ToString());
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_SettleDelays96WellCurrent,
                                           settleDelays[InstrumentCmdParser.SettleDelays.CurrentDelay96].ToString());
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_SettleDelays384WellDefault,
                                           settleDelays[InstrumentCmdParser.SettleDelays.DefaultDelay384].ToString());
                            dictionary.Add(Resources.MultiskanGO_Instrument.REP_SettleDelays384WellCurrent,
                                           settleDelays[InstrumentCmdParser.SettleDelays.CurrentDelay384].ToString());
                        }

                        section.Header = Resources.MultiskanGO_Instrument.REP_SettleDelaysHeader;
                        section.Data = dictionary;
                        data.Sections.Add(section);
                    }
                    break;
                case ReportType.XYPositionInfo:
                    {
                        // Prints the stored object's properties directly, labelling head values as
                        // X and track values as Y; a null stored through AddXYPositionInfo would
                        // make these reads throw NullReferenceException.
                        var xyInfo = XYPositionInfo;

                        // PlateOutOffset is not part of the report.
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_XYPositionInfoXPositionResolution,
                                       xyInfo.HeadStep.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_XYPositionInfoYPositionResolution,
                                       xyInfo.TrackStep.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_XYPositionInfoXCalibratedOffset,
                                       xyInfo.HeadOffsetFactory.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_XYPositionInfoYCalibratedOffset,
                                       xyInfo.TrackOffsetFactory.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_XYPositionInfoXCurrentOffset,
                                       xyInfo.HeadOffsetCurrent.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_XYPositionInfoYCurrentOffset,
                                       xyInfo.TrackOffsetCurrent.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_XYPositionInfoXAlignmentError,
                                       xyInfo.HeadAlignment.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_XYPositionInfoYAlignmentError,
                                       xyInfo.TrackAlignment.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_XYPositionInfoOffsetDriftLimit,
                                       xyInfo.DriftLimit.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_XYPositionInfoAlignmentErrorLimit,
                                       xyInfo.AlignmentLimit.ToString());
                        section.Header = Resources.MultiskanGO_Instrument.REP_XYPositionInfoHeader;
                        section.Data = dictionary;
                        data.Sections.Add(section);
                    }
                    break;

                case ReportType.ADconverterInfo:
                    {
                        // Prints the stored holder as is; after ClearADConverterInfo every value
                        // shows as zero.
                        var adInfo = ADConverterInfo;

                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_ADConverterInfoOffset,
                                       adInfo.Offset.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_ADConverterInfoNoise,
                                       adInfo.Noise.ToString());

                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_ADConverterInfoOffsetErrorLimit,
                                       adInfo.OffsetLimit.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_ADConverterInfoNoiseErrorLimit,
                                       adInfo.NoiseLimit.ToString());

                        section.Header = Resources.MultiskanGO_Instrument.REP_ADConverterInfoHeader;
                        section.Data = dictionary;
                        data.Sections.Add(section);
                    }
                    break;

                case ReportType.GratingConstants:
                    {
                        // use default values if not set 
                        float PlateGratingConstant;
                        // TryGetValue leaves the float at 0 when the key is absent, so a missing
                        // constant and a stored 0 both produce the fixed fallback strings below.
                        GratingConstants.TryGetValue(InstrumentCmdParser.GratingConstants.Plate, out PlateGratingConstant);
                        float CuvetteGratingConstant;
                        GratingConstants.TryGetValue(InstrumentCmdParser.GratingConstants.Cuvette, out CuvetteGratingConstant);
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_GratingConstantsPlate,
                            (0 == PlateGratingConstant)? "1598.815" : PlateGratingConstant.ToString());
                        dictionary.Add(Resources.MultiskanGO_Instrument.REP_GratingConstantsCuvette,
                            (0 == CuvetteGratingConstant)? "1582.239" : CuvetteGratingConstant.ToString());;
                        section.Header = Resources.MultiskanGO_Instrument.REP_GratingConstantsHeader;
                        section.Data = dictionary;
                        data.Sections.Add(section);
                    }
                    break;

                case ReportType.SignalLevels:
                    {
                        // TryGetValue leaves maxLevel at 0 when no FullScale entry has been added.
                        ulong maxLevel = 0;
                        SignalLevels.TryGetValue(InstrumentCmdParser.SignalLevels.FullScale, out maxLevel);
                        foreach (var signalLevel in SignalLevels)
                        {
                            // FullScale serves only as the divisor and gets no row of its own.
                            if (signalLevel.Key != InstrumentCmdParser.SignalLevels.FullScale)
                            {
                                // Each level becomes a percentage of full scale rounded to two
                                // places; for example, 3000 over 4000 gives 75. With maxLevel 0
                                // the double division gives Infinity, or NaN for a zero level,
                                // instead of throwing.
                                double percent = (double)signalLevel.Value/maxLevel*100.0;
                                dictionary.Add(resourceManager.GetString(signalLevel.Key.ToString()),
                                    Math.Round(percent,2).ToString());
                            }
                        }
                        section.Header = Resources.MultiskanGO_Instrument.REP_SignalLevelsHeader;
                        section.Data = dictionary;
                        data.Sections.Add(section);
                    }
                    break;

                case ReportType.ErrorLog:
                    // LINQ Reverse over the dictionary's enumeration order. Each entry goes into
                    // the section keyed by its sequence number, with the error code as Id and the
                    // stored date and text.
                    var reversed = _errorLogs.Reverse();
                    section = new ReportSection();
                    foreach (var error in reversed)
                    {
                        var errorLog = new ErrorLogData {Id = error.Key.Item2, ErrorDate = error.Value.Item1, Description = error.Value.Item2};
                        section.ErrorLogDatas.Add(error.Key.Item1, errorLog);
                    }
                    // This section is filled through ErrorLogDatas, and its Data is never set
                    // here.
                    section.Header = Resources.MultiskanGO_Instrument.REP_InstrumentErrorLogHeader;
                    
                    data.Sections.Add(section);
                    break;

                // These report types add no section; the caller receives the ReportData with only
                // its type set.
                case ReportType.AssayFastStart:
                    break;

                case ReportType.AssayIncubation:
                    break;

                case ReportType.AssayReplicate:
                    break;

                case ReportType.AssaySOR:
                    break;

                case ReportType.Raw:
                    break;

                case ReportType.Reduced:
                    break;
            }

            return data;
        }
        /// <summary>
        /// Indexer assignment replaces any earlier status for the same item instead of throwing;
        /// the other enum-keyed Add methods below work the same way.
        /// </summary>
        public void AddStartupCheck(StartupStatusReportItem item, CheckStatus status)
        {
            _startupChecks[item] = status;
        }
        /// <summary>
        /// Returns the recorded status, or None when the item was never added or the checks were
        /// cleared.
        /// </summary>
        public CheckStatus GetStartupCheck(StartupStatusReportItem item)
        {
            CheckStatus checkStatus;
            if (_startupChecks.ContainsKey(item))
            {
                checkStatus = _startupChecks[item];
            }
            else
            {
                checkStatus = CheckStatus.None;
            }
            return checkStatus;
        }
        /// <summary>
        /// Only way to empty the startup checks, since ClearAllReportData does not call it.
        /// </summary>
        public void ClearStartupChecks()
        {
            _startupChecks.Clear();
        }
        public void AddMemoryUsage(InstrumentCmdParser.MemoryUsage item, ulong value)
        {
            _memoryUsage[item] = value;
        }
        public void ClearMemoryUsages()
        {
            _memoryUsage.Clear();
        }
        public void AddStatisticsReport(InstrumentCmdParser.StatisticsReport item, ulong value)
        {
            _statisticsReport[item] = value;
        }
        public void ClearStatisticsReport()
        {
            _statisticsReport.Clear();
        }
        
        /// <summary>
        /// A later reading for the same element replaces the earlier one, so the report shows the
        /// latest value per element.
        /// </summary>
        public void AddTemperatureDataElements(InstrumentCmdParser.TemperatureElements element, TemperatureRawData value)
        {
            _temperatureDataElements[element] = value;
        }
        public void ClearTemperatureDataElements()
        {
            _temperatureDataElements.Clear();
        }
        /// <summary>
        /// Stores the parameter object per element; the report reads its Offset, Slope, SlopeStart
        /// and LastChange at build time.
        /// </summary>
        public void AddTemperatureControlParameter(InstrumentCmdParser.TemperatureElements element, HeatingElementParameter value)
        {
            _temperatureControlParameters[element] = value;
        }
        public void ClearTemperatureControlParameters()
        {
            _temperatureControlParameters.Clear();
        }
        public void AddTemperatureADOffsetsLimits(InstrumentCmdParser.TemperatureADOffsetsLimits item, int value)
        {
            _temperatureADOffsetsLimits[item] = value;
        }
        public void ClearTemperatureADOffsetsLimits()
        {
            _temperatureADOffsetsLimits.Clear();
        }
        /// <summary>
        /// UInt32 is the same type as the uint values of the table.
        /// </summary>
        public void AddSettleDelay(InstrumentCmdParser.SettleDelays item, UInt32 value)
        {
            _settleDelays[item] = value;
        }
        public void ClearSettleDelays()
        {
            _settleDelays.Clear();
        }
        /// <summary>
        /// Stores the given object by reference, so later changes the caller makes to it show in
        /// the next XYPositionInfo report.
        /// </summary>
        public void AddXYPositionInfo(PositioningOffsets value)
        {
            _positioningOffsets = value;
        }
        /// <summary>
        /// Like the dictionary clears, this leaves empty offsets, which an XYPositionInfo report
        /// shows as zeros until new offsets are added.
        /// </summary>
        public void ClearXYPositionInfo()
        {
            _positioningOffsets = new PositioningOffsets();
        }
        /// <summary>
        /// Stores the holder by reference, as AddXYPositionInfo does; a null value would only fail
        /// once the ADconverterInfo report reads it.
        /// </summary>
        public void AddADConverterInfo(ADConverterInfo value)
        {
            _adConverterInfo = value;
        }
        /// <summary>
        /// As with the positioning offsets, this leaves empty info for an ADconverterInfo report.
        /// </summary>
        public void ClearADConverterInfo()
        {
            _adConverterInfo = new ADConverterInfo();
        }
        /// <summary>
        /// A stored value of 0 is treated by the report the same as no value.
        /// </summary>
        public void AddGratingConstant(InstrumentCmdParser.GratingConstants item, float value)
        {
            _gratingConstants[item] = value;
        }
        public void ClearGratingConstants()
        {
            _gratingConstants.Clear();
        }
        /// <summary>
        /// Adding FullScale changes the percentage of every other level in the next SignalLevels
        /// report.
        /// </summary>
        public void AddSignalLevel(InstrumentCmdParser.SignalLevels item, ulong value)
        {
            _signalLevels[item] = value;
        }
        public void ClearSignalLevels()
        {
            _signalLevels.Clear();
        }            
        public void AddErrorLog(uint errorCode, DateTime dateWhenError, string description)
        {
            // The sequence part is the current Count converted to UInt16, so it runs 0, 1, 2 and
            // restarts at 0 after ClearErrorLogs; Convert.ToUInt16 throws OverflowException once
            // 65536 entries are held.
            _errorLogs[new Tuple<uint, uint>(Convert.ToUInt16(_errorLogs.Count), errorCode)] = new Tuple<DateTime, string>(dateWhenError, description);
        }
        public void ClearErrorLogs()
        {
            _errorLogs.Clear();
        }

        /// <summary>
        /// Empties every report table and replaces the offset and AD holders with empty instances,
        /// so each report afterwards shows headers with no rows, zeros or fallback values; startup
        /// checks are not included.
        /// </summary>
        public void ClearAllReportData()
        {
            ClearMemoryUsages();
            ClearStatisticsReport();
            ClearTemperatureDataElements();
            ClearTemperatureControlParameters();
            ClearTemperatureADOffsetsLimits();
            ClearSettleDelays();
            ClearXYPositionInfo();
            ClearADConverterInfo();
            ClearGratingConstants();
            ClearSignalLevels();
            ClearErrorLogs();
        }
    }

    /// <summary>
    /// Plain holder for head and track step, offset, alignment and limit values; the XYPositionInfo
    /// report prints every property except PlateOutOffset.
    /// </summary>
    public class PositioningOffsets
    {
        public float HeadStep
        {
            get; set;
        }

        public float TrackStep
        {
            get;set;
        }

        public float HeadOffsetFactory
        {
            get;set;
        }

        public float TrackOffsetFactory
        {
            get;set;
        } 
        
        public float HeadOffsetCurrent
        {
            get;set;
        }

        public float TrackOffsetCurrent
        {
            get;set;
        } 
        
        public float HeadAlignment
        {
            get;set;
        } 
        
        public float TrackAlignment
        {
            get;set;
        } 
        
        public float PlateOutOffset
        {
            get;set;
        }

        public float DriftLimit
        {
            get;set;
        }

        public float AlignmentLimit
        {
            get;set;
        }
    }
}
