/*
 * Looks up command-line flags by exact, case-sensitive equality with each argument. isFlagExist
 * reports whether a flag is present. getFlagValue returns the argument that follows the first
 * occurrence of a flag.
 */
using System;

namespace BTAnalyzer
{
    class Argument
    {
        public bool isFlagExist(string[]args, string option)
        {
            // Any match, even a repeated flag, counts as present.
            var result = Array.FindAll(args, s => s.Equals(option));
            if (result.Length < 1)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns false with flagValue null when the option is absent. For {"-etl","a.etl"} it
        /// yields "a.etl". The next argument is taken as is, even if it is another flag. An option
        /// in the last position throws ArgumentNullException, named after the option.
        /// </summary>
        public bool getFlagValue(string[]args, string option, ref string flagValue)
        {
            flagValue = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals(option))
                {
                    if (i + 1 < args.Length)
                    {
                        flagValue = args[i + 1];
                        return true;

                    }
                    else throw new ArgumentNullException(option);
                }
            }
            return false;

        }
    }
}
