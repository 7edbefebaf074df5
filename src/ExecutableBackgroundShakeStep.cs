/*
 * Produces one instrument command that either starts background shaking or stops it, chosen by the
 * flag given to the constructor. When starting, the on-time, off-time and speed are read from the
 * domain step, which must be a KineticLoopStep. The mode is always Background. The start and end
 * handlers only set the execution flags and do no timing.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;
using System.Collections.Generic;
using System.Threading;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public class ExecutableBackgroundShakeStep : ExecutableMultiskanGOStepBase
    {
        public ExecutableBackgroundShakeStep(IProtocolStep domainStep, bool onOff, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
            _onOff = onOff;
        }

        /// <summary>
        /// The domain step is cast with as and used directly, so it must be a KineticLoopStep when
        /// this is read.
        /// </summary>
        protected uint OnTime
        {
            get
            {
                KineticLoopStep kineticLoopStep = DomainStep as KineticLoopStep;
                uint onTime = (uint)kineticLoopStep.GetShakeOnTimeCentiseconds();
                if (kineticLoopStep.IsContinuousShake.HasValue)
                {
                    // Continuous shaking overrides the configured on-time with uint.MaxValue, so
                    // the instrument gets the largest value the field can hold.
                    if (kineticLoopStep.IsContinuousShake.Value)
                        return uint.MaxValue;

                }
                return onTime;
            }
        }

        protected uint OffTime
        {
            get
            {
                KineticLoopStep kineticLoopStep = DomainStep as KineticLoopStep;
                uint offTime = (uint)kineticLoopStep.GetShakeOffTimeCentiseconds();
                if (kineticLoopStep.IsContinuousShake.HasValue)
                {
                    if (kineticLoopStep.IsContinuousShake.Value)
                        offTime = 0;
                }
                return offTime;
            }
        }

        protected ShakeMode Mode
        {
            get
            {
                return ShakeMode.Background;
            }
        }

        protected ShakeSpeed Speed
        {
            get
            {
                KineticLoopStep kineticLoopStep = DomainStep as KineticLoopStep;
                // An unset speed on the domain step falls back to SS0Off.
                ShakeSpeed shakeSpeed = ShakeSpeed.SS0Off;
                if (kineticLoopStep.ShakeSpeed.HasValue)
                {
                    shakeSpeed = kineticLoopStep.ShakeSpeed.Value;
                }
                return shakeSpeed;
            }
        }

        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return new List<ICommandInformation> { CreateShakeCmd() };
        }

        protected override void HandleStepStart() {  IsExecutionStarted = true; }

        protected override void HandleStepEnd(CancellationToken token) { IsExecuted = true; }

        private ICommandInformation CreateShakeCmd()
        {
            CommandType commandType;
            string commandString;
            // True builds a shake command from OnTime, OffTime, Speed and Mode; false builds a
            // stop-shake command and reads none of those properties.
            if (_onOff)
                InstrumentCmdParser.ParseCmdShake(0, OnTime, OffTime, Speed, Mode, out commandType, out commandString);
            else
                InstrumentCmdParser.ParseCmdStopShake(out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Fixed at construction; selects between the start-shake and stop-shake command in
        /// CreateShakeCmd.
        /// </summary>
        private bool _onOff;
    }
}
