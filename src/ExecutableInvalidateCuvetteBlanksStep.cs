/*
 * Step that sends one command to invalidate the stored cuvette blanks. It derives from the
 * platform step base directly and overrides nothing but command creation.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using System.Collections.Generic;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public class ExecutableInvalidateCuvetteBlanksStep : ExecutableStepBase
    {
        /// <summary>
        /// Returns a single command; the order of step execution and reply handling is left to the
        /// base class.
        /// </summary>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return new List<ICommandInformation>
            {
            CreateInvalidateCuvetteBlanks(),
            };
        }

        private static ICommandInformation CreateInvalidateCuvetteBlanks()
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdInvalidateCuvetteBlanks(out commandType, out commandString);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
