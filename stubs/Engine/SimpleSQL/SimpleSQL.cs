// Stand-in for SimpleSQL (asset-store SQLite plugin): SimpleSQLManager over sqlite-net-pcl; tables, inserts, updates and deletes follow SimpleSQL's own attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using SQLite;
using UnityEngine;

namespace SimpleSQL
{
    [AttributeUsage(AttributeTargets.Property)] public class PrimaryKeyAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class AutoIncrementAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class IndexedAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class UniqueAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class NotNullAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Property)] public class DefaultAttribute : Attribute { public DefaultAttribute(object value) => Value = value; public object Value { get; } }

    public class SimpleSQLManager : MonoBehaviour
    {
        SQLiteConnection db;

        // The game's database file is copied to the data folder on first use; the shipped file holds a table for each
        // class that carries SimpleSQL's attributes, so a missing file is made here from those classes.
        SQLiteConnection Db()
        {
            if (db != null) return db;
            var path = Path.Combine(Application.persistentDataPath, "SimpleSQL.db");
            bool shipped = !File.Exists(path);
            db = new SQLiteConnection(path);
            if (shipped)
                foreach (var t in AppDomain.CurrentDomain.GetAssemblies()
                    .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == typeof(SimpleSQLManager).Assembly.GetName().Name)).SelectMany(a => a.GetTypes())
                    .Where(t => Columns(t).Any(Has<PrimaryKeyAttribute>)))
                    CreateTable(t);
            return db;
        }

        public List<T> Query<T>(string sql, params object[] args) where T : new() => Db().Query<T>(sql, args);
        public int Execute(string sql, params object[] args) => Db().Execute(sql, args);
        public void BeginTransaction() => Db().BeginTransaction();
        public void Commit() => Db().Commit();
        public void Rollback() => Db().Rollback();
        public void CreateTable<T>() => CreateTable(typeof(T));

        void CreateTable(Type t)
        {
            var cols = Columns(t).Select(p => $"\"{p.Name}\" {SqlType(p.PropertyType)}" + (Has<PrimaryKeyAttribute>(p) ? " primary key" : "")
                + (Has<AutoIncrementAttribute>(p) ? " autoincrement" : "") + (Has<NotNullAttribute>(p) ? " not null" : ""));
            Db().Execute($"create table if not exists \"{t.Name}\" ({string.Join(", ", cols)})");
            foreach (var p in Columns(t).Where(p => Has<IndexedAttribute>(p) || Has<UniqueAttribute>(p)))
                db.Execute($"create {(Has<UniqueAttribute>(p) ? "unique " : "")}index if not exists \"{t.Name}_{p.Name}\" on \"{t.Name}\"(\"{p.Name}\")");
        }

        public int Insert<T>(T obj)
        {
            var cols = Columns(typeof(T)).Where(p => !Has<AutoIncrementAttribute>(p)).ToList();
            int n = Db().Execute($"insert into \"{typeof(T).Name}\" ({string.Join(", ", cols.Select(p => $"\"{p.Name}\""))}) values ({string.Join(", ", cols.Select(_ => "?"))})",
                cols.Select(p => p.GetValue(obj)).ToArray());
            var auto = Columns(typeof(T)).FirstOrDefault(Has<AutoIncrementAttribute>);
            if (auto != null) auto.SetValue(obj, Convert.ChangeType(db.ExecuteScalar<long>("select last_insert_rowid()"), auto.PropertyType));
            return n;
        }

        public int UpdateTable<T>(T obj)
        {
            var pk = Key(typeof(T));
            var cols = Columns(typeof(T)).Where(p => p != pk).ToList();
            return Db().Execute($"update \"{typeof(T).Name}\" set {string.Join(", ", cols.Select(p => $"\"{p.Name}\" = ?"))} where \"{pk.Name}\" = ?",
                cols.Select(p => p.GetValue(obj)).Append(pk.GetValue(obj)).ToArray());
        }

        public int Delete<T>(T obj)
        {
            var pk = Key(typeof(T));
            return Db().Execute($"delete from \"{typeof(T).Name}\" where \"{pk.Name}\" = ?", pk.GetValue(obj));
        }

        void OnApplicationQuit() { db?.Close(); db = null; }

        static bool Has<A>(PropertyInfo p) where A : Attribute => p.IsDefined(typeof(A), true);
        static IEnumerable<PropertyInfo> Columns(Type t) => t.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite);
        static PropertyInfo Key(Type t) => Columns(t).First(Has<PrimaryKeyAttribute>);

        static string SqlType(Type t) =>
            t.IsEnum || t == typeof(bool) || t == typeof(int) || t == typeof(long) ? "integer" : t == typeof(float) || t == typeof(double) ? "float" : "varchar";
    }
}
