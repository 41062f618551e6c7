/*
 * Tracks temporary files so they can be deleted together. AddTemporaryFile wraps a path in a
 * TempFile and pushes it on a static stack; DeleteAllTempFiles disposes each entry, which deletes
 * its file, newest first, and then empties the stack.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SpaceClaim.Api.V251;
using SpaceClaim.Api.V251.Extensibility;

namespace SelsaTo
{
    internal static class TempFileManager
    {
        private class TempFile : IDisposable
        {
            public TempFile(string filePath)
            {
                m_path = filePath;
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// The disposed flag makes repeated calls do nothing; the file is deleted whether or
            /// not disposing is true.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposed)
                    return;
                if (disposing)
                {
                    handle.Dispose();
                }
                File.Delete(m_path);
                disposed = true;
            }

            public string Path { get { return m_path; } }
            private string m_path = "";

            private System.Runtime.InteropServices.SafeHandle handle = new Microsoft.Win32.SafeHandles.SafeFileHandle(IntPtr.Zero, true);
            private bool disposed = false;
        }
        private static Stack<TempFile> m_activeTempFiles = new Stack<TempFile>();

        public static void AddTemporaryFile(string filepath)
        {
            m_activeTempFiles.Push(new TempFile(filepath));
        }

        public static void DeleteAllTempFiles()
        {
            foreach (var file in m_activeTempFiles)
            {
                file.Dispose();
            }
            m_activeTempFiles.Clear();
        }

        /// <summary>
        /// Only builds a random name with the given extension in the temp folder; the file is not
        /// created or registered.
        /// </summary>
        public static string GenerateTempFileName(string postfix)
        {
            var path = System.IO.Path.GetTempPath() + System.IO.Path.DirectorySeparatorChar +
                        System.IO.Path.GetRandomFileName() + "." + postfix;
            return path;
        }

    }

}
