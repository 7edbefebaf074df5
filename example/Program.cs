// The start: does the host's part for the driver against the simulated reader. The optional
// argument is the reader's serial number; one ending in C is a model with a cuvette.
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Instrument;
using Brimerel.MIP.Reader.Simulation;
using Driver = Brimerel.MIP.Reader.MultiskanGO.Instrument.Instrument;

public static class Program
{
    /// <summary>
    /// Passed as the defaultTimer argument of every step that the creator builds in both protocols.
    /// </summary>
    private const uint Timer = 1;

    /// <summary>
    /// Returns 1 when the connection fails and 0 after a full run. An optional first argument
    /// replaces the simulated reader's serial number before the driver is built.
    /// </summary>
    public static int Main(string[] args)
    {
        var reader = new SimulatedReader();
        if (args.Length > 0)
            reader.SerialNumber = args[0];

        var instrument = new Driver(reader, null);
        var mapper = new CommandMapper(instrument);
        var creator = new ExecutableStepCreator();
        var runner = new InstrumentRunner(instrument, mapper);

        // Both handlers are attached before Connect, because a handler added after an event is
        // raised does not see it, and the handshake happens inside Connect.
        instrument.HandshakeCompleted += (s, e) =>
        {
            Console.WriteLine("Handshake: {0}, start-up checks {1}", e.Success && !e.HasError ? "done" : "failed", e.StartupChecksPassed ? "passed" : "failed");
            // A null StartupChecks list is replaced by an empty one, so nothing is printed instead
            // of throwing.
            foreach (StartupCheckItem check in (e.StartupChecks ?? new List<StartupCheckItem>()).Where(c => c.Status == CheckStatus.Failed))
                Console.WriteLine("  failed check {0}: {1}", check.Id, check.Description);
        };
        // The error message is appended only when the state is Done, so progress lines carry just
        // the state.
        instrument.ProcedureChanged += (s, e) =>
            Console.WriteLine("Procedure {0}: {1}{2}", e.Procedure, e.State, e.State == ProcedureState.Done ? ", " + e.ErrorMessage : "");

        // On a failed connection the program stops here, and neither Disconnect call is made.
        if (!runner.Connect())
            return 1;
        Console.WriteLine("Instrument {0}, serial number {1}, version {2}.{3}.{4}, cuvette: {5}",
            instrument.Name, instrument.SerialNumber, instrument.MajorVersion, instrument.MinorVersion, instrument.Build, instrument.HasCuvette ? "yes" : "no");

        // GetReports must run before BuildData is called, since the report data is built from what
        // this procedure stored.
        runner.Execute(new InstrumentProcedure(InstrumentAsyncProcedures.GetReports));
        // Keeps only report types whose underlying enum value is at most ErrorLog's, so their
        // declaration order decides which ones are printed.
        foreach (ReportType type in Enum.GetValues(typeof(ReportType)).Cast<ReportType>().Where(t => t <= ReportType.ErrorLog))
            PrintReport(instrument.ReportGenerator.BuildData(type));

        runner.Execute(new ExtraDataUpdateProcedure(InstrumentAsyncProcedures.PowerUpdate) { PowerSave = new PowerSave { Mode = PowerSaveMode.LampOff, UiDelay = 15 } });
        // The printout below divides this value by 10, so 300 is shown as 30.
        runner.Execute(new ExtraDataUpdateProcedure(InstrumentAsyncProcedures.IncubatorSetTemperature) { IncubatorSetTemperature = 300 });
        // The description is read after both updates, so it reflects the new power save and
        // incubator values.
        var description = instrument.GetInstrument();
        Console.WriteLine("Modules: {0}; power save {1} after {2} min; incubator set to {3}",
            string.Join(", ", description.InstrumentModules.Select(m => m.InstrumentModuleType)), description.ExtraSettings.PowerSave.Mode,
            description.ExtraSettings.PowerSave.UiDelay, description.IncubatorSetTemperature / 10.0);

        RunPlateProtocol(creator, runner);
        // The cuvette protocol runs only when the instrument reports a cuvette, and it runs after
        // the plate protocol.
        if (instrument.HasCuvette)
            RunCuvetteProtocol(creator, runner);

        // The Disconnect procedure is sent as an ordinary procedure first, and then the runner's
        // own Disconnect runs.
        runner.Execute(new InstrumentProcedure(InstrumentAsyncProcedures.Disconnect));
        runner.Disconnect();
        Console.WriteLine("Disconnected.");
        return 0;
    }

    private static void RunPlateProtocol(ExecutableStepCreator creator, InstrumentRunner runner)
    {
        var dimensions = new PlateDimensions { RearLeft = 1430, RearTop = 1124, FrontRight = 11330, FrontBottom = 7424, Columns = 12, Rows = 8 };
        // X is the column and Y the row. PrintMeasurements names a well by its row letter and
        // column number, so (0, 0), (1, 0) and (11, 7) print as A1, A2 and H12 when the reply
        // carries those positions.
        var wells = new List<Point2D> { new Point2D(0, 0), new Point2D(1, 0), new Point2D(11, 7) };
        // The layout must be set before any step is created, because the creator builds steps
        // against it.
        creator.SetLayout(new PlateLayoutData(dimensions, wells));

        var measurement = new PhotometricMultiWavelengthMeasurementStep();
        measurement.Wavelengths.Add(new PhotometricWavelength { Wavelength = 450 });
        measurement.Wavelengths.Add(new PhotometricWavelength { Wavelength = 620 });
        // Two kinetic iterations, 30 seconds apart.
        var kineticLoop = new KineticLoopStep { LoopCount = 2, IterationInterval = TimeSpan.FromSeconds(30) };

        Console.WriteLine("Plate protocol:");
        // The steps run in order: the plate goes in, the looped measurement runs, then the plate
        // comes out.
        runner.Execute(creator.CreatePlateInStep(Timer));
        runner.Execute(creator.CreateExecutableLoopStep(measurement, Timer, kineticLoop));
        runner.Execute(creator.CreatePlateOutStep(Timer));
        PrintMeasurements(runner);
    }

    private static void RunCuvetteProtocol(ExecutableStepCreator creator, InstrumentRunner runner)
    {
        var measurement = new PhotometricMultiWavelengthMeasurementStep();
        measurement.Wavelengths.Add(new PhotometricWavelength { Wavelength = 340 });
        // The blanking protocol holds the same step object that is later queried, blanked and
        // measured.
        var protocol = new Protocol();
        protocol.ProtocolSteps.Add(measurement);
        creator.SetProtocolForCuvetteBlanking(protocol);
        // This replaces the plate layout left over from RunPlateProtocol.
        creator.SetLayout(new CuvetteLayoutData());

        Console.WriteLine("Cuvette protocol:");
        // Single throws unless the creator returns exactly one query step.
        IExecutableStep query = creator.CreateQueryBlankingStep(measurement, Timer).Single();
        runner.Execute(query);
        // RequireAction is read only after the query has executed.
        Console.WriteLine("  blank needed: {0}", query.RequireAction ? "yes" : "no");
        if (query.RequireAction)
        {
            foreach (IExecutableStep step in creator.CreateBlankingStep(measurement, Timer))
                runner.Execute(step);
            // Last throws if the blanking steps added no user message.
            Console.WriteLine("  user was asked: {0}", runner.Messages.Last());
        }
        runner.Execute(creator.CreateExecutableStep(measurement, Timer));
        PrintMeasurements(runner);
    }

    private static void PrintMeasurements(InstrumentRunner runner)
    {
        // Rows map to letters from A, and columns are counted from 1. For example, WellY 7 and
        // WellX 11 print as H12.
        foreach (IMeasurementData data in runner.Measurements)
            Console.WriteLine("  iteration {0}, well {1}{2}, {3} nm: {4:0.0000}{5}", data.Iteration, (char)('A' + data.WellY), data.WellX + 1,
                data.ExcitationWavelength, data.MeasurementValue, data.Saturation ? " (saturated)" : "");
        // The list is cleared so the next protocol does not print these results again.
        runner.Measurements.Clear();
    }

    private static void PrintReport(ReportData report)
    {
        Console.WriteLine("Report {0}:", report.ReportType);
        foreach (ReportSection section in report.Sections)
        {
            // Sections without a header print only their rows.
            if (section.Header != null)
                Console.WriteLine("  [{0}]", section.Header);
            // A null Data dictionary prints no rows.
            foreach (KeyValuePair<string, string> row in section.Data ?? new Dictionary<string, string>())
                Console.WriteLine("    {0} {1}", row.Key, row.Value);
            foreach (ErrorLogData error in section.ErrorLogDatas.Values)
                Console.WriteLine("    {0:dd.MM.yyyy HH:mm:ss} {1}: {2}", error.ErrorDate, error.Id, error.Description);
        }
    }
}
