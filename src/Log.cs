/*
 * Keeps a plain-text log file: the constructor makes sure the file exists, creating its folder if
 * needed, and Write appends one line per call.
 */
using System;
using System.IO;

namespace IMSAppDataExecutable
{
    internal class Log
    {
        /// <summary>
        /// Static, so every Log instance shares the path of whichever instance was constructed
        /// last.
        /// </summary>
        private static string LogFile;
        //Constructor 
        public Log(string logFile)
        {
            LogFile = logFile;
            if (!File.Exists(LogFile))
            {
                try
                {
                    StreamWriter sw = File.CreateText(LogFile);
                    sw.Close();

                }
                catch (DirectoryNotFoundException)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(LogFile));
                    StreamWriter sw2 = File.CreateText(LogFile);
                    sw2.Close();
                }
            }

        }

        public void Write(string text)
        {

            // Opens and closes the file on every call.
            using (StreamWriter sw = File.AppendText(LogFile))
            {
                sw.WriteLine(text);
            }

        }

    }
}
