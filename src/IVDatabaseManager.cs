/*
 * Wraps a SimpleSQLManager with generic helpers that use the C# type name as the table name. On
 * Start it compares the schema version stored in PlayerPrefs with _version and runs a migration
 * when the stored version is lower.
 */
using SimpleSQL;
using System.Collections.Generic;
using UnityEngine;

public class IVDatabaseManager : SingletonMonoBehaviour<IVDatabaseManager>
{
    [SerializeField] private SimpleSQLManager m_SQLManager;

    private readonly int _version = 2;

    protected void Start()
    {
        var dbVer = PlayerPrefs.GetInt("IVDatabaseVersion", 0);
        // A missing preference reads as 0, so a fresh install also goes through the migration.
        if (dbVer < _version)
        {
            MigrationDatabase(dbVer);
        }
    }

    private void MigrationDatabase(int version)
    {
        // Below version 2, the IVSession and IVShotLog tables are dropped and recreated, which
        // discards their rows. An exception is only logged, and the new version is stored
        // afterwards either way, so the migration does not run again.
        if (version < 2)
        {
            try
            {
                // reset IVSession DB because device dependent table was ADDED
                var sql = $"DROP TABLE \"{nameof(IVSession)}\"";
                m_SQLManager.Execute(sql);
                CreateTable<IVSession>();

                // reset IVShotLog DB because device dependent table was ADDED
                sql = $"DROP TABLE \"{nameof(IVShotLog)}\"";
                m_SQLManager.Execute(sql);
                CreateTable<IVShotLog>();
            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }
        }

        // update player pref
        PlayerPrefs.SetInt("IVDatabaseVersion", _version);
    }

    public bool ExistTable<T>() where T : new()
    {
        // Existence is judged only by whether this query throws.
        var sql = $"SELECT 1 FROM {typeof(T).Name}";
        var exist = false;
        try
        {
            Query<T>(sql);
            Debug.Log($"{typeof(T).Name} table is exist");
            exist = true;
        }
        catch
        {
            Debug.Log($"{typeof(T).Name} table is not exist");
            exist = false;
        }

        return exist;
    }

    public bool TryGetRecords<T>(out List<T> res) where T : new()
    {
        res = null;
        var sql = $"SELECT * FROM {typeof(T).Name}";
        bool ret = false;
        try
        {
            res = Query<T>(sql);
            // Returns false both on error and on an empty table; in the empty case res can be a
            // non-null empty list.
            ret = res != null && res.Count > 0;
        }
        catch
        {
            ret = false;
        }

        return ret;
    }

    public bool TryGetRecords<T>(string fieldName, object value, out List<T> res) where T : new()
    {
        res = null;
        // The value is bound as a query parameter, while fieldName is inserted into the SQL text.
        var sql = $"SELECT * FROM {typeof(T).Name} WHERE {fieldName} = ?";
        bool ret = false;
        try
        {
            res = Query<T>(sql, value);
            ret = res != null && res.Count > 0;
        }
        catch
        {
            ret = false;
        }

        return ret;
    }

    public List<T> Query<T>(string sql) where T : new()
    {
        return m_SQLManager.Query<T>(sql);
    }

    public List<T> Query<T>(string sql, params object[] args) where T : new()
    {
        return m_SQLManager.Query<T>(sql, args);
    }

    public void Insert<T>(T item) where T : new()
    {
        m_SQLManager.Insert(item);
    }

    public void Insert<T>(List<T> items) where T : new()
    {
        if (items == null || items.Count <= 0)
        {
            return;
        }

        // All inserts share one transaction: the first failure rolls back every insert and
        // rethrows the exception to the caller.
        m_SQLManager.BeginTransaction();
        try
        {
            foreach (var item in items)
            {
                Insert(item);
            }
            m_SQLManager.Commit();
        }
        catch
        {
            m_SQLManager.Rollback();
            throw;
        }
    }

    public void UpdateTable<T>(T obj) where T : new()
    {
        m_SQLManager.UpdateTable(obj);
    }

    public int Execute(string sql)
    {
        return m_SQLManager.Execute(sql);
    }

    public void CreateTable<T>() where T : new()
    {
        m_SQLManager.CreateTable<T>();
    }

    public void Delete<T>(T obj) where T : new()
    {
        m_SQLManager.Delete(obj);
    }

    public void Delete<T>(List<T> items) where T : new()
    {
        if (items == null || items.Count <= 0)
        {
            return;
        }

        // All deletes share one transaction, which is committed after the loop.
        m_SQLManager.BeginTransaction();
        foreach (var item in items)
        {
            Delete(item);
        }
        m_SQLManager.Commit();
    }
}
