/*
 * Reduces a protocol's photometric measurement setup to a compact integer. Process scans the
 * protocol steps and collects distinct single wavelengths and distinct spectrum ranges, each
 * tagged with a speed flag. It then turns them into a sorted text key and hashes that key.
 * Wavelengths, Spectrums and Hash are filled only after Process runs, and each call replaces all
 * three.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Brimerel.MIP.Platform.Domain;
using Brimerel.MIP.Reader.Domain;

namespace Brimerel.MIP.Reader.MultiskanGO.Instrument
{
    public class WavelengthHasher
    {
        /// <summary>
        /// Keeps Hash within 0 to 99999999, which is at most eight decimal digits.
        /// </summary>
        private const int MUST_BE_LESS_THAN = 100000000;

        private List<Tuple<int, int>> _wavelengths;
        private List<Tuple<int, int, int, int>> _spectrums;

        public List<Tuple<int, int>> Wavelengths
        {
            get { return _wavelengths; }
        }
        public List<Tuple<int, int, int, int>> Spectrums
        {
            get { return _spectrums; }
        }
        public int Hash { get; private set; }

        public void Process(Protocol protocol)
        {
            _wavelengths = new List<Tuple<int, int>>();
            _spectrums = new List<Tuple<int, int, int, int>>();

            var multiWavelengthSteps = protocol
                .ProtocolSteps
                .Where(s => s.Type == StepType.PhotometricMeasurement)
                .Select(s => s as PhotometricMultiWavelengthMeasurementStep)
                .ToList();

            var spectrumSteps = protocol
                .ProtocolSteps
                .Where(s => s.Type == StepType.PhotometricSpectrumMeasurement)
                .Select(s => s as PhotometricSpectrumMeasurementStep)
                .ToList();

            multiWavelengthSteps.ForEach(s =>
            {
                // The speed flag is 1 for continuous mode and 0 otherwise, so the same wavelength
                // read in both modes gives two entries.
                var speed = s.ContinuousMode ? 1 : 0;
                s.Wavelengths.ForEach(wl =>
                {
                    var entry = new Tuple<int, int>(wl.Wavelength, speed);
                    // Tuple equality compares the items, so a wavelength and speed pair repeated
                    // across steps is kept once.
                    if (!_wavelengths.Contains(entry)) _wavelengths.Add(entry);
                });
            });

            spectrumSteps.ForEach(s =>
            {
                var speed = s.ContinuousMode ? 1 : 0;
                var entry = new Tuple<int, int, int, int>(s.StartWavelength.Value, s.EndWavelength.Value, s.StepSize.Value, speed);
                if (!_spectrums.Contains(entry)) _spectrums.Add(entry);
            });

            Hash = GetHash();
        }

        private int GetHash()
        {
            var hashString = GetHashString();
            return GetStableHash(hashString);
        }

        private string GetHashString()
        {
            var sb = new StringBuilder();

            // Sorting by speed, then by the numbers, makes the key independent of step order; for
            // example, 450 discrete and 405 continuous give "450 0 405 1 ".
            _wavelengths
                .OrderBy(o => o.Item2)
                .ThenBy(o => o.Item1)
                .ToList()
                .ForEach(s => sb.Append(string.Format("{0} {1} ", s.Item1, s.Item2)));

            _spectrums
                .OrderBy(o => o.Item4)
                .ThenBy(o => o.Item1)
                .ThenBy(o => o.Item2)
                .ThenBy(o => o.Item3)
                .ToList().
                ForEach(s => sb.Append(string.Format("{0}-{1} {2} {3} ", s.Item1, s.Item2, s.Item3, s.Item4)));

            return sb.ToString();
        }

        private int GetStableHash(string s)
        {
            uint hash = 0;
            // One-at-a-time mixing runs over the UTF-16 little-endian bytes of the key, so the
            // result depends only on the text and not on the running process.
            foreach (var c in Encoding.Unicode.GetBytes(s))
            {
                hash += c;
                hash += (hash << 10);
                hash ^= (hash >> 6);
            }

            hash += (hash << 3);
            hash ^= (hash >> 11);
            hash += (hash << 15);
            // The uint remainder lies in 0..99999999, so the cast to int is never negative.
            return (int)(hash % MUST_BE_LESS_THAN);
        }
    }
}
