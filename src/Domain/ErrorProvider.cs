using System.Globalization;

namespace Brimerel.MIP.Reader.MultiskanGO.Domain
{
    /// <summary>
    /// Builds the text shown for a device status code.
    /// </summary>
    public class ErrorProvider
    {
        /// <summary>
        /// Names the band (error, warning or status) and the code, e.g. "Error 5"; with prefix,
        /// the instrument type and serial number come first, e.g. "Instrument 1, S/N 1234: Error 5".
        /// </summary>
        public string GetErrorMessage(int errorCode, bool isError, bool isWarning, int instrumentTypeId, string serialNumber, bool prefix)
        {
            string band = isError ? "Error" : isWarning ? "Warning" : "Status";
            string message = string.Format(CultureInfo.InvariantCulture, "{0} {1}", band, errorCode);

            if (prefix)
            {
                message = string.Format(CultureInfo.InvariantCulture, "Instrument {0}, S/N {1}: {2}", instrumentTypeId, serialNumber, message);
            }

            return message;
        }
    }
}
