using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace HtmlReport
{
    public sealed partial class MaterialCatalog
    {
        /// <summary>
        /// One spec for each material of the catalogue, in SortedKeys order. Not part of the JSON,
        /// like the densities the presets come from.
        /// </summary>
        [JsonIgnore]
        public IReadOnlyList<MaterialSpec> Presets { get; }

        private List<MaterialSpec> CreatePresets()
        {
            return SortedKeys().Select(material => new MaterialSpec { Material = material }).ToList();
        }
    }
}
