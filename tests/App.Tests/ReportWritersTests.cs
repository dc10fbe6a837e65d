/*
 * Calls static reporting helpers directly: measurement parsing and lookup, rule flags with their
 * defaults, schedule name patterns and codes, JSON property matching and size text.
 */
using System.Text.Json;
using App.Reporting;
using AssetReport;
using HtmlReport;
using Resources;
using static App.Reporting.UnitConverter;

namespace App.Tests;

public class ReportWritersTests
{
    [Fact]
    public void UnitConverter_ParsesBareNumbersInTheSystemScaleAndACommaAsDecimal()
    {
        // A bare number is read at the system's own scale: in metric 2500 scales to 2.5, while in
        // imperial it stays 2500.
        Assert.Equal(2.5, ParseMeasurement("2500", UnitSystem.Metric).GetScaledValue(UnitSystem.Metric));
        Assert.Equal(2500, ParseMeasurement("2500", UnitSystem.Imperial).GetScaledValue(UnitSystem.Imperial));
        // Spaces are trimmed and the comma reads as the decimal point.
        Assert.Equal(2.5, ParseMeasurement(" 2,5 ", UnitSystem.Imperial).Value);
        Assert.False(ParseMeasurement("abc", UnitSystem.Metric).HasValue);

        // Keys in order; zero is skipped unless asked for; JSON arrays are walked into.
        var flat = new Dictionary<string, object>
        {
            ["Width"] = 0,
            ["width2"] = JsonDocument.Parse("[\"x\", \"1,5\"]").RootElement,
        };
        // Width is skipped because it holds 0, WIDTH2 finds width2 regardless of case, and in its
        // array "x" doesn't parse, so "1,5" gives 1.5.
        Assert.Equal(1.5, FindFirstMeasure(flat, ["Width", "WIDTH2"], UnitSystem.Imperial).Value);
        // Asked to keep an explicit zero, the first key's 0 wins.
        Assert.Equal(0d, FindFirstMeasure(flat, ["Width", "WIDTH2"], UnitSystem.Imperial, preserveExplicitZero: true).Value);
        Assert.False(FindFirstMeasure(flat, ["Depth"], UnitSystem.Metric).HasValue);
    }

    [Fact]
    public void ModelHealth_RuleFlagsDefaultsAndSchedulePatterns()
    {
        CategoryLabels.Rules.Add(new CheckRule("test-on", "On", "Runs unless switched off", true));
        var settings = new ModelCheckSettings();
        settings.GetRuleFlags()["test-off"] = false;
        settings.GetRuleFlags()["test-on-flagged"] = true;

        // test-on is on through its rule's default and test-on-flagged through its own flag;
        // test-off is switched off, and a name with neither stays off.
        Assert.True(settings.IsRuleEnabled("test-on"));
        Assert.True(settings.IsRuleEnabled("test-on-flagged"));
        Assert.False(settings.IsRuleEnabled("test-off"));
        Assert.False(settings.IsRuleEnabled("unknown-rule"));

        Assert.True(ModelCheckSettings.MatchesPattern(" 设备房间表 ", settings.SchedulePattern));
        Assert.True(ModelCheckSettings.MatchesPattern("_XEQPY-", settings.SchedulePattern));
        Assert.False(ModelCheckSettings.MatchesPattern("Door schedule", settings.SchedulePattern));
        // An empty pattern matches nothing.
        Assert.False(ModelCheckSettings.MatchesPattern("EQP", ""));
        // Codes are trimmed and a single digit gets a leading zero; three digits stay as they are.
        Assert.Equal("03", ModelCheckSettings.NormalizeCode(" 3 "));
        Assert.Equal("123", ModelCheckSettings.NormalizeCode("123"));
    }

    [Fact]
    public void ValueChecks_MatchesAPropertyValueTrimmedAndIgnoringCase()
    {
        var element = JsonDocument.Parse("{\"cat\": [\"Walls\", \" Doors \"], \"n\": 5}").RootElement;
        // Array items count, each trimmed and compared ignoring case, and the number 5 matches the
        // text "5".
        Assert.True(ValueChecks.MatchesAnyProperty(element, "cat", [" doors"]));
        Assert.True(ValueChecks.MatchesAnyProperty(element, "n", ["5"]));
        Assert.False(ValueChecks.MatchesAnyProperty(element, "cat", ["Floors"]));
        Assert.False(ValueChecks.MatchesAnyProperty(element, "missing", ["Walls"]));
    }

    [Fact]
    public void MaterialCatalog_NormalizesSizes()
    {
        // Runs of spaces collapse and the x becomes a multiplication sign.
        Assert.Equal("20 \u00d7 30", MaterialCatalog.Normalize(" 20  x 30 "));
    }
}
