using Dapper;
using Dapper.Contrib.Extensions;
using Microsoft.Extensions.Configuration;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace DomainShared
{
    /// <summary>
    /// Base of the services: the MariaDB connection from ConnectionStrings:Default (appsettings.json,
    /// overridable by the environment variable ConnectionStrings__Default) and the paged query.
    /// </summary>
    public class BaseServ
    {
        static readonly IConfiguration Configuration = new ConfigurationBuilder()
            .SetBasePath(AppContext.BaseDirectory)
            .AddJsonFile("appsettings.json", optional: true)
            .AddEnvironmentVariables()
            .Build();

        protected IDbConnection _conn = new MySqlConnection(Configuration.GetConnectionString("Default"));

        /// <summary>
        /// One page of the rows of TReq's [Table] SQL: each non-empty X_li property filters by
        /// X like %value%, each X_eq by X = value.
        /// </summary>
        public QueryPageResp<TResp> QuerysPage<TResp, TReq>(QueryPageReq<TReq> req) where TReq : new()
        {
            var where = new List<string>();
            var param = new DynamicParameters();
            foreach (PropertyInfo p in typeof(TReq).GetProperties())
            {
                var value = p.GetValue(req.query)?.ToString();
                if (string.IsNullOrEmpty(value)) continue;
                var column = p.Name.Substring(0, p.Name.Length - 3);
                if (p.Name.EndsWith("_li"))
                {
                    where.Add($"{column} like @{p.Name}");
                    param.Add(p.Name, "%" + value + "%");
                }
                else if (p.Name.EndsWith("_eq"))
                {
                    where.Add($"{column} = @{p.Name}");
                    param.Add(p.Name, value);
                }
            }
            var sql = $"from {typeof(TReq).GetCustomAttribute<TableAttribute>().Name}"
                + (where.Any() ? " where " + string.Join(" and ", where) : "");
            param.Add("skip", (req.pageIndex - 1) * req.pageSize);
            param.Add("take", req.pageSize);
            return new QueryPageResp<TResp>
            {
                pageIndex = req.pageIndex,
                pageSize = req.pageSize,
                total = _conn.ExecuteScalar<long>("select count(*) " + sql, param),
                data = _conn.Query<TResp>($"select * {sql} limit @skip, @take", param).ToList()
            };
        }
    }
}
