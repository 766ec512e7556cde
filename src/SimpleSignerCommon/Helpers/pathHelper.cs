/*
 * Returns the executing assembly's directory with a trailing backslash, unescaping its file URI so
 * escaped characters such as spaces come back.
 */
using System.IO;

namespace SimpleSignerCommon.Helpers
{
    using System;
    using System.Reflection;

    public class pathHelper
    {
        public static String getLocalFolder()
        {

            String thisExe = Assembly.GetExecutingAssembly().CodeBase;

            UriBuilder uri = new UriBuilder(thisExe);
            string path = Uri.UnescapeDataString(uri.Path);
            return Path.GetDirectoryName(path) + "\\";
        }
    }

}
