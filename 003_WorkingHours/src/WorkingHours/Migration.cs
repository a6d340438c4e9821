/*
 * Upgrades a SQLite database to schema version 5 by running each numbered step that the stored
 * version has not yet reached. Step 3 rebuilds the work unit tables in an in-memory copy of the
 * whole database and then writes that copy back over the file with the SQLite backup API. Steps 4
 * and 5 run directly on the connection, inside one transaction that also records the new version.
 */
using MeltaRo;
using SQLite;
using SQLitePCL;

namespace WorkingHours;

internal static class Migration
{
    static void Migrate_3(SQLiteConnection db)
    {
        Tools.LogEvent("Migrate_3");

        // The rebuild happens in this copy, so an exception before the final backup leaves the
        // file database as it was.
        using var memDb = new SQLiteConnection(":memory:", true);
        
        var backup = raw.sqlite3_backup_init(memDb.Handle, "main", db.Handle, "main");
        if (backup == null)
        {
            throw SQLiteException.New(SQLite3.GetResult(memDb.Handle), SQLite3.GetErrmsg(memDb.Handle));
        }
        // A page count of -1 copies every page in one step; the outcome is then read from the
        // destination handle.
        raw.sqlite3_backup_step(backup, -1);
        raw.sqlite3_backup_finish(backup);

        var code = SQLite3.GetResult(memDb.Handle);

        if (code != SQLite3.Result.OK)
        {
            throw SQLiteException.New(code, SQLite3.GetErrmsg(memDb.Handle));
        }

        // Old rows are read from the file database through the string-typed V1 layout before the
        // copy's tables are dropped and recreated.
        var oldUnits = WorkUnitV1.GetAllWorkUnits(db);
        
        var workUnitTags = db.Table<WorkUnitTag>().ToList();

        memDb.RunInTransaction(()=>
        {
            memDb.DropTable<WorkUnit>();
            memDb.DropTable<WorkUnitTag>();
            memDb.CreateTable<WorkUnit>();
            memDb.CreateTable<WorkUnitTag>();


            foreach (var unit in oldUnits)
            {
                // Writing WorkUnitId explicitly keeps each unit's id, so the WorkUnitTags rows
                // copied below still point to the same units.
                memDb.Execute("INSERT INTO WorkUnits(WorkUnitId,ProjectId,Duration,End,Description,Details,Start) VALUES (?,?,?,?,?,?,?)",
                    unit.WorkUnitId, unit.ProjectId, unit.Duration, unit.End,
                    unit.Description, unit.Details, unit.Start);
            }
            memDb.InsertAll(workUnitTags);
            
            memDb.Insert(new Setting() { SettingId = "MigrationKey", Value = "3" });
        });


        // Reverse direction: the rebuilt copy now overwrites the main schema of the file database.
        backup = raw.sqlite3_backup_init(db.Handle, "main", memDb.Handle, "main");
        if (backup == null)
        {
            throw SQLiteException.New(SQLite3.GetResult(db.Handle), SQLite3.GetErrmsg(db.Handle));
        }
        raw.sqlite3_backup_step(backup, -1);
        raw.sqlite3_backup_finish(backup);

        code = SQLite3.GetResult(db.Handle);

        if (code != SQLite3.Result.OK)
        {
            throw SQLiteException.New(code, SQLite3.GetErrmsg(db.Handle));
        }
    }

    static void Migrate_4(SQLiteConnection db)
    {
        db.CreateTable<WorkUnitTag>();
        db.CreateTable<ProjectTag>();

    }
    static void Migrate_5(SQLiteConnection db)
    {
        //hide tags
        db.Execute("ALTER TABLE Tags ADD COLUMN Hidden integer NOT NULL DEFAULT 0");

        string subQueryString = "(SELECT TagId FROM Tags WHERE TYPE IN (1280,1281,517))";

        db.Execute($"DELETE FROM WorkUnitTags WHERE TagId IN {subQueryString} AND CustomValue IS NULL");
        db.Execute($"DELETE FROM ProjectTags WHERE TagId IN {subQueryString}");
    }

    public static void MigrateIfNeeded(int dbVersion, SQLiteConnection db)
    {
        // Runs outside the transaction below because it replaces the database contents through its
        // own backup.
        if (dbVersion < 3)
        {
            Migrate_3(db);
        }

        // Steps 4 and 5 commit together with the version write; for example, a stored version 4
        // runs only Migrate_5 and then records 5.
        db.RunInTransaction(() =>
        {
            if (dbVersion < 4)
            {
                Migrate_4(db);
            }
            if (dbVersion < 5)
            {
                Migrate_5(db);
            }

            // Update only changes an existing MigrationKey row; for databases below 3, Migrate_3
            // inserts that row first.
            db.Update(new Setting() { SettingId = "MigrationKey", Value = 5.ToString() });
        });
    }
}
