// Stand-in for the host platform (Brimerel.MIP.Reader.Instrument): the step factory base and the
// pause step of the reader platform, as the driver uses them. Not the real platform.
using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.Instrument
{
    /// <summary>
    /// What the host asks of a driver's step factory.
    /// </summary>
    public abstract class ExecutableStepCreatorBase
    {
        public abstract void SetLayout(LayoutData plateData);

        public abstract IExecutableStep CreateBackgroundShakeStep(IProtocolStep domainStep, bool onOff, uint defaultTimer);

        public abstract IExecutableStep CreateWaitStep(IProtocolStep domainStep, bool start, bool wait, uint timer, TimeSpan time);

        public abstract IEnumerable<IExecutableStep> CreateInitStep(uint defaultTimer, bool useOpticalResponseCorrection = false, bool isIncubatorInstalled = true, bool isGasInstalled = false);

        public abstract IExecutableStep CreateProtocolFinalizationStep(uint defaultTimer, bool isIncubatorInstalled = true, bool isGasInstalled = false);

        public abstract IExecutableStep CreatePlateInStep(uint defaultTimer, bool checkPlateInserted = false);

        public abstract IExecutableStep CreatePlateOutStep(uint defaultTimer);

        public abstract IExecutableStep CreateExecutableStep(IProtocolStep domainStep, uint defaultTimer, uint currentIteration = 0);

        public abstract IExecutableStep CreateExecutableLoopStep(IProtocolStep measurementStep, uint defaultTimer, IProtocolStep kineticLoopStep = null, IProtocolStep wellLoopStep = null, IEnumerable<IProtocolStep> dispenseSteps = null);
    }

    /// <summary>
    /// A pause step of a protocol: it shows the step's name as its message.
    /// </summary>
    public class ExecutableUserInteractionStep : Platform.Instrument.ExecutableUserInteractionStep
    {
        public ExecutableUserInteractionStep(IProtocolStep domainStep)
            : base(domainStep.Name, false, false, true, TimeSpan.Zero, true)
        {
        }
    }
}
