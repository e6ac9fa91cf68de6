/*
 * Builds a PostgreSQLConfiguration from a connection string and settings, then applies it to a
 * DbContextOptionsBuilder. That step sets up the Npgsql provider, the audit and soft-delete
 * interceptors, console logging at Information level, error detail by environment, exception
 * translation and no-tracking queries. Callers first call GetPostgreSQLConfiguration and then pass
 * its result, together with a service provider that has both interceptors registered.
 */
using BELDEREN.Database.PostgreSQL.Configurations;
using BELDEREN.Database.PostgreSQL.Settings;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using BELDEREN.Shared.Interceptors;
using EntityFramework.Exceptions.PostgreSQL;
using Microsoft.Extensions.Logging;
using Npgsql;
using System;
using Environment = AppEngine.Enums.Environment;

namespace BELDEREN.Database.PostgreSQL.DependencyInjection;

public static class ServiceCollectionExtensions
{
    public static PostgreSQLConfiguration GetPostgreSQLConfiguration(string sqlConnection, PostgreSQLSettings settings)
    {
        // An empty connection string still passes these checks; only null is rejected.
        ArgumentNullException.ThrowIfNull(sqlConnection);
        ArgumentNullException.ThrowIfNull(settings);
        return new PostgreSQLConfiguration()
        {
            ConnectionString = sqlConnection,
            MigrationAssembly = settings.MigrationAssembly,
            Environment = Enum.Parse<Environment>(settings.Environment),
            PostgresVersionMajority = settings.PostgresVersionMajority,
            PostgresVersionMinority = settings.PostgresVersionMinority,
            CommandTimeout = settings.CommandTimeout,
            MaxRetryCount = settings.MaxRetryCount,
            MaxRetryDelay = settings.MaxRetryDelay,
            ErrorNumbersToAdd = settings.ErrorNumbersToAdd
        };
    }

    public static DbContextOptionsBuilder UsePostgreSQLConfiguration(this DbContextOptionsBuilder optionsBuilder,
        PostgreSQLConfiguration configuration, IServiceProvider serviceProvider)
    {
        optionsBuilder
            .UseNpgsql(configuration.ConnectionString, options =>
                {
                    // Outside Production, neither the command timeout nor retry-on-failure is set,
                    // and Npgsql's defaults apply.
                    if (configuration.Environment == Environment.Production)
                    {
                        options
                            .CommandTimeout(configuration.CommandTimeout);
                        options
                            .EnableRetryOnFailure(
                                configuration.MaxRetryCount,
                                configuration.MaxRetryDelay,
                                configuration.ErrorNumbersToAdd);
                    }
                    // An empty value leaves migrations looked up in the DbContext's own assembly.
                    if (configuration.MigrationAssembly != string.Empty)
                    {
                        options
                            .MigrationsAssembly(configuration.MigrationAssembly);
                    }
                    // With SplitQuery, included collections load through separate SQL statements.
                    // SetPostgresVersion tells Npgsql which server version to generate SQL for,
                    // which is 13.0 with the default settings.
                    options
                        .MigrationsHistoryTable("__EFMigrationsHistory", null)
                        .UseQuerySplittingBehavior(QuerySplittingBehavior.SplitQuery)
                        .SetPostgresVersion(configuration.PostgresVersionMajority, configuration.PostgresVersionMinority);
                }
            )
            .AddInterceptors(serviceProvider.GetRequiredService<AuditSaveChangesInterceptor>())
            .AddInterceptors(serviceProvider.GetRequiredService<SoftDeleteInterceptor>())
            .LogTo(Console.WriteLine, LogLevel.Information)
            ;
        // Any other environment leaves EF's defaults, under which detailed errors and sensitive
        // data logging are off.
        switch (configuration.Environment)
        {
            case Environment.Develop:
            case Environment.Development:
                optionsBuilder
                    .EnableDetailedErrors()
                    .EnableSensitiveDataLogging();
                break;
            case Environment.Production:
                optionsBuilder
                    .EnableDetailedErrors(false)
                    .EnableSensitiveDataLogging(false);
                break;
        }
        optionsBuilder
            .ConfigureWarnings(warnings =>
            {
                // Ignoring this warning means a model that differs from the latest migration
                // snapshot does not raise it when migrations are applied.
                warnings.Ignore(RelationalEventId.PendingModelChangesWarning);
            });
        optionsBuilder
            .UseExceptionProcessor()
            .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
        return optionsBuilder;
    }
}
