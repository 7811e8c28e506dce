// Stand-in for the Dapper.Contrib package, which NuGet does not serve here: the attributes and
// connection extensions News calls, built on Dapper, writing MariaDB/MySQL SQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Dapper.Contrib.Extensions
{
    /// <summary>Names the table (or a subquery with an alias) a type maps to.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName)
        {
            Name = tableName;
        }

        public string Name { get; set; }
    }

    /// <summary>Marks the database-generated key; without it a property named Id is the key.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute
    {
    }

    public static class SqlMapperExtensions
    {
        static string TableName(Type type)
        {
            return type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name;
        }

        static PropertyInfo[] Columns(Type type)
        {
            return type.GetProperties().Where(p => p.CanRead && p.CanWrite).ToArray();
        }

        static PropertyInfo Key(Type type)
        {
            var columns = Columns(type);
            return columns.FirstOrDefault(p => p.IsDefined(typeof(KeyAttribute)))
                ?? columns.First(p => p.Name.Equals("Id", StringComparison.OrdinalIgnoreCase));
        }

        public static T Get<T>(this IDbConnection connection, object id) where T : class
        {
            var type = typeof(T);
            var sql = $"select * from {TableName(type)} where {Key(type).Name} = @id";
            return connection.QueryFirstOrDefault<T>(sql, new { id });
        }

        public static IEnumerable<T> GetAll<T>(this IDbConnection connection) where T : class
        {
            return connection.Query<T>($"select * from {TableName(typeof(T))}");
        }

        /// <summary>Inserts every column but the key and returns the id the database gave the row.</summary>
        public static long Insert<T>(this IDbConnection connection, T entity) where T : class
        {
            var type = typeof(T);
            var key = Key(type);
            var columns = Columns(type).Where(p => p != key).Select(p => p.Name).ToList();
            var sql = $"insert into {TableName(type)} ({string.Join(",", columns)}) values ({string.Join(",", columns.Select(c => "@" + c))});"
                + " select last_insert_id()";
            var id = connection.ExecuteScalar<long>(sql, entity);
            key.SetValue(entity, Convert.ChangeType(id, key.PropertyType));
            return id;
        }

        /// <summary>Writes every column of the row with the entity's key; true when that row was found.</summary>
        public static bool Update<T>(this IDbConnection connection, T entity) where T : class
        {
            var type = typeof(T);
            var key = Key(type);
            var sets = Columns(type).Where(p => p != key).Select(p => $"{p.Name} = @{p.Name}");
            var sql = $"update {TableName(type)} set {string.Join(",", sets)} where {key.Name} = @{key.Name}";
            return connection.Execute(sql, entity) > 0;
        }
    }
}
