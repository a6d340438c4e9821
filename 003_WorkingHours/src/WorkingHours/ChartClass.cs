using MeltaRo;
using SkiaSharp;
using System.Globalization;

namespace WorkingHours;

/// <summary>
/// Draws the given analytics data on a skiasharp canvas
/// </summary>
internal sealed class Chart
{
  // The chart class is kind of complex, here's a bite-sized overview:
  // - The Draw() method below is called to render the chart
  // - Values are gathered in the constructor
  // - The text size constants can be used to size and space other elements
  // - The chart has 3 main elements that are drawn in this order:
  //  -- Y-axis with tick lines and labels at specific intervals
  //  -- X-axis with tick labels (every month, or every day if in day grouping mode)
  //  -- Drawings: a series of line charts or bar charts, one for each series
  // - The trackball tooltips are drawn topmost

  /// <summary>
  /// The label text size
  /// </summary>
  static float labelTextSize = 9;
  /// <summary>
  /// The height of the area for the dates and legends
  /// </summary>
  static float footerHeight = labelTextSize * 2;
  /// <summary>
  /// The height of the area above the Y-axis
  /// </summary>
  static float headerHeight = labelTextSize / 2;

  // Values
  readonly List<ChartSerie> series;
  readonly ChartType chartType;
  readonly DataType dataType;
  readonly DateTime minDate;
  readonly DateTime maxDate;
  readonly float maxValue;
  readonly float axisLabelAdjust;
  readonly float tbBoxLabelAdjust;
  readonly AnalyticsData data;
  readonly string trackballCurrency;

  // Paints and fonts
  readonly SKFont axisLabelFont;
  readonly SKFont tbBoxFont;
  readonly SKPaint axisLinesPaint;
  readonly SKPaint helperLinesPaint;
  readonly SKPaint trackballPaint;
  readonly SKPaint trackballLinePaint;
  SKPaint foregroundPaint;
  SKPaint backgroundPaint;
  SKColor foregroundColor;
  SKColor backgroundColor;

  public Chart(AnalyticsData _data)
  {
    data = _data;
    trackballCurrency = Helper.GetCurrency(data.DiagramData);
    chartType = Settings.AnalyticsChartType;
    dataType = Settings.AnalyticsDataType;

    // Get values
    series = data.DiagramData.Select(x => new ChartSerie(x.AnalyticsInfo) { Values = [.. x.Days.Select(y => (float)(dataType == DataType.Duration ? y.Hours : y.Earnings))] }).ToList();
    // Bars stack, so the scale is the largest per-index sum across series (e.g. 2 + 3 = 5), while
    // lines use the largest single value; at least 0.5 keeps an all-zero or empty dataset from
    // giving a zero scale and dividing by zero.
    maxValue = series.Count == 0 ? 1 : Math.Max(0.5f, chartType == ChartType.Bars ? series[0].Values.Select((_, i) => series.Sum(s => s.Values[i])).Max() : series.SelectMany(s => s.Values).Max());
    // In month mode both ends are moved to the first of the month so the month count and labels
    // line up.
    minDate = data.ShowMonths ? data.Start.StartOfMonth() : data.Start;
    maxDate = data.ShowMonths ? data.End.StartOfMonth() : data.End;

    // Create some fonts and paints
    axisLabelFont = new() { Size = labelTextSize, LinearMetrics = true };
    tbBoxFont = new() { Size = labelTextSize + 2, LinearMetrics = true };
    axisLinesPaint = new() { StrokeWidth = 1, IsAntialias = true };
    helperLinesPaint = new() { StrokeWidth = 1, IsAntialias = true };
    trackballLinePaint = new() { StrokeWidth = 1, IsAntialias = true };
    trackballPaint = new() { IsAntialias = true };
    // Offset added to a line's center Y to get a baseline that vertically centers the text: half
    // the glyph height minus the descent.
    axisLabelAdjust = (axisLabelFont.Metrics.Descent - axisLabelFont.Metrics.Ascent) / 2 - axisLabelFont.Metrics.Descent;
    tbBoxLabelAdjust = (tbBoxFont.Metrics.Descent - tbBoxFont.Metrics.Ascent) / 2 - tbBoxFont.Metrics.Descent;
    UpdateTheme();
  }

  public void UpdateTheme()
  {
    var isDark = App.DarkTheme;
    // The color fields are assigned here too, because the trackball later needs the raw colors and
    // not the paints.
    foregroundPaint = new() { IsAntialias = true, Color = foregroundColor = isDark ? SKColors.White : SKColors.Black };
    backgroundPaint = new() { IsAntialias = true, Color = backgroundColor = isDark ? SKColors.Black : SKColors.White };
    axisLinesPaint.Color = SKColor.Parse(isDark ? "#9f9f9f" : "#646464");
    helperLinesPaint.Color = SKColor.Parse(isDark ? "#393939" : "#c6c6c6");
    trackballLinePaint.Color = SKColor.Parse(isDark ? "#ddd" : "#222");
  }

  /// <summary>
  /// Draws the chart in the given space
  /// </summary>
  public void Draw(SKCanvas canvas, int width, int height, float pointerX)
  {
    var chartHeight = height - footerHeight - headerHeight;
    // A view shorter than header plus footer has no plotting area, so nothing is drawn.
    if (chartHeight < 0)
    {
      return;
    }

    // Max and min Y dims
    var tickCount = Math.Max(2, (int)(chartHeight / labelTextSize / 3));
    var range = NiceNum(maxValue, false);
    var tickSpacing = NiceNum(range / (tickCount - 1), true);
    // Rounds the top up to a whole number of ticks, e.g. max 7.3 with spacing 2 gives 8.
    var niceMax = (float)(Math.Ceiling(maxValue / tickSpacing) * tickSpacing);

    // Y labels
    var labels = Enumerable.Range(0, (int)(niceMax / tickSpacing)).Select(i =>
    {
      var value = (float)(niceMax - i * tickSpacing);
      // A zero duration gets an empty label, while wages always show a whole currency amount.
      var label = dataType == DataType.Duration ? value == 0 ? "" : Helper.FormatTimeSpan(TimeSpan.FromHours(value)) : Helper.FormatWage(value, trackballCurrency, true, "C0");
      return (value, MeasureText(label, axisLabelFont), label);
    }).ToList();

    // Axis indents
    var footerStart = headerHeight + chartHeight;
    // The widest Y label sets where labels right-align; the plot starts 4 pixels further right.
    var maxLabelWidth = labels.Max(x => x.Item2);
    var minX = maxLabelWidth + 4;

    // Draw Y labels and lines
    foreach (var (value, labelWidth, label) in labels)
    {
      var yPos = headerHeight + ((niceMax - value) / niceMax * chartHeight);
      DrawText(canvas, label, maxLabelWidth - labelWidth, yPos + axisLabelAdjust, axisLabelFont, foregroundPaint);
      canvas.DrawLine(minX, yPos, width, yPos, helperLinesPaint);
    }

    // Draw X labels and lines
    var spanCount = (data.ShowMonths ? ((maxDate.Month + (maxDate.Year * 12)) - (minDate.Month + (minDate.Year * 12))) : (maxDate - minDate).Days) + 1;
    var tickWidth = (width - minX) / spanCount;
    var xTick = minX + (tickWidth / 2);
    var lastTextEndX = 0f; // Don't draw text that's to close to the previous text
    for (var i = 0; i < spanCount; i++)
    {
      var xPos = xTick + (i * tickWidth);
      canvas.DrawLine(xPos, headerHeight, xPos, footerStart, helperLinesPaint);
      var text = GetLabelForIndex(i);
      var textWidth = MeasureText(text, axisLabelFont);
      var xintercept = xPos - (textWidth / 2);
      // A label is skipped unless it starts at least 4 pixels after the last drawn one, so crowded
      // day labels thin out instead of overlapping.
      if (lastTextEndX + 4 <= xintercept)
      {
        lastTextEndX = xintercept + textWidth;
        DrawText(canvas, text, xintercept, footerStart + labelTextSize + 4, axisLabelFont, foregroundPaint);
      }
    }

    // Draw axis
    canvas.DrawLine(minX, footerStart, minX, headerHeight, axisLinesPaint);
    canvas.DrawLine(minX, footerStart, width, footerStart, axisLinesPaint);

    // Determine trackball index
    var trackballIndex = (int)Math.Floor((pointerX - minX) / tickWidth);
    var hasTrackball = trackballIndex >= 0 && trackballIndex < spanCount;
    var midpoints = new List<(float, SKColor)>(); // Points for the trackball circles

    using SKPaint paint = new();

    // Draw diagrams
    if (chartType == ChartType.Lines)
    {
      paint.Style = SKPaintStyle.Stroke;
      paint.StrokeCap = SKStrokeCap.Round;
      paint.StrokeJoin = SKStrokeJoin.Round;
      paint.StrokeWidth = 2;
      paint.IsAntialias = true;

      foreach (var ser in series)
      {
        paint.Color = ser.Color;
        using var path = new SKPath(); // Create a path for this line
        for (var i = 0; i < ser.Values.Count; i++)
        {
          var val = ser.Values[i];
          var xPos = minX + (tickWidth / 2) + (i * tickWidth);
          var yPos = headerHeight + ((niceMax - val) / niceMax * chartHeight);
          var point = new SKPoint(xPos, yPos);
          if (i == 0)
          {
            path.MoveTo(point);
          }
          else
          {
            path.LineTo(point); // Solid line segment
          }

          // A zero point gets no trackball circle, matching the tooltip, which also lists only
          // positive values.
          if (hasTrackball && trackballIndex == i && val > 0) // Only set midpoint if value is more than zero
          {
            midpoints.Add((yPos, ser.Color));
          }
        }
        canvas.DrawPath(path, paint);
      }
    }
    else // Bars
    {
      var barWidth = tickWidth * 0.7f;

      for (var i = 0; i < spanCount; i++)
      {
        var xPos = minX + (tickWidth / 2) + (i * tickWidth);
        var stackOffset = 0.0f;

        // Series are stacked in reverse order, so the first series ends up on top of the stack.
        foreach (var ser in series.AsEnumerable().Reverse())
        {
          paint.Color = ser.Color;
          var val = ser.Values[i];
          if (val != 0)
          {
            // This is the bar height as a negative number, which makes DrawRect extend upward from
            // the running stack offset.
            var value = headerHeight + ((niceMax - val) / niceMax * chartHeight) - footerStart;
            canvas.DrawRect(xPos - barWidth / 2, footerStart + stackOffset, barWidth, value, paint);
            stackOffset += value;
            if (hasTrackball && trackballIndex == i)
            {
              // The circle marks the top edge of each stacked segment.
              midpoints.Add((footerStart + stackOffset, ser.Color));
            }
          }
        }
      }

    }

    if (!hasTrackball)
    {
      return;
    }

    // Draw trackball
    var tbX = minX + (tickWidth / 2) + (trackballIndex * tickWidth);
    canvas.DrawLine(tbX, headerHeight, tbX, footerStart + 8, trackballLinePaint);

    foreach (var (y, color) in midpoints)
    {
      trackballPaint.Color = foregroundColor;
      canvas.DrawCircle(tbX, y, 3.8f, trackballPaint);
      trackballPaint.Color = color;
      canvas.DrawCircle(tbX, y, 2.8f, trackballPaint);
    }

    // Draw timestamp
    var padding = 4f; // Padding around the timestamp text
    var timestampStr = GetLabelForIndex(trackballIndex);
    var timestampWidth = MeasureText(timestampStr, axisLabelFont);
    // Keeps the date box from running past the right edge; the left edge is not clamped.
    var textStart = Math.Min(width - timestampWidth - padding, tbX - timestampWidth / 2);
    var textBaseline = footerStart + labelTextSize + 4;
    using SKPaint rectPaint = new()
    {
      Color = foregroundColor,
      StrokeWidth = 1,
      IsAntialias = true,
    };

    // Background
    var rect = new SKRect(textStart - padding, textBaseline - axisLabelFont.Metrics.CapHeight - padding, textStart + timestampWidth + padding, textBaseline + padding);
    canvas.DrawRoundRect(new SKRoundRect(rect, 2), rectPaint);
    DrawText(canvas, timestampStr, textStart, textBaseline, axisLabelFont, backgroundPaint);

    // Only series with a positive value at this index appear in the tooltip; if none remain,
    // nothing more is drawn.
    var vals = series.Where(x => x.Values[trackballIndex] > 0).Select(x =>
    {
      var val = x.Values[trackballIndex];
      var valTxt = x.AnalyticsInfo.Name + ": " + (dataType == DataType.Duration ? Helper.FormatTimeSpan(TimeSpan.FromHours(val)) : Helper.FormatWage(val, x.AnalyticsInfo.Currency ?? trackballCurrency));
      return (x, valTxt, MeasureText(valTxt, tbBoxFont));
    }).ToList();

    if (vals.Count == 0)
    {
      return;
    }

    // The text width plus 4 px padding on each side (8), the color dot diameter (10) and a 5 px
    // gap.
    var miniBoxWidth = vals.Max(x => x.Item3) + 8 + 10 + 5; // 8: bothsides 4px padding, 10: diameter of color ball, 5: space between
    // Keeps the tooltip box inside the plot horizontally, preferring centering over the trackball.
    var miniBoxStart = Math.Max(minX, Math.Min(width - miniBoxWidth, tbX - miniBoxWidth / 2));

    rectPaint.Color = backgroundColor;
    var tbBoxLineHeight = tbBoxFont.Spacing + 2;
    var tbBoxHeight = 8 + tbBoxLineHeight * vals.Count;

    rect = new SKRect(miniBoxStart, 2, miniBoxStart + miniBoxWidth, 2 + tbBoxHeight);
    canvas.DrawRoundRect(new SKRoundRect(rect, 2), rectPaint);
    // A second pass on the same shape with Stroke style draws the border over the fill.
    rectPaint.Color = helperLinesPaint.Color;
    rectPaint.Style = SKPaintStyle.Stroke;
    canvas.DrawRoundRect(new SKRoundRect(rect, 2), rectPaint);

    var tbTextStart = miniBoxStart + 4 + 10 + 5;
    var tbBallStart = miniBoxStart + 4 + 5;
    for (var j = 0; j < vals.Count; j++)
    {
      var (ser, valTxt, _) = vals[j];
      // Center of row j: 2 px top offset, 4 px padding, then half a line height into the row.
      var yPos = 4 + 2 + (tbBoxLineHeight * (j + 0.5f));

      // Draw class color bubble and text
      trackballPaint.Color = ser.Color;
      canvas.DrawCircle(tbBallStart, yPos, 5, trackballPaint);
      DrawText(canvas, valTxt, tbTextStart, yPos + tbBoxLabelAdjust, tbBoxFont, foregroundPaint);
    }

  }

  /// <summary>
  /// Draw text without Font.ContainsGlyphs checking to avoid doubling work
  /// </summary>
  private static float DrawTextNoFallback(SKCanvas canvas, float x, float y, string text, SKFont font, SKPaint paint)
  {
    var measure = font.MeasureText(text);
    // A null canvas lets MeasureText reuse this path to measure only.
    canvas?.DrawText(text, x, y, font, paint);
    return measure;
  }

  /// <summary>
  /// Draws text using either the font's glyphs or the glyphs from a fallback typeface if the font doesn't have them
  /// </summary>
  private static float DrawText(SKCanvas canvas, string text, float x, float y, SKFont font, SKPaint paint)
  {
    var result = 0f;
    // Fast path: if the whole string has glyphs, draw it in one call.
    if (font.ContainsGlyphs(text))
    {
      return DrawTextNoFallback(canvas, x, y, text, font, paint);
    }

    // Draw the glyphs that aren't fallbacks
    var fallbackStartIndex = 0;
    // Walks text elements (grapheme clusters) so combined characters are not split between fonts.
    var elements = StringInfo.GetTextElementEnumerator(text);
    while (elements.MoveNext())
    {
      var textElement = elements.GetTextElement();
      if (!font.ContainsGlyphs(textElement))
      {
        // Draw any text before the fallback text
        if (fallbackStartIndex != elements.ElementIndex)
        {
          var textToDraw = text[fallbackStartIndex..elements.ElementIndex];
          result += DrawTextNoFallback(canvas, x + result, y, textToDraw, font, paint);
          fallbackStartIndex = elements.ElementIndex;
        }

        // Get the fallback text then step past it for drawing at the next opportunity
        bool notFallback;
        // Extends the fallback run across consecutive elements the font also lacks, so each run is
        // resolved once.
        while ((notFallback = elements.MoveNext()) && !font.ContainsGlyphs(elements.GetTextElement()))
        {
        }

        var fallbackText = notFallback ? text[fallbackStartIndex..elements.ElementIndex] : text[fallbackStartIndex..];

        // Get a fallback typeface that can display the text
        var codepoint = fallbackText.EnumerateRunes().First().Value;
        var fallback = SKFontManager.Default.MatchCharacter(font.Typeface?.FamilyName, codepoint);

        // Draw the fallback text
        if (fallback is null)
        {
          result += DrawTextNoFallback(canvas, x + result, y, fallbackText, font, paint);
        }
        else
        {
          using var fallbackFont = fallback.ToFont(font.Size, 1.0f, 0.0f);
          // Recurses, because the fallback font may itself lack some glyphs in the run.
          result += DrawText(canvas, fallbackText, x + result, y, fallbackFont, paint);
        }

        // When enumeration has finished, marks the text as fully drawn so the trailing step does
        // nothing.
        fallbackStartIndex = notFallback ? elements.ElementIndex : text.Length;
      }
    }

    // There isn't a special rule for glyphs at the end, just draw anything not yet drawn
    if (fallbackStartIndex < text.Length)
    {
      result += DrawTextNoFallback(canvas, x + result, y, text[fallbackStartIndex..], font, paint);
    }

    return result;
  }

  /// <summary>
  /// Returns the user friendly label for the i-nth day or month of the current date range
  /// </summary>
  private string GetLabelForIndex(int i) => data.ShowMonths ? minDate.AddMonths(i).ToString("MMM yy") : minDate.AddDays(i).ToString("MMM d");

  /// <summary>
  /// Get a "nice" number near the given range, rounded if <paramref name="round"/> is true, otherwise rounded up.
  /// </summary>
  private static double NiceNum(double range, bool round)
  {
    // Splits the value into a power of ten and a mantissa in [1, 10), e.g. 37 gives 10 and 3.7; a
    // value of zero or less would give an invalid log.
    var expv = Math.Pow(10, Math.Floor(Math.Log10(range)));
    var f = range / expv; // Between 1 and 10
    double nf;
    if (round)
    {
      // Rounding mode picks the closest of 1, 2, 5, 10, e.g. 3.7 becomes 5, giving 50.
      nf = f < 1.5 ? 1 : f < 3 ? 2 : f < 7 ? 5 : 10;
    }
    else
    {
      // Ceiling mode never goes below the value, e.g. 3.7 becomes 5.
      nf = f <= 1 ? 1 : f <= 2 ? 2 : f <= 5 ? 5 : 10;
    }

    return nf * expv;
  }

  /// <summary>
  /// Measures by running the drawing code with no canvas, so widths include fallback fonts exactly
  /// as drawn.
  /// </summary>
  private static float MeasureText(string txt, SKFont font) => DrawText(null, txt, 0, 0, font, null);
}

/// <summary>
/// A series in the chart that represents a row of values that are to be drawn in a color
/// </summary>
internal sealed class ChartSerie(AnalyticsInfo analyticsInfo)
{
  /// <summary>
  /// Uses the stored ARGB as is, so alpha comes from the source color.
  /// </summary>
  public SKColor Color { get; } = new((uint)analyticsInfo.Color.ToArgb());
  public List<float> Values { get; set; }
  public AnalyticsInfo AnalyticsInfo { get; } = analyticsInfo;
}
