/*
 * Command-line entry point that collects option values into static fields, connects through
 * DDLLoader and writes one object's script to standard output. Main parses the arguments and
 * prints a header unless -l is given. It lowercases the object type and defaults the schema to dbo
 * before calling GetDDL. Loader diagnostics and uncaught errors go to standard error;
 * IsHandleException shortens the messages for missing files and connection failures.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace saDDL
{
    class saDDL
    {
        static string serverName = "";
        static string databaseName = "";
        static string userName = "";
        static string userPassword = "";
        static string schemaName = "";
        static string objectType = "";
        static string objectName = "";
        /// <summary>
        /// Tracing is on only when this value starts with a lowercase y.
        /// </summary>
        static string logState = "";

        static void Header()
        {
            var fileVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            Console.WriteLine("==================================================");
            Console.WriteLine("SQL Assistant " + fileVersion.ProductVersion.ToString());
            Console.WriteLine("Copyright (c) 2006-2016 ZenroVia Technologies, Inc.");
            Console.WriteLine("==================================================");
            Console.WriteLine();
        }

        static void Help()
        {
            Header();

            Console.WriteLine("Command Line Format:");
            Console.WriteLine("saddl [option1][option2][option3]...");
            Console.WriteLine("--------------------------------------------------------------------------");
            Console.WriteLine("Option             Description");
            Console.WriteLine("--------------------------------------------------------------------------");

            Console.WriteLine("-c serverName      server name");
            Console.WriteLine("-u userName        user name, if absent => windows authentication");
            Console.WriteLine("-p userPassword    user password");

            Console.WriteLine("-d databaseName    database name");
            Console.WriteLine("-s schemaName      schema name");
            Console.WriteLine("-t objectType      object type (table, view, procedure, function, synonym)");
            Console.WriteLine("-o objectName      object name");
            Console.WriteLine("-m logMode         log mode (yes)");
            Console.WriteLine("-h                 show help");
            Console.WriteLine();
        }

        static void Main(string[] args)
        {
            bool isExec = false;
            // The value '*' means the next token should be an option; any other value is the
            // option letter whose value the next token supplies.
            char c      = '*';
            foreach (string arg in args)
            {
                if (c == '*')
                {
                    // Options start with - or /, and only their second character counts, so -con
                    // works the same as -c. Any other token in this position is skipped.
                    if (arg.Length > 1 && (arg[0] == '-' || arg[0] == '/'))
                    {
                        c = arg[1];    
                        if (c == 'h' || c == '?')
                        {
                            Help();
                            return;
                        }
                        // -l takes no value and suppresses the header, leaving standard output to
                        // the script alone.
                        if (c == 'l')
                        {
                            isExec = true;
                            c = '*';
                        }
                    }
                    continue;
                }
                // The token is the value for option c. Unknown letters and n, q and r consume the
                // token and drop it. For example, -c srv1 -t TABLE -o Orders sets serverName to
                // srv1, objectType to TABLE (lowercased later) and objectName to Orders.
                switch(c)
                {
                    //server name
                    case 'c': serverName = arg; break;
                    case 'u': userName = arg; break;
                    case 'p': userPassword = arg; break;   
                    case 'd': databaseName = arg; break;
                    case 's': schemaName = arg; break;
                    case 't': objectType = arg; break;
                    case 'o': objectName = arg; break;
                    case 'm': logState = arg; break;
                    case 'n': break;
                    case 'q': break;
                    case 'r': break;
                }
                c = '*';
            }

            if (!isExec)
            {
                Header();
            }

            objectType = objectType.ToLower();
            if (schemaName == "")
            {
                schemaName = "dbo";
            }

            try
            {
                // Script text goes out in the system code page instead of the console default;
                // a UTF-8 one (Mono) goes without the byte order mark, which would lead the script.
                Console.OutputEncoding = System.Text.Encoding.Default.CodePage == 65001
                    ? new System.Text.UTF8Encoding(false) : System.Text.Encoding.Default;
                GetDDL();
            }
            catch (Exception e)
            {
                if (!IsHandleException(e))
                { 
                    Console.Error.WriteLine(e.ToString());
                }
            }
        }

        /// <summary>
        /// Matches by type name only, so SMO exception types need no compile-time reference. It
        /// walks the InnerException chain and prints a short message for the first known type.
        /// Returning false leaves Main to print the full exception text.
        /// </summary>
        static bool IsHandleException(Exception ex)
        {
            switch (ex.GetType().Name)
            {
                case "FileNotFoundException":
                    Console.Error.WriteLine("DLL Error: " + ex.Message);
                    return true;
                case "ConnectionException":
                case "ConnectionFailureException":
                    Console.Error.WriteLine("Connection error: " + ex.Message);
                    return true;
            }
            if (ex.InnerException == null)
            {
                return false;
            }
            return IsHandleException(ex.InnerException);
        }

        /// <summary>
        /// Returns a GO line framed by line breaks, the same separator DDLLoader appends after each
        /// statement.
        /// </summary>
        static String AddGo()
        {
            String result = "";
            result += Environment.NewLine;
            result += "GO";
            result += Environment.NewLine;
            return result;
        }

        /// <summary>
        /// Strips the default collation clause from CREATE TABLE text when the object type is
        /// table, the same rule DDLLoader applies.
        /// </summary>
        static String RemoveDefCollate(String s, String defCollate)
        { 
            String result = s;
            if (objectType == "table" 
            && s.StartsWith("CREATE TABLE"))
            { 
                result = s.Replace(defCollate, " ");
            }
            return result;
        }

        /// <summary>
        /// Writes to standard output, so with tracing on, the trace lines mix into the script text.
        /// </summary>
        static void LogTrace(String caption, String msg)
        {
            if (logState.StartsWith("y"))
            { 
                Console.WriteLine(caption + ": " + msg);
            }
        }

        static void GetDDL() 
        {
            LogTrace("Begin Get DDL", "...");

            if (serverName == "")
            {
                throw new Exception("Server name is not specified");
            }

            var loader = new SytaFen.DDLLoader();

            LogTrace("Load assemblies", "...");

            // A nonzero result means a Server object exists; if GetDDL then fails, it returns an
            // empty string and nothing is written.
            if (loader.SetConnection(serverName, userName, userPassword) != 0)
            { 
                LogTrace("Get DDL", "...");

                // Don't Add "\r\n" at the end, Otherwise ISQL during batch execute
                // will append  "\r\n" after ISQL prompt.
                Console.Write(loader.GetDDL(databaseName, schemaName, objectType, objectName));
            }

            // The loader's record is printed without a trailing line break, and even after
            // success, when it holds the loaded assembly paths.
            String s = loader.LastError();
            if (s != "")
            {
                Console.Error.Write(s);
            }
        }
    }
}
