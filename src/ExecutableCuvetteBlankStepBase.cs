/*
 * Shared state for cuvette blanking steps: the blank tag, a timeout, the kinetic loop count and
 * the interval, all stored from the constructor for derived classes to build commands from. A
 * queue of optional follow-up steps is handed out through HasOptionalSteps. Start records the UTC
 * start time, and end only marks the step executed.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimerel.MIP.Platform.Common;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using Brimerel.MIP.Reader.MultiskanGO.Domain;
using Brimerel.MIP.Reader.Instrument;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public abstract class ExecutableCuvetteBlankStepBase : ExecutableMultiskanGOStepBase
    {
        public ExecutableCuvetteBlankStepBase(IProtocolStep domainStep, uint kineticLoopCount, TimeSpan interval, int blankTag, int timeOut, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            BlankTag = blankTag;
            TimeOut = timeOut;
            _steps = new Queue<IExecutableStep>();
            KineticLoopCount = kineticLoopCount;
            Interval = interval;
        }

        public bool BlankingRequired { get; set; }

        protected int BlankTag { get; set; }

        protected int TimeOut { get; set; }

        protected uint Iteration { get; set; }

        protected uint KineticLoopCount { get; set; }

        protected TimeSpan Interval { get; set; }

        protected int CurrentPlateIndex { get; set; }

        /// <summary>
        /// Interval converted to centiseconds and truncated by the cast, e.g. 1.5 s is 1500 ms,
        /// divided by 10 gives 150.
        /// </summary>
        protected ulong KineticInterval { get { return (ulong)(Interval.TotalMilliseconds / 10.0); } }

        /// <summary>
        /// The domain step must be a MeasurementStep; the as-cast result is dereferenced directly.
        /// </summary>
        protected bool IsContinuousMode { get { return (DomainStep as MeasurementStep).ContinuousMode; } }

        /// <summary>
        /// Created empty in the constructor; HasOptionalSteps drains it.
        /// </summary>
        private Queue<IExecutableStep> _steps;

        /// <summary>
        /// Moves every queued step into a fresh queue, emptying _steps, so a second call without
        /// new entries returns false with an empty queue.
        /// </summary>
        public override bool HasOptionalSteps(out Queue<IExecutableStep> steps)
        {
            steps = new Queue<IExecutableStep>();

            // dequeue it
            while (_steps.Count > 0)
                steps.Enqueue(_steps.Dequeue());

            // check
            if (steps.Count <= 0)
                return false;

            // done
            return true;
        }

        protected override void HandleStepStart()
        {
            IsExecutionStarted = true;
            ExecutionStart = DateTime.UtcNow;
        }

        protected override void HandleStepEnd(CancellationToken token)
        {
            IsExecuted = true;
        }
    }
}
