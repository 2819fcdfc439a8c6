/*
 * Pairs an integer `id` with a city name.
 */
namespace LanneVia.Data
{
    public class GeoData
    {
        public int id { get; set; }

        public string City { get; set; }

    }
}
