/*
 * Assembles one driver over a fresh SimulatedReader with its CommandMapper and InstrumentRunner,
 * and records every handshake and procedure event in lists the tests inspect.
 */
using System.Collections.Generic;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.MultiskanGO.Instrument;
using Brimerel.MIP.Reader.Simulation;
using Driver = Brimerel.MIP.Reader.MultiskanGO.Instrument.Instrument;

/// <summary>
/// The driver joined to the runner and the simulated reader as the example joins them.
/// </summary>
internal class Rig
{
    public Rig(string serialNumber = null)
    {
        // Left null, the simulated reader keeps its own serial, which the tests expect to be
        // 1510-0042.
        if (serialNumber != null)
            Reader.SerialNumber = serialNumber;
        Instrument = new Driver(Reader, null);
        Mapper = new CommandMapper(Instrument);
        Runner = new InstrumentRunner(Instrument, Mapper);
        // The handlers are attached before any Connect, so the handshake and every procedure event
        // are captured.
        Instrument.HandshakeCompleted += (s, e) => Handshakes.Add(e);
        Instrument.ProcedureChanged += (s, e) => Procedures.Add(e);
    }

    public SimulatedReader Reader { get; } = new SimulatedReader();
    public Driver Instrument { get; }
    public CommandMapper Mapper { get; }
    public ExecutableStepCreator Creator { get; } = new ExecutableStepCreator();
    public InstrumentRunner Runner { get; }
    public List<HandshakeDoneEventArgs> Handshakes { get; } = new List<HandshakeDoneEventArgs>();
    public List<ProcedureEventArgs> Procedures { get; } = new List<ProcedureEventArgs>();

    /// <summary>
    /// Connected, with what the reader received so far cleared.
    /// </summary>
    public static Rig Connected(string serialNumber = null)
    {
        var rig = new Rig(serialNumber);
        rig.Runner.Connect();
        // Clearing drops the handshake commands, so later assertions see only the test's own
        // commands.
        rig.Reader.Received.Clear();
        return rig;
    }
}
