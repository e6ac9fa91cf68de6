// Stand-in for the EntityFramework.Exceptions.PostgreSQL package, not served here.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Npgsql;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EntityFramework.Exceptions.PostgreSQL;

public class UniqueConstraintException(string message, Exception innerException) : DbUpdateException(message, innerException);

public static class ExceptionProcessorExtensions
{
    public static DbContextOptionsBuilder UseExceptionProcessor(this DbContextOptionsBuilder optionsBuilder)
    {
        return optionsBuilder.AddInterceptors(new ExceptionProcessorInterceptor());
    }
}

internal class ExceptionProcessorInterceptor : SaveChangesInterceptor
{
    public override void SaveChangesFailed(DbContextErrorEventData eventData)
    {
        // Only unique violations get a typed exception here, whereas the real package also maps
        // null, length, numeric overflow and reference errors.
        if (eventData.Exception is DbUpdateException { InnerException: PostgresException { SqlState: PostgresErrorCodes.UniqueViolation } error } exception)
        {
            throw new UniqueConstraintException(error.MessageText, exception);
        }
    }

    public override Task SaveChangesFailedAsync(DbContextErrorEventData eventData, CancellationToken cancellationToken = default)
    {
        SaveChangesFailed(eventData);
        return Task.CompletedTask;
    }
}
