/*
 * Checks saDDL.exe, run as a child process, and DDLLoader, run in process, against the SMO catalog
 * in the SMO folder, comparing each script with exact expected text. Table is the Customer script
 * that both the command line and the loader must produce. Run starts the exe, through mono when
 * the tests themselves run on Mono, and captures stdout unchanged. The error tests expect an empty
 * script, with the reasons gathered in LastError or written to stderr.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using SytaFen;
using Xunit;

// saDDL.exe and DDLLoader against the SMO stand-in's catalog (stubs/Smo/catalog), which the build
// puts in SMO/ beside saDDL.exe in this output folder.
public class DdlTests
{
    /// <summary>
    /// Joins with Environment.NewLine, so the expected text uses the platform's line ending; a
    /// final "" element adds the trailing line break after the last GO.
    /// </summary>
    static string Lines(params string[] lines)
    {
        return string.Join(Environment.NewLine, lines);
    }

    // The database collation is removed from CREATE TABLE only; other collations stay.
    static readonly string Table = Lines(
        "SET ANSI_NULLS ON", "GO", "",
        "SET QUOTED_IDENTIFIER ON", "GO", "",
        "CREATE TABLE [dbo].[Customer](",
        "\t[Id] [int] NOT NULL,",
        "\t[Name] [nvarchar](100) NOT NULL,",
        "\t[Code] [char](8) COLLATE Latin1_General_BIN NULL,",
        "\t[Active] [bit] NOT NULL,",
        " CONSTRAINT [PK_Customer] PRIMARY KEY CLUSTERED",
        "(", "\t[Id] ASC", ") ON [PRIMARY]", ") ON [PRIMARY]", "GO", "",
        "ALTER TABLE [dbo].[Customer] ADD  DEFAULT ((1)) FOR [Active]", "GO", "");

    // Runs saDDL.exe and returns its stdout byte for byte (a byte order mark would show).
    static string Run(out string stderr, params string[] args)
    {
        // DDLLoader's assembly is saDDL.exe itself, so its location is the program to start.
        string exe = typeof(DDLLoader).Assembly.Location;
        bool mono = Type.GetType("Mono.Runtime") != null;
        // On Mono the exe path is quoted and passed to mono as its first argument. The remaining
        // arguments are joined by spaces without quoting, so each must be a single token.
        var psi = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + string.Join(" ", args))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        };
        using (var p = Process.Start(psi))
        {
            // stderr is read asynchronously while stdout is copied, so a child that fills one pipe
            // cannot block while the test waits on the other.
            var err = p.StandardError.ReadToEndAsync();
            var stdout = new MemoryStream();
            // Copying raw bytes instead of reading text means nothing strips a leading byte order
            // mark; UTF8Encoding.GetString then keeps it as U+FEFF, and the comparison fails.
            p.StandardOutput.BaseStream.CopyTo(stdout);
            p.WaitForExit();
            stderr = err.Result;
            return new UTF8Encoding(false).GetString(stdout.ToArray());
        }
    }

    [Fact]
    public void CommandLinePrintsTableScript()
    {
        string err;
        // The object type is upper case here and lower case in the view test, so saDDL.exe must
        // accept either.
        Assert.Equal(Table, Run(out err, "-l", "-c", "localhost", "-u", "sa", "-p", "x", "-d", "Sales", "-t", "TABLE", "-o", "Customer"));
    }

    [Fact]
    public void CommandLinePrintsViewScript()
    {
        // The view is scripted without -u and -p and with an explicit -s schema; the collation
        // inside its SELECT is kept.
        string err;
        Assert.Equal(Lines("SET ANSI_NULLS ON", "GO", "",
                           "SET QUOTED_IDENTIFIER ON", "GO", "",
                           "CREATE VIEW [dbo].[ActiveCustomers]", "AS",
                           "SELECT Id, Name COLLATE SQL_Latin1_General_CP1_CI_AS AS Name",
                           "FROM dbo.Customer", "WHERE Active = 1", "GO", ""),
                     Run(out err, "-l", "-c", "localhost", "-d", "Sales", "-s", "dbo", "-t", "view", "-o", "ActiveCustomers"));
    }

    [Fact]
    public void DDLLoaderGivesTheSameScript()
    {
        IDDLLoader loader = new DDLLoader();
        // SetConnection returns 1, and GetDDL must match the command line's Table text character
        // for character.
        Assert.Equal(1, loader.SetConnection("localhost", "sa", "x"));
        Assert.Equal(Table, loader.GetDDL("Sales", "dbo", "table", "Customer"));
    }

    [Fact]
    public void DDLLoaderScriptsDatabaseTriggerByName()
    {
        // Empty user and password are accepted. The database trigger is found by name even though
        // a schema argument is passed, and its script ends with an ENABLE TRIGGER batch.
        IDDLLoader loader = new DDLLoader();
        loader.SetConnection("localhost", "", "");
        Assert.Equal(Lines("SET ANSI_NULLS ON", "GO", "",
                           "SET QUOTED_IDENTIFIER ON", "GO", "",
                           "CREATE TRIGGER [NoDropTable]", "ON DATABASE", "FOR DROP_TABLE", "AS", "ROLLBACK", "GO", "",
                           "ENABLE TRIGGER [NoDropTable] ON DATABASE", "GO", ""),
                     loader.GetDDL("Sales", "dbo", "trigger", "NoDropTable"));
    }

    [Fact]
    public void DDLLoaderReportsUnknownServerDatabaseObjectAndType()
    {
        IDDLLoader loader = new DDLLoader();
        // SetConnection still returns 1 for a server that does not exist; the failure shows up
        // only at GetDDL, which returns "" and leaves the exception text in LastError.
        Assert.Equal(1, loader.SetConnection("nosuch", "sa", "x"));
        Assert.Equal("", loader.GetDDL("Sales", "dbo", "table", "Customer"));
        Assert.Contains("ConnectionFailureException: Failed to connect to server nosuch.", loader.LastError());

        loader = new DDLLoader();
        loader.SetConnection("localhost", "sa", "x");
        Assert.Equal("", loader.GetDDL("Nope", "dbo", "table", "Customer"));
        Assert.Equal("", loader.GetDDL("Sales", "dbo", "table", "Nope"));
        Assert.Equal("", loader.GetDDL("Sales", "dbo", "index", "Customer"));
        // All three messages are found after the three failing calls, so LastError keeps earlier
        // errors instead of replacing them.
        Assert.Contains("Database [Nope] not found.", loader.LastError());
        Assert.Contains("Object [Nope] not found.", loader.LastError());
        Assert.Contains("Unsupported object type [index]", loader.LastError());
    }

    [Fact]
    public void CommandLineShowsHelpAndNeedsServer()
    {
        string err;
        // -h prints the version and the option list on stdout.
        string help = Run(out err, "-h");
        Assert.Contains("11.3.277.0", help);
        Assert.Contains("-t objectType", help);
        // Without -c the run writes nothing to stdout and reports the missing server on stderr.
        Assert.Equal("", Run(out err, "-l", "-d", "Sales", "-t", "table", "-o", "Customer"));
        Assert.Contains("Server name is not specified", err);
    }
}
