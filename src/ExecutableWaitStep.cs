/*
 * Issues timer commands for a wait step. Depending on the start and wait flags, it starts
 * DefaultTimer for the given span, waits on it, or does both. It then reports itself started and
 * executed without doing other work.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Instrument;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Class to create Execution cmds for wait step 
    /// </summary>
    public class ExecutableWaitStep : ExecutableMultiskanGOStepBase
    {
        #region Private Member Variables

        private bool _start;
        private bool _wait;
        private TimeSpan _time = TimeSpan.Zero;

        #endregion

        #region Constructors

        public ExecutableWaitStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer, bool start, bool wait, TimeSpan time)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            _start = start;
            _wait = wait;
            _time = time;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Create cmd with wait parameter of step
        /// </summary>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            List<ICommandInformation> commands = new List<ICommandInformation>();

            // Start is added before wait. When both flags are set, the timer is started for _time
            // and the step then waits on it. With both flags false, no command is produced.
            if (_start)
            {
                commands.Add(CreateStartTimerCmd(DefaultTimer, _time));
            }
            if (_wait)
            {
                commands.Add(CreateWaitTimerCmd(DefaultTimer));
            }

            return commands;
        }

        /// <summary>
        /// Only flags the step as started; the queued timer commands do the waiting.
        /// </summary>
        protected override void HandleStepStart()
        {
            IsExecutionStarted = true;
        }

        /// <summary>
        /// The token is not read; the step is marked executed as soon as its end is handled.
        /// </summary>
        protected override void HandleStepEnd(CancellationToken token)
        {
            IsExecuted = true;
        }

        #endregion
    }
}
