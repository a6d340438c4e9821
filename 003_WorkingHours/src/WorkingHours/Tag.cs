/*
 * Models one row of the Tags table: a label that can also adjust work time, hourly rate or
 * earnings, track overtime, round work time, or carry a custom value per work unit. All of this is
 * packed into the single integer Type. The bits above the lowest eight give the tag kind, and the
 * lowest eight give the subtype, which is read as an adjustment, overtime, rounding or custom
 * value type depending on the kind. The remaining members turn these fields into display text,
 * colors and filter state, and they validate custom values typed for a work unit.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using Android.Graphics;
using SQLite;
using MeltaRo;
using static MeltaRo.ColorHelper;
using static MeltaRo.Tools;
using static MeltaRo.Localized;
using System.Runtime.InteropServices;
using System.Drawing;
using Android.Text;

namespace WorkingHours;

[PreserveAttribute(AllMembers = true)]
[TableAttribute("Tags")]
internal sealed class Tag : ObservableBase, IComparable, IComparable<Tag>
{
    bool isInEditMode;

    /// <summary>
    /// Shared search text for all tags; ShowInTagOverview matches it case-insensitively against
    /// Value.
    /// </summary>
    public static string TagFilter { get; set; } = "";

    internal ObservableCollection<Project> Projects { get; } = new ObservableCollection<Project>();

    public int CompareTo(Tag other)
    {
        return SortIndex - other.SortIndex;
    }
    /// <summary>
    /// Orders by TagId, unlike the typed overload, which orders by SortIndex.
    /// </summary>
    public int CompareTo(object obj) => TagId - (obj as Tag).TagId;

    /// <summary>
    /// DefaultIfEmpty(-1) gives the first tag SortIndex 0; later tags sort after the highest
    /// existing index.
    /// </summary>
    public static Tag CreateNew()
    {
        return new Tag()
        {
            Value = L("NewTag"),
            Details = "",
            Color = GetRandomColor().ToHex(),
            SortIndex = DatabaseHelper.Tags.Select(x => x.SortIndex).DefaultIfEmpty(-1).Max() + 1,
        };
    }

    [PrimaryKey, AutoIncrement, NotNull]
    public int TagId { get; set; }
    [NotNull]
    public string Value { get; set; }
    [NotNull]
    public int Type { get; set; }
    [NotNull]
    public int SortIndex { get; set; }
    [NotNull]
    public bool AutoAssign { get; set; }

    [NotNull]
    public string Details { get; set; }
    public string Icon { get; set; }
    [NotNull]
    public string Color { get; set; }
    [NotNull]
    public double AdjustmentValue { get; set; }
    [NotNull]
    public bool Hidden { get; set; }

    /// <summary>
    /// Adjustment subtypes from VariableEquals upward take their value per work unit instead of
    /// from AdjustmentValue.
    /// </summary>
    public bool IsCustomValueTag => TagType == TagType.CustomValue || AdjustmentType >= AdjustmentType.VariableEquals;

    public bool IsTextualCustomTag
    {
        // Compares the whole encoded Type with one fixed code, not just the kind bits.
        get { return Type == 1281; }
    }

    public string PlaceholderString
    {
        get
        {
            // Kinds without their own label fall back to a textual or numerical placeholder; for
            // work time, only the variable multiply subtype asks for a plain number instead of
            // minutes.
            switch (TagType)
            {
                case TagType.AdjustWorkTime:
                    return AdjustmentType == AdjustmentType.VariableMultiply ? L("NumericalValue") : L("Minutes");
                case TagType.AdjustHourlyRate:
                    return L("HourlyRate");
                case TagType.AdjustEarnings:
                    return L("Earnings");
            }

            return IsTextualCustomTag ? L("TextualValue") : L("NumericalValue");
        }
    }
    public string AdjustmentInfo
    {
        get
        {
            switch (TagType)
            {
                case TagType.AdjustWorkTime:
                    // Subtypes below VariableEquals show a fixed amount: minutes formatted as time,
                    // or the raw number for the variable plus-minus and multiply kinds; higher ones
                    // show the variable label.
                    var valueString = AdjustmentType < AdjustmentType.VariableEquals ?
                                    (AdjustmentType == AdjustmentType.VariablePlusMinus || AdjustmentType == AdjustmentType.VariableMultiply ? $"{AdjustmentSymbol} {AdjustmentValueText}" : $"{AdjustmentSymbol} {TimeSpan.FromMinutes(AdjustmentValue).FormatTimeSpan()}") :
                                    $"{AdjustmentSymbol} {L("VariableEarningsAdjustment")}";
                    return $"({L("WorkingTime")} {valueString})";
                case TagType.AdjustHourlyRate:
                    return $"({L("HourlyRate")} {AdjustmentSymbol} {AdjustmentValueText})";
                case TagType.AdjustEarnings:
                    return $"({L("Earnings")} {AdjustmentSymbol} {AdjustmentValueText})";
                case TagType.Overtime:
                    return $"({AdjustmentValueText} {L("HoursAbbreviation")} {OvertimeText})";
                case TagType.RoundWorkTime:
                    return $"({RoundingTypeText} {RoundingValueText})";
                case TagType.CustomValue:
                    return $"({L("CustomValue")})";

            }
            // Any other kind yields null, so no info text is shown.
            return null;
        }
    }

    public string RoundingTypeText => L(GetRoundingTypeStringKey(RoundingType));

    public string AdjustmentValueText
    {
        get
        {
            // Fixed subtypes print the stored number in the current culture; subtypes from
            // VariableEquals upward have no fixed number and show a label instead.
            return AdjustmentType < AdjustmentType.VariableEquals ? AdjustmentValue.ToString(Tools.CurrentCulture) : L("VariableEarningsAdjustment");
        }
    }

    /// <summary>
    /// Returns a resource key, not display text; RoundingTypeText passes it through L. An unlisted
    /// rounding type gives an empty key.
    /// </summary>
    public static string GetRoundingTypeStringKey(RoundingType roundingType)
    {
        switch (roundingType)
        {
            case RoundingType.NoRounding:
                return "RoundingType_NoRounding";
            case RoundingType.Up:
                return "RoundingType_UpToNext";
            case RoundingType.Nearest:
                return "RoundingType_ToNearest";
            case RoundingType.Down:
                return "RoundingType_DownToNext";
        }
        return "";
    }


    public string RoundingValueText
    {
        get
        {
            // Only these exact values of AdjustmentValue have a label; any other value, including
            // fractions, gives an empty string.
            switch (AdjustmentValue)
            {
                case 1:
                    return L("RoundingGranularity_1Min");
                case 5:
                    return L("RoundingGranularity_5Min");
                case 6:
                    return L("RoundingGranularity_6Min");
                case 10:
                    return L("RoundingGranularity_10Min");
                case 12:
                    return L("RoundingGranularity_12Min");
                case 15:
                    return L("RoundingGranularity_15Min");
                case 30:
                    return L("RoundingGranularity_30Min");
                case 60:
                    return L("RoundingGranularity_60Min");
            }
            return "";
        }
    }

    public string OvertimeText
    {
        get
        {
            switch (OvertimeType)
            {
                case OvertimeType.Daily:
                    return L("StandardHours_Daily");
                case OvertimeType.Weekly:
                    return L("StandardHours_Weekly");
                case OvertimeType.Monthly:
                    return L("StandardHours_Monthly");
                case OvertimeType.Total:
                    return L("StandardHours_Total");
            }

            return "";
        }
    }

    public string AdjustmentSymbol
    {
        get
        {
            // Variable subtypes share the symbol of their fixed counterpart; unlisted subtypes
            // give an empty string.
            switch (AdjustmentType)
            {
                case AdjustmentType.Equals:
                case AdjustmentType.VariableEquals:
                    return "=";
                case AdjustmentType.Multiply:
                case AdjustmentType.VariableMultiply:
                    return "×";
                case AdjustmentType.Plus:
                    return "+";
                case AdjustmentType.Minus:
                    return "-";
                case AdjustmentType.Divide:
                    return "÷";
                case AdjustmentType.VariablePlusMinus:
                    return "±";
            }

            return "";
        }
    }
    public TagType TagType
    {
        get
        {
            // Example: ConvertToType(3, 2) stores (3 << 8) + 2 = 770; shifting right by 8 gives
            // kind 3, and masking with 0xFF gives subtype 2.
            return (TagType)(Type >> 8);
        }
    }
    public AdjustmentType AdjustmentType
    {
        get
        {
            // All four subtype properties read this same low byte; which one is meaningful depends
            // on TagType.
            return (AdjustmentType)(Type & 0xFF);
        }
    }
    public OvertimeType OvertimeType
    {
        get
        {
            return (OvertimeType)(Type & 0xFF);
        }
    }
    public RoundingType RoundingType
    {
        get
        {
            return (RoundingType)(Type & 0xFF);
        }
    }
    public CustomValueType CustomValueType
    {
        get
        {
            return (CustomValueType)(Type & 0xFF);
        }
    }

    public bool ExistsInDatabase
    {
        get
        {
            return TagId != 0;
        }
    }

    public Overtime Overtime
    {
        get
        {
            // Tags of any other kind have no overtime figure.
            if (TagType != TagType.Overtime)
            {
                return null;
            }

            // The query is deferred, so the Sum and each GroupBy below scan all work units again.
            var assignedWorkUnits = DatabaseHelper.AllWorkUnits.Values.Where(x => x.Tags.Any(y => y.TagId == TagId));
            var totalTicks = assignedWorkUnits.Sum(x => x.DurationWithTimer.Ticks);
            int periodCount;
            // Periods are counted only where the tag was used: distinct dates, week starts or
            // month starts. Total counts one period, and an unknown subtype counts none, so its
            // whole duration becomes overtime.
            switch (OvertimeType)
            {
                case OvertimeType.Daily:
                    periodCount = assignedWorkUnits.GroupBy(x => x.Start.Date).Count();
                    break;
                case OvertimeType.Weekly:
                    periodCount = assignedWorkUnits.GroupBy(x => Helper.StartOfWeek(x.Start)).Count();
                    break;
                case OvertimeType.Monthly:
                    periodCount = assignedWorkUnits.GroupBy(x => x.Start.StartOfMonth()).Count();
                    break;
                case OvertimeType.Total:
                    periodCount = 1;
                    break;
                default:
                    periodCount = 0; break;
            }
            // Example: a daily tag with AdjustmentValue 8, used on 2 distinct days totalling 18
            // hours, gives 16 regular hours and an overtime of +2 hours.
            var regularHours = periodCount * AdjustmentValue;
            var overtime = new TimeSpan(totalTicks) - TimeSpan.FromHours(regularHours);
            return new Overtime
            {
                Text = OvertimeFromValue(overtime),
                OvertimeColor = OvertimeColorFromValue(overtime)
            };
        }
    }

    /// <summary>
    /// Negative values use Duration() so the formatted part is positive and the minus sign is added
    /// once; exactly zero shows ±0.
    /// </summary>
    public static string OvertimeFromValue(TimeSpan overtime)
    {
        return overtime.Ticks switch
        {
            > 0L => "+" + overtime.FormatTimeSpan(),
            < 0L => "-" + overtime.Duration().FormatTimeSpan(),
            _ => "±0"
        };
    }

    public static Android.Graphics.Color OvertimeColorFromValue(TimeSpan overtime)
    {
        // Positive overtime gets a fixed hex color, negative gets orange-red and zero gets blue.
        var col = overtime.Ticks switch
        {
            > 0L => "2BCA40".FromHex(),
            < 0L => System.Drawing.Color.OrangeRed,
            _ => System.Drawing.Color.DodgerBlue
        };
        return col.ToPlatformColor();
    }


    /// <summary>
    /// The subtype must stay below 256; otherwise it carries into the kind bits and TagType reads
    /// back a different kind.
    /// </summary>
    public static int ConvertToType(int tagType, int adjustmentType) => (tagType << 8) + adjustmentType;

    public bool IsInFilter
    {
        get
        {
            // Matches by TagId; passes when there is no filter list, otherwise when list
            // membership differs from TagFilterInverted.
            return ListManager.TagFilterList == null || !(ListManager.TagFilterList.Contains(TagId) == ListManager.TagFilterInverted);
        }
    }

    public bool IsInFilter_CB
    {
        get => ListManager.TagFilterList?.Contains(TagId) ?? false;
    }

    public bool DarkColor { get => IsDarkColor(Color); }
    public Android.Graphics.Color PlatformColor { get => Tools.GetColor(Color); }
    public System.Drawing.Color SystemColor { get => ColorHelper.FromHex(Color); }

    internal bool IsInEditMode { get => isInEditMode; set { isInEditMode = value; RaisePropertyChanged("IsInEditMode"); } }

    /// <summary>
    /// Hidden tags are shown only while Settings.ShowHiddenTags is on.
    /// </summary>
    public bool ShowInTagOverview
    {
        get
        {
            return (!Hidden || Settings.ShowHiddenTags) &&
                (TagFilter == "" || Value.Contains(TagFilter, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// forInput marks text that is still being typed and may be incomplete; when false, the text is
    /// treated as a finished value.
    /// </summary>
    public bool IsValidCustomValue(string txt, bool forInput)
    {
        if (IsTextualCustomTag)
        {
            // Textual tags accept anything while typing but need a non-empty final value.
            return forInput || txt != "";
        }

        // An empty field or a lone minus sign is a valid start of a number while typing.
        if (forInput && (txt is "" or "-"))
        {
            return true;
        }
        if (!TryParse(txt, true, out decimal decimalValue))
        {
            return false;
        };

        // Work time values must be whole minutes from -1440 to 1440; for example, 90 passes, while
        // 1500 and 12.5 fail.
        if (TagType == TagType.AdjustWorkTime)
        {
            // Multiplier values must stay strictly between -10 and 10, and fractions are allowed:
            // 9.5 passes, 10 fails.
            if (AdjustmentType == AdjustmentType.VariableMultiply)
            {
                return Math.Abs(decimalValue) < 10;
            }

            if (forInput)
            {
                // While typing, a decimal separator is rejected at once, so only whole minutes can
                // be entered.
                if (txt.Contains('.') || txt.Contains(','))
                {//no decimal fraction allowed
                    return false;
                }
            }
            //max +-24h
            return txt != "" && txt != "-" && decimalValue <= 24 * 60 && decimalValue >= -24 * 60 && decimalValue == (int)decimalValue;
        }

        // Other numeric kinds accept any parsable number that is more than an empty field or a
        // lone minus sign.
        return txt != "" && txt != "-";
    }


}
