/*
 * A mutable set of geometry tuning values lives here as double fields with fixed defaults, plus an
 * on/off flag. The values are reached only through Get/Set method pairs. Nothing in this class
 * reads the values or checks their ranges, so each setter simply overwrites the default it
 * replaces.
 */
#nullable disable
namespace HtmlReport
{
    public sealed class GeometryLimits
    {
        /// <summary>
        /// SpecialName only sets a metadata flag on the accessor method. The body is still an
        /// ordinary field read or write.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName] public double GetWidthFactor() => widthFactor;
        [System.Runtime.CompilerServices.SpecialName] public void SetWidthFactor(double value) => widthFactor = value;
        [System.Runtime.CompilerServices.SpecialName] public double GetHeightFactor() => heightFactor;
        [System.Runtime.CompilerServices.SpecialName] public void SetHeightFactor(double value) => heightFactor = value;
        [System.Runtime.CompilerServices.SpecialName] public double GetMaxLength() => maxLength;
        [System.Runtime.CompilerServices.SpecialName] public void SetMaxLength(double value) => maxLength = value;
        [System.Runtime.CompilerServices.SpecialName] public double GetMargin() => margin;
        [System.Runtime.CompilerServices.SpecialName] public void SetMargin(double value) => margin = value;
        [System.Runtime.CompilerServices.SpecialName] public double GetOffset() => offset;
        [System.Runtime.CompilerServices.SpecialName] public void SetOffset(double value) => offset = value;
        [System.Runtime.CompilerServices.SpecialName] public double GetTolerance() => tolerance;
        [System.Runtime.CompilerServices.SpecialName] public void SetTolerance(double value) => tolerance = value;
        [System.Runtime.CompilerServices.SpecialName] public bool GetIsEnabled() => isEnabled;
        [System.Runtime.CompilerServices.SpecialName] public void SetIsEnabled(bool value) => isEnabled = value;
        /// <summary>
        /// A new instance carries these defaults, so a caller that changes only one factor keeps
        /// all the others. No setter rejects zero or negative values; for example, SetMargin(-5) is
        /// stored as -5.
        /// </summary>
        double widthFactor = 1.0; double heightFactor = 5.0; double maxLength = 500.0; double margin = 30.0; double offset = 25.0; double tolerance = 1.0;
        /// <summary>
        /// This flag has no initializer, so it is false until SetIsEnabled(true) is called.
        /// </summary>
        bool isEnabled;
    }
}
