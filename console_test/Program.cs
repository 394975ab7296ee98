/*
 * Runs two loops of 1000 parameterized inserts into the series table through DataFactory, after
 * registering the Npgsql provider. Each row stores the run number as series, the loop index as x
 * and the ticks elapsed since that run began as y. The first run ignores failed inserts; the
 * second stops at its first exception.
 */
using DBFactoryLayer;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace console_test
{
    class Program
    {
        static void Main(string[] args)
        {
            // Adds Npgsql's factory to the process-wide DbProviderFactories table under the
            // invariant name "Npgsql".
            DbProviderFactories.RegisterFactory("Npgsql", NpgsqlFactory.Instance);
            DataFactory.load();
            
            executeTry();
            executeNotTry();


        }
        static void executeTry()
        {
            DateTime datetime = DateTime.Now;
            TimeSpan timespan;

            for (int i = 0; i < 1000; i++)
            {
                try
                {
                    // Elapsed time is taken before the insert, so row i's y covers rows 0 to i-1
                    // only.
                    timespan = DateTime.Now - datetime;
                    string sql = "INSERT INTO  series (series, x, y ) VALUES (@series,@x,@y)";
                    Dictionary<string, object> value = new Dictionary<string, object>();
                    value.Add("series", 1);
                    value.Add("x", i);
                    // One tick is 100 nanoseconds, so 5 ms after the start y is 50000.
                    value.Add("y", timespan.Ticks);
                    // If this insert throws, the exception is discarded and the loop goes on to
                    // the next index.
                    DataFactory.executeNonQuery(sql, value);
                }
                catch (Exception) { }
            }

        }

        static void executeNotTry()
        {
            DateTime datetime = DateTime.Now;
            TimeSpan timespan;
            
                for (int i = 0; i < 1000; i++)
                {
                    timespan = DateTime.Now - datetime;
                    string sql = "INSERT INTO  series (series, x, y ) VALUES (@series,@x,@y)";
                    Dictionary<string, object> value = new Dictionary<string, object>();
                    value.Add("series", 2);
                    value.Add("x", i);
                    value.Add("y", timespan.Ticks);
                    // With no catch here, the first exception leaves the loop and goes unhandled
                    // out of Main.
                    DataFactory.executeNonQuery(sql, value);
                }
            

        }
    }
}
