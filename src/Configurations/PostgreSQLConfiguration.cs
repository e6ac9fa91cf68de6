/*
 * Holds the Npgsql options that UsePostgreSQLConfiguration reads. Its constructor is internal, so
 * GetPostgreSQLConfiguration builds it by copying values from PostgreSQLSettings.
 */
using BELDEREN.Database.PostgreSQL.Settings;
using System;
using System.Collections.Generic;
using Environment = AppEngine.Enums.Environment;

namespace BELDEREN.Database.PostgreSQL.Configurations;

public class PostgreSQLConfiguration
{
    internal string ConnectionString { get; set; } = string.Empty;
    internal string MigrationAssembly { get; set; } = string.Empty;
    /// <summary>
    /// These are passed to EnableRetryOnFailure as extra error codes to retry, but only in
    /// Production.
    /// </summary>
    internal ICollection<string> ErrorNumbersToAdd { get; set; } =  new List<string>();
    internal PostgreSQLConfiguration() { }
    internal Environment Environment { get; set; }
    internal int PostgresVersionMajority { get; set; }
    internal int PostgresVersionMinority { get; set; }
    internal int CommandTimeout { get; set; }
    internal int MaxRetryCount { get; set; }
    internal TimeSpan MaxRetryDelay { get; set; }
}
