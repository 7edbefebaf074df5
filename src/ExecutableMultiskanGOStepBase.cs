/*
 * Common base for the instrument's steps. It stores the maximum single-command length and the
 * default timer number, and passes no child steps to the platform base. It provides static helpers
 * that ask InstrumentCmdParser for a command type and string and wrap them in CommandInformation.
 * The helpers cover error acknowledge, start timer, wait timer and temperature fetch. The
 * start-timer overload that takes a TimeSpan converts it to centiseconds first.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public abstract class ExecutableMultiskanGOStepBase : Platform.Instrument.ExecutableStepBase
    {
        /// <summary>
        /// Null is passed for the child step list, so these steps carry no nested steps through the
        /// base.
        /// </summary>
        public ExecutableMultiskanGOStepBase(IProtocolStep domainStep, uint singleCmdMaxLength, uint defaultTimer)
            : base(domainStep, (IEnumerable<IProtocolStep>)null)
        {
            SingleCmdMaxLength = singleCmdMaxLength;
            DefaultTimer = defaultTimer;
        }

        protected uint SingleCmdMaxLength { get; private set; }

        protected uint DefaultTimer { get; private set; }

        public override ICommandInformation CreateErrorAcknowledgeCmd()
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdErrorAcknowledge(out commandType, out commandString);
            return new Platform.Instrument.CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        /// <summary>
        /// Converts to centiseconds with truncation, e.g. 2.505 s is 2505 ms, which gives 250.
        /// </summary>
        protected static ICommandInformation CreateStartTimerCmd(uint timer, TimeSpan time)
        {
            return CreateStartTimerCmd(timer, (uint)(time.TotalMilliseconds / 10.0));
        }

        /// <summary>
        /// Timer number and duration in centiseconds are both passed unchanged to the parser.
        /// </summary>
        protected static ICommandInformation CreateStartTimerCmd(uint timer, uint centiseconds)
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdStartTimer(timer, centiseconds, out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        protected static ICommandInformation CreateWaitTimerCmd(uint timer)
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdWaitTimer(timer, out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }

        protected static ICommandInformation CreateFetchTemperatureCmd()
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdGetTemperature(out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
