/*
 * Drives the static command builders and reply parsers of InstrumentCmdParser with literal
 * strings, then checks the exact text produced or the flags and numbers read back. When an
 * argument is out of range, a builder either throws CommandParsingException or returns false with
 * an empty command. Each test pins both the boundary values that pass and the first ones that
 * fail.
 */
using System;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Instrument;
using Xunit;

public class InstrumentCmdParserTests
{
    /// <summary>
    /// The three codes pin the band edges: 0 sets neither flag, 99 sets only isError and 100 sets
    /// only isWarning. Each reply reads as a finished GetTemperatures command, and its third token
    /// comes back unchanged as statusCode.
    /// </summary>
    [Theory]
    [InlineData("TEM END 0", false, false)]
    [InlineData("TEM END 99", true, false)]
    [InlineData("TEM END 100", false, true)]
    public void EndReplyStatusCodeFallsIntoOkErrorOrWarningBand(string reply, bool expectError, bool expectWarning)
    {
        InstrumentCmdParser.ParseResponse(reply, out CommandType type, out bool informationOnly, out bool hasData, out bool executing,
            out bool executed, out bool isError, out bool isWarning, out uint statusCode);

        Assert.Equal(CommandType.GetTemperatures, type);
        Assert.True(executed);
        Assert.False(executing);
        Assert.Equal(expectError, isError);
        Assert.Equal(expectWarning, isWarning);
        Assert.Equal(uint.Parse(reply.Split(' ')[2]), statusCode);
    }

    [Fact]
    public void KineticCountMustLieBetweenOneAndOneThousand()
    {
        // MPA fields follow the arguments in order: count, interval, sampling time (1 for
        // precision here) and mode number, so count 1 gives "MPA 1 0 1 0". Counts 1 and 1000 pass;
        // 0 and 1001 throw.
        InstrumentCmdParser.ParseCmdSetMeasureParameters(1, 0, MultiskanGOSamplingTime.PrecisionMeasurement, MeasurementMode.WellwisePrecisionMode, out _, out string first);
        InstrumentCmdParser.ParseCmdSetMeasureParameters(1000, 0, MultiskanGOSamplingTime.PrecisionMeasurement, MeasurementMode.WellwisePrecisionMode, out _, out string last);

        Assert.Equal("MPA 1 0 1 0", first);
        Assert.Equal("MPA 1000 0 1 0", last);
        Assert.Throws<CommandParsingException>(() => InstrumentCmdParser.ParseCmdSetMeasureParameters(0, 0, MultiskanGOSamplingTime.PrecisionMeasurement, MeasurementMode.WellwisePrecisionMode, out _, out _));
        Assert.Throws<CommandParsingException>(() => InstrumentCmdParser.ParseCmdSetMeasureParameters(1001, 0, MultiskanGOSamplingTime.PrecisionMeasurement, MeasurementMode.WellwisePrecisionMode, out _, out _));
    }

    [Fact]
    public void FastModesRequireTheFastSamplingTime()
    {
        // PlatewiseFastMode with the fast sampling time is sent as sampling 0 and mode 3. Either
        // fast mode paired with the precision sampling time throws instead.
        InstrumentCmdParser.ParseCmdSetMeasureParameters(3, 500, MultiskanGOSamplingTime.FastMeasurement, MeasurementMode.PlatewiseFastMode, out _, out string fast);

        Assert.Equal("MPA 3 500 0 3", fast);
        Assert.Throws<CommandParsingException>(() => InstrumentCmdParser.ParseCmdSetMeasureParameters(1, 0, MultiskanGOSamplingTime.PrecisionMeasurement, MeasurementMode.WellwiseFastMode, out _, out _));
        Assert.Throws<CommandParsingException>(() => InstrumentCmdParser.ParseCmdSetMeasureParameters(1, 0, MultiskanGOSamplingTime.PrecisionMeasurement, MeasurementMode.PlatewiseFastMode, out _, out _));
    }

    [Fact]
    public void WavelengthsAreSentAscendingAndOnlyWhenTheyFit()
    {
        // The wavelengths are given out of order, and the command lists them ascending. "FIL 340
        // 405 450" is exactly 15 characters, so a limit of 15 passes, while 14 returns false with
        // an empty command, as does an empty list.
        uint[] wavelengths = { 450, 340, 405 };

        Assert.True(InstrumentCmdParser.ParseCmdSelectPhotometricWavelengths(wavelengths, 15, out CommandType type, out string command));
        Assert.Equal(CommandType.SelectFilters, type);
        Assert.Equal("FIL 340 405 450", command);
        Assert.False(InstrumentCmdParser.ParseCmdSelectPhotometricWavelengths(wavelengths, 14, out _, out string tooLong));
        Assert.Equal(string.Empty, tooLong);
        Assert.False(InstrumentCmdParser.ParseCmdSelectPhotometricWavelengths(new uint[0], 15, out _, out _));
    }

    [Fact]
    public void SpectrumNeedsAStepThatDividesARealRange()
    {
        // A spectrum needs a positive step, a start that differs from the end, and a step that
        // divides the range. The range is 700 - 400 = 300, a multiple of 5 but not of 7, so step 7
        // throws just like step 0 and the empty 500-500 range.
        InstrumentCmdParser.ParseCmdSelectPhotometricSpectrum(400, 700, 5, out _, out string command);

        Assert.Equal("FIL 400-700 5", command);
        Assert.Throws<CommandParsingException>(() => InstrumentCmdParser.ParseCmdSelectPhotometricSpectrum(400, 700, 0, out _, out _));
        Assert.Throws<CommandParsingException>(() => InstrumentCmdParser.ParseCmdSelectPhotometricSpectrum(500, 500, 5, out _, out _));
        Assert.Throws<CommandParsingException>(() => InstrumentCmdParser.ParseCmdSelectPhotometricSpectrum(400, 700, 7, out _, out _));
    }

    [Fact]
    public void ClockAcceptsOnlyYears1980To2107()
    {
        // The date goes out day first as dd.MM.yyyy with a 24-hour time. Both edge years are
        // accepted, and the years just outside return false with an empty command.
        Assert.True(InstrumentCmdParser.ParseCmdSetDateTime(new DateTime(2021, 3, 5, 14, 7, 9), out _, out string command));
        Assert.Equal("TIM 05.03.2021 14:07:09", command);
        Assert.True(InstrumentCmdParser.ParseCmdSetDateTime(new DateTime(1980, 1, 1), out _, out _));
        Assert.True(InstrumentCmdParser.ParseCmdSetDateTime(new DateTime(2107, 12, 31), out _, out _));
        Assert.False(InstrumentCmdParser.ParseCmdSetDateTime(new DateTime(1979, 12, 31), out _, out string early));
        Assert.Equal(string.Empty, early);
        Assert.False(InstrumentCmdParser.ParseCmdSetDateTime(new DateTime(2108, 1, 1), out _, out _));
    }

    [Fact]
    public void TemperatureAveragesSkipOutOfRangeReadings()
    {
        // The first four readings belong to the chamber and the fifth to the cuvette, and the
        // sixth plays no part. The <MIN token is skipped, so the chamber value is the mean of 370,
        // 372 and 374, which is 372.
        InstrumentCmdParser.ParseResponseTemperatureAverages("TEM 370 372 <MIN 374 250 300", out float chamber, out float cuvette);
        Assert.Equal(372f, chamber);
        Assert.Equal(250f, cuvette);

        // With no usable reading in either group, both averages come back as NaN rather than zero.
        InstrumentCmdParser.ParseResponseTemperatureAverages("TEM <MIN >MAX <MIN >MAX >MAX 300", out float noChamber, out float noCuvette);
        Assert.True(float.IsNaN(noChamber));
        Assert.True(float.IsNaN(noCuvette));
    }

    [Fact]
    public void LogReplyGivesCodeBandDateAndOptionalModuleAndLine()
    {
        // Code 105 falls in the warning band, and the module and line are the fifth and sixth
        // tokens.
        InstrumentCmdParser.ParseRpyLog("LOG 105 05.12.2026 14:40:51 LAMP 88", out uint code, out bool isError, out bool isWarning,
            out DateTime date, out string module, out string line);

        Assert.Equal(105u, code);
        Assert.False(isError);
        Assert.True(isWarning);
        Assert.Equal(new DateTime(2026, 12, 5, 14, 40, 51), date);
        Assert.Equal("LAMP", module);
        Assert.Equal("88", line);

        // Code 12 is an error. A time without seconds reads as zero seconds, and missing module
        // and line tokens come back as empty strings, not null.
        InstrumentCmdParser.ParseRpyLog("LOG 12 03.11.2026 09:15", out _, out bool shortIsError, out _, out DateTime shortDate, out string noModule, out string noLine);
        Assert.True(shortIsError);
        Assert.Equal(new DateTime(2026, 11, 3, 9, 15, 0), shortDate);
        Assert.Equal(string.Empty, noModule);
        Assert.Equal(string.Empty, noLine);
    }
}
