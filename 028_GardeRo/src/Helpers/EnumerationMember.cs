/*
 * Pairs display text with a value; ToString shows the text, else the value.
 */
namespace GardeRo.Helpers
{
    class EnumerationMember
    {
        public string Description { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return this.Description ?? this.Value.ToString();
        }
    }
}
