using System;
using System.Collections.Generic;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    /// <summary>
    /// Class to create Execution cmds for shake step 
    /// </summary>
    public class ExecutableShakeStep : ExecutableMultiskanGOStepBase
    {
        #region Constructors

        public ExecutableShakeStep(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, singleCmdMaxLength, defaultTimer)
        {
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Conversion of time in centi seconds 
        /// </summary>
        protected ulong TotalTime
        {
            // The multiply comes before the cast, so 2.7 s gives 270 centiseconds. Throws if
            // ShakeDuration has no value.
            get { return (ulong)(((DomainStep as ShakeStep).ShakeDuration.Value).TotalSeconds * 100); }
        }

        /// <summary>
        /// Conversion of time in centi seconds 
        /// </summary>
        protected ulong OnTime
        {
            get
            {
                // OnTime.Value is read even for continuous shaking, so it must hold a value there
                // too, though it is then overwritten.
                ulong value = (ulong)(((DomainStep as ShakeStep).OnTime.Value).TotalSeconds * 100);

                // Continuous shaking is on for the whole duration, so on time equals the total
                // time and off time is zero.
                if ((DomainStep as ShakeStep).ShakeType == Reader.Domain.ShakeType.LinearContinuous)
                {
                    value = (ulong)(((DomainStep as ShakeStep).ShakeDuration.Value).TotalSeconds * 100);
                }

                return value;
            }
        }

        /// <summary>
        /// Conversion of time in centi seconds 
        /// </summary>
        protected ulong OffTime
        {
            get
            {
                ulong value = (ulong)(((DomainStep as ShakeStep).OffTime.Value).TotalSeconds * 100);

                if ((DomainStep as ShakeStep).ShakeType == Reader.Domain.ShakeType.LinearContinuous)
                {
                    value = 0;
                }

                return value;
            }
        }

        /// <summary>
        /// Map Shake mode to description of instrument
        /// Here it is same, but could be different for other products! 
        /// </summary>
        protected ShakeMode Mode
        {
            get
            {
                switch ((DomainStep as ShakeStep).ShakeType)
                {
                    case Reader.Domain.ShakeType.LinearBackground:
                        return ShakeMode.Background;
                    case Reader.Domain.ShakeType.LinearContinuous:
                        // Continuous shaking maps to on-time-at-beginning; this works because on
                        // time equals the total duration.
                        return ShakeMode.OnTimeAtBeginning;
                    case Reader.Domain.ShakeType.LinearOnTime:
                        if ((DomainStep as ShakeStep).ShakeEnd == Reader.Domain.ShakeEndType.OnTimeAtEnd)
                        {
                            return ShakeMode.OnTimeAtEnd;
                        }
                        return ShakeMode.OnTimeAtBeginning;
                }
                // Also reached for any shake type not listed above.
                throw new ArgumentOutOfRangeException("Unknown Shake type");
            }
        }

        /// <summary>
        /// Maps shake speed to instrument mode. 
        /// The BACKGROUND mode has only hidden speed. We set it to LowSpeed.
        /// </summary>
        protected Reader.Domain.ShakeSpeed Speed
        {
            get
            {
                // Speed.Value is read before the background check, so it must hold a value even
                // for background shaking.
                Reader.Domain.ShakeSpeed speed = (DomainStep as ShakeStep).Speed.Value;
                if ((DomainStep as ShakeStep).ShakeType == Reader.Domain.ShakeType.LinearBackground)
                {
                    speed = Reader.Domain.ShakeSpeed.LowSpeed;
                }
                return speed;
            }
        }


        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return new List<ICommandInformation> { CreateShakeCmd() };
        }

        /// <summary>
        /// Create cmd with shake parameter of step
        /// </summary>
        private ICommandInformation CreateShakeCmd()
        {
            string serializedCmd;
            CommandType cmdType;

            InstrumentCmdParser.ParseCmdShake(TotalTime, OnTime, OffTime, Speed, Mode, out cmdType, out serializedCmd);
            return new CommandInformation { CommandType = cmdType, CommandString = serializedCmd };
        }

        #endregion
    }
}
