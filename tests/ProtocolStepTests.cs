/*
 * Builds executable steps with ExecutableStepCreator, runs them on a connected Rig, and checks the
 * exact commands the simulated reader received, the records the runner collected, the iteration
 * events and the user messages. Layouts are set on the creator before measurement steps are made.
 * The expected command order sends plate geometry and well selection before measurement
 * parameters, filters and the MEA start. Expected values come from Absorbance, which the tests
 * hold equal to the numbers the simulated reader returns for each point row, point column and
 * wavelength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Instrument;
using Xunit;

public class ProtocolStepTests
{
    private const uint Timer = 1;

    private static PlateLayoutData Plate96(params Point2D[] wells)
    {
        // Sent unchanged in field order as "PLA 1430 1124 11330 7424 12 8": the four edge
        // positions followed by 12 columns and 8 rows.
        var dimensions = new PlateDimensions { RearLeft = 1430, RearTop = 1124, FrontRight = 11330, FrontBottom = 7424, Columns = 12, Rows = 8 };
        return new PlateLayoutData(dimensions, wells.ToList());
    }

    private static PhotometricMultiWavelengthMeasurementStep Wavelengths(params int[] wavelengths)
    {
        var step = new PhotometricMultiWavelengthMeasurementStep();
        step.Wavelengths.AddRange(wavelengths.Select(w => new PhotometricWavelength { Wavelength = w }));
        return step;
    }

    private static double Absorbance(int row, int column, int wavelength)
    {
        // Row and column are point indices, not well indices. With two points across each well,
        // point 1 of well column 11 is column 11 * 2 + 1 = 23, so row 7 at 450 gives 8 * 24 * 450
        // / 10000 = 8.64.
        return Math.Round((row + 1) * (column + 1) * wavelength / 10000.0, 4);
    }

    [Fact]
    public void PlateMeasurementInAKineticLoopGivesARecordPerPointWavelengthAndIteration()
    {
        var rig = Rig.Connected();
        rig.Creator.SetLayout(Plate96(new Point2D(0, 0), new Point2D(11, 7)));
        var measurement = Wavelengths(620, 450);
        // Two points across and one down in each well, which doubles both the records per well and
        // the point column index.
        measurement.WellPointGrid = new bool[2, 1] { { true }, { true } };
        var loop = new KineticLoopStep { LoopCount = 3, IterationInterval = TimeSpan.FromSeconds(5) };
        IExecutableStep step = rig.Creator.CreateExecutableLoopStep(measurement, Timer, loop);
        var iterations = new List<int>();
        step.StepIterationChanged += (s, e) => iterations.Add(e.Iteration);

        Assert.True(rig.Runner.Execute(step));

        // After the well selection, the loop count 3 and the 5 s interval become "MPA 3 500 1 0",
        // with the interval in hundredths of a second. The filters are sorted to 450 620, and MEA
        // 0 starts a plate read.
        Assert.Equal(new[] { "PLA 1430 1124 11330 7424 12 8", "SEL C0000000 00000000 00000000 00000000 00000000 00000000 00000000 00000300", "MPA 3 500 1 0", "FIL 450 620", "MEA 0" },
            rig.Reader.Received);
        // The iteration event reports 1, 2 and 3, then -1 once the loop ends.
        Assert.Equal(new[] { 1, 2, 3, -1 }, iterations);
        var records = rig.Runner.Measurements;
        // 2 wells x 2 points x 2 wavelengths x 3 iterations = 24 records, each tagged with the
        // measurement step's id.
        Assert.Equal(2 * 2 * 2 * 3, records.Count);
        Assert.All(records, r => Assert.Equal(measurement.Id, r.StepID));
        var record = records.Single(r => r.WellX == 11 && r.WellY == 7 && r.WellPointX == 1 && r.ExcitationWavelength == 450 && r.Iteration == 2);
        Assert.Equal(Absorbance(7, 23, 450), record.MeasurementValue);
        // Saturation is flagged on the large 8.64 value but not on the first point at 620, which
        // is 1 * 1 * 620 / 10000 = 0.062.
        Assert.True(record.Saturation);
        Assert.False(records.Single(r => r.WellX == 0 && r.WellPointX == 0 && r.ExcitationWavelength == 620 && r.Iteration == 3).Saturation);
        Assert.Equal(new[] { 1, 2, 3 }, records.Select(r => r.Iteration).Distinct().OrderBy(i => i));
    }

    [Fact]
    public void PlateMeasurementModeFollowsTheWavelengthCountAndContinuousMode()
    {
        var rig = Rig.Connected();
        rig.Creator.SetLayout(Plate96(new Point2D(2, 1)));

        rig.Runner.Execute(rig.Creator.CreateExecutableStep(Wavelengths(405), Timer));

        // A single wavelength outside a loop selects mode 2. Two wavelengths in continuous mode
        // send sampling 0 and mode 1.
        Assert.Contains("MPA 1 0 1 2", rig.Reader.Received);
        var record = Assert.Single(rig.Runner.Measurements);
        Assert.Equal(new[] { 2, 1, 1 }, new[] { record.WellX, record.WellY, record.Iteration });
        Assert.Equal(Absorbance(1, 2, 405), record.MeasurementValue);

        var continuous = Wavelengths(405, 450);
        continuous.ContinuousMode = true;
        Assert.True(rig.Runner.Execute(rig.Creator.CreateExecutableStep(continuous, Timer)));
        Assert.Contains("MPA 1 0 0 1", rig.Reader.Received);
    }

    [Fact]
    public void PlateSpectrumGivesARecordPerWavelengthPerWell()
    {
        var rig = Rig.Connected();
        rig.Creator.SetLayout(Plate96(new Point2D(0, 0), new Point2D(1, 0)));
        var spectrum = new PhotometricSpectrumMeasurementStep { StartWavelength = 400, EndWavelength = 700, StepSize = 50 };

        Assert.True(rig.Runner.Execute(rig.Creator.CreateExecutableStep(spectrum, Timer)));

        Assert.Contains("FIL 400-700 50", rig.Reader.Received);
        Assert.Equal("MEA 0", rig.Reader.Received.Last());
        // 400 to 700 in steps of 50 is 7 wavelengths, so two wells give 14 records, with each
        // well's in ascending order.
        Assert.Equal(14, rig.Runner.Measurements.Count);
        Assert.Equal(Enumerable.Range(0, 7).Select(i => 400 + i * 50), rig.Runner.Measurements.Where(r => r.WellX == 1).Select(r => r.ExcitationWavelength));
    }

    [Fact]
    public void CuvetteMeasurementsReadTheCuvetteAtEachWavelength()
    {
        var rig = Rig.Connected("1510-0042C");
        rig.Creator.SetLayout(new CuvetteLayoutData());
        var spectrum = new PhotometricSpectrumMeasurementStep { StartWavelength = 300, EndWavelength = 400, StepSize = 20 };

        Assert.True(rig.Runner.Execute(rig.Creator.CreateExecutableStep(Wavelengths(340, 405), Timer)));
        Assert.True(rig.Runner.Execute(rig.Creator.CreateExecutableStep(spectrum, Timer)));

        // With a cuvette layout, no PLA or SEL is sent and MEA takes 1 instead of 0. The range 300
        // to 400 in steps of 20 gives six wavelengths after the two discrete ones.
        Assert.Equal(new[] { "MPA 1 0 1 0", "FIL 340 405", "MEA 1", "MPA 1 0 1 0", "FIL 300-400 20", "MEA 1" }, rig.Reader.Received);
        Assert.Equal(new[] { 340, 405, 300, 320, 340, 360, 380, 400 }, rig.Runner.Measurements.Select(r => r.ExcitationWavelength));
        Assert.All(rig.Runner.Measurements, r => Assert.Equal(new[] { 0, 0 }, new[] { r.WellX, r.WellY }));
        // Cuvette records sit at well (0, 0), so the second record, at 405, is 1 * 1 * 405 / 10000
        // = 0.0405.
        Assert.Equal(Absorbance(0, 0, 405), rig.Runner.Measurements[1].MeasurementValue);
    }

    [Fact]
    public void CuvetteBlankIsQueriedThenTakenUnderTheProtocolsWavelengthTag()
    {
        var rig = Rig.Connected("1510-0042C");
        var measurement = Wavelengths(340, 405);
        var protocol = new Protocol();
        protocol.ProtocolSteps.Add(measurement);
        // The protocol is registered for cuvette blanking and hashed separately by
        // WavelengthHasher, so the expected tag can be compared with the one the steps send.
        rig.Creator.SetProtocolForCuvetteBlanking(protocol);
        var hasher = new WavelengthHasher();
        hasher.Process(protocol);

        IExecutableStep query = rig.Creator.CreateQueryBlankingStep(measurement, Timer).Single();
        rig.Runner.Execute(query);
        // Before any blank is taken, the query step asks for action and sends BLQ with the tag.
        Assert.True(query.RequireAction);
        Assert.Equal("BLQ " + hasher.Hash, rig.Reader.Received.Last());

        var blanking = rig.Creator.CreateBlankingStep(measurement, Timer).ToList();
        // Blanking takes two steps: one shows a single message about the zero calibration, and the
        // other sends BLA with the same tag. After that, a fresh query needs no action.
        Assert.Equal(2, blanking.Count);
        blanking.ForEach(step => rig.Runner.Execute(step));
        Assert.StartsWith("The instrument zero calibration cannot be used for the cuvette.", Assert.Single(rig.Runner.Messages));
        Assert.Equal("BLA " + hasher.Hash, rig.Reader.Received.Last());

        IExecutableStep requery = rig.Creator.CreateQueryBlankingStep(measurement, Timer).Single();
        rig.Runner.Execute(requery);
        Assert.False(requery.RequireAction);
    }

    [Fact]
    public void WavelengthTagDependsOnTheWavelengthsNotTheStepOrder()
    {
        Func<int[][], int> hash = steps =>
        {
            var protocol = new Protocol();
            foreach (int[] wavelengths in steps)
                protocol.ProtocolSteps.Add(Wavelengths(wavelengths));
            var hasher = new WavelengthHasher();
            hasher.Process(protocol);
            return hasher.Hash;
        };

        // Reordered steps, reordered wavelengths and a repeated 340 all give the same tag, so it
        // depends only on the set of wavelengths; swapping 450 for 620 changes it.
        int tag = hash(new[] { new[] { 340, 405 }, new[] { 450 } });

        Assert.Equal(tag, hash(new[] { new[] { 450 }, new[] { 405, 340, 340 } }));
        Assert.NotEqual(tag, hash(new[] { new[] { 340, 405 }, new[] { 620 } }));
    }

    [Fact]
    public void PlateAndTimingStepsSendTheirCommands()
    {
        var rig = Rig.Connected();
        var loop = new KineticLoopStep { LoopCount = 2, ShakeSpeed = ShakeSpeed.MedSpeed, ShakeOnTime = TimeSpan.FromSeconds(3), ShakeOffTime = TimeSpan.FromSeconds(2) };
        var continuousLoop = new KineticLoopStep { LoopCount = 2, ShakeSpeed = ShakeSpeed.HighSpeed, IsContinuousShake = true };
        var pause = new ProtocolStep(StepType.Pause) { Name = "Add the reagent" };

        // Init sends EAK then TEM, and finalization ends with another TEM.
        var steps = rig.Creator.CreateInitStep(Timer).ToList();
        steps.Add(rig.Creator.CreatePlateInStep(Timer));
        steps.Add(rig.Creator.CreateBackgroundShakeStep(loop, true, Timer));
        steps.Add(rig.Creator.CreateBackgroundShakeStep(continuousLoop, true, Timer));
        steps.Add(rig.Creator.CreateBackgroundShakeStep(loop, false, Timer));
        // A 5 s wait is sent as "WAI 1 500" and a zero wait as plain "WAI 1"; the flag arguments
        // also differ between the two calls.
        steps.Add(rig.Creator.CreateWaitStep(null, true, false, Timer, TimeSpan.FromSeconds(5)));
        steps.Add(rig.Creator.CreateWaitStep(null, false, true, Timer, TimeSpan.Zero));
        steps.Add(rig.Creator.CreateExecutableStep(pause, Timer));
        steps.Add(rig.Creator.CreatePlateOutStep(Timer));
        steps.Add(rig.Creator.CreateProtocolFinalizationStep(Timer));
        Assert.All(steps, step => Assert.True(rig.Runner.Execute(step)));

        // Shake on and off times are in hundredths of a second, so 3 s becomes 300 and 2 s becomes
        // 200. The continuous loop sends uint.MaxValue as its on time with off 0, and the call
        // with false sends zero times.
        Assert.Equal(new[] { "EAK", "TEM", "PIN", "SHA 0 300 200 3 11 0", "SHA 0 4294967295 0 15 5 0", "SHA 0 0 0 11 3 0", "WAI 1 500", "WAI 1", "POU", "TEM" },
            rig.Reader.Received);
        // The pause step sends nothing. Its name reaches the runner as the only message, and it is
        // the one step not required to report IsExecuted.
        Assert.Equal(new[] { "Add the reagent" }, rig.Runner.Messages);
        Assert.All(steps, step => Assert.True(step.IsExecuted || step is ExecutableUserInteractionStep));
    }

    /// <summary>
    /// The last field follows the end type for a timed shake, 1 at the end and 2 at the beginning,
    /// while the continuous case sends 2 and the background case sends 0 with the same end type.
    /// </summary>
    [Theory]
    [InlineData(ShakeType.LinearOnTime, ShakeEndType.OnTimeAtEnd, ShakeSpeed.HighSpeed, "SHA 1025 250 150 15 5 1")]
    [InlineData(ShakeType.LinearOnTime, ShakeEndType.OnTimeAtBeginning, ShakeSpeed.HighSpeed, "SHA 1025 250 150 15 5 2")]
    [InlineData(ShakeType.LinearContinuous, ShakeEndType.OnTimeAtEnd, ShakeSpeed.MedSpeed, "SHA 1025 1025 0 3 11 2")]
    [InlineData(ShakeType.LinearBackground, ShakeEndType.OnTimeAtEnd, ShakeSpeed.HighSpeed, "SHA 1025 250 150 1 20 0")]
    public void ShakeStepSendsTheTimesModeAndSpeedOfItsType(ShakeType type, ShakeEndType end, ShakeSpeed speed, string expected)
    {
        var rig = Rig.Connected();
        var shake = new ShakeStep
        {
            ShakeType = type,
            ShakeEnd = end,
            Speed = speed,
            ShakeDuration = TimeSpan.FromSeconds(10.25),
            OnTime = TimeSpan.FromSeconds(2.5),
            OffTime = TimeSpan.FromSeconds(1.5)
        };

        Assert.True(rig.Runner.Execute(rig.Creator.CreateExecutableStep(shake, Timer)));

        Assert.Equal(new[] { expected }, rig.Reader.Received);
    }

    [Fact]
    public void RejectedKineticCountsAndSpectrumStepNeverReachTheReader()
    {
        var rig = Rig.Connected();
        rig.Creator.SetLayout(Plate96(new Point2D(0, 0)));

        // Out-of-range counts and a zero spectrum step throw before PLA, SEL or MPA goes out, so
        // Received stays empty.
        Assert.Throws<CommandParsingException>(() => rig.Runner.Execute(rig.Creator.CreateExecutableLoopStep(Wavelengths(450), Timer, new KineticLoopStep { LoopCount = 0 })));
        Assert.Throws<CommandParsingException>(() => rig.Runner.Execute(rig.Creator.CreateExecutableLoopStep(Wavelengths(450), Timer, new KineticLoopStep { LoopCount = 1001 })));
        var noStep = new PhotometricSpectrumMeasurementStep { StartWavelength = 400, EndWavelength = 700, StepSize = 0 };
        Assert.Throws<CommandParsingException>(() => rig.Runner.Execute(rig.Creator.CreateExecutableStep(noStep, Timer)));

        Assert.Empty(rig.Reader.Received);
    }
}
