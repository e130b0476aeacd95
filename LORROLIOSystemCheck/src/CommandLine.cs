/*
 * Holds the parsed command-line arguments. FileName keeps only the first value it is given, while
 * AutoClose and Silent also treat any value other than "true" as the file name and write it
 * directly.
 */
using Garranix.Classes;

namespace Garranix.Tools
{
    public class CommandLine : ICmdLineClass
    {
       string _autoClose;
        [Argument(new[] { "AutoClose" }, HelpText = "")]
        public string AutoClose { get { return _autoClose;    }
                                         // Overwrites whatever FileName already held, even a value
                                         // that was set first.
                                         set { _autoClose = value; if (value!="true") _fileName = value; } }

       string _silent;
       [Argument(new[] { "Silent" }, HelpText = "")]
       public string Silent { get { return _silent; } set { _silent = value; if (value!="true") _fileName = value; }
       }


       string _fileName;
        [Argument(new[] { "FileName", "f" }, HelpText = "")]
       public string FileName { get { return _fileName;}
                              set {if (_fileName == null)
                                       _fileName = value;
                                   }
       }


        public string GetHelpDescription()
        {
                return "SystemChecks commandline";
        }
    }
}
