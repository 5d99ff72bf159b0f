/*
 * Holds ISIL, country and usage type values, each paired with its own Change flag.
 */
namespace Inventory
{
    public class DmData
    {
        public string Isil { get; set; }
        public string Country { get; set; }
        public TypeUsage TypeUsage { get; set; }

        public bool ChangeIsil { get; set; }
        public bool ChangeCountry { get; set; }
        public bool ChangeTypeUsage { get; set; }
    }
}
