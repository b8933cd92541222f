using System;
using System.Linq;

namespace Zalvalin.Basics {

    /// <summary>
    /// Encapsulates the command line arguments.
    /// </summary>
    public class CommandLine {

        #region Methods

        /// <summary>
        /// Gets the value of the argument from the command line, i.e.
        /// if the application is invoked with the following args: /startup 14 /shutdown 18 /nextinst 26 /autostartonly
        /// then the method called with ("/startup") would return "14"
        /// </summary>
        /// <param name="arg">Argument for which the value should be obtained</param>
        /// <returns>Value of the argument</returns>
        public static string GetArgumentValue(params string[] arg) {
            // Element 0 is the program path, so it is compared like any other argument.
            var cmdLineArgs = Environment.GetCommandLineArgs();
            for(int i = 0; i < cmdLineArgs.Length; ++i) {
                var currArg = cmdLineArgs[i];
                // Any of the given names matches, compared case-insensitively using the current
                // culture.
                if(arg.Any(t => String.Compare(currArg, t, StringComparison.CurrentCultureIgnoreCase) == 0)) {
                    // When the matching name is the last argument, the name itself is returned as
                    // its value; for example "/autostartonly" at the end returns "/autostartonly".
                    return i < cmdLineArgs.Length - 1 ? cmdLineArgs[i + 1] : cmdLineArgs[cmdLineArgs.Length - 1];
                }
            }
            // A missing argument gives an empty string, never null.
            return "";
        }

        #endregion

    }
}
