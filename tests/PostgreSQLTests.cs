/*
 * Checks how PostgreSQLSettings shape the EF Core options and which arguments
 * GetPostgreSQLConfiguration refuses. It also checks how stamping, soft deletion and constraint
 * errors behave against a local database.
 */
using BELDEREN.Database.PostgreSQL.Settings;
using EntityFramework.Exceptions.PostgreSQL;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static BELDEREN.Database.PostgreSQL.DependencyInjection.ServiceCollectionExtensions;

namespace BELDEREN.Database.PostgreSQL.Tests;

public class PostgreSQLTests
{
    /// <summary>
    /// Production expects a 180 second timeout, a retrying strategy and no sensitive data logging.
    /// Development expects no explicit timeout, no retries and sensitive data logging.
    /// </summary>
    [Theory]
    [InlineData("Production", 180, true, false)]
    [InlineData("Development", null, false, true)]
    public void EnvironmentShapesTheOptions(string environment, int? commandTimeout, bool retries, bool sensitiveLogging)
    {
        using var context = NotesContext.Create(new PostgreSQLSettings { Environment = environment, MigrationAssembly = "Migrations" });
        var options = context.GetService<IDbContextOptions>();

        Assert.Equal(commandTimeout, context.Database.GetCommandTimeout());
        Assert.Equal(retries, context.Database.CreateExecutionStrategy().RetriesOnFailure);
        Assert.Equal(sensitiveLogging, options.FindExtension<CoreOptionsExtension>().IsSensitiveDataLoggingEnabled);
        Assert.Equal("Migrations", RelationalOptionsExtension.Extract(options).MigrationsAssembly);
    }

    [Fact]
    public void BadArgumentsAreRefused()
    {
        var settings = new PostgreSQLSettings { Environment = "Staging" };
        Assert.Throws<ArgumentNullException>(() => GetPostgreSQLConfiguration(null, settings));
        Assert.Throws<ArgumentNullException>(() => GetPostgreSQLConfiguration("", null));
        // Assert.Throws matches the exact type, so this case must raise ArgumentException itself
        // and not ArgumentNullException.
        Assert.Throws<ArgumentException>(() => GetPostgreSQLConfiguration("", settings));
    }

    [Fact]
    public async Task SavingStampsSoftDeletesAndTypesConstraintErrors()
    {
        using var context = NotesContext.Create(new PostgreSQLSettings());
        context.Database.EnsureDeleted();
        context.Database.EnsureCreated();

        var note = new Note { Title = "buy milk" };
        context.Notes.Add(note);
        await context.SaveChangesAsync();
        Assert.NotEqual(default, note.CreatedAt);

        // Update marks the tracked note as Modified, and that state is what leads the audit
        // interceptor to set UpdatedAt.
        context.Update(note);
        context.SaveChanges();
        Assert.NotNull(note.UpdatedAt);

        context.Notes.Remove(note);
        await context.SaveChangesAsync();
        // The row is still found after removal because the delete was saved as an update.
        Assert.True(context.Notes.Single(row => row.Id == note.Id).IsDeleted);

        // Clearing the tracker lets a second instance with the same Id be tracked. The insert then
        // clashes on the primary key, and that clash must surface as UniqueConstraintException.
        context.ChangeTracker.Clear();
        context.Notes.Add(new Note { Id = note.Id });
        await Assert.ThrowsAsync<UniqueConstraintException>(() => context.SaveChangesAsync());
    }
}
