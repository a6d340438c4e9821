/*
 * Keeps the app's time-tracking data in one SQLite file and mirrors it in static in-memory
 * collections. The connection opens lazily under a lock; on first use it creates the schema and
 * runs migrations up to DB_MIGRATION_VERSION. LoadProjects reads settings, projects, tags, work
 * units and their relations into memory and links them, deleting rows that point to missing
 * parents. The add, update and delete methods write each change to both the objects and the
 * database, then refresh list filters and platform state. Whole databases move as gzip-compressed
 * serialized images: GetCompressedDatabaseData builds one, and ApplyNewDatabase overwrites or
 * merges the local file from one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MeltaRo;
using SQLite;
using static SQLitePCL.raw;

namespace WorkingHours;

static class DatabaseHelper // Android
{
    /// <summary>
    /// Schema level that new databases are created at and older ones are migrated up to;
    /// ApplyNewDatabase rejects an incoming database whose stored level is higher.
    /// </summary>
    public const int DB_MIGRATION_VERSION = 5;
    public const int Version = App.MajorVersion;
    /// <summary>
    /// Keys of rows in the Settings table, whose values are stored as nullable strings.
    /// </summary>
    public const string WatchStartedKey = "WatchStarted";
    public const string WatchPausedKey = "WatchPaused";
    public const string DefaultProjectIdKey = "DefaultProjectId";
    /// <summary>
    /// The stored key text differs from the constant's name, and existing databases hold their
    /// exclusions under this text, so changing it would orphan those rows.
    /// </summary>
    public const string ExcludedDescriptionsKey = "ExcludedDescriptionsId";
    public const string TaskSortingKey = "TaskSorting";
    public const string TagSortingKey = "TagSorting";
    /// <summary>
    /// nameof makes the stored key the literal text "MigrationKey".
    /// </summary>
    public const string MigrationKey = nameof(MigrationKey);

    static SortType? _tagSorting;
    /// <summary>
    /// The setting holds the numeric enum value; with no setting Custom is used.
    /// </summary>
    public static SortType TagSorting => _tagSorting ??= GetSetting(TagSortingKey) is { } val ? (SortType)int.Parse(val) : SortType.Custom;

    /// <summary>
    /// Cached like TagSorting and cleared by Reset. The setting holds the numeric enum value
    /// written by UpdateTaskSorting; int.Parse throws if a non-numeric value was stored.
    /// </summary>
    static SortType? _taskSorting;
    public static SortType TaskSorting => _taskSorting ??= GetSetting(TaskSortingKey) is { } val ? (SortType)int.Parse(val) : SortType.Custom;

    /// <summary>
    /// Rebuilds every in-memory view from the database. LoadProjects must run first because
    /// sorting, filters and the timer init read the Projects, Tags and settings it fills. The sort
    /// caches are cleared before sorting so the stored modes are read again. _excludedDescriptions
    /// is cleared last so its next read deserializes from the freshly loaded settings.
    /// </summary>
    public static void Reset()
    {
        LoadProjects();
        _taskSorting = _tagSorting = null;
        SortTasks();
        SortTags();
        ListManager.DisableFilter();
        DataManager.CurrentTimerUnit = null;
        ListManager.ReloadList();
        DataManager.Current.Init();
        // When focus sessions follow the timer and the reloaded data has the watch stopped, the
        // focus session is stopped too so both agree.
        if (Settings.PomodoroSyncWithTimer && DataManager.Current.IsWatchStopped)
            FocusSessionManager.Current.Stop(syncTimers: true);
        Helper.ReflectWatchChanges();
        _excludedDescriptions = null;
    }

    #region DB INIT

    /// <summary>
    /// Created on first Db access; ClearConnection disposes it and sets it to null so the next
    /// access reopens the file and repeats the schema and migration checks.
    /// </summary>
    static SQLiteConnection? _db;

    /// <summary>
    /// The ??= runs outside the lock, and GetConnection checks _db again inside it, so concurrent
    /// first callers end up sharing one connection.
    /// </summary>
    public static SQLiteConnection Db => _db ??= GetConnection();

    static SQLiteConnection GetConnection()
    {
        // The same lock is held by ResetDatabase while it deletes the file, so a connection cannot
        // be opened in the middle of a reset.
        using var scope = locker.EnterScope();
        if (_db is not null)
            return _db;

        // Opens or creates the file; FullMutex makes SQLite serialize use of this single shared
        // connection across threads.
        var db = new SQLiteConnection(App.DatabasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ProtectionNone);

        // make sure the "Settings" table exists
        db.CreateTable<Setting>();
        // a database without the DefaultProjectId setting is new: create the schema
        if (db.Find<Setting>(DefaultProjectIdKey) is null)
        {
            // Schema creation and seed rows are grouped under one savepoint that is released once
            // all have run.
            var spId = db.SaveTransactionPoint();
            db.CreateTable<Tag>();
            db.CreateTable<WorkUnitTag>();
            db.CreateTable<ProjectTag>();
            db.CreateTable<Project>();
            db.CreateTable<WorkUnit>();
            // Seed rows: watch neither started nor paused, default project id 1 (the project row
            // inserted below), and the migration level set to the current value so no migration
            // runs on a new file.
            db.Execute("INSERT INTO SETTINGS VALUES ('WatchStarted', NULL);");
            db.Execute("INSERT INTO SETTINGS VALUES ('WatchPaused', NULL);");
            db.Execute("INSERT INTO SETTINGS VALUES ('DefaultProjectId', '1');");
            db.Execute($"INSERT INTO SETTINGS VALUES ('{MigrationKey}', '{DB_MIGRATION_VERSION}');");
            // The seed project takes id 1 so it matches DefaultProjectId; its localized name and
            // the default currency symbol are bound as parameters.
            db.Execute("INSERT INTO PROJECTS (PROJECTID,NAME,ICON,COLOR,HOURLYRATE,CURRENCY,DETAILS,SORTINDEX,HIDDEN,ISLUMPSUM) " +
                       "VALUES (1,?,NULL,'#FF5875F7',0,?,'',0,0,0);", Localized.L("NoProject"), Helper.DefaultCurrencySymbol);
            db.Release(spId);
        }

        // A database without a MigrationKey row counts as level 2. For example, a stored "3" with
        // DB_MIGRATION_VERSION 5 runs the migrations from level 3.
        var migrationVersion = int.Parse(db.Find<Setting>(MigrationKey)?.Value ?? "2");
        if (migrationVersion < DB_MIGRATION_VERSION)
        {
            // The modification time is read before the migration writes to the file, so the
            // restore below can put it back.
            var originalModTime = File.GetLastWriteTimeUtc(App.DatabasePath);
            Migration.MigrateIfNeeded(migrationVersion, db);
            File.SetLastWriteTimeUtc(App.DatabasePath, originalModTime); // so on a remote import the DB with fewer migrations is being considered older and thus not migration is attempted on that
        }
        // _db is set only after any migration succeeds; if a migration throws, _db stays null and
        // the next access tries again.
        return _db = db;
    }

    public static void ClearConnection()
    {
        _db?.Dispose();
        _db = null;
    }

    /// <summary>
    /// Runs the action in a transaction on the shared connection; the methods here use it to group
    /// several writes.
    /// </summary>
    public static void RunInTransaction(Action action)
    {
        Db.RunInTransaction(action);
    }

    #endregion

    /// Used for re- and migrating from a remote location
    public static Task<bool> ApplyNewDatabase(Stream compressedStream, bool merge = false, CancellationToken cancelToken = default)
    {
        // Runs on the thread pool. Returns true when the gzip data is invalid (the local file is
        // left unchanged), false after a plain overwrite, and, when merging, whether the local
        // database had rows missing from the incoming one. It throws for a non-WorkingHours image,
        // a newer schema, deserialize or backup errors, and cancellation.
        return Task.Run(() =>
        {
            // Declared outside the try so the finally block can dispose the in-memory database on
            // every exit path.
            SQLiteConnection? newDb = null;
            try
            {
                // Rewinds a stream that has already been read so decompression starts at the gzip
                // header.
                if (compressedStream.Position > 0)
                    compressedStream.Position = 0;

                using var remoteDbStream = new MemoryStream();
                // leaveOpen keeps the caller's stream usable after the decompressor is disposed.
                using (var decompressionStream = new GZipStream(compressedStream, CompressionMode.Decompress, leaveOpen: true))
                {
                    try
                    {
                        // Invalid gzip data ends the method here with true, before any database is
                        // opened.
                        decompressionStream.CopyTo(remoteDbStream);
                    }
                    catch (InvalidDataException)
                    {
                        // gzip decompression failed due to invalid data
                        return true;
                    }
                }

                // GetBuffer returns the stream's whole backing array, which can be longer than the
                // data, so only Length bytes are copied. The int cast limits the image size to
                // int.MaxValue bytes.
                var length = (int)remoteDbStream.Length;
                var deserializeData = remoteDbStream.GetBuffer();
                // SQLite must own deserialized memory, so the bytes go into sqlite3_malloc64
                // memory. FREEONCLOSE hands it to SQLite to free when newDb closes, and RESIZEABLE
                // lets the merge below grow the database.
                var data = sqlite3_malloc64(length);
                Marshal.Copy(deserializeData, 0, data, length);
                newDb = new SQLiteConnection("file::memory:", SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Uri | SQLiteOpenFlags.SharedCache, true);
                var res = (SQLite3.Result)sqlite3_deserialize(newDb.Handle, "main", data, length, length, SQLITE_DESERIALIZE_RESIZEABLE | SQLITE_DESERIALIZE_FREEONCLOSE);
                if (res != SQLite3.Result.OK)
                    throw SQLiteException.New(res, SQLite3.GetErrmsg(newDb.Handle));

                // Any valid SQLite image would deserialize, so the WorkUnits table is checked to
                // reject databases from other sources.
                if (newDb.ExecuteScalar<int>("SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name = 'WorkUnits'") == 0)
                    throw SQLiteException.New(SQLite3.Result.Corrupt, "Not a WorkingHours database");

                // Uses the same level-2 default as GetConnection. A higher level than this code
                // knows is refused because there is no downgrade path.
                var migrationVersion = int.Parse(newDb.Find<Setting>(MigrationKey)?.Value ?? "2");
                if (migrationVersion > DB_MIGRATION_VERSION)
                {
                    var message = $"Database is not compatible (new DB: v{migrationVersion}, app: v{DB_MIGRATION_VERSION}). Please update the app.";
                    throw SQLiteException.New(SQLite3.Result.SchemaChngd, message);
                }

                // Migration runs on the in-memory copy only; the local file is not touched until
                // the backup below.
                if (migrationVersion < DB_MIGRATION_VERSION)
                    Migration.MigrateIfNeeded(migrationVersion, newDb);

                // Last cancellation check; after this point the merge and the overwrite of the
                // local file run to completion.
                cancelToken.ThrowIfCancellationRequested();

                // Merging copies local work units that the incoming database lacks into the
                // in-memory copy, and that copy then replaces the local file.
                if (merge)
                {
                    // EXCEPT compares whole rows, so a unit edited on either side also counts as
                    // missing. LOCAL is detached again once the query has run, before the
                    // transaction starts.
                    newDb.Execute("ATTACH ? AS LOCAL", App.DatabasePath);
                    var unitsToMigrate = newDb.Query<WorkUnit>("SELECT * FROM LOCAL.WorkUnits EXCEPT SELECT * FROM WorkUnits");
                    newDb.Execute("DETACH LOCAL");
                    newDb.RunInTransaction(() =>
                    {
                        // Each differing row is swapped for the loaded in-memory unit with the
                        // same id, so its Project and Tags are available. This needs LoadProjects
                        // to have run, and the indexer throws for an id that is not in
                        // AllWorkUnits.
                        foreach (var unit in unitsToMigrate.Select(x => AllWorkUnits[x.WorkUnitId]))
                        {
                            // A project missing from the incoming database is copied with its own
                            // id and put after the highest existing SortIndex.
                            var project = newDb.Find<Project>(unit.ProjectId);
                            if (project is null)
                            {
                                project = unit.Project;
                                var maxSortIndex = newDb.ExecuteScalar<int>("SELECT MAX(SortIndex) FROM Projects");
                                newDb.Execute("INSERT INTO Projects(ProjectId,Color,Currency,HourlyRate,Name,Details,Icon,SortIndex,Hidden,IsLumpSum) " +
                                              "VALUES (?,?,?,?,?,?,?,?,?,?)",
                                              project.ProjectId, project.Color, project.Currency, project.HourlyRate, project.Name, project.Details ?? "", project.Icon, maxSortIndex + 1, project.Hidden, project.IsLumpSum);
                            }
                            else if (unit.IsCurrentTimer && project.Hidden)
                            {
                                continue;
                            }

                            var existingUnit = newDb.Find<WorkUnit>(unit.WorkUnitId);
                            // Same id and start, and either the same end or a unit still running
                            // in the incoming database, counts as the same unit and is merged in
                            // place instead of inserted. When no row is found, existingUnit?.Start
                            // is null, so the comparison fails and the unit is inserted.
                            if (existingUnit?.Start == unit.Start && (existingUnit.End == unit.End || existingUnit.IsCurrentTimer))
                            {
                                var mustUpdate = false;
                                if (existingUnit.IsCurrentTimer && !unit.IsCurrentTimer) // current timer was stopped elsewhere
                                {
                                    // The incoming database still shows this timer running while
                                    // the local copy has ended it, so the end and duration are
                                    // taken over and the watch settings there are cleared.
                                    mustUpdate = true;
                                    existingUnit.End = unit.End;
                                    existingUnit.Duration = unit.Duration;
                                    newDb.Update(new Setting { SettingId = WatchStartedKey, Value = null }, typeof(Setting));
                                    newDb.Update(new Setting { SettingId = WatchPausedKey, Value = null }, typeof(Setting));
                                }
                                // The longer text wins. For example, an incoming "Meeting" and a
                                // local "Meeting with team" keep the local text.
                                if (existingUnit.Description.Length < unit.Description.Length)
                                {
                                    mustUpdate = true;
                                    existingUnit.Description = unit.Description;
                                }
                                if (existingUnit.Details.Length < unit.Details.Length)
                                {
                                    mustUpdate = true;
                                    existingUnit.Details = unit.Details;
                                }
                                if (mustUpdate)
                                    newDb.Update(existingUnit, typeof(WorkUnit));

                                continue;
                            }

                            if (unit.IsCurrentTimer) // but current timer has not yet ended here
                            {
                                // A unit with End 0 is already running in the incoming database,
                                // so the local running unit is skipped to keep at most one.
                                // Otherwise the local watch settings are copied so the timer
                                // continues after the overwrite.
                                if (newDb.ExecuteScalar<bool>("SELECT EXISTS(SELECT 1 FROM WorkUnits WHERE End == 0)"))
                                    continue;

                                newDb.Update(new Setting { SettingId = WatchStartedKey, Value = GetSetting(WatchStartedKey) }, typeof(Setting));
                                newDb.Update(new Setting { SettingId = WatchPausedKey, Value = GetSetting(WatchPausedKey) }, typeof(Setting));
                            }

                            newDb.Insert(unit, typeof(WorkUnit));

                            // A tag missing from the incoming database is copied and put at the
                            // end of the order. A tag id that exists there with a different Type
                            // is left out of the unit's relations.
                            foreach (var unitTag in unit.Tags)
                            {
                                var tag = unitTag.Tag;
                                var existingTag = newDb.Find<Tag>(unitTag.TagId);
                                if (existingTag is null)
                                {
                                    // int? makes an empty Tags table give -1, so the first copied
                                    // tag gets SortIndex 0.
                                    var maxSortIndex = newDb.ExecuteScalar<int?>("SELECT MAX(SortIndex) FROM Tags") ?? -1;
                                    newDb.Execute("INSERT INTO Tags(TagId,Color,Type,Value,AdjustmentValue,Details,AutoAssign,Icon,SortIndex,Hidden) " +
                                                  "VALUES (?,?,?,?,?,?,?,?,?,?)",
                                                  tag.TagId, tag.Color, tag.Type, tag.Value, tag.AdjustmentValue, tag.Details ?? "", tag.AutoAssign, tag.Icon, maxSortIndex + 1, tag.Hidden);
                                }
                                else if (existingTag.Type != tag.Type)
                                {
                                    continue;
                                }

                                newDb.Insert(WorkUnitTag.Create(tag, unit, unitTag.CustomValue), typeof(WorkUnitTag));
                            }
                        }
                    });

                    // True whenever EXCEPT found local rows, even if each of them was then skipped
                    // or merged into an existing row.
                    merge = unitsToMigrate.Count > 0;
                }

                // write the in-memory database to our database file
                var main = "main";
                // The online backup API copies the in-memory database over the main database of
                // the shared connection. Step -1 copies every page in one call. Errors are read
                // from Db's handle after finish.
                var backup = sqlite3_backup_init(Db.Handle, main, newDb.Handle, main);
                if (backup == null) // must not happen due to read-only access
                    throw SQLiteException.New(SQLite3.GetResult(Db.Handle), SQLite3.GetErrmsg(Db.Handle));
                sqlite3_backup_step(backup, -1);
                sqlite3_backup_finish(backup);
                var resultCode = SQLite3.GetResult(Db.Handle);
                if (resultCode != SQLite3.Result.OK)
                    throw SQLiteException.New(resultCode, SQLite3.GetErrmsg(Db.Handle));

                return merge;
            }
            finally
            {
                newDb?.Dispose();
            }
        }, cancelToken);
    }

    /// returns the gzip-compressed database (to upload)
    public static byte[] GetCompressedDatabaseData(CancellationToken cancelToken = default)
    {
        // toCompress opens the shared in-memory database first and stays open while the read-only
        // file connection vacuums into that name. The result is then serialized from toCompress.
        using var toCompress = new SQLiteConnection("file::memory:", SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Uri | SQLiteOpenFlags.SharedCache, true);
        using (var db = new SQLiteConnection(App.DatabasePath, SQLiteOpenFlags.ReadOnly | SQLiteOpenFlags.Uri | SQLiteOpenFlags.SharedCache, true))
        {
            // VACUUM INTO writes a compacted copy without changing the source, so a read-only
            // connection is enough.
            db.Execute("VACUUM INTO 'file::memory:'");
        }

        // sqlite3_serialize returns memory allocated by SQLite; it is copied into a managed array
        // and then released with sqlite3_free.
        var pMem = sqlite3_serialize(toCompress.Handle, "main", out var size, 0);
        var databaseBytes = new byte[size];
        Marshal.Copy(pMem, databaseBytes, 0, (int)size);
        sqlite3_free(pMem);

        cancelToken.ThrowIfCancellationRequested();

        using var compressedDataStream = new MemoryStream();
        // The GZipStream is disposed before ToArray so its last block and footer are in the
        // buffer.
        using (var compressionStream = new GZipStream(compressedDataStream, CompressionMode.Compress))
            compressionStream.Write(databaseBytes);
        cancelToken.ThrowIfCancellationRequested();
        return compressedDataStream.ToArray();
    }

    /// <summary>
    /// In-memory copy of the Settings table keyed by SettingId. It stays null until LoadProjects
    /// fills it, so GetSetting throws a NullReferenceException before that.
    /// </summary>
    static Dictionary<string, Setting> DatabaseSettings { get; set; } = null!;

    /// <summary>
    /// Returns null both when no row exists and when the row's value is NULL.
    /// </summary>
    public static string? GetSetting(string key) => DatabaseSettings.GetValueOrDefault(key)?.Value;

    /// <summary>
    /// Updates the cache first, then persists with InsertOrReplace. An existing cached Setting is
    /// changed in place, and TryAdd creates the entry only for a new key.
    /// </summary>
    public static void UpdateSetting(string key, string? value)
    {
        DatabaseSettings.TryAdd(key, new Setting { SettingId = key });
        DatabaseSettings[key].Value = value;
        Db.InsertOrReplace(new Setting { SettingId = key, Value = value });
    }

    static HashSet<string>? _excludedDescriptions;
    /// <summary>
    /// Loaded lazily from the JSON setting; an empty set when no setting exists. Reset clears it so
    /// it is read again.
    /// </summary>
    public static HashSet<string> ExcludedDescriptions => _excludedDescriptions ??= GetSetting(ExcludedDescriptionsKey) is { } setting ? JsonSerializer.Deserialize(setting, WorkingHoursJsonContext.Default.HashSetString)! : new HashSet<string>();

    /// <summary>
    /// The whole set is serialized and stored again on each change. descriptionCache, when given,
    /// loses the same entry so suggestions stop offering it.
    /// </summary>
    public static void AddDescriptionExclusion(string text, List<string>? descriptionCache = null)
    {
        ExcludedDescriptions.Add(text);
        descriptionCache?.Remove(text);
        // _excludedDescriptions is non-null here because the ExcludedDescriptions access above
        // creates it.
        UpdateSetting(ExcludedDescriptionsKey, JsonSerializer.Serialize(_excludedDescriptions, WorkingHoursJsonContext.Default.HashSetString));
    }

    /// <summary>
    /// Called by AddUpdateWorkUnit when a unit is saved with an excluded description, so using a
    /// description again takes it off the list.
    /// </summary>
    static void RemoveDescriptionExclusion(string text)
    {
        ExcludedDescriptions.Remove(text);
        UpdateSetting(ExcludedDescriptionsKey, JsonSerializer.Serialize(_excludedDescriptions, WorkingHoursJsonContext.Default.HashSetString));
    }

    /// <summary>
    /// Fixed instances whose contents LoadProjects replaces through InitWithRange; the methods
    /// below keep them in step with the Projects and Tags tables.
    /// </summary>
    public static readonly SortedObservableCollection<Project> Projects = new();
    public static readonly SortedObservableCollection<Tag> Tags = new();

    public static IEnumerable<Project> VisibleProjects => Projects.Where(x => !x.Hidden);
    public static IEnumerable<Tag> VisibleTags => Tags.Where(x => !x.Hidden);
    /// <summary>
    /// All loaded work units keyed by WorkUnitId, set by LoadProjects. ApplyNewDatabase merging and
    /// AddUpdateWorkUnit read it.
    /// </summary>
    public static Dictionary<int, WorkUnit> AllWorkUnits { get; set; } = null!;

    #region LOADING

    /// <summary>
    /// The queries order by SortIndex so both collections start in stored order. PrepareData then
    /// links the objects and deletes orphaned rows.
    /// </summary>
    public static void LoadProjects()
    {
        DatabaseSettings = Db.Table<Setting>().ToDictionary(x => x.SettingId);
        var projects = Db.Query<Project>("SELECT * FROM Projects ORDER BY SortIndex");
        Projects.InitWithRange(projects);
        var tags = Db.Query<Tag>("SELECT * FROM Tags ORDER BY SortIndex");
        Tags.InitWithRange(tags);
        AllWorkUnits = Db.Table<WorkUnit>().ToDictionary(x => x.WorkUnitId);
        var tagRelations = Db.Table<WorkUnitTag>().ToList();
        var projectTags = Db.Table<ProjectTag>().ToList();
        PrepareData(AllWorkUnits, projects, tags, tagRelations, projectTags);
    }

    /// <summary>
    /// Links loaded objects in three passes: units to projects, unit-tag relations to units and
    /// tags, and project-tag links both ways. Each row whose parent is missing is deleted from the
    /// database and logged. GetWorkUnitsForDiarium also calls it with one day's subset.
    /// </summary>
    static void PrepareData(Dictionary<int, WorkUnit> workUnits, List<Project> projects, List<Tag> tags, List<WorkUnitTag> tagRelations, List<ProjectTag> projectTags)
    {
        var projectDict = projects.ToDictionary(x => x.ProjectId);
        var tagDict = tags.ToDictionary(x => x.TagId);

        foreach (var workUnit in workUnits.Values)
        {
            // A unit whose project is missing causes every unit with that ProjectId to be deleted;
            // this unit is also dropped from the dictionary.
            if (!projectDict.TryGetValue(workUnit.ProjectId, out var project))
            {
                Db.Execute("DELETE FROM WorkUnits WHERE ProjectId=?", workUnit.ProjectId);

                Tools.LogEvent("remove invalid work unit", new Dictionary<string, object>
                {
                    ["taskId"] = workUnit.ProjectId
                });

                workUnits.Remove(workUnit.WorkUnitId);
                continue;
            }

            workUnit.Project = project;
            workUnit.Project.WorkUnits.Add(workUnit);
        }

        // Relations are grouped by unit so each unit gets one Tags collection. Groups whose unit
        // no longer exists are deleted together.
        foreach (var relation in tagRelations.GroupBy(x => x.WorkUnitId))
        {
            if (!workUnits.TryGetValue(relation.Key, out var workUnit))
            {
                var concatenated = string.Join(',', relation.Select(x => x.TagId));
                Db.Execute($"DELETE FROM WorkUnitTags WHERE TagId IN ({concatenated}) AND WorkUnitId=?", relation.Key);

                Tools.LogEvent("remove invalid WorkUnitTag (missing work unit)", new Dictionary<string, object>
                {
                    ["count"] = relation.Count()
                });

                continue;
            }

            // The Select assigns Tag as a side effect. The ObservableCollection constructor
            // enumerates it once, so each relation to a missing tag is deleted once and filtered
            // out by the Where.
            workUnit.Tags = new ObservableCollection<WorkUnitTag>(relation.Select(x =>
                {
                    x.Tag = tagDict.GetValueOrDefault(x.TagId);
                    if (x.Tag == null)
                    {
                        Db.Execute("DELETE FROM WorkUnitTags WHERE TagId=? AND WorkUnitId=?", x.TagId, relation.Key);

                        Tools.LogEvent("remove invalid WorkUnitTag (missing tag)", new Dictionary<string, object>
                        {
                            ["tagId"] = x.TagId
                        });
                    }
                    return x;
                })
                .Where(x => x.Tag != null));
        }

        foreach (var pt in projectTags)
        {
            // A link with either side missing is deleted; the others are added to both the project
            // and the tag.
            if (!projectDict.TryGetValue(pt.ProjectId, out var project) || !tagDict.TryGetValue(pt.TagId, out var tag))
            {
                Db.Execute("DELETE FROM ProjectTags WHERE ProjectId=? AND TagId=?", pt.ProjectId, pt.TagId);
                Tools.LogEvent("remove invalid ProjectTag");
                continue;
            }

            project.Tags.Add(tag);
            tag.Projects.Add(project);
        }
    }

    #endregion

    #region TASK

    /// <summary>
    /// Uses the stored default when that project is visible, otherwise the first visible one. First
    /// throws if none is visible; TryDeleteTask refuses to delete the last visible task.
    /// </summary>
    public static Project GetDefaultProject()
    {
        var defaultProjectId = int.Parse(GetSetting(DefaultProjectIdKey)!);
        return VisibleProjects.FirstOrDefault(x => x.ProjectId == defaultProjectId) ?? VisibleProjects.First();
    }

    /// <summary>
    /// Normalizes the project, updates or inserts it, then brings ProjectTags in line with
    /// project.Tags: links missing from Tags are deleted and new ones are inserted, with each tag's
    /// Projects list changed to match. The insert runs before the tag sync, which uses
    /// project.ProjectId.
    /// </summary>
    public static void AddUpdateProject(Project project)
    {
        project.Name = project.Name.Trim();
        project.Currency = new string(project.Currency.Where(c => !char.IsDigit(c)).ToArray()); // remove digits (e.g. "4.000" => ".")

        if (project.ExistsInDatabase)
        {
            project.NotifyChanged();
            Db.Update(project, typeof(Project));
        }
        else
        {
            // The filter list can be null; when present, the new project is added there as well as
            // to Projects.
            ListManager.ProjectsFilterList?.Add(project);
            Projects.Add(project);
            Db.Insert(project, typeof(Project));
        }

        // compare existing tags with new tags to find the ones that must be removed
        var existingProjectTags = Db.QueryScalars<int>("SELECT TagId FROM ProjectTags WHERE ProjectId=?", project.ProjectId);
        foreach (var tagId in existingProjectTags.Except(project.Tags.Select(x => x.TagId)))
        {
            Db.Execute("DELETE FROM ProjectTags WHERE ProjectId=? AND TagId=?", project.ProjectId, tagId);
            // First throws if a linked tag id is not in Tags.
            Tags.First(x => x.TagId == tagId).Projects.Remove(project);
        }

        // persist relations
        foreach (var tag in project.Tags.ExceptBy(existingProjectTags, x => x.TagId, y => y))
        {
            Db.Insert(new ProjectTag
            {
                TagId = tag.TagId,
                ProjectId = project.ProjectId
            }, typeof(ProjectTag));
            tag.Projects.Add(project);
        }

        // Re-sorts because the name, color or visibility used by an automatic sort mode may have
        // changed.
        SortTasks();
        Helper.UpdatePlatformSpecifics();
    }

    /// <summary>
    /// Null is ignored, and deleting the last visible task is refused. A task with work units needs
    /// a second confirmation. The callback runs only after DeleteTask has run.
    /// </summary>
    public static void TryDeleteTask(Project? task, Action? callback = null)
    {
        if (task == null)
            return;

        if (VisibleProjects.Count() == 1 && VisibleProjects.First() == task)
        {
            Tools.ShowInfoDialog(Localized.L("CannotDeleteLastVisibleTask"), Localized.L("Attention"));
            return;
        }

        Helper.ConfirmDelete(Localized.L("DeleteTaskConfirmation"), () =>
        {
            if (task.WorkUnits.Count > 0)
                Helper.ConfirmDelete(Localized.L("DeleteTaskAlertBody"), () =>
                {
                    DeleteTask(task);
                    callback?.Invoke();
                });
            else
            {
                DeleteTask(task);
                callback?.Invoke();
            }
        });
    }

    /// <summary>
    /// Removes the task from memory first, then deletes its project, unit, project-tag and unit-tag
    /// rows in one transaction, and finally takes its units out of the lists.
    /// </summary>
    static void DeleteTask(Project task)
    {
        Projects.Remove(task);
        Tags.ToList().ForEach(x => x.Projects.Remove(task));
        ListManager.ProjectsFilterList?.Remove(task);
        // Runs after Projects.Remove so ResetDefaultProject cannot pick the task being deleted.
        if (task.IsDefaultProject)
            ResetDefaultProject();

        string primaryKeys = string.Join(',', task.WorkUnits.Select(x => x.WorkUnitId));

        Db.RunInTransaction(() =>
        {
            Db.Execute("DELETE FROM Projects WHERE ProjectId=?", task.ProjectId);
            Db.Execute("DELETE FROM WorkUnits WHERE ProjectId=?", task.ProjectId);
            Db.Execute("DELETE FROM ProjectTags WHERE ProjectId=?", task.ProjectId);
            Db.Execute($"DELETE FROM WorkUnitTags WHERE WorkUnitId IN ({primaryKeys})");
        });
        task.ProjectId = 0; // do not use it anymore

        RemoveWorkUnits(task.WorkUnits);
    }

    /// <summary>
    /// Makes the first visible project in the current order the default and notifies it so its
    /// display updates.
    /// </summary>
    public static void ResetDefaultProject()
    {
        Project project = VisibleProjects.First();
        UpdateSetting(DefaultProjectIdKey, project.ProjectId.ToString());
        project.NotifyChanged();
    }

    public static void SetTaskSortIndex(Project task, int index)
    {
        // The assignment inside the argument list updates the in-memory SortIndex and binds the
        // same value.
        Db.Execute("UPDATE Projects SET SortIndex=? WHERE ProjectId=?", task.SortIndex = index, task.ProjectId);
    }

    public static void UpdateTaskSorting(SortType sortType)
    {
        if (_taskSorting == sortType)
            return;

        _taskSorting = sortType;
        // Stored with the "D" format, the numeric value that TaskSorting parses back.
        UpdateSetting(TaskSortingKey, sortType.ToString("D"));
        Helper.UpdateWidgets();
    }

    /// <summary>
    /// With no argument, the stored mode is applied; with one, the mode is saved first. Custom
    /// keeps the current order. Otherwise each item gets SortIndex 0..n-1 in sorted order, and only
    /// changed ones are written and moved. Example: sorted A(2), B(0), C(1) become A 0, B 1, C 2.
    /// </summary>
    public static void SortTasks(SortType? sortType = null)
    {
        if (sortType is null)
            sortType = TaskSorting;
        else
            UpdateTaskSorting(sortType.Value); // only explicitly call this method when the user sets a different sort mode

        if (sortType == SortType.Custom)
            return;

        var sortedSet = sortType switch
        {
            SortType.NameAscending     => Projects.OrderBy(x => x.Name),
            SortType.NameDescending    => Projects.OrderByDescending(x => x.Name),
            SortType.DateAscending     => Projects.OrderBy(x => x.ProjectId),
            SortType.DateDescending    => Projects.OrderByDescending(x => x.ProjectId),
            SortType.MostRecentlyUsed  => Projects.OrderByDescending(x => x.WorkUnits.DefaultIfEmpty(null).Max(y => y?.Start ?? DateTime.MinValue)),
            SortType.Color             => Projects.OrderBy(x => x.SystemColor.GetHue()),
            SortType.Visibility        => Projects.OrderBy(x => x.Hidden),
            _                          => throw new ArgumentOutOfRangeException(nameof(sortType))
        };

        RunInTransaction(() =>
        {
            int index = -1;
            foreach (var task in sortedSet)
            {
                // index is incremented before the comparison, so the first item is compared with
                // 0.
                if (task.SortIndex != (index += 1))
                {
                    SetTaskSortIndex(task, index);
                    Projects.RearrangeItem(task);
                }
            }
        });
    }

    #endregion

    #region WORK UNIT

    /// <summary>
    /// A saved unit that is not in AllWorkUnits is returned unchanged. Otherwise a unit spanning
    /// days is cut at 23:59 of its start day, and each following day gets a new unit saved by a
    /// recursive call that copies the tags. Break time is subtracted, then the unit is saved.
    /// Returns the last split-off unit, or the unit itself.
    /// </summary>
    public static WorkUnit AddUpdateWorkUnit(WorkUnit unit, bool updatePlatformSpecifics = true)
    {
        if (unit.ExistsInDatabase && !AllWorkUnits.ContainsValue(unit))
            return unit;

        // cut off units that run into the next day
        var toPersist = unit;
        var unitEnd = unit.End;
        // A start after 23:59 of its day, for example 23:59:30, is moved back to 23:59.
        if (unit.Start > unit.Start.Date.AddMinutes(1439))
            unit.Start = unit.Start.Date.AddMinutes(1439);

        // Example: 22:00 Monday to 02:00 Tuesday, duration 4h. Monday keeps 22:00–23:59 with
        // 1h59m; 2h01m remains. Tuesday gets timeToday 2h01m and ends at Tuesday + max(2h01m,
        // 02:00) = 02:01. Then nothing remains and the end date is reached, so the loop stops. A
        // MinValue end means a running timer and is never split.
        if (unitEnd != DateTime.MinValue && unit.Start.Date < unitEnd.Date)
        {
            var totalTimeLeft = unit.Duration;
            unit.End = unit.Start.Date.AddMinutes(1439);
            unit.Duration = Helper.MinTimeSpan(totalTimeLeft, unit.End - unit.Start); // set duration before applying break settings, otherwise the duration will be subtracted twice.

            totalTimeLeft -= unit.Duration;
            var dateTime = unit.Start.Date; // we need a clean date for setting the time at the end time
            // for the case when the task time goes over multiple days
            while (totalTimeLeft != TimeSpan.Zero || dateTime < unitEnd.Date)
            {
                dateTime = dateTime.AddDays(1);
                var timeToday = Helper.MinTimeSpan(totalTimeLeft, TimeSpan.FromMinutes(1439));
                totalTimeLeft -= timeToday;
                // Days that still have time left, or lie before the end date, end at 23:59. The
                // end date's part ends at the later of its share and the original end time. A day
                // past the end date ends after its share.
                var newUnitEnd = dateTime + (totalTimeLeft != TimeSpan.Zero || dateTime < unitEnd.Date
                                                 ? TimeSpan.FromMinutes(1439)
                                                 : dateTime == unitEnd.Date
                                                     ? Helper.MaxTimeSpan(timeToday, unitEnd.TimeOfDay) // this is by intention not .MinTimeSpan
                                                     : timeToday);
                // The split-off unit lies within one day, so the recursive call does not split it
                // again; its tags are added after it has been saved, so their rows are inserted.
                toPersist = WorkUnit.CreateNew(dateTime, newUnitEnd, timeToday, unit.Project.ProjectId, unit.Description, unit.Details);
                AddUpdateWorkUnit(toPersist);
                AddTagsFromExistingWorkUnit(toPersist, unit);
            }
        }

        // A raw pause of exactly one second adds one second to the duration.
        if (unit.PauseRaw == TimeSpan.FromSeconds(1))
            unit.Duration += TimeSpan.FromSeconds(1);

        // Subtracts the overlap between the break and the unit's times of day. Example: unit
        // 11:00–14:00 with break 12:00–13:00 gives start 12:00 and overlap 1h, so 3h becomes 2h. A
        // unit at 14:00–15:00 gives −1h, clamped to zero.
        if (unit.SubtractBreak && Settings.Break)
        {
            var breakStart = Helper.MaxTimeSpan(Settings.BreakStart, unit.Start.TimeOfDay);
            var breakEnd = Helper.MaxTimeSpan(Helper.MinTimeSpan(Settings.BreakEnd, unit.End.TimeOfDay) - breakStart, TimeSpan.Zero);
            unit.Duration = Helper.MaxTimeSpan(unit.Duration - breakEnd, TimeSpan.Zero);
        }

        // Cleared so a later save of the same unit does not subtract the break again.
        unit.SubtractBreak = false;

        if (!unit.Project.WorkUnits.Contains(unit))
            unit.Project.WorkUnits.Add(unit);

        unit.Description = unit.Description.Trim();
        if (ExcludedDescriptions.Contains(unit.Description))
            RemoveDescriptionExclusion(unit.Description);

        unit.NotifyChanged();

        // An existing unit is updated and moved in the lists. A new unit is inserted, which
        // assigns its WorkUnitId; its relations take that id and are inserted in the same
        // transaction.
        if (unit.ExistsInDatabase)
        {
            Db.Update(unit, typeof(WorkUnit));
            ListManager.RearrangeWorkUnit(unit);
        }
        else
        {
            Db.RunInTransaction(() =>
            {
                Db.Insert(unit, typeof(WorkUnit));
                foreach (var workUnitTag in unit.Tags)
                {
                    workUnitTag.WorkUnitId = unit.WorkUnitId;
                    Db.Insert(workUnitTag, typeof(WorkUnitTag));
                }
            });

            ListManager.AddWorkUnit(unit);
        }

        unit.Project.CheckLumpFeeAdjustments();
        ListManager.ApplyFilters();

        if (updatePlatformSpecifics)
            Helper.UpdatePlatformSpecifics();

        return toPersist;
    }

    /// <summary>
    /// Builds per-project totals for one day from fresh objects read straight from the database,
    /// separate from the loaded collections. Units whose Start falls in [date, date + 1 day) count.
    /// It is an iterator, so the queries run only when the result is enumerated. The guards skip
    /// queries with empty IN lists.
    /// </summary>
    public static IEnumerable<(string, string)> GetWorkUnitsForDiarium(DateTime date)
    {
        var toDate = date.AddDays(1);
        var workUnits = Db.Table<WorkUnit>().Where(x => x.Start >= date && x.Start < toDate).ToDictionary(x => x.WorkUnitId);
        var projectIds = string.Join(',', workUnits.Values.Select(x => x.ProjectId).Distinct());
        var projects = projectIds.Length != 0
                           ? Db.Query<Project>($"SELECT * FROM Projects WHERE ProjectId IN ({projectIds})")
                           : new List<Project>();
        var workUnitIds = string.Join(',', workUnits.Keys);
        var tagRelations = workUnits.Count != 0
                               ? Db.Query<WorkUnitTag>($"SELECT * FROM WorkUnitTags WHERE WorkUnitId IN ({workUnitIds})")
                               : new List<WorkUnitTag>();
        var tagIds = string.Join(',', tagRelations.Select(x => x.TagId).Distinct());
        var tags = tagRelations.Count != 0
                       ? Db.Query<Tag>($"SELECT * FROM Tags WHERE TagId IN ({tagIds})")
                       : new List<Tag>();
        PrepareData(workUnits, projects, tags, tagRelations, new List<ProjectTag>());

        foreach (var project in projects)
        {
            var duration = new TimeSpan(project.WorkUnits.Sum(wu => wu.DurationWithTimer.Ticks));
            // Yields the project id and a text made of the color, separators, the name and the
            // formatted total, including any running timer.
            yield return (project.ProjectId.ToString(), $"{project.Color}|||||{project.Name}: {Helper.FormatTimeSpan(duration)}");
        }
    }

    public static DateTime GetMinWorkUnitDate()
    {
        // Date of the earliest start, or today when the table is empty.
        return Db.ExecuteScalar<DateTime?>("SELECT MIN(Start) FROM WorkUnits")?.Date ?? DateTime.Today;
    }

    public static DateTime GetMaxWorkUnitDate()
    {
        return Db.ExecuteScalar<DateTime?>("SELECT MAX(Start) FROM WorkUnits")?.Date ?? DateTime.Today;
    }

    /// <summary>
    /// Only the day's filtered child units are deleted: relation rows, then unit rows in one
    /// transaction, then removal from memory.
    /// </summary>
    public static void TryDeleteWorkDay(WorkDay day)
    {
        Helper.ConfirmDelete(string.Format(Localized.L("DeleteWorkUnitGroupingConfirmation"), day.ListElementText), () =>
        {
            string primaryKeys = string.Join(',', day.FilteredChildWorkUnits.Select(x => x.WorkUnitId));
            Db.RunInTransaction(() =>
            {
                Db.Execute($"DELETE FROM WorkUnitTags WHERE WorkUnitId IN ({primaryKeys})");
                Db.Execute($"DELETE FROM WorkUnits WHERE WorkUnitId IN ({primaryKeys})");
            });
            RemoveWorkUnits(day.FilteredChildWorkUnits);
        });
    }

    /// <summary>
    /// A unit that was never saved is ignored. A running timer is stopped before the unit is
    /// removed from its project, lists and the database.
    /// </summary>
    public static void TryDeleteWorkUnit(WorkUnit unit, Action? callback = null)
    {
        if (!unit.ExistsInDatabase)
            return;

        Helper.ConfirmDelete(Localized.L("DeleteWorkUnitConfirmation"), () =>
        {
            if (unit.IsCurrentTimer)
                DataManager.Current.StopWatch();

            unit.Project.WorkUnits.Remove(unit);
            unit.Project.CheckLumpFeeAdjustments();
            if (unit.WorkDay != null) // the first removed child also removes the parent object (and vice versa)
            {
                ListManager.RemoveWorkUnit(unit);
                ListManager.ApplyFilters();
            }

            Db.Execute("DELETE FROM WorkUnits WHERE WorkUnitId=?", unit.WorkUnitId);
            Db.Execute("DELETE FROM WorkUnitTags WHERE WorkUnitId=?", unit.WorkUnitId);
            Helper.UpdatePlatformSpecifics();

            unit.WorkUnitId = 0; // do not use it anymore
            callback?.Invoke();
        });
    }

    /// <summary>
    /// In-memory part of deleting units; callers delete the rows themselves. The running timer is
    /// stopped when its unit is among them, and each affected project rechecks lump fees once.
    /// </summary>
    static void RemoveWorkUnits(List<WorkUnit> units)
    {
        units = units.ToList(); // for iterating below (since we remove the units from their parent list we can't iterate over them directly, because the list changes while iterating)

        if (units.Contains(DataManager.CurrentTimerUnit))
            DataManager.Current.StopWatch();

        foreach (var unit in units)
        {
            unit.Project.WorkUnits.Remove(unit);
        }
        foreach (var task in units.Select(x => x.Project).Distinct())
            task.CheckLumpFeeAdjustments();
        ListManager.RemoveWorkUnits(units);
        Helper.UpdatePlatformSpecifics();
    }

    #endregion

    #region TAG

    /// <summary>
    /// Mirrors AddUpdateProject from the tag side, syncing ProjectTags with tag.Projects. On update
    /// every loaded unit is notified because any of them may display the tag.
    /// </summary>
    public static void AddUpdateTag(Tag tag)
    {
        tag.Value = tag.Value.Trim();
        if (tag.ExistsInDatabase)
        {
            tag.RaisePropertyChanged();
            Db.Update(tag, typeof(Tag));
            foreach (var kvp in AllWorkUnits)
                kvp.Value.NotifyChanged();
        }
        else
        {
            Tags.Add(tag);
            Db.Insert(tag, typeof(Tag));
        }

        // Despite the name, these are the ids of projects currently linked to the tag in the
        // database.
        var existingTags = Db.QueryScalars<int>("SELECT ProjectId FROM ProjectTags WHERE TagId=?", tag.TagId);
        foreach (var projectId in existingTags.Except(tag.Projects.Select(x => x.ProjectId)))
        {
            Db.Execute("DELETE FROM ProjectTags WHERE ProjectId=? AND TagId=?", projectId, tag.TagId);
            Projects.First(x => x.ProjectId == projectId).Tags.Remove(tag);
        }
        foreach (var project in tag.Projects.ExceptBy(existingTags, x => x.ProjectId, y => y))
        {
            Db.Insert(new ProjectTag { TagId = tag.TagId, ProjectId = project.ProjectId }, typeof(ProjectTag));
            project.Tags.Add(tag);
        }

        SortTags();
    }

    /// <summary>
    /// The assignment inside the argument list keeps the in-memory SortIndex and the stored value
    /// equal.
    /// </summary>
    public static void SetTagSortIndex(Tag tag, int index)
    {
        Db.Execute("UPDATE Tags SET SortIndex=? WHERE TagId=?", tag.SortIndex = index, tag.TagId);
    }

    public static void ToggleTagHidden(Tag tag)
    {
        // Flips Hidden in memory and stores the flipped value in the same call. Re-sorting happens
        // only when the order depends on visibility.
        Db.Execute("UPDATE Tags SET Hidden=? WHERE TagId=?", tag.Hidden = !tag.Hidden, tag.TagId);
        tag.RaisePropertyChanged(nameof(tag.Hidden));
        if (TagSorting == SortType.Visibility)
            SortTags();
        ListManager.ApplyFilters();
    }

    /// <summary>
    /// The tagged-units query is lazy: Any runs it to choose the confirmation, and DeleteTag runs
    /// it again. The callback runs only after deletion.
    /// </summary>
    public static void TryDeleteTag(Tag? tag, Action? callback = null)
    {
        if (tag == null)
            return;

        Helper.ConfirmDelete(Localized.L("DeleteTagConfirmation"), () =>
        {
            var taggedUnits = AllWorkUnits.Values.Where(x => x.Tags.Any(y => y.TagId == tag.TagId));
            if (taggedUnits.Any())
                Helper.ConfirmDelete(Localized.L("DeleteTagAlertBody"), () => { DeleteTag(tag, taggedUnits); callback?.Invoke(); });
            else
            {
                DeleteTag(tag, taggedUnits);
                callback?.Invoke();
            }
        });
    }

    static void DeleteTag(Tag tag, IEnumerable<WorkUnit> taggedUnits)
    {
        foreach (var unit in taggedUnits)
        {
            // First cannot fail here because taggedUnits contains only units holding this tag.
            unit.Tags.Remove(unit.Tags.First(x => x.TagId == tag.TagId));
            unit.NotifyChanged();
        }
        Tags.Remove(tag);
        Projects.ToList().ForEach(x => x.Tags.Remove(tag));

        Db.RunInTransaction(() =>
        {
            Db.Execute("DELETE FROM WorkUnitTags WHERE TagId=?", tag.TagId);
            Db.Execute("DELETE FROM ProjectTags WHERE TagId=?", tag.TagId);
            Db.Execute("DELETE FROM Tags WHERE TagId=?", tag.TagId);
        });
        // The tag is dropped from the tag filter before its id is cleared, since the filter is
        // keyed by id.
        ListManager.TagFilterList?.Remove(tag.TagId);
        tag.TagId = 0; // do not use it anymore

        ListManager.ApplyFilters();
    }

    // manually add tag to a list of units
    public static void AddToWorkUnits(this Tag tag, List<WorkUnit> workUnits, string? value = null)
    {
        // Numeric values are stored in invariant form, so a parsed 1.5 is saved as "1.5". A value
        // that cannot be parsed adds nothing.
        if (value is not null && !tag.IsTextualCustomTag)
        {
            // for minutes (double) and manual duration (TimeSpan) we parse the values for the user, nothing else (i.e. "invalid" data coming from Tag.ParseCustomValue())
            if (!Tools.TryParse(value, true, out decimal number))
                return;

            value = number.ToString(CultureInfo.InvariantCulture);
        }
        // The relation passed here is a template; AddTagsToUnits makes a separate copy for each
        // unit.
        AddTagsToUnits(workUnits, [new WorkUnitTag { TagId = tag.TagId, Tag = tag, CustomValue = value }]);
    }

    // manually add tags to single unit
    public static void AddTagsToUnit(WorkUnit unit, IEnumerable<Tag> tags, string? customValue = null)
    {
        // The relations built here also serve only as templates and are copied again inside
        // AddTagsToUnits.
        AddTagsToUnits([unit], tags.Select(x => WorkUnitTag.Create(x, unit, customValue)).ToList());
    }

    // copy tags from previous work unit to new manual ones
    public static void AddTagsFromExistingWorkUnit(WorkUnit unit, WorkUnit existingWorkUnit)
    {
        // AddUpdateWorkUnit uses this to give each split-off day the tags of the original unit.
        AddTagsToUnits([unit], existingWorkUnit.Tags);
    }

    // do the actual work
    static void AddTagsToUnits(List<WorkUnit> units, IList<WorkUnitTag> tagsToAdd)
    {
        // Each unit gets a copy of every template whose TagId it lacks, so existing tags are not
        // duplicated. Rows are written only for saved units; an unsaved unit keeps the relations
        // in Tags, and AddUpdateWorkUnit inserts them when it saves the unit.
        if (tagsToAdd.Count == 0)
            return;

        RunInTransaction(() =>
        {
            foreach (var unit in units)
            {
                foreach (var newTag in tagsToAdd.ExceptBy(unit.Tags, x => x.TagId, y => y.TagId))
                {
                    var copy = WorkUnitTag.Create(newTag.Tag!, unit, newTag.CustomValue);
                    unit.Tags.Add(copy);
                    if (unit.ExistsInDatabase) // for editing unit, not yet
                        Db.Insert(copy, typeof(WorkUnitTag));
                }
                // An empty property name signals that every property changed.
                unit.RaisePropertyChanged("");
            }
        });

        // A single unsaved unit, as in an editor, needs no list or platform refresh.
        if (units.Count == 1 && !units[0].ExistsInDatabase)
            return;

        ListManager.ApplyFilters();
        foreach (var workDay in units.Select(x => x.WorkDay).ToHashSet()) // if applying tags is done inside the work day context, the CollectionView is not updated, thus the tag list remains hidden
            workDay?.RaisePropertyChanged();

        // Work-time adjustment tags change totals, so platform state is refreshed only when one of
        // them was added.
        if (tagsToAdd.Any(x => x.Tag.TagType == TagType.AdjustWorkTime))
            Helper.UpdatePlatformSpecifics();

        if (TagSorting == SortType.MostRecentlyUsed)
            SortTags();
    }

    public static void RemoveTag(this WorkUnit unit, int tagId)
    {
        RemoveTagFromWorkUnits(tagId, [unit]);
    }

    public static void RemoveTagFromWorkUnits(int tagId, List<WorkUnit> workUnits)
    {
        // One statement deletes the relation for all given units; units without the tag are left
        // unchanged in memory.
        Db.Execute($"DELETE FROM WorkUnitTags WHERE TagId=? AND WorkUnitId IN ({string.Join(',', workUnits.Select(x => x.WorkUnitId))})", tagId);

        foreach (var workUnit in workUnits)
        {
            var index = Helper.FindIndex(workUnit.Tags, x => x.TagId == tagId);
            if (index != -1)
            {
                workUnit.Tags.RemoveAt(index);
                workUnit.RaisePropertyChanged("");
            }
        }

        ListManager.ApplyFilters();
        foreach (var workDay in workUnits.Select(x => x.WorkDay).ToHashSet())
            workDay?.RaisePropertyChanged();

        // First throws when the tag id is not in Tags.
        if (Tags.First(x => x.TagId == tagId).TagType == TagType.AdjustWorkTime)
            Helper.UpdatePlatformSpecifics();

        if (TagSorting == SortType.MostRecentlyUsed)
            SortTags();
    }

    #endregion

    /// <summary>
    /// Closes the connection and deletes the file under the lock so GetConnection cannot reopen it
    /// in between. After the restart, a new database with seed data is created.
    /// </summary>
    public static void ResetDatabase()
    {
        SyncManager.ClearCachedAuthToken();
        using (locker.EnterScope())
        {
            ClearConnection();
            File.Delete(App.DatabasePath);
        }
        App.Restart();
    }

    public static void UpdateTagSorting(SortType sortType)
    {
        if (_tagSorting == sortType)
            return;

        _tagSorting = sortType;
        // Stored as the numeric value, as TagSorting expects.
        UpdateSetting(TagSortingKey, sortType.ToString("D"));
    }

    /// <summary>
    /// Works like SortTasks but on Tags by Value. MostRecentlyUsed scans every loaded unit for each
    /// tag; tags never used sort last.
    /// </summary>
    public static void SortTags(SortType? sortType = null)
    {
        if (sortType is null)
            sortType = TagSorting;
        else
            UpdateTagSorting(sortType.Value); // only explicitly call this method when the user sets a different sort mode

        if (sortType == SortType.Custom)
            return;

        var sortedSet = sortType switch
        {
            SortType.NameAscending     => Tags.OrderBy(x => x.Value),
            SortType.NameDescending    => Tags.OrderByDescending(x => x.Value),
            SortType.DateAscending     => Tags.OrderBy(x => x.TagId),
            SortType.DateDescending    => Tags.OrderByDescending(x => x.TagId),
            SortType.MostRecentlyUsed  => Tags.OrderByDescending(x => AllWorkUnits.Values.Where(wu => wu.Tags.Any(y => y.TagId == x.TagId)).DefaultIfEmpty(null).Max(y => y?.Start ?? DateTime.MinValue)),
            SortType.Color             => Tags.OrderBy(x => x.SystemColor.GetHue()),
            SortType.Visibility        => Tags.OrderBy(x => x.Hidden),
            _                          => throw new ArgumentOutOfRangeException(nameof(sortType))
        };

        RunInTransaction(() =>
        {
            int index = -1;
            foreach (var tag in sortedSet)
            {
                if (tag.SortIndex != (index += 1))
                {
                    SetTagSortIndex(tag, index);
                    Tags.RearrangeItem(tag);
                }
            }
        });
    }

    public static void SetTaskForWorkDay(WorkDay workDay, Project task)
    {
        // we cannot call ListManager.ApplyFilters() inside the transaction since it would re-sort the day's child units
        var existingTasks = workDay.FilteredChildWorkUnits.Select(x => x.Project).Distinct().ToList();

        // Projects are collected before the change so those that lose units recheck lump fees
        // afterwards. All reassignments run in one transaction.
        Db.RunInTransaction(() =>
        {
            workDay.FilteredChildWorkUnits.ForEach(wu =>
            {
                SetProjectInternal(wu, task);
                wu.RaisePropertyChanged();
            });
        });

        existingTasks.ForEach(t => t.CheckLumpFeeAdjustments());
        task.CheckLumpFeeAdjustments();
        workDay.RaisePropertyChanged();
        Helper.UpdatePlatformSpecifics();
        ListManager.ApplyFilters();
    }

    public static void SetProject(this WorkUnit unit, Project task)
    {
        // The previous project is captured before the change so its lump fees can be rechecked
        // after the unit leaves it.
        var existingTask = unit.Project;
        SetProjectInternal(unit, task);
        existingTask.CheckLumpFeeAdjustments();
        unit.NotifyChanged();
        task.CheckLumpFeeAdjustments();
        Helper.UpdatePlatformSpecifics();
        ListManager.ApplyFilters();
    }

    /// <summary>
    /// Does nothing when the project is unchanged or the target is not saved. Tags of the old
    /// project that are not auto-assigned are removed, and the new project's tags are added before
    /// the unit moves. An unsaved unit only gets Project and ProjectId; it is added to the
    /// project's list and the table when AddUpdateWorkUnit saves it.
    /// </summary>
    static void SetProjectInternal(WorkUnit unit, Project newTask)
    {
        if (unit.Project == newTask || !newTask.ExistsInDatabase)
            return;

        // remove non-auto assigning tags
        foreach (var tag in unit.Project.Tags.Where(x => !x.AutoAssign))
            unit.RemoveTag(tag.TagId);
        AddTagsToUnit(unit, newTask.Tags); // workUnit is not yet removed from previous task and also added to new task here

        unit.Project.WorkUnits.Remove(unit);
        unit.Project = newTask;
        unit.ProjectId = newTask.ProjectId;
        if (unit.ExistsInDatabase)
        {
            unit.Project.WorkUnits.Add(unit);
            Db.Execute("UPDATE WorkUnits SET ProjectId=? WHERE WorkUnitId=?", newTask.ProjectId, unit.WorkUnitId);
        }
    }

    public static bool HasTagBeenUsed(Tag tag)
    {
        // Counts relation rows in the database, not in the loaded units.
        return Db.ExecuteScalar<int>("SELECT COUNT(*) FROM WorkUnitTags WHERE TagId=?", tag.TagId) > 0;
    }

    /// <summary>
    /// One relation is kept for each distinct formatted value, ordered by that value.
    /// </summary>
    public static List<WorkUnitTag> GetAllRelationsForTag(Tag tag)
    {
        return AllWorkUnits.SelectMany(x => x.Value.Tags).Where(x => x.TagId == tag.TagId)
              .DistinctBy(x => x.RelationValueFormatted)
              .OrderBy(x => x.RelationValueFormatted).ToList();
    }

    /// this is just a security net for beta versions after 4.0 Beta7 where it was possible to leave the tag type empty
    /// in the editing dialog by deleting the content of the custom value edit (which we don't allow anymore)
    public static void FixCustomTagWithoutCustomValue(WorkUnitTag workUnitTag)
    {
        // The tag's type is logged before it is reset. The relation's value becomes "0", and the
        // tag's Type becomes 0 in memory and in the Tags table.
        Tools.LogEvent("fix tag without custom value", new Dictionary<string, object>
        {
            ["tagtype"] = workUnitTag.Tag.Type
        });

        workUnitTag.CustomValue = "0";
        workUnitTag.Tag.Type = 0;
        Db.Execute("UPDATE Tags SET Type=0 WHERE TagId=?", workUnitTag.TagId);
    }

    /// <summary>
    /// Shared by GetConnection and ResetDatabase so opening and deleting the file never overlap.
    /// </summary>
    static readonly Lock locker = new();
}
