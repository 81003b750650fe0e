using System;
using System.IO;
using System.Linq;
using Microsoft.Data.Sqlite;
using Noris.Srv;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Synebex.Tests
{
    /// <summary>A fresh database file, filled as a user does with sqlite3, and the start run over it; its folder
    /// (the output folder and the test's own files too) goes with it.</summary>
    public sealed class Host : IDisposable
    {
        /// <summary>
        /// Each Host has its own folder, which Dispose deletes with the database in it. Tests still
        /// run one at a time (see the assembly attribute) because Message.Log and gCache are shared
        /// statics.
        /// </summary>
        public readonly string Dir = Directory.CreateTempSubdirectory("synebex-").FullName;
        public string File => Path.Combine(Dir, "synebex.db");

        public Host(string sql = null)
        {
            Db.Open(File);
            Db.Close();
            // User 1 is the one Open logs in as by default.
            Sql("insert into subjekty values (1,39,39,'NOVAK','Jan Novák'); insert into zamestnanci (cislo_subjektu, login_id) values (1,'novak');");
            if (sql != null) Sql(sql);
        }

        /// <summary>SQL on the file as it is (no lcs prefix).</summary>
        public void Sql(string sql)
        {
            // Without pooling the file is released when the connection is disposed, so Dispose can
            // delete the folder.
            using var c = new SqliteConnection("Data Source=" + File + ";Pooling=False");
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }

        public string Value(string sql)
        {
            using var c = new SqliteConnection("Data Source=" + File + ";Pooling=False");
            c.Open();
            using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            // A null or DBNull result comes back as an empty string.
            return Convert.ToString(cmd.ExecuteScalar());
        }

        /// <summary>Runs the start with these arguments; the form commands are the input lines.</summary>
        public string Start(string args, params string[] input)
        {
            var output = new StringWriter();
            // The log is static and shared by all runs, so each run's output starts without the
            // previous run's messages.
            Message.Log.Clear();
            // Arguments are split on spaces, so none may contain one. The input lines are read one
            // per line.
            global::Start.Run(new[] { File }.Concat(args.Split(' ')).ToArray(), new StringReader(string.Join("\n", input)), output);
            return output.ToString();
        }

        /// <summary>Opens the file for calls into the stand-in ERP the way a module's code makes them.</summary>
        public void Open(int user = 1)
        {
            Db.Open(File);
            gCache.UserNumber = user;
            Message.Log.Clear();
        }

        public void Dispose()
        {
            Db.Close();
            Directory.Delete(Dir, true);
        }
    }
}
