/*
 * Runs the MultiskanGO driver through InstrumentRunner against a SimulatedReader. It checks
 * connecting, disconnecting, report collection, settings updates and reply mapping through the
 * commands the reader received and the events and descriptions the driver produced. Each test
 * builds its own Rig, so reader state such as a failing check, an error code or silence is set
 * before the call under test. Rig.Connected clears the handshake commands, so Received holds only
 * what the test itself caused.
 */
using System;
using System.Linq;
using System.Threading;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Xunit;

public class InstrumentTests
{
    [Theory]
    [InlineData("1510-0042", false)]
    [InlineData("1510-0042C", true)]
    public void ConnectReadsTheReaderAndRestoresItsSetTemperature(string serialNumber, bool cuvette)
    {
        // In these cases the serial with the trailing C is the one that reports a cuvette, and
        // only then is BLD sent during the handshake.
        var rig = new Rig(serialNumber);

        Assert.True(rig.Runner.Connect());

        Assert.Equal("PlateReader", rig.Instrument.Name);
        Assert.Equal(serialNumber, rig.Instrument.SerialNumber);
        Assert.Equal(new uint[] { 1, 0, 12 }, new[] { rig.Instrument.MajorVersion, rig.Instrument.MinorVersion, rig.Instrument.Build });
        Assert.Equal(cuvette, rig.Instrument.HasCuvette);
        var handshake = Assert.Single(rig.Handshakes);
        Assert.True(handshake.Success);
        Assert.False(handshake.HasError);
        Assert.True(handshake.StartupChecksPassed);
        // StartupChecks stays null when every check passed; the list is filled only when one
        // fails, as the next test shows.
        Assert.Null(handshake.StartupChecks);
        // Connecting sends the set temperature back with TEM; 370 here matches the description's
        // IncubatorSetTemperature.
        Assert.Contains("TEM 370 0 6000", rig.Reader.Received);
        Assert.Equal(cuvette, rig.Reader.Received.Contains("BLD"));
    }

    [Fact]
    public void FailedStartupCheckIsListedWithItsDescription()
    {
        var rig = new Rig();
        rig.Reader.FailingStartupCheck = 3;

        rig.Runner.Connect();

        var handshake = Assert.Single(rig.Handshakes);
        Assert.True(handshake.Success);
        Assert.False(handshake.StartupChecksPassed);
        // On a failure, all twelve checks are listed with ids 1 to 12, and only the failed one
        // carries Failed together with its text.
        Assert.Equal(Enumerable.Range(1, 12), handshake.StartupChecks.Select(c => c.Id));
        var failed = Assert.Single(handshake.StartupChecks, c => c.Status == CheckStatus.Failed);
        Assert.Equal(3, failed.Id);
        Assert.Equal("AD-Converter Calibration Offset Error", failed.Description);
    }

    [Theory]
    [InlineData("EAK")]
    [InlineData("REP")]
    public void ErrorReplyDuringHandshakeReachesTheEvent(string failingCommand)
    {
        var rig = new Rig();
        // A nonzero code for EAK or REP makes the reader answer that command with an error.
        // Connect then returns false, but the handshake event still fires with HasError set.
        rig.Reader.ErrorCodes[failingCommand] = 5;

        Assert.False(rig.Runner.Connect());

        var handshake = Assert.Single(rig.Handshakes);
        Assert.True(handshake.HasError);
    }

    [Fact]
    public void SilentReaderFailsTheHandshakeWhenTheTimerRunsOut()
    {
        var rig = new Rig();
        rig.Reader.Silent = true;
        // The short timeout keeps the test quick. Connect returns false at once, before any
        // handshake event, and the failed handshake arrives later from the timer, so the test
        // polls for it for up to 15 seconds.
        rig.Runner.CommandTimeout = TimeSpan.FromMilliseconds(200);

        Assert.False(rig.Runner.Connect());
        Assert.Empty(rig.Handshakes);
        SpinWait.SpinUntil(() => rig.Handshakes.Count > 0, TimeSpan.FromSeconds(15));

        var handshake = Assert.Single(rig.Handshakes);
        Assert.False(handshake.Success);
        Assert.False(rig.Instrument.TakingCommands);
    }

    [Fact]
    public void DisconnectSwitchesStatusReportsOffAndQuits()
    {
        var rig = Rig.Connected();

        // Running the Disconnect procedure sends nothing by itself. Only Runner.Disconnect sends
        // SRE 0 and then QIT, in that order.
        Assert.True(rig.Runner.Execute(new InstrumentProcedure(InstrumentAsyncProcedures.Disconnect)));
        Assert.Empty(rig.Reader.Received);
        Assert.True(rig.Runner.Disconnect());

        Assert.Equal(new[] { "SRE 0", "QIT" }, rig.Reader.Received);
    }

    [Fact]
    public void GetReportsFillsEveryReportFromTheReader()
    {
        var rig = Rig.Connected();
        rig.Reader.FailingStartupCheck = 9;

        Assert.True(rig.Runner.Execute(new InstrumentProcedure(InstrumentAsyncProcedures.GetReports)));

        // One TEM, one REP listing the wanted report numbers and one LOG are sent, giving three
        // Progress events, one per command, between Started and Done.
        Assert.Equal(new[] { "TEM", "REP 3 4 5 7 8 9 10 11 16 17 18 21", "LOG" }, rig.Reader.Received);
        Assert.Equal(new[] { ProcedureState.Started, ProcedureState.Progress, ProcedureState.Progress, ProcedureState.Progress, ProcedureState.Done },
            rig.Procedures.Select(p => p.State));
        Assert.False(rig.Procedures.Last().IsError);

        var reports = rig.Instrument.ReportGenerator;
        Func<ReportType, ReportSection> first = type => reports.BuildData(type).Sections.First();
        Assert.Equal("1510-0042", first(ReportType.SystemInformation).Data["Instrument Serial Number:"]);
        // Version 1.0.12 is formatted with a two-digit minor part, as 1.00.12.
        Assert.Equal("1.00.12", first(ReportType.SystemInformation).Data["Instrument Software Version:"]);
        // Failing check 9 shows up in the startup report under Lamp Operation Check.
        Assert.Equal("Failed", first(ReportType.StartupStatus).Data["Lamp Operation Check"]);
        Assert.Equal("12500", first(ReportType.MemoryUsage).Data["Currently Allocated:"]);
        Assert.Equal("840000", first(ReportType.Report).Data["Flash Count"]);
        Assert.Equal(new[] { "Bottom Front", "Bottom Rear", "Top Rear", "Top Front", "Cuvette Station" }, first(ReportType.Temperatures).Data.Keys);
        var control = reports.BuildData(ReportType.TemperatureControlParameters).Sections;
        Assert.Equal(6, control.Count);
        Assert.Equal("1.5", control[0].Data["Bottom FrontTemperature Sensor Offset:"]);
        Assert.Equal("45.0", control[5].Data["Max. Temperature:"]);
        Assert.Equal("140", first(ReportType.SettleDelays).Data["384-well Plate Current (ms):"]);
        Assert.Equal("20", first(ReportType.XYPositionInfo).Data["X - Calibrated Step Offset:"]);
        Assert.Equal("0.8", first(ReportType.ADconverterInfo).Data["Noise Level:"]);
        Assert.Equal("1598.9", first(ReportType.GratingConstants).Data["5-2\" Plate"]);
        var signals = first(ReportType.SignalLevels).Data;
        Assert.Equal(8, signals.Count);
        Assert.Equal("93.08", signals["Plate Measure Channel Max:"]);
        var errors = first(ReportType.ErrorLog).ErrorLogDatas.Values.ToList();
        // Log entries keep the reader's order, 105 before 12. Each description matches the text
        // GetErrorMessage gives for that code as a warning.
        Assert.Equal(new uint[] { 105, 12 }, errors.Select(e => e.Id));
        Assert.Equal("Warning 105", errors[0].Description);
        Assert.Equal(new DateTime(2026, 12, 5, 14, 40, 51), errors[0].ErrorDate);

        // A second GetReports adds no duplicates: the error log still holds two entries.
        rig.Runner.Execute(new InstrumentProcedure(InstrumentAsyncProcedures.GetReports));
        Assert.Equal(2, first(ReportType.ErrorLog).ErrorLogDatas.Count);

        // Clearing resets the numeric fields to the text "0" rather than removing their keys.
        reports.ClearAllReportData();
        Assert.Equal("0", first(ReportType.XYPositionInfo).Data["X - Calibrated Step Offset:"]);
        Assert.Equal("0", first(ReportType.ADconverterInfo).Data["Noise Level:"]);
    }

    [Fact]
    public void SettingsUpdatesReachTheReaderAndTheDescription()
    {
        var rig = Rig.Connected();
        // StandBy with a delay of 15 is sent as "PAR 5 2 15", so the simulated reader stores mode
        // 2 and delay 15. The incubator set point of 300 goes out as "TEM 300 0 6000".
        var powerSave = new PowerSave { Mode = PowerSaveMode.StandBy, UiDelay = 15 };

        Assert.True(rig.Runner.Execute(new ExtraDataUpdateProcedure(InstrumentAsyncProcedures.PowerUpdate) { PowerSave = powerSave }));
        Assert.True(rig.Runner.Execute(new ExtraDataUpdateProcedure(InstrumentAsyncProcedures.IncubatorSetTemperature) { IncubatorSetTemperature = 300 }));

        Assert.Equal(new[] { "PAR 5 2 15", "TEM 300 0 6000" }, rig.Reader.Received);
        Assert.Equal(new uint[] { 2, 15, 300 }, new[] { rig.Reader.PowerSaveMode, rig.Reader.PowerSaveDelay, rig.Reader.IncubatorSetTemperature });
        // Only the first procedure's events are checked in order, but every event of both must be
        // free of errors.
        Assert.Equal(new[] { ProcedureState.Started, ProcedureState.Progress, ProcedureState.Done }, rig.Procedures.Take(3).Select(p => p.State));
        Assert.All(rig.Procedures, p => Assert.False(p.IsError));
        var description = rig.Instrument.GetInstrument();
        Assert.Equal(PowerSaveMode.StandBy, description.ExtraSettings.PowerSave.Mode);
        Assert.Equal(15u, description.ExtraSettings.PowerSave.UiDelay);
        Assert.Equal(300, description.IncubatorSetTemperature);
        // The PAR echo maps to a response with HasData false.
        Assert.False(rig.Mapper.ParseResponse("PAR 5 2 15").HasData);
    }

    [Fact]
    public void TemperatureReadingGivesAveragesAndARunLogLine()
    {
        var rig = Rig.Connected();
        var cuvetteRig = Rig.Connected("1510-0042C");

        IResponse lowHeater = rig.Mapper.ParseResponse("TEM 370 372 <MIN 374 250 300");
        IResponse inRange = rig.Mapper.ParseResponse("TEM 370 372 371 374 250 >MAX");
        IResponse lowCuvette = rig.Mapper.ParseResponse("TEM 370 372 371 374 <MIN 300");
        IResponse lowCuvetteOnCuvetteModel = cuvetteRig.Mapper.ParseResponse("TEM 370 372 371 374 <MIN 300");

        // Temperatures come in tenths of a degree: averages of 372 and 250 become 37.2 and 25.0,
        // and the run-log message joins them with one decimal each.
        Assert.Equal(37.2, lowHeater.IncubatorTemperature);
        Assert.Equal(25.0, lowHeater.CuvetteTemperature);
        Assert.Equal("37.2 25.0", lowHeater.RunLogData.Message);
        // A <MIN heater reading raises the line to Warning, while >MAX in the sixth token does
        // not. A low cuvette reading raises it only on the cuvette model.
        Assert.Equal(Severity.Warning, lowHeater.RunLogData.Severity);
        Assert.Equal(Severity.Info, inRange.RunLogData.Severity);
        Assert.Equal(Severity.Info, lowCuvette.RunLogData.Severity);
        Assert.Equal(Severity.Warning, lowCuvetteOnCuvetteModel.RunLogData.Severity);
    }

    [Fact]
    public void DescriptionListsModulesAndErrorMessagesNameTheBand()
    {
        var plain = Rig.Connected().Instrument;
        var cuvette = Rig.Connected("1510-0042C").Instrument;

        var description = cuvette.GetInstrument();
        // The cuvette model lists Cuvette after Reader, Incubator and Optical, while the plain
        // model stops at three modules.
        Assert.Equal(new[] { InstrumentModuleType.Reader, InstrumentModuleType.Incubator, InstrumentModuleType.Optical, InstrumentModuleType.Cuvette },
            description.InstrumentModules.Select(m => m.InstrumentModuleType));
        Assert.Equal(3, plain.GetInstrument().InstrumentModules.Count);
        Assert.Equal(new short[] { 1, 0, 12 }, new[] { description.MajorVersion, description.MinorVersion, description.Build });
        Assert.Equal("1510-0042C", description.SerialNumber);
        Assert.Equal(370, description.IncubatorSetTemperature);

        // The three-argument call prefixes the instrument number and serial, while the call with a
        // further false argument gives only the band and code.
        Assert.Equal("Instrument 1, S/N 1510-0042: Error 5", plain.GetErrorMessage(5, true, false));
        Assert.Equal("Warning 105", plain.GetErrorMessage(105, false, true, false));
    }
}
