namespace LORNEZA
{
    /// <summary>
    /// Turtle is the enum default and offers no distances at all.
    /// </summary>
    public enum DistanceUnit
    {
        Turtle,
        Kilometers,
        Miles,
        Meters,
        Feet
    }

    public static class SettingsService
    {
        /// <summary>
        /// Saved in Preferences; kilometres until a search saves another unit.
        /// </summary>
        public static DistanceUnit DistanceUnit
        {
            get => (DistanceUnit)Preferences.Get(nameof(DistanceUnit), (int)DistanceUnit.Kilometers);
            set => Preferences.Set(nameof(DistanceUnit), (int)value);
        }
    }

    public static class DistanceHelper
    {
        /// <summary>
        /// Formats a distance given in kilometres in the named unit ("km", "miles", "meters",
        /// "feet"); null or any other name gives kilometres.
        /// </summary>
        public static string Format(double distanceKm, string? unitName) => unitName switch
        {
            "miles" => $"{distanceKm / 1.609344:0.#} miles",
            "meters" => $"{distanceKm * 1000:0} m",
            "feet" => $"{distanceKm * 3280.84:0} ft",
            _ => $"{distanceKm:0.#} km"
        };
    }

    public static class TimeNormaliser
    {
        /// <summary>
        /// Cleans the three columns of the search results, indexed like the list: negative or
        /// missing values become 0 and Status is kept within 0..1. With usePercent each column is
        /// given as a percentage of its largest value; otherwise the values keep their units.
        /// </summary>
        public static (double[] Distance, double[] Hours, double[] Status) Normalise(IEnumerable<dynamic> rows, bool usePercent)
        {
            var list = rows.ToList();
            double[] Column(Func<dynamic, double> pick, double max)
            {
                var values = list.Select(r => { double v = pick(r); return double.IsNaN(v) ? 0 : Math.Clamp(v, 0, max); }).ToArray();
                double top = values.DefaultIfEmpty(0).Max();
                return usePercent && top > 0 ? values.Select(v => v / top * 100).ToArray() : values;
            }

            return (Column(r => r.Distance, double.MaxValue), Column(r => r.Hours, double.MaxValue), Column(r => r.Status, 1));
        }
    }
}
