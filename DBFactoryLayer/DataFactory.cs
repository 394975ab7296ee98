/*
 * Runs SQL through an ADO.NET provider chosen by the invariant name read from the appSettings key
 * "dataprovider". load must be called first: it checks that name against the provider factories
 * registered on the machine and stores the matching connection string in the shared static
 * ConnectionString. Each execute method then gets a connection from createDbConnection and a
 * command from the same provider's factory. It adds one parameter per dictionary entry, opens the
 * connection and runs the command. The using blocks dispose both, so results are copied out before
 * the method returns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace DBFactoryLayer
{
    public class DataFactory
    {       
        /// <summary>
        /// Read once, when the class is first used. If the key is missing the value is null, and
        /// load then throws, because no cell's ToString() equals null.
        /// </summary>
        public static string ProviderName = ConfigurationManager.AppSettings.Get("dataprovider");
        /// <summary>
        /// Stays empty until load runs; while it is empty or null, createDbConnection returns null.
        /// </summary>
        public static string ConnectionString = string.Empty;

        /// <summary>
        /// Configura il provider e connection string in uso per eseguire le query
        /// </summary>
        public static void load()
        {
            // The returned table has one row per registered provider factory, with several
            // descriptive columns per row.
            DataTable dataSources = DataFactory.getProviderFactoryClasses();

            bool bProviderTrovato = false;

            //cerco il provider tra quelli registrati nella macchina
            foreach (DataRow r in dataSources.Rows)
            {
                // Every column of the row is compared, so a match in any column counts, not only
                // the invariant name column.
                foreach (DataColumn c in dataSources.Columns)
                {
                    if (r[c].ToString() == DataFactory.ProviderName)
                    {
                        bProviderTrovato = true;
                        // This break leaves only the column loop; the row loop goes on to the end,
                        // but the flag can only stay true.
                        break;
                    }
                }
            }

            // The exception stops load before ConnectionString is assigned, so it keeps its
            // previous value.
            if (!bProviderTrovato)
                throw new Exception("Provider non trovato!");


            //inizializzo la connectionstring
            DataFactory.ConnectionString = DataFactory.getConnectionStringByProvider();

        }

        /// <summary>
        /// ritorna elenco dei provider registrati nella macchina
        /// </summary>
        /// <returns>DataTable</returns>
        public static DataTable getProviderFactoryClasses()
        {
            return DbProviderFactories.GetFactoryClasses();
        }

        /// <summary>
        /// ritorna la connectionstring in base al provider configurato
        /// </summary>
        /// <returns>string</returns>
        public static string getConnectionStringByProvider()
        {
            // Stays null when the collection is null or no entry names the configured provider.
            string connectionString=null;

            ConnectionStringSettingsCollection connectionStrings = ConfigurationManager.ConnectionStrings;
            if (connectionStrings != null)
            {
                foreach (ConnectionStringSettings cs in connectionStrings)
                {
                    // The first entry in collection order whose providerName equals ProviderName
                    // wins; a later entry with the same provider is ignored.
                    if (cs.ProviderName == DataFactory.ProviderName)
                    {
                        connectionString = cs.ConnectionString;
                        break;
                    }
                }

            }

            return connectionString;
        }

        /// <summary>
        /// crea DbConnection utilizzando la ConnectionString in uso
        /// </summary>
        /// <returns>DbConnection</returns>
        public static DbConnection createDbConnection()
        {
            DbConnection connection = null;

            // Without load, or with no matching entry, the result is null. The execute methods
            // call Open on it without a check, so they throw a NullReferenceException.
            if (!string.IsNullOrEmpty(DataFactory.ConnectionString))
            {
                // GetFactory resolves the factory by invariant name and throws if that name is not
                // registered.
                DbProviderFactory factory = DbProviderFactories.GetFactory(DataFactory.ProviderName);
                connection = factory.CreateConnection();
                connection.ConnectionString = DataFactory.ConnectionString;
            }

            return connection;
        }

        

        /// <summary>
        /// aggiunge DbParameter al DbCommand
        /// </summary>
        private static void createDBParameters(ref DbProviderFactory factory,ref DbCommand cmd,Dictionary<string,Object> pars)
        {
            // A null dictionary adds no parameters. Keys are used verbatim as parameter names, so
            // they must match the placeholders in the SQL in the form the provider expects.
            if (pars != null)
            {
                foreach (KeyValuePair<string, Object> item in pars)
                {
                    DbParameter p = factory.CreateParameter();
                    p.Value = item.Value;
                    p.ParameterName = item.Key;
                    cmd.Parameters.Add(p);
                }
            }
        }

        /// <summary>
        /// esegue una istruzione SQL 
        /// </summary>
        /// <param name="sql">istruzione es: INSERT INTO TAB(NOME,COGNOME) VALUES(@Nome,@Cognome)</param>
        /// <param name="pars">dictionary con chiave e valore da inserire nei parametri dell'SQL</param>
        public static int executeNonQuery(string sql, Dictionary<string, Object> pars = null)
        {
            // Stays 0 only if the command is never executed; an exception propagates instead of
            // returning it.
            int count = 0;
            using (DbConnection connection = DataFactory.createDbConnection())
            {
                // The factory is looked up again by the same ProviderName, so the command and the
                // connection come from the same provider.
                var factory = DbProviderFactories.GetFactory(DataFactory.ProviderName);
                using (DbCommand cmd = factory.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Connection = connection;

                    // Builds the parameters the same way as createDBParameters: one parameter per
                    // entry, with the value's type left to the provider.
                    if (pars != null)
                    {
                        foreach (KeyValuePair<string, Object> item in pars)
                        {
                            DbParameter p = factory.CreateParameter();
                            p.Value = item.Value;
                            p.ParameterName = item.Key;
                            cmd.Parameters.Add(p);
                        }
                    }

                    // Opening happens after the command is fully built; disposing the connection
                    // at the end of the using block closes it.
                    connection.Open();
                    // Gives the number of rows affected by INSERT, UPDATE or DELETE; for other
                    // statements ADO.NET commands return -1.
                    count = cmd.ExecuteNonQuery();

                }
            }

            return count;
        }

        /// <summary>
        /// esegue una istruzione SQL 
        /// </summary>
        /// <param name="sql">istruzione es: SELECT @Nome,@Cognome FROM TAB</param>
        /// <param name="pars">dictionary con chiave e valore da inserire nei parametri dell'SQL</param>
        public static Object executeScalar(string sql, Dictionary<string, Object> pars = null)
        {
            Object val = null;
            using (DbConnection connection = DataFactory.createDbConnection())
            {
                var factory = DbProviderFactories.GetFactory(DataFactory.ProviderName);
                using (DbCommand cmd = factory.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Connection = connection;

                    if (pars != null)
                    {
                        foreach(KeyValuePair<string,Object> item in pars)
                        {
                            DbParameter p = factory.CreateParameter();
                            p.Value = item.Value;
                            p.ParameterName = item.Key;
                            cmd.Parameters.Add(p);
                        }
                    }

                    connection.Open();
                    // ExecuteScalar reads the first column of the first row. An empty result gives
                    // null, and a SQL NULL in that cell gives DBNull.Value.
                    val = cmd.ExecuteScalar();

                }
            }

            return val;
        }


        /// <summary>
        /// esegue una istruzione SQL 
        /// </summary>
        /// <param name="sql">istruzione es: SELECT @Nome,@Cognome FROM TAB</param>
        /// <param name="pars">dictionary con chiave e valore da inserire nei parametri dell'SQL</param>
        public static Object executeDynamicScalar(string sql, Dictionary<string, Object> pars = null)
        {
            // Performs exactly the same steps as executeScalar, so both return the same value for
            // the same SQL and parameters.
            Object val = null;
            using (DbConnection connection = DataFactory.createDbConnection())
            {
                var factory = DbProviderFactories.GetFactory(DataFactory.ProviderName);
                using (DbCommand cmd = factory.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Connection = connection;

                    if (pars != null)
                    {
                        foreach (KeyValuePair<string, Object> item in pars)
                        {
                            DbParameter p = factory.CreateParameter();
                            p.Value = item.Value;
                            p.ParameterName = item.Key;
                            cmd.Parameters.Add(p);
                        }
                    }

                    connection.Open();
                    // First column of the first row, with the same null and DBNull.Value cases as
                    // executeScalar.
                    val = cmd.ExecuteScalar();

                }
            }

            return val;
        }

        /// <summary>
        /// esegue una istruzione SQL 
        /// </summary>
        /// <param name="sql">istruzione es: SELECT @Nome,@Cognome FROM TAB</param>
        /// <param name="pars">dictionary con chiave e valore da inserire nei parametri dell'SQL</param>
        public static List<Hashtable> executeReader(string sql, Dictionary<string, Object> pars = null)
        {
            // Declared outside the using blocks but only used inside them.
            DbDataReader reader = null;
            List<Hashtable> items = new List<Hashtable>();
            using (DbConnection connection = DataFactory.createDbConnection())
            {
                var factory = DbProviderFactories.GetFactory(DataFactory.ProviderName);
                using (DbCommand cmd = factory.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Connection = connection;

                    if (pars != null)
                    {
                        foreach (KeyValuePair<string, Object> item in pars)
                        {
                            DbParameter p = factory.CreateParameter();
                            p.Value = item.Value;
                            p.ParameterName = item.Key;
                            cmd.Parameters.Add(p);
                        }
                    }

                    connection.Open();
                    // The reader is consumed completely below, so no live reader leaves this
                    // method.
                    reader = cmd.ExecuteReader();


                    // Each row becomes one Hashtable keyed by column name, and the list keeps row
                    // order.
                    while(reader.Read())
                    {
                        Hashtable riga = new Hashtable();
                        for(int i = 0; i < reader.FieldCount;i++)
                        {   
                            // Hashtable.Add throws on a duplicate key. A query returning two
                            // columns with the same name, such as a.ID and b.ID both named ID,
                            // fails here unless the columns are aliased.
                            riga.Add(reader.GetName(i),reader.GetValue(i));
                        }

                        // A query with no rows leaves the list empty rather than null.
                        items.Add(riga);
                    }


                    // The reader is closed while the command and connection are still open, before
                    // the using blocks dispose them.
                    reader.Close();
                
                }
            }

            return items;
        }


        /// <summary>
        /// esegue una istruzione SQL 
        /// </summary>
        /// <param name="sql">istruzione es: SELECT @Nome,@Cognome FROM TAB</param>
        /// <param name="pars">dictionary con chiave e valore da inserire nei parametri dell'SQL</param>
        public static List<Tuple<string,Object>> executeReaderTuples(string sql, Dictionary<string, Object> pars = null)
        {
            DbDataReader reader = null;
            List<Tuple<string, Object>> items = new List<Tuple<string, Object>>();
            using (DbConnection connection = DataFactory.createDbConnection())
            {
                var factory = DbProviderFactories.GetFactory(DataFactory.ProviderName);
                using (DbCommand cmd = factory.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Connection = connection;

                    if (pars != null)
                    {
                        foreach (KeyValuePair<string, Object> item in pars)
                        {
                            DbParameter p = factory.CreateParameter();
                            p.Value = item.Value;
                            p.ParameterName = item.Key;
                            cmd.Parameters.Add(p);
                        }
                    }

                    connection.Open();
                    reader = cmd.ExecuteReader();


                    // Row boundaries are not marked, so 2 rows of 3 columns give 6 tuples, and
                    // rows can only be rebuilt by counting FieldCount. Duplicate column names are
                    // kept, unlike in executeReader.
                    while (reader.Read())
                    {
                        // One tuple is added per column of each row, pairing the column name with its value.
                        for (int i = 0; i < reader.FieldCount; i++)
                        {   
                            items.Add(new Tuple<string, Object>(reader.GetName(i), reader.GetValue(i)));
                        }
                    }


                    reader.Close();

                }
            }

            return items;
        }

        /// <summary>
        /// esegue una istruzione SQL 
        /// </summary>
        /// <param name="sql">istruzione es: SELECT @Nome,@Cognome FROM TAB</param>
        /// <param name="pars">dictionary con chiave e valore da inserire nei parametri dell'SQL</param>
        public static DataTable executeDataTable(string sql, Dictionary<string, Object> pars = null)
        {
            DbDataReader reader = null;
            DataTable dt1 = new DataTable();
            using (DbConnection connection = DataFactory.createDbConnection())
            {
                var factory = DbProviderFactories.GetFactory(DataFactory.ProviderName);
                using (DbCommand cmd = factory.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Connection = connection;

                    if (pars != null)
                    {
                        foreach (KeyValuePair<string, Object> item in pars)
                        {
                            DbParameter p = factory.CreateParameter();
                            p.Value = item.Value;
                            p.ParameterName = item.Key;
                            cmd.Parameters.Add(p);
                        }
                    }

                    connection.Open();
                    reader = cmd.ExecuteReader();


                    // Load creates the columns from the reader's schema and copies every row of
                    // the current result set into this table.
                    dt1.Load(reader);



                    // Closing a reader that Load has already finished with has no further effect.
                    reader.Close();

                }
            }

            // With no rows, the table still has its columns but holds zero rows.
            return dt1;
        }



        

        



    }
}
