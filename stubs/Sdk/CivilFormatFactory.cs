// Replacement for the vendor SDK's station formatting (LORDEVEL.SDK.CivilSystem.Factory.CivilFormatFactory), written from its callers.
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Bentley.CifNET.GeometryModel;

namespace LORDEVEL.SDK.CivilSystem.Factory
{
    /// <summary>
    /// Station text for plan entities, aware of station equations. The text is
    /// [-][region name]K{km}+{metres:000.000}, e.g. "K1+200.500" before the first equation and
    /// "BK1+250.000" past the equation named "B"; a distance exactly on an equation belongs to
    /// the stretch before it. ParseStation reads that text back.
    /// </summary>
    public class CivilFormatFactory
    {
        private static readonly CivilFormatFactory s_instance = new CivilFormatFactory();

        private static readonly Regex s_station = new Regex(@"^\s*(?<sign>-)?(?<name>.*?)K?(?<km>\d+)\+(?<m>\d+(\.\d*)?)\s*$");

        public static CivilFormatFactory Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Station text at a distance along the road's geometry.
        /// </summary>
        public string FormattedStationByDistance(double distance, LinearEntity2dInPlan road)
        {
            StationingEntity stationing = road.StationingEntity;
            double station = distance + (stationing == null ? 0 : stationing.StartStation);
            string name = "";
            int count = stationing == null ? 0 : stationing.StationEquationCount;
            for (int i = 0; i < count; i++)
            {
                StationEquation equation = stationing.GetStationEquation(i);
                if (distance > equation.AbsoluteStation)
                {
                    station = distance - equation.AbsoluteStation + equation.EquivalentStation;
                    name = equation.Name ?? "";
                }
            }

            // Rounded to the millimetre first so 999.9996 m does not print as "+1000.000".
            double mm = Math.Round(Math.Abs(station) * 1000);
            long km = (long)Math.Floor(mm / 1000000);
            double metres = (mm - km * 1000000.0) / 1000;
            string sign = mm > 0 && station < 0 ? "-" : "";
            return sign + name + "K" + km.ToString(CultureInfo.InvariantCulture) + "+"
                + metres.ToString("000.000", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads station text ("K1+200.5", "BK1+250", "1+200.5") and returns the distance along
        /// the geometry plus the start station. The name before the K picks the stretch after the
        /// equation of that name (of several equal names, the one whose stretch holds the
        /// station); no name, or an unknown one, means the stretch before the first equation.
        /// </summary>
        public double ParseStation(string text, StationingEntity stationing)
        {
            Match match = s_station.Match(text);
            if (!match.Success)
            {
                throw new FormatException("Not a station: " + text);
            }
            double station = double.Parse(match.Groups["km"].Value, CultureInfo.InvariantCulture) * 1000
                + double.Parse(match.Groups["m"].Value, CultureInfo.InvariantCulture);
            if (match.Groups["sign"].Success)
            {
                station = -station;
            }
            string name = match.Groups["name"].Value;
            if (stationing == null)
            {
                return station;
            }

            double distance = station - stationing.StartStation;
            bool found = false;
            int count = stationing.StationEquationCount;
            for (int i = 0; i < count && name != ""; i++)
            {
                StationEquation equation = stationing.GetStationEquation(i);
                if (equation.Name != name)
                {
                    continue;
                }
                double candidate = equation.AbsoluteStation + station - equation.EquivalentStation;
                double stretchEnd = i + 1 < count ? stationing.GetStationEquation(i + 1).AbsoluteStation : double.MaxValue;
                if (candidate >= equation.AbsoluteStation - 1e-6 && candidate <= stretchEnd + 1e-6)
                {
                    distance = candidate;
                    break;
                }
                if (!found)
                {
                    distance = candidate;
                    found = true;
                }
            }
            return distance + stationing.StartStation;
        }
    }
}
