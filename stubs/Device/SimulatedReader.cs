// Stand-in for the reader device: a plain simulated photometer that answers the driver's text
// protocol from its own state, reached through a loopback communication. Not the real device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimerel.MIP.Platform.Instrument;

namespace Brimerel.MIP.Reader.Simulation
{
    /// <summary>
    /// Answers each command line with its echo, any data lines and "XXX END n" (0 ok, 1-99 error,
    /// 100 and up warning), all CRLF-ended, before Send returns.
    /// </summary>
    public class SimulatedReader : IInstrumentCommunication
    {
        private const string DateFormat = "dd.MM.yyyy HH:mm:ss";

        private readonly Dictionary<int, DateTime> _blanks = new Dictionary<int, DateTime>();
        private List<Tuple<int, int>> _points = new List<Tuple<int, int>>();
        private List<uint> _wavelengths = new List<uint>();
        private uint _kineticCount = 1;
        private uint _kineticInterval;

        public event Action<string> DataReceived;

        public string Name { get; set; } = "PlateReader";

        /// <summary>
        /// major.minor.build
        /// </summary>
        public string Version { get; set; } = "1.0.12";

        /// <summary>
        /// A serial number ending in C is a model with a cuvette.
        /// </summary>
        public string SerialNumber { get; set; } = "1510-0042";

        /// <summary>
        /// The start-up check (0 to 12) that fails, if any.
        /// </summary>
        public int? FailingStartupCheck { get; set; }

        /// <summary>
        /// The END status code that a command (its three letters) answers with instead of running.
        /// </summary>
        public Dictionary<string, int> ErrorCodes { get; } = new Dictionary<string, int>();

        /// <summary>
        /// A silent reader takes commands and never answers.
        /// </summary>
        public bool Silent { get; set; }

        /// <summary>
        /// In tenths of a degree.
        /// </summary>
        public uint IncubatorSetTemperature { get; set; } = 370;

        public uint PowerSaveMode { get; set; }

        public uint PowerSaveDelay { get; set; } = 30;

        /// <summary>
        /// The six TEM readings in tenths of a degree, or "&lt;MIN"/"&gt;MAX".
        /// </summary>
        public string[] TemperatureReadings { get; set; } = { "370", "372", "371", "374", "250", "300" };

        /// <summary>
        /// Error log entries as "code date time module line", oldest first.
        /// </summary>
        public List<string> ErrorLog { get; } = new List<string> { "12 03.11.2026 09:15:02 PLATE 214", "105 05.12.2026 14:40:51 LAMP 88" };

        /// <summary>
        /// Every command line received, in order.
        /// </summary>
        public List<string> Received { get; } = new List<string>();

        public void Send(string text)
        {
            foreach (string line in text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                Received.Add(line.Trim());
                if (!Silent)
                    Answer(line.Trim().Split(' '));
            }
        }

        private void Answer(string[] command)
        {
            string code = command[0];
            string[] args = command.Skip(1).ToArray();
            var lines = new List<string> { code };
            int status;
            if (ErrorCodes.TryGetValue(code, out status))
                ErrorLog.Add(string.Format("{0} {1} {2} 0", status, DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture), code));
            else
                Execute(code, args, lines);
            lines.Add(code + " END " + status);
            DataReceived?.Invoke(string.Concat(lines.Select(l => l + "\r\n")));
        }

        private void Execute(string code, string[] args, List<string> lines)
        {
            switch (code)
            {
                case "VER":
                    lines.Add(string.Format("VER {0} {1} {2}", Name, Version, SerialNumber));
                    break;
                case "REP":
                    foreach (string report in args)
                        AddReport(int.Parse(report), lines);
                    break;
                case "TEM":
                    if (args.Length == 0)
                        lines.Add("TEM " + string.Join(" ", TemperatureReadings));
                    else
                        IncubatorSetTemperature = uint.Parse(args[0]);
                    break;
                case "LOG":
                    lines.AddRange(ErrorLog.Select(entry => "LOG " + entry));
                    break;
                case "PAR":
                    if (args[0] == "5")
                    {
                        PowerSaveMode = uint.Parse(args[1]);
                        PowerSaveDelay = uint.Parse(args[2]);
                    }
                    break;
                case "SEL":
                    _points = DecodePoints(args);
                    break;
                case "FIL":
                    _wavelengths = DecodeWavelengths(args);
                    break;
                case "MPA":
                    _kineticCount = uint.Parse(args[0]);
                    _kineticInterval = uint.Parse(args[1]);
                    break;
                case "MEA":
                    Measure(args[0] == "1" ? new List<Tuple<int, int>> { Tuple.Create(0, 0) } : _points, lines);
                    break;
                case "BLD":
                    _blanks.Clear();
                    break;
                case "BLA":
                    _blanks[int.Parse(args[0])] = DateTime.UtcNow;
                    break;
                case "BLQ":
                    lines.Add("BLQ " + BlankAgeInMinutes(int.Parse(args[0])));
                    break;
            }
        }

        private void AddReport(int report, List<string> lines)
        {
            switch (report)
            {
                case 3:
                    for (int element = 0; element < 6; element++)
                        lines.Add(string.Format("REP 3 {0} {1} 3000 98 01.06.2026 10:00", element, 150 + element * 10));
                    break;
                case 4:
                    lines.Add("REP 4 0.5 0.25 40 -20 42 -18 2 -1 100 10 5");
                    break;
                case 5:
                    lines.Add("REP 5 120 0.8 500 2.5");
                    break;
                case 7:
                    for (int item = 0; item <= 12; item++)
                        lines.Add(string.Format("REP 7 {0} {1}", item, item == FailingStartupCheck ? 2 : 1));
                    break;
                case 8:
                    lines.Add("REP 8 12 -8 200 450 50");
                    break;
                case 9:
                    lines.Add("REP 9 48000 12500 1900000");
                    break;
                case 10:
                    lines.Add("REP 10 5230 1210 840000 312 45 30100");
                    break;
                case 11:
                    lines.Add("REP 11 120 140 60 80 100 120 50 70");
                    break;
                case 16:
                    lines.Add("REP 16 1598.9 1582.3");
                    break;
                case 17:
                    lines.Add("REP 17 " + IncubatorSetTemperature);
                    break;
                case 18:
                    lines.Add("REP 18 61000 1200 60500 1100 58000 1300 57500 1250 65535");
                    break;
                case 21:
                    lines.Add(string.Format("REP 21 {0} {1}", PowerSaveMode, PowerSaveDelay));
                    break;
            }
        }

        /// <summary>
        /// Each token is one row of measure points, four bits a hex digit, the first point in the
        /// highest bit; gives (row, column) pairs.
        /// </summary>
        private static List<Tuple<int, int>> DecodePoints(string[] rows)
        {
            var points = new List<Tuple<int, int>>();
            for (int row = 0; row < rows.Length; row++)
                for (int digit = 0; digit < rows[row].Length; digit++)
                {
                    int value = Convert.ToInt32(rows[row].Substring(digit, 1), 16);
                    for (int bit = 0; bit < 4; bit++)
                        if ((value & (8 >> bit)) != 0)
                            points.Add(Tuple.Create(row, digit * 4 + bit));
                }
            return points;
        }

        /// <summary>
        /// Either a list of wavelengths or "start-stop step".
        /// </summary>
        private static List<uint> DecodeWavelengths(string[] args)
        {
            if (!args[0].Contains("-"))
                return args.Select(uint.Parse).ToList();

            string[] range = args[0].Split('-');
            var wavelengths = new List<uint>();
            for (uint wavelength = uint.Parse(range[0]); wavelength <= uint.Parse(range[1]); wavelength += uint.Parse(args[1]))
                wavelengths.Add(wavelength);
            return wavelengths;
        }

        /// <summary>
        /// One line per kinetic repeat, point and wavelength; the absorbance follows from the
        /// position and the wavelength, (row + 1) * (column + 1) * wavelength / 10000.
        /// </summary>
        private void Measure(List<Tuple<int, int>> points, List<string> lines)
        {
            for (uint repeat = 1; repeat <= _kineticCount; repeat++)
                foreach (Tuple<int, int> point in points)
                    foreach (uint wavelength in _wavelengths)
                    {
                        double absorbance = (point.Item1 + 1) * (point.Item2 + 1) * wavelength / 10000.0;
                        lines.Add(string.Format(CultureInfo.InvariantCulture, "MEA {0:0.0000} {1} {2} {3} {4} {5}",
                            absorbance, (repeat - 1) * _kineticInterval * 10, point.Item1, point.Item2, wavelength, repeat));
                    }
        }

        /// <summary>
        /// 0 when no blank is held for the tag, else its age in whole minutes, at least 1.
        /// </summary>
        private int BlankAgeInMinutes(int tag)
        {
            DateTime taken;
            if (!_blanks.TryGetValue(tag, out taken))
                return 0;
            return Math.Max(1, (int)Math.Ceiling((DateTime.UtcNow - taken).TotalMinutes));
        }
    }
}
