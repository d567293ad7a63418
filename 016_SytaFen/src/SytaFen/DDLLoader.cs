/*
 * Loads SQL Server Management Objects by reflection at run time and scripts one database object as
 * T-SQL text. SetConnection must succeed first. It tries an SMO folder beside the executing
 * assembly, then the global assembly cache found through fusion. It caches the reflected types in
 * static fields and builds a Server object. GetDDL then walks that server's Databases and object
 * collections through the GetProp and SetProp helpers, runs a Scripter and joins its statements
 * with GO separators. Exceptions raised inside the try blocks of both operations are caught, and
 * their text collects in sLastError, which LastError returns.
 */
using System;
using System.IO;
using System.Data;
using System.Reflection;
using System.Collections.Specialized;
using System.Runtime.InteropServices;

namespace SytaFen
{
    /// <summary>
    /// COM-visible implementation of IDDLLoader. Each instance keeps its own connection. The
    /// reflected SMO types are static and shared by all instances, so a later SetConnection on any
    /// instance replaces them.
    /// </summary>
    [Guid("490192F7-A8D7-48A7-9D1A-E46FDDB149FC")]
    [ComVisible(true)]
    public class DDLLoader : IDDLLoader
    {
        /// <summary>
        /// Native entry point that returns the fusion assembly cache; GetAssemblyPath uses it to
        /// locate assemblies installed in the global assembly cache.
        /// </summary>
        [DllImport("fusion.dll")]
        static extern int CreateAssemblyCache(out IAssemblyCache ppAsmCache, int reserved);

        /// <summary>
        /// COM import of the assembly cache interface. Only the slots up to QueryAssemblyInfo are
        /// declared, and they must stay in the native vtable order.
        /// </summary>
        [ComImport,
        Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae"),
        InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IAssemblyCache
        {
            /// <summary>
            /// Placeholder for the first vtable slot, so that QueryAssemblyInfo binds to the
            /// second; it is never called.
            /// </summary>
            void Reserved0();

            /// <summary>
            /// PreserveSig hands back the HRESULT as an int instead of throwing, so a negative
            /// value tells GetAssemblyPath the query failed.
            /// </summary>
            [PreserveSig]
            int QueryAssemblyInfo(
                int flags,
                [MarshalAs(UnmanagedType.LPWStr)]
                string assemblyName,
                ref AssemblyInfo assemblyInfo
            );
        }

        /// <summary>
        /// Sequential layout mirrors the native structure field by field; reordering or resizing a
        /// field would shift every later one.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct AssemblyInfo
        {
            public int cbAssemblyInfo;
            public int assemblyFlags;
            public long assemblySizeInKB;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string currentAssemblyPath;
            /// <summary>
            /// Capacity of the currentAssemblyPath buffer in characters; GetAssemblyPath sets it to
            /// 1024 to match the buffer it allocates.
            /// </summary>
            public int cchBuf;
        }

        /// <summary>
        /// Server, user and password from the last call. SetConnection compares against them and
        /// skips reloading when all three are unchanged.
        /// </summary>
        private string serverName = "";
        private string userName = "";
        private string userPassword = "";
        /// <summary>
        /// Accumulated diagnostics: the assembly paths tried and the exception text. After a
        /// successful load it still holds the loaded paths, so a non-empty value does not by itself
        /// mean failure.
        /// </summary>
        private string sLastError = "";
        private object srv;
        /// <summary>
        /// Types reflected from the loaded SMO and ConnectionInfo assemblies. They are static, so
        /// they outlive the instance.
        /// </summary>
        private static Type SMO_Server_Type;
        private static Type Smo_Scripter_Type;
        private static Type Smo_SqlSmoObject_Type;
        private static Type ServerConnection_Type;

        /// <summary>
        /// Returns 1 when a Server object exists and 0 otherwise. With unchanged arguments nothing
        /// is reloaded and the earlier outcome is returned, failure included. A first call with
        /// three empty strings equals the initial field values, so it returns 0 without trying to
        /// load anything.
        /// </summary>
        public int SetConnection(string srvName, string usrName, string usrPsw)
        {
            if (srvName != serverName || usrName != userName || usrPsw != userPassword)
            {
                serverName = srvName;
                userName = usrName;
                userPassword = usrPsw;
                srv = null;
                sLastError = "";

                // Pass 0 loads from the local SMO folder and pass 1 from the global assembly
                // cache. The first pass that builds a Server returns at once.
                for (int i = 0; i < 2; i++)
                {
                    try
                    {
                        string pathSmo;
                        string pathCI; // ConnectionInfo

                        if (i == 0)
                        {
                            // embedded assemblies
                            String pathSMO = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "SMO" + Path.DirectorySeparatorChar;
                            pathSmo = pathSMO + "Microsoft.SqlServer.Smo.dll";
                            pathCI = pathSMO + "Microsoft.SqlServer.ConnectionInfo.dll";
                            // Dependent Microsoft.SqlServer assemblies must also come from the
                            // local SMO folder, so the resolver is hooked only for this pass.
                            // Taking it off first keeps one hook over repeated calls.
                            AppDomain.CurrentDomain.AssemblyResolve
                                -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                            AppDomain.CurrentDomain.AssemblyResolve
                                += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                        }
                        else
                        {
                            // system assemblies
                            sLastError += "\n";
                            // A null path means fusion reported the assembly as not installed. The
                            // exception ends this pass, and its text goes into sLastError.
                            pathSmo = GetAssemblyPath("Microsoft.SqlServer.Smo");
                            if (pathSmo == null)
                            {
                                throw new FileNotFoundException(
                                    "Microsoft.SqlServer.Smo assembly not installed");
                            }
                            pathCI = GetAssemblyPath("Microsoft.SqlServer.ConnectionInfo");
                            if (pathCI == null)
                            {
                                throw new Exception(
                                    "Microsoft.SqlServer.ConnectionInfo assembly not installed");
                            }
                        }

                        // The path is recorded before loading, so any failure message follows the
                        // file it concerns.
                        sLastError += pathSmo;
                        // Loads by file path. Each of the three type lookups below ends the pass
                        // if this SMO assembly lacks that type.
                        System.Reflection.Assembly assembly = Assembly.LoadFrom(pathSmo);
                        SMO_Server_Type = assembly.GetType("Microsoft.SqlServer.Management.Smo.Server");
                        if (SMO_Server_Type == null)
                        {
                            throw new Exception(
                                "Microsoft.SqlServer.Management.Smo.Server not found");
                        }
                        Smo_Scripter_Type = assembly.GetType("Microsoft.SqlServer.Management.Smo.Scripter");
                        if (Smo_Scripter_Type == null)
                        {
                            throw new Exception(
                                "Microsoft.SqlServer.Management.Smo.Scripter not found");
                        }
                        Smo_SqlSmoObject_Type = assembly.GetType("Microsoft.SqlServer.Management.Smo.SqlSmoObject");
                        if (Smo_SqlSmoObject_Type == null)
                        {
                            throw new Exception(
                                "Microsoft.SqlServer.Management.Smo.SqlSmoObject not found");
                        }
                        sLastError += "\n" + pathCI;

                        System.Reflection.Assembly assemblyCI = Assembly.LoadFrom(pathCI);
                        ServerConnection_Type
                            = assemblyCI.GetType("Microsoft.SqlServer.Management.Common.ServerConnection");
                        if (ServerConnection_Type == null)
                        {
                            throw new Exception(
                                "ServerConnection type not found");
                        }
                        Object connObj;
                        // Without a user name, the Server is built from the bare server-name
                        // string. Otherwise a ServerConnection receives server, user and password,
                        // in that constructor order.
                        if (userName == null || userName.Length == 0)
                        {
                            connObj = serverName;
                        }
                        else
                        {
                            connObj = Activator.CreateInstance(ServerConnection_Type
                                , new Object[] { serverName, userName, userPassword }
                                );
                        }
                        srv = Activator.CreateInstance(SMO_Server_Type
                            , new Object[] { connObj }
                            );
                        // Returning here skips the resolver removal below. After a pass-0 success
                        // the hook therefore stays installed for assemblies SMO loads later while
                        // scripting.
                        return 1;
                    }
                    catch (Exception ex)
                    {
                        // Separates this exception text from the paths already logged for the
                        // pass.
                        if (sLastError != "")
                        {
                            sLastError += "\n";
                        }
                        sLastError += ex.ToString();
                    }
                    // A failed pass 0 unhooks the resolver before pass 1, so global-cache loads
                    // are not redirected to the local folder.
                    if (i == 0)
                    {
                        AppDomain.CurrentDomain.AssemblyResolve
                           -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
                    }
                }
            }

            // Reached when the arguments were unchanged or both passes failed; the result then
            // depends on whether an earlier call built a Server.
            if (srv == null)
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// Handles only requests whose name starts with Microsoft.SqlServer., mapping the display
        /// name to a file in the SMO folder. Returning null for any other name leaves it to normal
        /// resolution.
        /// </summary>
        private System.Reflection.Assembly
        CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            try
            {
                String name = args.Name;
                if (name.StartsWith("Microsoft.SqlServer."))
                {
                    String pathSMO = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + "SMO" + Path.DirectorySeparatorChar;
                    // Keeps the simple name before the first comma: "Microsoft.SqlServer.SqlEnum,
                    // Version=..., Culture=neutral" becomes Microsoft.SqlServer.SqlEnum.dll. A
                    // name with no comma makes IndexOf return -1, so Substring throws and the
                    // catch returns null.
                    name = name.Substring(0, name.IndexOf(',')) + ".dll";
                    name = pathSMO + name;
                    return Assembly.LoadFrom(name);
                }
                return null;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Returns the script text, or an empty string when no Server exists or any step fails; the
        /// failure text is appended to sLastError. objectType must exactly match one of the
        /// lowercase keys in the switch below.
        /// </summary>
        public String GetDDL(String databaseName, String schemaName, String objectType, String objectName)
        {
            String result = "";

            if (srv != null)
            {
                try
                {
                    // Collections are read through their indexer property Item. It is selected by
                    // its parameter types, and the lookup key is passed as the index argument.
                    Object databases = GetProp(srv, "Databases");
                    // http://msdn.microsoft.com/en-us/library/0ebtbkkc(v=vs.80).aspx
                    Object database = GetProp(databases, "Item"
                        , new Type[] { typeof(String) }
                        , new object[] { databaseName }
                        );
                    if (database == null)
                    {
                        throw new Exception("Database [" + databaseName + "] not found.");
                    }

                    // The database default collation, padded with spaces, is later stripped from
                    // CREATE TABLE text. Only columns with a non-default collation then keep an
                    // explicit COLLATE clause.
                    String defCollate = GetProp(database, "Collation").ToString(); 
                    defCollate = " COLLATE " + defCollate + " ";

                    String collection;
                    // Maps the type name to a collection property on the SMO Database; any other
                    // value fails with an Unsupported object type error.
                    switch (objectType)
                    {
                        case "table": collection = "Tables"; break;
                        case "view": collection = "Views"; break;
                        case "synonym": collection = "Synonyms"; break;
                        case "procedure": collection = "StoredProcedures"; break;
                        case "function": collection = "UserDefinedFunctions"; break;
                        case "datatype": collection = "UserDefinedDataTypes"; break;
                        case "tabletype": collection = "UserDefinedTableTypes"; break;
                        case "trigger": collection = "Triggers"; break;
                        default: throw new Exception("Unsupported object type [" + objectType + "]");
                    }
                    Object objects = GetProp(database, collection);

                    // http://msdn.microsoft.com/en-us/library/0ebtbkkc(v=vs.80).aspx
                    // Database DDL triggers have no schema: their collection is indexed by name.
                    Object obj = (objectType == "trigger")
                        ? GetProp(objects, "Item", new Type[] { typeof(System.String) }, new object[] { objectName })
                        : GetProp(objects, "Item"
                        , new Type[] { typeof(System.String), typeof(System.String) }
                        , new object[] { objectName, schemaName }
                        );
                    // An index lookup that finds nothing yields null, which becomes a named error
                    // here.
                    if (obj == null)
                    {
                        throw new Exception("Object [" + objectName + "] not found.");
                    }

                    // A new Scripter bound to the connected server. SetProp silently skips any
                    // option name this SMO build does not define.
                    Object scripter = Activator.CreateInstance(Smo_Scripter_Type);
                    SetProp(scripter, "Server", srv);
                    Object options = GetProp(scripter, "Options");
                    SetProp(options, "IncludeHeaders", false);
                    SetProp(options, "SchemaQualify", true);
                    SetProp(options, "SchemaQualifyForeignKeysReferences", true);
                    SetProp(options, "DriAllConstraints", true);
                    SetProp(options, "DriAll", true);
                    SetProp(options, "DriAllKeys", true);
                    SetProp(options, "DriIndexes", true);
                    SetProp(options, "ClusteredIndexes", true);
                    SetProp(options, "NonClusteredIndexes", true);
                    SetProp(options, "ToFileOnly", false);
                    SetProp(options, "ExtendedProperties", true);
                    SetProp(options, "Triggers", true);
                    SetProp(options, "Permissions", true);
                    SetProp(options, "Default", true);
                    SetProp(options, "Indexes", true);
                    SetProp(options, "XmlIndexes", true);
                    SetProp(options, "FullTextIndexes", true);
                    SetProp(options, "ScriptBatchTerminator", true);

                    // The object goes into a SqlSmoObject[] so that the array's runtime type
                    // matches the ScriptWithList overload, which is looked up next by exact
                    // parameter type.
                    Array objsArray = Array.CreateInstance(Smo_SqlSmoObject_Type, 1);
                    objsArray.SetValue(obj, 0);

                    var method = scripter.GetType().GetMethod("ScriptWithList",
                        new Type[] { objsArray.GetType() });

                    if (method == null)
                    {
                        throw new Exception("ScriptWithList not found");
                    }

                    // Each entry of the returned collection is one statement. Each gets a trailing
                    // line break and a GO line, and every entry after the first is preceded by one
                    // more line break. Two statements A and B give A, newline, GO, newline,
                    // newline, B, newline, GO, newline.
                    var ddl = (StringCollection)(method.Invoke(scripter, new Object[] { objsArray }));
                    foreach (string s in ddl)
                    {
                        String rs = s;
                        if (objectType == "table"
                        && rs.StartsWith("CREATE TABLE"))
                        {
                            // With default collation Latin1_General_CI_AS, "name nvarchar(50)
                            // COLLATE Latin1_General_CI_AS NOT NULL" becomes "name nvarchar(50)
                            // NOT NULL". The replacement space keeps the neighbouring tokens
                            // apart.
                            rs = rs.Replace(defCollate, " ");
                        }
                        rs += Environment.NewLine;
                        rs += "GO";
                        rs += Environment.NewLine;
                        if (result != "")
                        {
                            result += Environment.NewLine;
                        }
                        result += rs;
                    }
                }
                catch (Exception ex)
                {
                    // No separator is inserted, so this text directly follows whatever sLastError
                    // already holds.
                    sLastError += ex.ToString();
                }
            }
            return result;
        }

        public String LastError()
        {
            return sLastError;
        }

        /// <summary>
        /// Reads a property by reflection. When types is null, the property is found by name alone.
        /// Otherwise the indexer overload whose parameters match types is chosen, and pars are its
        /// index arguments. A missing property throws, unlike in SetProp.
        /// </summary>
        public static object GetProp(object obj, String propName, Type[] types, object[] pars)
        {
            var p = (types == null)
                ? obj.GetType().GetProperty(propName)
                : obj.GetType().GetProperty(propName, types);
            if (p == null)
            {
                throw new Exception("Property " + obj.GetType().ToString() + "." + propName + " not found.");
            }
            // object (value)    Type: System.Object
            // The property value for obj.
            return p.GetValue(obj, pars);
        }

        public static object GetProp(object obj, String propName)
        {
            return GetProp(obj, propName, null, null);
        }

        /// <summary>
        /// Writes a property found by case-insensitive name among public and non-public, instance
        /// and static members. When nothing matches, the call does nothing.
        /// </summary>
        public static void SetProp(object obj, String propName, object objVal)
        {
            var p = obj.GetType()
                .GetProperty(propName
                    , System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Static
                    | System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.IgnoreCase
                    );
            if (p != null)
            {
                p.SetValue(obj, objVal, null);
            }
        }

        /// <summary>
        /// Asks the global assembly cache for the file path of the named assembly; returns null
        /// when the query reports failure.
        /// </summary>
        public static string GetAssemblyPath(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }

            // The path buffer is preallocated as 1024 NUL characters for the native side to fill,
            // and cchBuf states that size.
            AssemblyInfo pAssemblyInfo = new AssemblyInfo();
            pAssemblyInfo.cchBuf = 1024;
            pAssemblyInfo.currentAssemblyPath
                = new string('\0', pAssemblyInfo.cchBuf);

            IAssemblyCache ac;
            // A negative HRESULT signals failure for both the cache creation and the query.
            int hr = CreateAssemblyCache(out ac, 0);
            if (hr >= 0)
            {
                hr = ac.QueryAssemblyInfo(0, name, ref pAssemblyInfo);
                if (hr < 0)
                {
                    return null;
                }
            }
            return pAssemblyInfo.currentAssemblyPath;
        }
    }
}
