/*
 * Copies text that another process appends to a source file into a target file that this object
 * owns. The target is recreated at construction. A caller then opens a source, calls the copy
 * method repeatedly while the source grows, and closes the source before opening the next one.
 * WriteLine inserts the caller's own lines between copied blocks, and Dispose closes whatever
 * streams are still open.
 */
using System;
using System.IO;
using System.Threading;

namespace LANNOLOR.MHydro.Application
{
    internal class LogFileCloner : IDisposable
    {
        #region IDisposable Members

        private bool disposed = false;

        StreamWriter _swTargetLogFile;
        StreamReader _srSourceLogFile;

        /// <summary>
        /// Any existing target is removed first, so each run starts with an empty file.
        /// </summary>
        public LogFileCloner(string sTargetLogFile)
        {
            if (File.Exists(sTargetLogFile))
            {
                File.Delete(sTargetLogFile);
            }

            _swTargetLogFile = new StreamWriter(sTargetLogFile);
        }

        ~LogFileCloner()
        {
            Dispose(false);
        }

        public void OpenSourceLogFile(string sourceLogfile)
        {

            // Polls every 150 ms. cnt counts failed checks and the exception comes on the 201st,
            // so a source that never appears fails after about 30 s (201 × 150 ms).
            int cnt = 0;
            bool exists = false;
            while (!exists)
            {
                exists = File.Exists(sourceLogfile);
                if (!exists)
                {
                    Thread.Sleep(150);//150 msec
                    cnt++;
                    if (cnt > 200)
                    {
                        throw new Exception("Failure: Logfile '" + sourceLogfile + "' was not created!\n");
                    }
                }
            }
            // ReadWrite sharing lets the writing process keep the file open and keep appending
            // while it is read here.
            FileStream fsLogFile = new FileStream(sourceLogfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _srSourceLogFile = new StreamReader(fsLogFile);
        }

        public void CloneSourceLogFileToEndOfStream()
        {
            // Copies only when the file has grown past the reader's stream position. ReadToEnd
            // then takes everything available, and the next call continues from there.
            long lastpos = _srSourceLogFile.BaseStream.Position;
            long endpos = _srSourceLogFile.BaseStream.Length;
            if (endpos > lastpos)
            {
                string cont = _srSourceLogFile.ReadToEnd();
                if (cont != null)
                {
                    _swTargetLogFile.Write(cont);
                    // Flushing after each block makes copied text visible in the target at once,
                    // not only when it is closed.
                    _swTargetLogFile.Flush();
                }
            }
        }

        public void CloseSourceLogFile()
        {
            if (_srSourceLogFile != null)
            {
                _srSourceLogFile.Close();
                _srSourceLogFile = null;
            }

        }

        public void WriteLine(string txt)
        {
            _swTargetLogFile.WriteLine(txt);
            _swTargetLogFile.Flush();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (_srSourceLogFile != null)
                {
                    _srSourceLogFile.Close();
                    _srSourceLogFile = null;
                }
                if (_swTargetLogFile != null)
                {
                    _swTargetLogFile.Close();
                    _swTargetLogFile = null;
                }
            }
            // Both the public Dispose and the finalizer route here, and the flag makes any later
            // call do nothing.
            disposed = true;
        }

        #endregion
    }
}
