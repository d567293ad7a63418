// Stands in for Microsoft.SqlServer.Smo.dll of SQL Server Management Objects (SMO): only the members
// saDDL's DDLLoader reaches (016_SytaFen/src/SytaFen/DDLLoader.cs). It reads a file catalog beside
// this assembly instead of a SQL Server: catalog/<server>/<database>/collation.txt holds the
// database collation and catalog/<server>/<database>/<Collection>/<schema>.<name>.sql the script of
// one object (Triggers/<name>.sql for a database DDL trigger), its statements separated by GO lines.
using System.Collections.Specialized;
using System.IO;
using System.Text;
using Microsoft.SqlServer.Management.Common;

namespace Microsoft.SqlServer.Management.Smo
{
    public class SqlSmoObject
    {
        internal string ScriptFile;
    }

    public class Server
    {
        private string name;

        public Server(string name)
        {
            this.name = name;
        }

        public Server(ServerConnection connection) : this(connection.ServerInstance) { }

        public DatabaseCollection Databases
        {
            get
            {
                string dir = Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "catalog", name);
                if (!Directory.Exists(dir))
                {
                    throw new ConnectionFailureException("Failed to connect to server " + name + ".");
                }
                return new DatabaseCollection(dir);
            }
        }
    }

    public class DatabaseCollection
    {
        private string dir;

        internal DatabaseCollection(string dir)
        {
            this.dir = dir;
        }

        public Database this[string name]
        {
            get { return Directory.Exists(Path.Combine(dir, name)) ? new Database(Path.Combine(dir, name)) : null; }
        }
    }

    public class Database
    {
        private string dir;

        internal Database(string dir)
        {
            this.dir = dir;
        }

        public string Collation
        {
            get { return File.ReadAllText(Path.Combine(dir, "collation.txt")).Trim(); }
        }

        public SchemaObjectCollection Tables { get { return new SchemaObjectCollection(Path.Combine(dir, "Tables")); } }
        public SchemaObjectCollection Views { get { return new SchemaObjectCollection(Path.Combine(dir, "Views")); } }
        public SchemaObjectCollection Synonyms { get { return new SchemaObjectCollection(Path.Combine(dir, "Synonyms")); } }
        public SchemaObjectCollection StoredProcedures { get { return new SchemaObjectCollection(Path.Combine(dir, "StoredProcedures")); } }
        public SchemaObjectCollection UserDefinedFunctions { get { return new SchemaObjectCollection(Path.Combine(dir, "UserDefinedFunctions")); } }
        public SchemaObjectCollection UserDefinedDataTypes { get { return new SchemaObjectCollection(Path.Combine(dir, "UserDefinedDataTypes")); } }
        public SchemaObjectCollection UserDefinedTableTypes { get { return new SchemaObjectCollection(Path.Combine(dir, "UserDefinedTableTypes")); } }

        // Real SMO gives database DDL triggers here, a collection indexed only by [int] and [string].
        public DatabaseDdlTriggerCollection Triggers { get { return new DatabaseDdlTriggerCollection(Path.Combine(dir, "Triggers")); } }
    }

    public class SchemaObjectCollection
    {
        private string dir;

        internal SchemaObjectCollection(string dir)
        {
            this.dir = dir;
        }

        public SqlSmoObject this[string name, string schema]
        {
            get
            {
                string file = Path.Combine(dir, schema + "." + name + ".sql");
                return File.Exists(file) ? new SqlSmoObject { ScriptFile = file } : null;
            }
        }
    }

    // As in real SMO there is no [name, schema] indexer here: a DDL trigger has no schema, its
    // script file is Triggers/<name>.sql.
    public class DatabaseDdlTriggerCollection
    {
        private string dir;

        internal DatabaseDdlTriggerCollection(string dir)
        {
            this.dir = dir;
        }

        public SqlSmoObject this[string name]
        {
            get
            {
                string file = Path.Combine(dir, name + ".sql");
                return File.Exists(file) ? new SqlSmoObject { ScriptFile = file } : null;
            }
        }
    }

    /// <summary>
    /// This stub has no members at all, unlike SMO's ScriptingOptions, whose many settings shape
    /// the generated scripts.
    /// </summary>
    public class ScriptingOptions { }

    public class Scripter
    {
        private ScriptingOptions options = new ScriptingOptions();

        public Server Server { get; set; }

        public ScriptingOptions Options { get { return options; } }

        /// <summary>
        /// Options and Server are ignored in this stub: each object's stored file is split at lines
        /// that are just GO, keeping even an empty piece before a GO but dropping a blank tail,
        /// unlike SMO, which generates each object's script from the server as the options direct.
        /// </summary>
        public StringCollection ScriptWithList(SqlSmoObject[] objects)
        {
            var result = new StringCollection();
            foreach (SqlSmoObject obj in objects)
            {
                var statement = new StringBuilder();
                foreach (string line in File.ReadAllLines(obj.ScriptFile))
                {
                    if (line.Trim() == "GO")
                    {
                        result.Add(statement.ToString());
                        statement.Clear();
                        continue;
                    }
                    if (statement.Length > 0)
                    {
                        statement.Append(System.Environment.NewLine);
                    }
                    statement.Append(line);
                }
                if (statement.ToString().Trim() != "")
                {
                    result.Add(statement.ToString());
                }
            }
            return result;
        }
    }
}
