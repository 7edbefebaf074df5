/*
 * Blanking step for photometric measurement at given wavelengths in a cuvette. The wavelength list
 * goes to its base. It sends wavelength selection, then the measurement parameters, then the
 * cuvette blank command with the blank tag.
 */
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Platform.Instrument;
using System;
using System.Collections.Generic;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public class ExecutablePhotometricWavelengthCuvetteBlankStep : ExecutablePhotometricWavelengthCuvetteBlankStepBase
    {
        public ExecutablePhotometricWavelengthCuvetteBlankStep(IProtocolStep domainStep, uint kineticLoopCount, TimeSpan interval, int ul_tag, int timeOut, uint singleCmdMaxLength, uint defaultTimer, List<int> waveLengths)
            : base(domainStep, kineticLoopCount, interval, ul_tag, timeOut, singleCmdMaxLength, defaultTimer, waveLengths)
        {
        }

        /// <summary>
        /// Wavelength selection comes before the measurement parameters here, the reverse of the
        /// query step.
        /// </summary>
        protected override IEnumerable<ICommandInformation> CreateCommands()
        {
            return new List<ICommandInformation>
            {
                CreateWavelengthSelectionCmd(),
                CreateSetMeasurementParametersCmd(),
                CreateCuvetteBlanks(BlankTag),
            };
        }

        /// <summary>
        /// The tag is passed to the parser as the last argument, after the out parameters.
        /// </summary>
        private static ICommandInformation CreateCuvetteBlanks(int ul_tag)
        {
            CommandType commandType;
            string commandString;
            InstrumentCmdParser.ParseCmdCuvetteBlanks(out commandType, out commandString, ul_tag);
            return new CommandInformation { CommandType = commandType, CommandString = commandString };
        }
    }
}
