/*
 * Reads an environment name and note titles from the command line, recreates the notes database,
 * inserts one note per title, removes the first note and prints every stored row.
 * NotesContext.Create registers the audit and soft-delete interceptors in the service provider so
 * that the configuration can use them when saving.
 */
using BELDEREN.Database.PostgreSQL.DependencyInjection;
using BELDEREN.Database.PostgreSQL.Settings;
using BELDEREN.Shared.Interceptors;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Linq;

using var context = NotesContext.Create(new PostgreSQLSettings { Environment = args[0] });
context.Database.EnsureDeleted();
context.Database.EnsureCreated();
// Titles start at args[1], and notes[0] below needs at least one of them.
var notes = args.Skip(1).Select(title => new Note { Title = title }).ToList();
context.Notes.AddRange(notes);
context.SaveChanges();
// When the soft-delete interceptor runs, this save becomes an UPDATE that sets IsDeleted, so the
// row is still printed.
context.Notes.Remove(notes[0]);
context.SaveChanges();
foreach (var note in context.Notes.OrderBy(note => note.Id))
{
    Console.WriteLine($"{note.Id} {note.Title} {note.CreatedAt:O} deleted={note.IsDeleted}");
}

public class Note : IAuditable, ISoftDeletable
{
    public int Id { get; set; }
    public string Title { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public bool IsDeleted { get; set; }
    public DateTime? DeletedAt { get; set; }
}

public class NotesContext(DbContextOptions<NotesContext> options) : DbContext(options)
{
    public DbSet<Note> Notes => Set<Note>();

    public static NotesContext Create(PostgreSQLSettings settings)
    {
        var configuration = ServiceCollectionExtensions.GetPostgreSQLConfiguration(
            "Host=localhost;Username=postgres;Password=postgres;Database=notes", settings);
        // Each call builds a new provider, and the options callback can resolve both interceptors
        // through it.
        return new ServiceCollection()
            .AddSingleton<AuditSaveChangesInterceptor>()
            .AddSingleton<SoftDeleteInterceptor>()
            .AddDbContext<NotesContext>((provider, options) => options.UsePostgreSQLConfiguration(configuration, provider))
            .BuildServiceProvider()
            .GetRequiredService<NotesContext>();
    }
}
