/*
 * Decides which Revit categories count as supported, finds a display family name for an element,
 * and lists the families whose types are placed in a document. Supported categories are matched by
 * their trimmed, lower-cased names against exclusion sets and a few always-accepted names, then by
 * model type and bound-parameter support. Family lookup tries the instance's family, then the
 * element type, then fixed labels, then the category name. The remaining classes are value keys
 * with field-by-field equality, get/set holders for options and callbacks, and a check for whether
 * a parameter holds a real value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using App.Strings;
using Autodesk.Revit.DB;
using Embedded;

namespace App.Speech
{
    /// <summary>
    /// Groups the category test, the family-name lookup and the key types that identify single
    /// elements and groups of elements.
    /// </summary>
    internal static class CategoryFilter
    {
        /// <summary>
        /// Checks run in a fixed order, and the first match decides: null category, excluded name,
        /// either forbidden substring, then one of six always-accepted names, then the
        /// model-category rule. Any exception while reading Revit properties counts as unsupported
        /// rather than escaping to the caller.
        /// </summary>
        private static bool IsSupportedCategory(Category category)
        {
            if (category == null)
            {
                return false;
            }

            // A null name falls back to a string-table value. Because the name is lower-cased with
            // the invariant culture, only lower-case entries in the name sets can ever match.
            string text = (category.Name ?? StringTable.GetString113()).Trim().ToLowerInvariant();
            if (ExcludedCategoryNames.Contains(text))
            {
                return false;
            }

            // A substring test, so any name that contains either value is rejected, whatever else
            // it holds.
            if (text.Contains(StringTable.iui()) || text.Contains(StringTable.iuj()))
            {
                return false;
            }

            // These names return true before the model check, so they pass even when the category
            // is not a model category or does not allow bound parameters.
            if (text == StringTable.ggo() || text == StringTable.ggp() || text == StringTable.ggq() || text == StringTable.iuk() || text == StringTable.gmb() || text == StringTable.fuy())
            {
                return true;
            }

            try
            {
                // Reached only for names that are not excluded and not always accepted. All three
                // conditions must hold: model category type, not in the model exclusion set, and
                // support for bound parameters.
                return category.CategoryType == CategoryType.Model && !ExcludedModelCategoryNames.Contains(text) && category.AllowsBoundParameters;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Never throws. Every failure, including a null document or element, ends in the
        /// string-table default returned by the catch block.
        /// </summary>
        public static string GetElementFamilyName(Document document, Element element)
        {
            try
            {
                if (element is FamilyInstance familyInstance)
                {
                    string text = familyInstance.Symbol?.Family?.Name;
                    // An empty family name falls through to the type lookup, so a family instance
                    // can still be named from its element type.
                    if (text != null && text.Length > 0)
                    {
                        return text;
                    }
                }

                ElementId typeId = element.GetTypeId();
                // A type id must exist and resolve to an ElementType. The type's FamilyName wins,
                // and the type's own Name is used only when FamilyName is null or empty.
                if (typeId != null && typeId != ElementId.InvalidElementId && document.GetElement(typeId) is ElementType elementType)
                {
                    return string.IsNullOrEmpty(elementType.FamilyName) ? elementType.Name : elementType.FamilyName;
                }

                // The fixed labels for grids, levels and links apply only when no element type was
                // resolved above.
                if (element is Grid)
                {
                    return StringTable.iut();
                }
                if (element is Level)
                {
                    return StringTable.hsw();
                }
                if (element is RevitLinkInstance)
                {
                    return StringTable.iuu();
                }

                // Last resort: the category name, or the string-table default when the element has
                // no category or the name is null.
                return element.Category?.Name ?? StringTable.gli();
            }
            catch
            {
                return StringTable.gli();
            }
        }

        /// <summary>
        /// Identifies one element by id, type id, family name and type name. Equality and the hash
        /// use all four fields, and string comparison is ordinal and case-sensitive. The setters
        /// change fields that feed the hash, so a key changed after it was added to a hash set or
        /// dictionary is then looked up under a different hash.
        /// </summary>
        public sealed class ElementKey : IEquatable<ElementKey>
        {
            private long elementId;

            private long typeId;

            private string familyName;

            private string typeName;

            public ElementKey(long elementId, long typeId, string familyName, string typeName)
            {
                this.elementId = elementId;
                this.typeId = typeId;
                this.familyName = familyName;
                this.typeName = typeName;
            }

            /// <summary>
            /// Always this type, because the class is sealed, so it adds the same value to every
            /// hash and every comparison.
            /// </summary>
            private System.Type EqualityContract
                => typeof(ElementKey);

            public long ElementId()
            {
                return elementId;
            }

            public void ElementId(long value)
            {
                elementId = value;
                return;
            }

            public long TypeId()
            {
                return typeId;
            }

            public void TypeId(long value)
            {
                typeId = value;
                return;
            }

            public string FamilyName()
            {
                return familyName;
            }

            public void FamilyName(string value)
            {
                familyName = value;
                return;
            }

            public string TypeName()
            {
                return typeName;
            }

            public void TypeName(string value)
            {
                typeName = value;
                return;
            }

            /// <summary>
            /// Builds the prefix and opener, then the members, then a space and a closing brace.
            /// The space is always added, because PrintMembers always returns true.
            /// </summary>
            public override string ToString()
            {
                StringBuilder val = new StringBuilder();
                val.Append(StringTable.kxd());
                val.Append(StringTable.kse());
                if (PrintMembers(val))
                {
                    val.Append(' ');
                }

                val.Append('}');
                return val.ToString();
            }

            private bool PrintMembers(StringBuilder builder)
            {
                // Throws InsufficientExecutionStackException when the thread stack is nearly used
                // up, instead of overflowing it.
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append(StringTable.kxe());
                builder.Append(ElementId().ToString());
                builder.Append(StringTable.kxf());
                builder.Append(TypeId().ToString());
                builder.Append(StringTable.ksp());
                builder.Append(FamilyName());
                builder.Append(StringTable.kxg());
                builder.Append(TypeName());
                return true;
            }

            public static bool operator !=(ElementKey left, ElementKey right)
            {
                return !(left == right);
            }

            /// <summary>
            /// Two nulls are equal through ReferenceEquals. A null left with a non-null right is
            /// unequal. A null right with a non-null left is handled inside Equals.
            /// </summary>
            public static bool operator ==(ElementKey left, ElementKey right)
            {
                if (object.ReferenceEquals(left, right))
                {
                    return true;
                }

                if (left is null)
                {
                    return false;
                }

                return left.Equals(right);
            }

            public override int GetHashCode()
            {
                // Combines the hashes by repeated multiply-and-add, relying on unchecked
                // arithmetic where overflow wraps around. EqualityComparer.Default gives a null
                // string a hash of 0, so null names do not throw.
                return ((((EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(elementId)) * -1521134295 + EqualityComparer<long>.Default.GetHashCode(typeId)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(familyName)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(typeName));
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as ElementKey);
            }

            public bool Equals(ElementKey other)
            {
                if (object.ReferenceEquals(this, other))
                {
                    return true;
                }

                // Every field must match, and a null other fails the first test. Null strings
                // equal only null strings.
                if (other is not null && EqualityContract == other.EqualityContract && EqualityComparer<long>.Default.Equals(elementId, other.elementId) && EqualityComparer<long>.Default.Equals(typeId, other.typeId) && EqualityComparer<string>.Default.Equals(familyName, other.familyName))
                {
                    return EqualityComparer<string>.Default.Equals(typeName, other.typeName);
                }

                return false;
            }

            /// <summary>
            /// A shallow copy; only strings and longs are copied, so the copy shares no mutable
            /// state with the original.
            /// </summary>
            public ElementKey Clone()
            {
                return new ElementKey(this);
            }

            private ElementKey(ElementKey original)
            {
                elementId = original.elementId;
                typeId = original.typeId;
                familyName = original.familyName;
                typeName = original.typeName;
            }

            /// <summary>
            /// Allows positional unpacking, as in var (id, type, family, name) = key.
            /// </summary>
            public void Deconstruct(out long elementId, out long typeId, out string familyName, out string typeName)
            {
                elementId = ElementId();
                typeId = TypeId();
                familyName = FamilyName();
                typeName = TypeName();
            }
        }

        /// <summary>
        /// Identifies a group of elements by an id list, a category name and a type name.
        /// </summary>
        public sealed class ElementGroupKey : IEquatable<ElementGroupKey>
        {
            /// <summary>
            /// List equality and hashing go through
            /// EqualityComparer&lt;List&lt;long&gt;&gt;.Default, which uses reference identity for
            /// List. Two keys built from separate lists with the same ids are therefore unequal,
            /// and editing the list in place does not change the key's hash.
            /// </summary>
            private List<long> elementIds;

            private string categoryName;

            private string typeName;

            public ElementGroupKey(List<long> elementIds, string categoryName, string typeName)
            {
                this.elementIds = elementIds;
                this.categoryName = categoryName;
                this.typeName = typeName;
            }

            private System.Type EqualityContract
                => typeof(ElementGroupKey);

            public List<long> ElementIds()
            {
                return elementIds;
            }

            public void ElementIds(List<long> value)
            {
                elementIds = value;
                return;
            }

            public string CategoryName()
            {
                return categoryName;
            }

            public void CategoryName(string value)
            {
                categoryName = value;
                return;
            }

            public string TypeName()
            {
                return typeName;
            }

            public void TypeName(string value)
            {
                typeName = value;
                return;
            }

            public override string ToString()
            {
                StringBuilder val = new StringBuilder();
                val.Append(StringTable.kxh());
                val.Append(StringTable.kse());
                if (PrintMembers(val))
                {
                    val.Append(' ');
                }

                val.Append('}');
                return val.ToString();
            }

            private bool PrintMembers(StringBuilder builder)
            {
                RuntimeHelpers.EnsureSufficientExecutionStack();
                builder.Append(StringTable.kxi());
                builder.Append(ElementIds());
                builder.Append(StringTable.ksp());
                builder.Append(CategoryName());
                builder.Append(StringTable.kxg());
                builder.Append(TypeName());
                return true;
            }

            public static bool operator !=(ElementGroupKey left, ElementGroupKey right)
            {
                return !(left == right);
            }

            /// <summary>
            /// Same null rules as ElementKey: two nulls are equal, and a null on one side only is
            /// unequal.
            /// </summary>
            public static bool operator ==(ElementGroupKey left, ElementGroupKey right)
            {
                if (object.ReferenceEquals(left, right))
                {
                    return true;
                }

                if (left is null)
                {
                    return false;
                }

                return left.Equals(right);
            }

            public override int GetHashCode()
            {
                return (((EqualityComparer<System.Type>.Default.GetHashCode(EqualityContract) * -1521134295 + EqualityComparer<List<long>>.Default.GetHashCode(elementIds)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(categoryName)) * -1521134295 + EqualityComparer<string>.Default.GetHashCode(typeName));
            }

            public override bool Equals(object obj)
            {
                return Equals(obj as ElementGroupKey);
            }

            public bool Equals(ElementGroupKey other)
            {
                if (object.ReferenceEquals(this, other))
                {
                    return true;
                }

                if (other is not null && EqualityContract == other.EqualityContract && EqualityComparer<List<long>>.Default.Equals(elementIds, other.elementIds) && EqualityComparer<string>.Default.Equals(categoryName, other.categoryName))
                {
                    return EqualityComparer<string>.Default.Equals(typeName, other.typeName);
                }

                return false;
            }

            /// <summary>
            /// The copy holds the same list instance, so adding an id through one key's list shows
            /// up in the other.
            /// </summary>
            public ElementGroupKey Clone()
            {
                return new ElementGroupKey(this);
            }

            private ElementGroupKey(ElementGroupKey original)
            {
                elementIds = original.elementIds;
                categoryName = original.categoryName;
                typeName = original.typeName;
            }

            public void Deconstruct(out List<long> elementIds, out string categoryName, out string typeName)
            {
                elementIds = ElementIds();
                categoryName = CategoryName();
                typeName = TypeName();
            }
        }

        /// <summary>
        /// Holds the element and group key lists. The list references are readonly, but their
        /// contents can be changed by any caller that reads them.
        /// </summary>
        public sealed class KeyStore
        {
            private readonly List<ElementKey> elementKeys = new List<ElementKey>();

            private readonly List<ElementGroupKey> groupKeys = new List<ElementGroupKey>();

            /// <summary>
            /// Not changed when the lists change; only the setter updates it.
            /// </summary>
            private int version;

            public List<ElementKey> ElementKeys()
            {
                return elementKeys;
            }

            public List<ElementGroupKey> GroupKeys()
            {
                return groupKeys;
            }

            public int Version()
            {
                return version;
            }

            public void Version(int value)
            {
                version = value;
                return;
            }
        }

        /// <summary>
        /// Checked first, before substring tests and accepted names. Two entries also appear in the
        /// model exclusion set.
        /// </summary>
        private static readonly HashSet<string> ExcludedCategoryNames = new HashSet<string> { StringTable.fqm(), StringTable.gae(), StringTable.iuv(), StringTable.gtw() };

        /// <summary>
        /// Only consulted for model categories whose names passed every earlier check.
        /// </summary>
        private static readonly HashSet<string> ExcludedModelCategoryNames = new HashSet<string>
        {
            StringTable.iuv(), StringTable.gtw(), StringTable.iuw(), StringTable.iux(), StringTable.iuy(), StringTable.iuz(), StringTable.iva(), StringTable.ivb(), StringTable.ivc(), StringTable.ivd(),
            StringTable.ive(), StringTable.ivf(), StringTable.ivg()
        };

        public const int MaxDepth = 5;
    }

    /// <summary>
    /// Mutable option holder. Label and description start as the string-table default rather than
    /// null. Tags and aliases are fixed list instances that callers fill through the returned
    /// references.
    /// </summary>
    internal sealed class FamilyOptions
    {
        private string label = StringTable.GetString113();

        private string description = StringTable.GetString113();

        private bool isEnabled;

        private readonly List<string> tags = new List<string>();

        private readonly List<string> aliases = new List<string>();

        private long elementId;

        private long sortKey;

        /// <summary>
        /// Null until a value is set, so readers must handle the missing case.
        /// </summary>
        private double? tolerance;

        private int rank;

        private int order;

        public long ElementId()
        {
            return elementId;
        }

        public void ElementId(long value)
        {
            elementId = value;
            return;
        }

        public string Label()
        {
            return label;
        }

        public void Label(string value)
        {
            label = value;
            return;
        }

        public string Description()
        {
            return description;
        }

        public void Description(string value)
        {
            description = value;
            return;
        }

        public bool IsEnabled()
        {
            return isEnabled;
        }

        public void IsEnabled(bool value)
        {
            isEnabled = value;
            return;
        }

        public long SortKey()
        {
            return sortKey;
        }

        public void SortKey(long value)
        {
            sortKey = value;
            return;
        }

        public double? Tolerance()
        {
            return tolerance;
        }

        public void Tolerance(double? value)
        {
            tolerance = value;
            return;
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public List<string> Tags()
        {
            return tags;
        }

        public int Rank()
        {
            return rank;
        }

        public void Rank(int value)
        {
            rank = value;
            return;
        }

        public int Order()
        {
            return order;
        }

        public void Order(int value)
        {
            order = value;
            return;
        }

        public List<string> Aliases()
        {
            return aliases;
        }
    }

    /// <summary>
    /// Family classification and a scan for the families in use in a document.
    /// </summary>
    internal static class FamilyUtils
    {
        /// <summary>
        /// True for families in annotation categories, or placed as view-based or curve-based
        /// detail. A family whose properties throw counts as loadable, so GetUsedFamilies keeps it.
        /// </summary>
        public static bool IsNonLoadableFamily(Family family)
        {
            try
            {
                if (family.FamilyCategory != null && family.FamilyCategory.CategoryType == CategoryType.Annotation)
                {
                    return true;
                }

                FamilyPlacementType familyPlacementType = family.FamilyPlacementType;
                return familyPlacementType == FamilyPlacementType.ViewBased || familyPlacementType == FamilyPlacementType.CurveBasedDetail;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Two passes over the document. The first collects the type id of every non-type element.
        /// The second keeps each FamilySymbol whose id is in that set and records its family. For
        /// example, instances typed 123 and 124, both types of family 45, give the set {123, 124},
        /// and family 45 is stored once.
        /// </summary>
        public static List<Family> GetUsedFamilies(Document document, bool includeNonLoadable)
        {
            HashSet<long> usedTypeIds = new HashSet<long>();
            global::System.Collections.Generic.IEnumerator<Element> enumerator = new FilteredElementCollector(document).WhereElementIsNotElementType().GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    Element current = enumerator.Current;
                    // Per-element try, so one element whose type id cannot be read is skipped
                    // instead of ending the scan.
                    try
                    {
                        ElementId typeId = current.GetTypeId();
                        if (typeId != null && typeId != ElementId.InvalidElementId)
                        {
                            usedTypeIds.Add(typeId.Value);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            finally
            {
                enumerator?.Dispose();
            }

            Dictionary<long, Family> familiesById = new Dictionary<long, Family>();
            // Reuses the same enumerator variable for the second collector. The first was already
            // disposed in its finally block.
            enumerator = new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).GetEnumerator();
            try
            {
                while (enumerator.MoveNext())
                {
                    FamilySymbol familySymbol = enumerator.Current as FamilySymbol;
                    // Types with no placed instance are skipped, so only families in actual use
                    // remain.
                    if (!usedTypeIds.Contains(familySymbol.Id.Value))
                    {
                        continue;
                    }

                    Family family = familySymbol.Family;
                    // In-place families are always dropped. Non-loadable families are dropped only
                    // when includeNonLoadable is false.
                    if (family != null && !family.IsInPlace && (includeNonLoadable || !IsNonLoadableFamily(family)))
                    {
                        // TryAdd keeps the first entry, so a family with several used types
                        // appears only once.
                        familiesById.TryAdd(family.Id.Value, family);
                    }
                }
            }
            finally
            {
                enumerator?.Dispose();
            }

            // Sorted by name, ignoring case. A document with no matching types gives an empty
            // list, not null.
            return familiesById.Values
                .OrderBy(family => family.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }

    internal sealed partial class CallbackHost
    {
        /// <summary>
        /// The three delegates stay null until their setters run, so anything that invokes them
        /// must allow for null.
        /// </summary>
        private Func<bool> cancelCheck;

        private Action<string> messageSink;

        private Action<string, double> progressSink;

        /// <summary>
        /// Exposed read-only through ValueCache. Each string key maps to a pair of a name and an ft
        /// value, and callers change its entries directly.
        /// </summary>
        private readonly Dictionary<string, (string name, double ft)> valueCache;

        /// <summary>
        /// Returned live by SeenKeys, so entries added there persist on this host.
        /// </summary>
        private readonly HashSet<string> seenKeys = new HashSet<string>();

        private bool isActive;

        private int count;

        private CallbackHandler handler;

        public Dictionary<string, (string name, double ft)> ValueCache => valueCache;

        public CallbackHandler Handler()
        {
            return handler;
        }

        public void Handler(CallbackHandler value)
        {
            handler = value;
            return;
        }

        public bool IsActive()
        {
            return isActive;
        }

        public void IsActive(bool value)
        {
            isActive = value;
            return;
        }

        public Func<bool> CancelCheck()
        {
            return cancelCheck;
        }

        public void CancelCheck(Func<bool> value)
        {
            cancelCheck = value;
            return;
        }

        public Action<string> MessageSink()
        {
            return messageSink;
        }

        public void MessageSink(Action<string> value)
        {
            messageSink = value;
            return;
        }

        public Action<string, double> ProgressSink()
        {
            return progressSink;
        }

        public void ProgressSink(Action<string, double> value)
        {
            progressSink = value;
            return;
        }

        public HashSet<string> SeenKeys()
        {
            return seenKeys;
        }

        public int Count()
        {
            return count;
        }

        public void Count(int value)
        {
            count = value;
            return;
        }
    }

    internal static class ParameterValues
    {
        /// <summary>
        /// False for a null parameter or one with no value. Otherwise the storage type decides: a
        /// blank or whitespace string, integer 0, a double whose magnitude is at most 1e-9 (so
        /// 1e-10 fails and 0.5 passes), or an invalid element id all count as empty. Any other
        /// storage type is also false.
        /// </summary>
        private static bool HasMeaningfulValue(Parameter parameter)
        {
            if (parameter == null || !parameter.HasValue)
            {
                return false;
            }

            return parameter.StorageType switch
            {
                StorageType.String => !string.IsNullOrWhiteSpace(parameter.AsString()),
                StorageType.Integer => parameter.AsInteger() != 0,
                StorageType.Double => Math.Abs(parameter.AsDouble()) > 1E-09,
                StorageType.ElementId => parameter.AsElementId() != ElementId.InvalidElementId,
                _ => false,
            };
        }
    }
}
