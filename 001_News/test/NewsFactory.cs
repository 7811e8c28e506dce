/*
 * Test host for the news program, backed by the local news_test MySQL database. The constructor
 * points the app at that database, runs schema.sql and empties both tables, so each test class
 * that uses it starts with no rows. Post sends name and value pairs as a form and returns the raw
 * reply body.
 */
using Dapper;
using Microsoft.AspNetCore.Mvc.Testing;
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace News.Tests
{
    /// <summary>The program's test host on the news_test database, loaded with the schema and emptied.</summary>
    public class NewsFactory : WebApplicationFactory<Program>
    {
        public readonly MySqlConnection Db = new MySqlConnection("Server=127.0.0.1;Database=news_test;User ID=news;Password=news");

        public NewsFactory()
        {
            // This is set before the first CreateClient builds the host, so the program reads it
            // through configuration as the Default connection string.
            Environment.SetEnvironmentVariable("ConnectionStrings__Default", Db.ConnectionString);
            Db.Execute(File.ReadAllText("schema.sql") + "delete from Article; delete from ArticleClass;");
        }

        public async Task<string> Post(string url, params string[] nameValues)
        {
            var form = new List<KeyValuePair<string, string>>();
            // Arguments alternate name then value; an odd count throws on the last name.
            for (int i = 0; i < nameValues.Length; i += 2)
                form.Add(new KeyValuePair<string, string>(nameValues[i], nameValues[i + 1]));
            var resp = await CreateClient().PostAsync(url, new FormUrlEncodedContent(form));
            return await resp.Content.ReadAsStringAsync();
        }
    }
}
