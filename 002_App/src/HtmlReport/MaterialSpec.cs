/*
 * Describes one material entry. Material and pressure names start as empty strings and are
 * serialized to JSON under lowercase names. Length, quantity and width are optional, and null
 * means no value was given.
 */
using System.Text.Json.Serialization;

namespace HtmlReport
{
    public sealed class MaterialSpec
    {
        private double? length;
        private int? quantity;
        private double? width;

        [JsonPropertyName("material")]
        public string Material
        {
            get => material;
            set => material = value;
        }

        [JsonPropertyName("pressure")]
        public string Pressure
        {
            get => pressure;
            set => pressure = value;
        }

        /// <summary>
        /// Length, quantity and width are reached through methods, not properties, so default
        /// System.Text.Json serialization leaves them out.
        /// </summary>
        public double? GetLength()
        {
            return length;
        }

        public void SetLength(double? a)
        {
            length = a;
        }

        public int? GetQuantity()
        {
            return quantity;
        }

        public void SetQuantity(int? a)
        {
            quantity = a;
        }

        public double? GetWidth()
        {
            return width;
        }

        public void SetWidth(double? a)
        {
            width = a;
        }

        private string material = "";
        private string pressure = "";
    }
}
