/*
 * Writes a report file for every exception that escapes the WPF dispatcher, under a CrashReports
 * folder in local application data. The handler builds one text from the full exception, the
 * message of the innermost exception and the base exception. It encodes that text as UTF-8 and
 * writes it to a file named by a new GUID. The static flag decides whether the file is a
 * gzip-compressed .gz or a plain .log. The event is never marked handled, and any failure while
 * writing the report is swallowed.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace Telvoro.TubeBox.UI
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        /// <summary>
        /// When true, each report is gzip-compressed and gets a .gz name; otherwise it is plain
        /// text with a .log name. It is static and internal, so it applies to every report and can
        /// be set anywhere in the assembly before a crash happens.
        /// </summary>
        internal static bool CompressCrashLog = false;

        public App()
        {
            // The handler is hooked to the running application when App is constructed, so it
            // covers exceptions raised on the UI dispatcher from then on.
            Application.Current.DispatcherUnhandledException +=
                new DispatcherUnhandledExceptionEventHandler(OnUnhandledException);
        }
        
        private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Everything is inside one try with an empty catch, so a failing disk write or folder
            // creation never throws out of the crash handler itself.
            try
            {
                string errorFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) +
                                     @"\Telvoro\CrashReports";

                // CreateDirectory also creates the missing parent folder, so a first crash on a
                // fresh machine still gets its report.
                if (!Directory.Exists(errorFolder))
                {
                    Directory.CreateDirectory(errorFolder);
                }

                // Placeholders: {0} is the full exception text, {1} a newline (pairs give blank
                // lines between sections), {2} the innermost message and {3} the base exception's
                // full text.
                string crashText = String.Format("{0}{1}{1}Inner Exception :{1}{1}{2}{1}{1}Base Exception :{1}{1}{3}",
                                                e.Exception,
                                                Environment.NewLine,
                                                GetMostInnerExceptionMessage(e.Exception),
                                                 
                                                e.Exception.GetBaseException()
                                   );
                var contentBuffer = Encoding.UTF8.GetBytes(crashText);

                if (CompressCrashLog)
                {
                    // A new GUID per report keeps names distinct, so earlier reports are not
                    // overwritten even though OpenOrCreate would reuse an existing file.
                    string fileName = string.Format("{0}.gz", Guid.NewGuid());
                    string fullPath = Path.Combine(errorFolder, fileName);

                    // The report is compressed into memory; closing the GZipStream writes its end, so
                    // the bytes are taken after that.
                    using (var zippedStream = new MemoryStream())
                    {
                        using (GZipStream gzip = new GZipStream(zippedStream, CompressionMode.Compress))
                        {
                            gzip.Write(contentBuffer, 0, contentBuffer.Length);
                        }
                        byte[] arr = zippedStream.ToArray();

                        using (var fs = new FileStream(fullPath, FileMode.OpenOrCreate))
                        {
                            fs.Write(arr, 0, arr.Length);
                            fs.Flush();
                            fs.Close();
                        }
                    }
                }
                else
                {
                    string fileName = string.Format("{0}.log", Guid.NewGuid());
                    string fullPath = Path.Combine(errorFolder, fileName);

                    using (var fs = new FileStream(fullPath, FileMode.OpenOrCreate))
                    {
                        fs.Write(contentBuffer, 0, contentBuffer.Length);
                        fs.Flush();
                        fs.Close();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Recurses down the InnerException chain and returns the last message. For example, A
        /// wrapping B wrapping C yields C's message; an exception with no inner one yields its own
        /// message.
        /// </summary>
        private string GetMostInnerExceptionMessage(Exception e)
        {
            if (e.InnerException != null)
            {
                return GetMostInnerExceptionMessage(e.InnerException);
            }
            return e.Message;
        }
    }
}
