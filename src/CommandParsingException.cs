/*
 * Exception for failures while parsing instrument commands, with the three standard constructors
 * passing message and inner exception to Exception.
 */
using System;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public class CommandParsingException : Exception
    {
        public CommandParsingException()
        {
        }

        public CommandParsingException(string message) : base(message)
        {
        }

        public CommandParsingException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
