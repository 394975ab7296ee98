/*
 * Tests DataFactory's static query helpers against a live PostgreSQL database, plus one test that
 * runs the console_test program and checks what it wrote to the series table. The constructor
 * registers the Npgsql factory and reloads DataFactory before every test. All tests share
 * DataFactory's static settings, so the configuration test restores the provider in finally. Query
 * parameters are passed as name/value dictionaries built by pars.
 */
using DBFactoryLayer;
using Npgsql;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace tests
{
    /// <summary>
    /// test dei job di DataFactory e di console_test sul database avviato da start-db.sh
    /// (una sola classe, quindi i test non girano in parallelo sui campi statici)
    /// </summary>
    public class DataFactoryTests
    {
        public DataFactoryTests()
        {
            // Registration comes before load(), because load() throws "Provider non trovato!" when
            // it cannot resolve the configured provider name.
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
            DataFactory.load();
        }

        private static Dictionary<string, Object> pars(string key, Object value)
        {
            return new Dictionary<string, Object> { { key, value } };
        }

        [Fact]
        public void console_test_scrive_1000_righe_per_serie()
        {
            // Emptying the table first makes the counts below reflect only the child process's
            // run.
            DataFactory.executeNonQuery("DELETE FROM series");
            // Runs console_test.dll from the test output folder and blocks until it exits; exit
            // code 0 means success.
            using (Process p = Process.Start("dotnet", Path.Combine(AppContext.BaseDirectory, "console_test.dll")))
            {
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }

            // Expects series 1 and 2, each with x from 0 to 999. count() returns bigint, so
            // compare with 1000L; min/max keep the int column type.
            DataTable dt = DataFactory.executeDataTable("SELECT series, count(DISTINCT x) AS n, min(x) AS primo, max(x) AS ultimo FROM series GROUP BY series ORDER BY series");
            Assert.Equal(2, dt.Rows.Count);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(i + 1, dt.Rows[i]["series"]);
                Assert.Equal(1000L, dt.Rows[i]["n"]);
                Assert.Equal(0, dt.Rows[i]["primo"]);
                Assert.Equal(999, dt.Rows[i]["ultimo"]);
            }
            // A total of 2000 equal to the distinct counts means no x repeats within a series.
            Assert.Equal(2000L, DataFactory.executeScalar("SELECT count(*) FROM series"));
        }

        [Fact]
        public void load_configurazione_e_provider()
        {
            string provider = DataFactory.ProviderName;
            Assert.Equal("Host=localhost;Port=5432;Database=backend;Username=backend;Password=backend", DataFactory.ConnectionString);
            try
            {
                DataFactory.ProviderName = "Nessuno";
                // With an empty connection string, createDbConnection returns null instead of
                // throwing.
                Assert.Equal("Provider non trovato!", Assert.Throws<Exception>(() => DataFactory.load()).Message);
                DataFactory.ConnectionString = string.Empty;
                Assert.Null(DataFactory.createDbConnection());
            }
            finally
            {
                DataFactory.ProviderName = provider;
                DataFactory.load();
            }
        }

        [Fact]
        public void executeNonQuery_ritorna_le_righe_toccate()
        {
            // Series -1 keeps these rows apart from console_test data. One multi-row INSERT
            // reports 2 affected rows, and the DELETE cleans them up.
            Assert.Equal(2, DataFactory.executeNonQuery("INSERT INTO series (series, x, y) VALUES (@series, 0, 0), (@series, 1, 0)", pars("series", -1)));
            Assert.Equal(2, DataFactory.executeNonQuery("DELETE FROM series WHERE series = @series", pars("series", -1)));
        }

        [Fact]
        public void executeScalar_prima_colonna_della_prima_riga()
        {
            string sql = "SELECT g, 0 FROM generate_series(@n, 3) AS g";
            // With n=2, generate_series(2,3) yields rows 2 and 3, and the first column of the
            // first row is 2. With n=4 there are no rows, giving null (not DBNull).
            Assert.Equal(2, DataFactory.executeScalar(sql, pars("n", 2)));
            Assert.Null(DataFactory.executeScalar(sql, pars("n", 4)));
            Assert.Equal(2, DataFactory.executeDynamicScalar(sql, pars("n", 2)));
            Assert.Null(DataFactory.executeDynamicScalar(sql, pars("n", 4)));
        }

        [Fact]
        public void executeReader_una_hashtable_per_riga()
        {
            string sql = "SELECT g AS x, g * 10 AS y FROM generate_series(1, @n) AS g";
            List<Hashtable> righe = DataFactory.executeReader(sql, pars("n", 2));
            Assert.Equal(2, righe.Count);
            // Each Hashtable is keyed by column alias; for the second row g=2, so y=20.
            Assert.Equal(2, righe[1]["x"]);
            Assert.Equal(20, righe[1]["y"]);
            Assert.Empty(DataFactory.executeReader(sql, pars("n", 0)));
        }

        [Fact]
        public void executeReaderTuples_una_tupla_per_colonna()
        {
            List<Tuple<string, Object>> righe = DataFactory.executeReaderTuples("SELECT g AS x, g * 10 AS y FROM generate_series(1, @n) AS g", pars("n", 2));
            // One tuple per column, flattened across rows in row order: x1, y1, x2, y2.
            Assert.Equal(new[] { Tuple.Create("x", (Object)1), Tuple.Create("y", (Object)10), Tuple.Create("x", (Object)2), Tuple.Create("y", (Object)20) }, righe);
        }

        [Fact]
        public void executeDataTable_righe_e_colonne()
        {
            string sql = "SELECT g AS x, g * 10 AS y FROM generate_series(1, @n) AS g";
            DataTable dt = DataFactory.executeDataTable(sql, pars("n", 2));
            Assert.Equal(2, dt.Rows.Count);
            Assert.Equal(20, dt.Rows[1]["y"]);
            DataTable vuota = DataFactory.executeDataTable(sql, pars("n", 0));
            Assert.Empty(vuota.Rows);
            // An empty result still carries the column schema.
            Assert.Equal(new[] { "x", "y" }, new[] { vuota.Columns[0].ColumnName, vuota.Columns[1].ColumnName });
        }
    }
}
