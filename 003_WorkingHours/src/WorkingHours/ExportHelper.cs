/*
 * Turns a list of work units into a spreadsheet-style export and returns it as bytes, either CSV
 * text or an xlsx workbook, depending on Settings.Format. ExportAsync reads the grouping and
 * column choices from Settings and calls GetDataSet to group the units into rows. It then builds a
 * grid of typed ExportCell values: one header row, one row per group and an optional blank row
 * followed by a total row. Finally it serializes the grid in the chosen format. WorkUnitsToExport
 * supplies the usual input list for a date range, and GetExportTags supplies a tag list with a
 * placeholder entry added first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using MeltaRo;
using System.Threading.Tasks;
using System.Linq;

namespace WorkingHours
{
	/// <summary>
	/// Builds the cell grid independently of the output format, so the CSV and xlsx paths read the
	/// same header, group and total rows.
	/// </summary>
	static class ExportHelper
	{
		/// <summary>
		/// Runs the whole build on the thread pool, reading Settings there. The returned task
		/// yields UTF-8 CSV bytes or the bytes of a saved xlsx stream.
		/// </summary>
		public static Task<byte[]> ExportAsync(List<WorkUnit> workUnits)
		{
			return Task.Run(() =>
			{
				bool isCsv = Settings.Format == 1;

				ExportGrouping grouping1 = (ExportGrouping)Settings.Grouping;
				// A second grouping level only exists under a first one, so grouping2 is forced to
				// None when grouping1 is None.
				ExportGrouping grouping2 = grouping1 == ExportGrouping.None ? ExportGrouping.None : (ExportGrouping)Settings.Grouping2;

				// Start and End columns only make sense when each row covers one day or one work
				// unit, hence this gate.
				bool exportWorkDaysTimeColumn = grouping1 == ExportGrouping.None || grouping1 == ExportGrouping.WorkDays || grouping2 == ExportGrouping.WorkDays;
				bool exportStart = Settings.ExportStart && exportWorkDaysTimeColumn;
				bool exportEnd = Settings.ExportEnd && exportWorkDaysTimeColumn;
				int timeSpanFormat = Settings.ExportTimeSpanFormat;
				// The description, project and tag columns are dropped when that field is already
				// a grouping column, so the same value is not repeated.
				bool exportDescription = Settings.ExportDescription && grouping1 != ExportGrouping.WorkUnitDescription && grouping2 != ExportGrouping.WorkUnitDescription;
				bool exportDuration = Settings.ExportDuration;
				bool exportPause = Settings.ExportPause;
				bool exportWage = Settings.ExportWage;
				bool exportProject = Settings.ExportProject && grouping1 != ExportGrouping.Tasks && grouping2 != ExportGrouping.Tasks;
				bool exportTags = Settings.ExportTags && grouping1 != ExportGrouping.Tags && grouping2 != ExportGrouping.Tags;
				bool exportDetailsWorkUnit = Settings.ExportDetailsWorkUnit;
				bool exportDetailsProject = Settings.ExportDetailsProject && (grouping1 == ExportGrouping.None || grouping1 == ExportGrouping.Tasks || grouping2 == ExportGrouping.Tasks);
				// Tag details come from g.First().Tag, which is only set when rows are grouped by
				// tag.
				bool exportDetailsTag = Settings.ExportDetailsTag && (grouping1 == ExportGrouping.Tags || grouping1 != ExportGrouping.None && grouping2 == ExportGrouping.Tags);
				bool splitDuration = Settings.SplitDuration;

				List<IGrouping<MyGrouping, MyGrouping2>> grouping = GetDataSet(workUnits, grouping1, grouping2);

				List<List<ExportCell>> cells = new List<List<ExportCell>>(grouping.Count + 1);
				List<ExportCell> row = new List<ExportCell>(16);
				cells.Add(row);

				// The header cells here must match, in order and count, the cells the group loop
				// writes for each grouping branch below.
				if (grouping1 == ExportGrouping.None || grouping1 == ExportGrouping.WorkDays)
				{
					AddValue(row, Localized.L("Day"));
					if (exportStart)
						AddValue(row, Localized.L("Start"));
					if (exportEnd)
						AddValue(row, Localized.L("End"));
				}
				else if (grouping1 == ExportGrouping.Tasks)
				{
					AddValue(row, Localized.L("Project"));
				}
				else if (grouping1 == ExportGrouping.WorkUnitDescription)
				{
					AddValue(row, Localized.L("ExportDescriptionWorkUnit"));
				}
				else if (grouping1 == ExportGrouping.Tags)
				{
					AddValue(row, Localized.L("Tag"));
				}
				else if (grouping1 == ExportGrouping.Weeks)
				{
					AddValue(row, Localized.L("Week"));
				}
				else
					throw new Exception("unknown grouping " + grouping1.ToString());

				if (grouping2 == ExportGrouping.WorkDays)
				{
					AddValue(row, Localized.L("Day"));
					if (exportStart)
						AddValue(row, Localized.L("Start"));
					if (exportEnd)
						AddValue(row, Localized.L("End"));
				}
				else if (grouping2 == ExportGrouping.Tasks)
				{
					AddValue(row, Localized.L("Project"));
				}
				else if (grouping2 == ExportGrouping.WorkUnitDescription)
				{
					AddValue(row, Localized.L("ExportDescriptionWorkUnit"));
				}
				else if (grouping2 == ExportGrouping.Tags)
				{
					AddValue(row, Localized.L("Tag"));
				}
				else if (grouping2 == ExportGrouping.Weeks)
				{
					AddValue(row, Localized.L("Week"));
				}

				if (exportDescription)
					AddValue(row, Localized.L("ExportDescriptionWorkUnit"));

				if (exportDetailsWorkUnit)
					AddValue(row, Localized.L("ExportDetailsWorkUnit"));

				// Every column before this index is a label column. The total row pads up to this
				// index so its sums line up under the Duration, Break and Earnings headers.
				int firstSummaryCellIndex = row.Count;

				if (exportDuration)
					WriteDurationColumnHeader(row, Localized.L("Duration"), splitDuration);

				if (exportPause)
					WriteDurationColumnHeader(row, Localized.L("Break"), splitDuration);

				if (exportWage)
					AddValue(row, Localized.L("Earnings"));

				if (exportProject)
					AddValue(row, Localized.L(grouping1 == ExportGrouping.None ? "Project" : "Projects"));

				if (exportTags)
					AddValue(row, Localized.L("Tags"));

				if (exportDetailsProject)
					AddValue(row, Localized.L("ExportDetailsTask"));

				if (exportDetailsTag)
					AddValue(row, Localized.L("ExportDetailsTag"));

				// Each group becomes one row. With tag grouping, a work unit with several tags
				// contributes to several groups.
				foreach (var g in grouping)
				{
					cells.Add(row = new List<ExportCell>(16));

					// Durations are summed as ticks and turned into a TimeSpan later, so 1:30 and
					// 0:45 give a value of 2:15 with no rounding between steps.
					long duration = g.Sum(x => x.WorkUnit.DurationWithTimer.Ticks);
					long paused = g.Sum(x => x.WorkUnit.PauseUnroundedTicks);
					double wage = g.Sum(x => x.WorkUnit.Wage);

					if (grouping1 == ExportGrouping.None || grouping1 == ExportGrouping.WorkDays)
					{
						// With no grouping, the key's Column1 is a WorkUnitId rather than a date,
						// so the day is taken from the group's single work unit.
						WriteDateColumn(row, grouping1 == ExportGrouping.None ? g.First().WorkUnit.Start.Date : (DateTime)g.Key.Column1);
						if (exportStart)
							AddTimeValueToColumn(row, g.Min(x => x.WorkUnit.Start));
						if (exportEnd)
							AddTimeValueToColumn(row, g.Max(x => x.WorkUnit.End));
					}
					else if (grouping1 == ExportGrouping.Tasks)
					{
						WriteProjectColumn(row, g);
					}
					else if (grouping1 == ExportGrouping.WorkUnitDescription)
					{
						AddValue(row, (string)g.Key.Column1);
					}
					else if (grouping1 == ExportGrouping.Tags)
					{
						WriteTagColumn(row, g);
					}
					else if (grouping1 == ExportGrouping.Weeks)
					{
						WriteWeekColumn(row, (DateTime)g.Key.Column1);
					}

					if (grouping2 == ExportGrouping.WorkDays)
					{
						WriteDateColumn(row, (DateTime)g.Key.Column2);
						if (exportStart)
							AddTimeValueToColumn(row, g.Min(x => x.WorkUnit.Start));
						if (exportEnd)
							AddTimeValueToColumn(row, g.Max(x => x.WorkUnit.End));
					}
					else if (grouping2 == ExportGrouping.Tasks)
					{
						WriteProjectColumn(row, g);
					}
					else if (grouping2 == ExportGrouping.WorkUnitDescription)
					{
						AddValue(row, (string)g.Key.Column2);
					}
					else if (grouping2 == ExportGrouping.Tags)
					{
						WriteTagColumn(row, g);
					}
					else if (grouping2 == ExportGrouping.Weeks)
					{
						WriteWeekColumn(row, (DateTime)g.Key.Column2);
					}

					if (exportDescription)
						AddValue(row, string.Join(", ", g.Where(x => x.WorkUnit.HasDescription).Select(x => x.WorkUnit.Description).Distinct()));

					if (exportDetailsWorkUnit)
						WriteWorkUnitDetailsColumn(row, g);

					if (exportDuration)
						WriteDurationColumn(row, new TimeSpan(duration), splitDuration);

					if (exportPause)
						WriteDurationColumn(row, new TimeSpan(paused), splitDuration);

					if (exportWage)
						AddWage(row, wage, Helper.GetCurrency(g.Select(x => x.WorkUnit)));

					if (exportProject)
						AddValue(row, string.Join(", ", g.Select(x => x.WorkUnit.Project.Name).Distinct()));

					if (exportTags)
						AddValue(row, string.Join(", ", g.SelectMany(x => x.WorkUnit.Tags, (x, y) => y.ValueFormatted).Distinct()));

					if (exportDetailsProject)
						AddValue(row, g.First().WorkUnit.Project.Details);

					if (exportDetailsTag)
						AddValue(row, g.First().Tag.Details);
				}

				// A total row is only added when at least one summable column is exported.
				var totalRow = Settings.TotalRow && (exportDuration || exportPause || exportWage);
				if (totalRow)
				{
					// An empty row separates the total from the data rows. The xlsx path bolds the
					// last row as a header only when totalRow is set.
					cells.Add(new List<ExportCell>(16));
					cells.Add(row = new List<ExportCell>(16));
					AddValue(row, Localized.L("Total"));
					for (int i = 1; i < firstSummaryCellIndex; i++)
						AddValue(row, "");
					// Totals are computed from every item in every group, not from the row values
					// already written.
					var workUnit = grouping.SelectMany(x => x).Select(x => x.WorkUnit).ToList();
					if (exportDuration)
					{
						TimeSpan total = new TimeSpan(workUnit.Sum(x => x.DurationWithTimer.Ticks));
						WriteDurationColumn(row, total, splitDuration);
					}
					if (exportPause)
					{
						TimeSpan total = new TimeSpan(workUnit.Sum(x => x.PauseUnroundedTicks));
						WriteDurationColumn(row, total, splitDuration);
					}
					if (exportWage)
					{
						AddWage(row, workUnit.Sum(x => x.Wage), Helper.GetCurrency(workUnit));
					}
				}

				// Each cell type is turned into culture-formatted text. Formula cells fall through
				// to the default case.
				if (isCsv)
				{
					var sb = new StringBuilder();

					foreach (var line in cells)
					{
						line.ForEach(c =>
						{
							string text;
							switch (c.Type)
							{
								case ExportCellType.Text:
									text = c.Value as string ?? "";
									break;
								case ExportCellType.Timespan:
									text = Helper.FormatTimeSpan((TimeSpan)c.Value, timeSpanFormat);
									break;
								case ExportCellType.Date:
									text = ((DateTime)c.Value).ToString(Tools.CurrentCulture.DateTimeFormat.ShortDatePattern);
									break;
								case ExportCellType.Time:
									text = Helper.FormatTime((DateTime)c.Value);
									break;
								case ExportCellType.Number:
									text = ((double)c.Value).ToString(Tools.CurrentCulture);
									break;
								case ExportCellType.Currency:
									text = Helper.FormatWage((double)c.Value, c.Currency, true,
										null);
									break;
								default:
									throw new Exception();
							}
							// Each value is quoted if needed and followed by the list separator,
							// so every line ends with a trailing separator before the "\n".
							AddToCsv(sb, text);
						});
						sb.Append("\n");
					}

					return Encoding.UTF8.GetBytes(sb.ToString());
				}
				else
				{
					var workSheet = new Worksheet("WorkingHours");

					for (int i = 0; i < cells.Count; i++)
					{
						var line = cells[i];

						for (int j = 0; j < line.Count; j++)
						{
							var cell = line[j];

							Cell cell2 = null;
							if (cell.Type == ExportCellType.Text)
							{
								string value = cell.Value as string ?? "";
								cell2 = new Cell(CellType.Text, Tools.CleanInvalidXmlChars(value), "@");
							}
							else if (cell.Type == ExportCellType.Timespan)
							{
								TimeSpan ts = (TimeSpan)cell.Value;
								// Timespan format 6 is written as a numeric hour count, for
								// example 2:15 becomes 2.25. Every other format is written as
								// preformatted text.
								if (timeSpanFormat == 6)
									cell2 = new Cell(CellType.Number, ts.TotalHours, "#,##0.00");
								else
									cell2 = new Cell(CellType.Text, Helper.FormatTimeSpan(ts, timeSpanFormat), "@");
							}
							else if (cell.Type == ExportCellType.Date)
							{
								// Dates and times are stored as real date values with Excel number
								// formats, so the spreadsheet can sort and calculate with them.
								cell2 = new Cell(CellType.Date, (DateTime)cell.Value, "mm-dd-yy");
							}
							else if (cell.Type == ExportCellType.Time)
							{
								cell2 = new Cell(CellType.Date, (DateTime)cell.Value, "[$-F400]h:mm:ss AM/PM");
							}
							else if (cell.Type == ExportCellType.Number)
							{
								cell2 = new Cell(CellType.Number, (double)cell.Value, "0.0");
							}
							else if (cell.Type == ExportCellType.Formula)
							{
								cell2 = new Cell(CellType.Formula, (string)cell.Value, "General");
							}
							else if (cell.Type == ExportCellType.Currency)
							{
								double v = (double)cell.Value;
								string cs = cell.Currency;
								// A number format is derived from the app's own currency
								// formatting. For example, if FormatWage gives "1,234.50 €" and N2
								// gives "1,234.50", the format becomes "#,##0.00 [$€]". If either
								// part is not found in the formatted text, the currency is
								// appended after the number.
								string s1 = Helper.FormatWage(v, cs, true, null);
								string s2 = v.ToString("N2");
								string format = (s1.Contains(s2) && s1.Contains(cs)) ? s1.Replace(s2, "#,##0.00").Replace(cs, "[$" + cs + "]") : ("#,##0.00 [$" + cs + "]");
								cell2 = new Cell(CellType.Number, v, format);
							}

							bool isHeader = i == 0 || i == cells.Count - 1 && totalRow;
							// Column widths are set once, while the header row is walked, so each
							// header column gets a width of 20.
							if (i == 0)
								workSheet.ColumnWidths[j] = 20;
							cell2.XlsxCellStyle.Font.Bold = isHeader;

							if (cell2 != null)
							{
								cell2.Row = i;
								cell2.Column = j;
								// Cells are keyed by an A1-style reference built from the
								// zero-based column and row.
								workSheet.Cells[CellAddressHelper.ColRowToReference(j, i)] = cell2;
							}
						}
					}

					using (var memoryStream = new MemoryStream())
					{
						XlsxWriter.Save(workSheet, memoryStream);
						return memoryStream.ToArray();
					}
				}
			});
		}

		/// <summary>
		/// Wraps the text in double quotes when it contains the culture's list separator, a comma,
		/// a quote or a line break, and doubles any inner quotes. For example, a "b" becomes "a
		/// ""b""".
		/// </summary>
		static void AddToCsv(StringBuilder sb, string text)
		{
			if (text.Contains(Tools.CurrentCulture.TextInfo.ListSeparator) || text.Contains(',') || text.Contains('"') || text.Contains('\r') || text.Contains('\n'))
			{
				var sb2 = new StringBuilder();
				sb2.Append('"');
				foreach (var c in text)
				{
					sb2.Append(c);
					if (c == '"')
						sb2.Append('"');
				}
				sb2.Append('"');
				text = sb2.ToString();
			}
			sb.Append(text + Tools.CurrentCulture.TextInfo.ListSeparator);
		}

		private static void AddValue(List<ExportCell> row, string value)
		{
			row.Add(new ExportCell(ExportCellType.Text, value));
		}

		private static void AddTimeValueToColumn(List<ExportCell> row, DateTime value)
		{
			row.Add(new ExportCell(ExportCellType.Time, value));
		}

		private static void AddWage(List<ExportCell> row, double value, string currencySymbol)
		{
			row.Add(new ExportCell(ExportCellType.Currency, value, currencySymbol));
		}

		/// <summary>
		/// All items in a tag group share the same TagId, so the first item's tag stands for the
		/// whole group.
		/// </summary>
		static void WriteTagColumn(List<ExportCell> row, IGrouping<MyGrouping, MyGrouping2> grouping)
		{
			AddValue(row, grouping.First().Tag.Value);
		}

		/// <summary>
		/// Under project grouping, every item in the group has the same Project, so the first one
		/// is representative.
		/// </summary>
		static void WriteProjectColumn(List<ExportCell> row, IGrouping<MyGrouping, MyGrouping2> grouping)
		{
			AddValue(row, grouping.First().WorkUnit.Project.Name);
		}

		static void WriteWorkUnitDetailsColumn(List<ExportCell> row, IGrouping<MyGrouping, MyGrouping2> grouping)
		{
			AddValue(row, string.Join(", ", grouping.Where(x => x.WorkUnit.HasDetails).Select(x => x.WorkUnit.Details).Distinct()));
		}

		private static void WriteDateColumn(List<ExportCell> row, DateTime date)
		{
			row.Add(new ExportCell(ExportCellType.Date, date));
		}

		/// <summary>
		/// Shows the week as a range from the given start date to six days later, for example
		/// Monday to Sunday.
		/// </summary>
		private static void WriteWeekColumn(List<ExportCell> row, DateTime week)
		{
			string text = Helper.FormatDate(week) + " - " + Helper.FormatDate(week.AddDays(6));
			row.Add(new ExportCell(ExportCellType.Text, text));
		}

		/// <summary>
		/// Split mode writes two numeric cells: whole hours truncated from TotalHours, and the
		/// minutes component. For example, 25h 07m becomes 25 and 7. The header writer below emits
		/// two columns in the same mode so the two stay aligned.
		/// </summary>
		private static void WriteDurationColumn(List<ExportCell> row, TimeSpan timeSpan, bool splitDuration)
		{
			if (splitDuration)
			{
				row.Add(new ExportCell((ExportCellType.Number), (double)(int)timeSpan.TotalHours));
				row.Add(new ExportCell(ExportCellType.Number, (double)timeSpan.Minutes));
			}
			else
			{
				row.Add(new ExportCell(ExportCellType.Timespan, timeSpan));
			}
		}

		private static void WriteDurationColumnHeader(List<ExportCell> row, string headerText, bool splitDuration)
		{
			if (splitDuration)
			{
				AddValue(row, headerText + " (" + Localized.L("Hours") + ")");
				AddValue(row, headerText + " (" + Localized.L("Minutes") + ")");
			}
			else
			{
				AddValue(row, headerText);
			}
		}

		/// <summary>
		/// Flattens the units into (WorkUnit, Tag) pairs and groups them by a two-part key. When
		/// either level groups by tag, each unit yields one pair per tag, so a unit without tags
		/// yields none. Otherwise Tag is null.
		/// </summary>
		public static List<IGrouping<MyGrouping, MyGrouping2>> GetDataSet(List<WorkUnit> workUnits, ExportGrouping grouping1, ExportGrouping grouping2)
		{
			var rows1 = grouping1 == ExportGrouping.Tags || grouping2 == ExportGrouping.Tags
				? workUnits.SelectMany(x => x.Tags, (wu, t) => new MyGrouping2() { WorkUnit = wu, Tag = t.Tag })
				: workUnits.Select(x => new MyGrouping2() { WorkUnit = x, Tag = null });
			var rows2 = rows1.GroupBy(x =>
			{
				IComparable column1;
				switch (grouping1)
				{
					case ExportGrouping.None:
						column1 = x.WorkUnit.WorkUnitId;
						break;

					case ExportGrouping.WorkDays:
						column1 = x.WorkUnit.Start.Date;
						break;

					case ExportGrouping.Tasks:
						column1 = x.WorkUnit.Project;
						break;

					case ExportGrouping.WorkUnitDescription:
						column1 = x.WorkUnit.Description;
						break;

					case ExportGrouping.Tags:
						column1 = x.Tag.TagId;
						break;

					// The default case covers Weeks, keying each unit by the start of its week.
					default:
						column1 = Helper.StartOfWeek(x.WorkUnit.Start);
						break;
				}

				IComparable column2;

				if (grouping1 != ExportGrouping.None && grouping2 != ExportGrouping.None)
				{
					switch (grouping2)
					{
						case ExportGrouping.WorkDays:
							column2 = x.WorkUnit.Start.Date;
							break;

						case ExportGrouping.Tasks:
							column2 = x.WorkUnit.Project;
							break;

						case ExportGrouping.WorkUnitDescription:
							column2 = x.WorkUnit.Description;
							break;

						case ExportGrouping.Tags:
							column2 = x.Tag.TagId;
							break;

						default:
							column2 = Helper.StartOfWeek(x.WorkUnit.Start);
							break;
					}
				}
				else
				{
					// With a single grouping level, or with none, Column2 stays null and only
					// Column1 separates the groups.
					column2 = null;
				}
				return new MyGrouping() { Column1 = column1, Column2 = column2 };

			});

			// Ungrouped rows are ordered by the start time of their work unit, because their key
			// is only an id. Grouped rows are ordered by their key columns through IComparable.
			return (grouping1 == ExportGrouping.None ? rows2.OrderBy(x => x.First().WorkUnit.Start) : rows2.OrderBy(x => x.Key.Column1).ThenBy(x => x.Key.Column2)).ToList();
		}

		/// <summary>
		/// Selects the work units whose start falls on any day from the custom start date to the
		/// custom end date, inclusive, that pass the list filter and are not the running timer. If
		/// none match, it shows a toast and returns null, so callers must check for null.
		/// </summary>
		public static List<WorkUnit> WorkUnitsToExport()
		{
			DateTime start = Settings.CustomTimeSpanStart.Date;
			// Adding one day and comparing with < includes the whole end day. For example, a range
			// ending on the 3rd takes starts up to, but not including, midnight at the start of
			// the 4th.
			DateTime end = Settings.CustomTimeSpanEnd.Date.AddDays(1);
			var workUnits = DatabaseHelper.AllWorkUnits.Values.Where(x => x.Start >= start && x.Start < end && !x.IsCurrentTimer && ListManager.AppliesFilter(x)).ToList();
			if (workUnits.Count == 0)
			{
				Tools.ShowToast(Localized.L("NoWorkUnitsToExport"), null, true);
				return null;
			}
			return workUnits;
		}

		public static List<Tag> GetExportTags()
		{
			// A placeholder tag with TagId -1 and the value "—" is put in front of the visible
			// tags.
			var visibleTags = new List<Tag>() { new Tag() { Value = "—", TagId = -1, Color = "#00FFFFFF" } };
			visibleTags.AddRange(DatabaseHelper.VisibleTags);
			return visibleTags;
		}
	}

	/// <summary>
	/// Holds one grid cell: a type that tells the serializers how to read Value, and a currency
	/// symbol that only currency cells set. The cell cannot be changed after it is built.
	/// </summary>
	class ExportCell
	{
		public ExportCell(ExportCellType type, object value, string currency = null)
		{
			Type = type;
			Value = value;
			Currency = currency;
		}

		public ExportCellType Type { get; private set; }
		public object Value { get; private set; }
		public string Currency { get; private set; }
	}
}
