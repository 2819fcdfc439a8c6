/*
 * Plain holder pairing a pseudonym name with its gender string.
 */
namespace LanneVia.Data
{
    public class PseudonymNames
    {
        public string Name { get; set; }
        public string Gender { get; set; }
    }
}
