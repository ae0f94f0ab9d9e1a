/*
 * Log formats a message, appends it as a line to a file on external storage and echoes it to the
 * console; CreateXml builds an XML document holding only a named root after a utf-8 declaration.
 */
using Android.OS;
using System;
using System.IO;
using System.Xml;

namespace DevOperate
{
    public static class DevExtHelper
    {
        public static void Log(this string fmt, params object[] args)
        {
            string logPath = Android.OS.Environment.ExternalStorageDirectory.Path + "/log_tc.txt";
            
            // Creates an empty file when missing; the using block closes it before the append
            // stream opens it.
            if (!File.Exists(logPath))
            {

                using (FileStream logFile = new FileStream(logPath, System.IO.FileMode.Create))
                {
                }
            }
            using (FileStream logFile = new FileStream(logPath, System.IO.FileMode.Append))
            {
                using (StreamWriter writer = new StreamWriter(logFile))
                {
                    logFile.Seek(0, SeekOrigin.End);
                    // A placeholder with no matching argument, such as {1} with one argument,
                    // makes string.Format throw before anything is written.
                    var msg = string.Format(fmt, args);
                    writer.WriteLine(msg);
                    Console.WriteLine(msg);
                }
            }
        }

        public static System.Xml.XmlDocument CreateXml(string rootName, out XmlElement root)
        {
            var xmlDoc = new System.Xml.XmlDocument();
            // rootName goes into the markup unescaped, so an invalid XML name makes LoadXml throw.
            xmlDoc.LoadXml($"<{rootName}></{rootName}>");
            XmlDeclaration declaration = xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            root = xmlDoc.DocumentElement;
            // Inserting before the root makes the declaration the document's first node.
            xmlDoc.InsertBefore(declaration, root);
            return xmlDoc;
        }
    }
}
