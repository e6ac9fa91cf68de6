/*
 * Settings that can be bound from configuration, with defaults of PostgreSQL 13.0, a 180-second
 * timeout, 5 retries and a 10-second delay. Environment stays text until
 * GetPostgreSQLConfiguration parses it, so it must match an enum member name.
 */
using System.Collections.Generic;
using System;

namespace BELDEREN.Database.PostgreSQL.Settings;

public class PostgreSQLSettings
{
    public int PostgresVersionMinority { get; set; }
    public string MigrationAssembly { get; set; } = string.Empty;
    public string Environment { get; set; } = "Development";
    public int PostgresVersionMajority { get; set; } = 13;
    public int CommandTimeout { get; set; } = 180;
    public int MaxRetryCount { get; set; } = 5;
    public TimeSpan MaxRetryDelay { get; set; } = TimeSpan.FromSeconds(10);
    public ICollection<string> ErrorNumbersToAdd { get; set; } = new List<string>();
}
