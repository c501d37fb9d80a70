/*
 * Replaces an installed Loader360 with the files staged in the folder this program runs from, then
 * restarts it. It first checks that both the installed and the staged Loader360.exe exist. It then
 * kills any running Loader360 process and waits until the installed exe can be opened for writing.
 * Finally it moves every staged file except the updater's own over the install folder.
 */
using System.Linq;
using System;
using System.Diagnostics;
using System.Threading;
using System.IO;

namespace Updater360
{
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("██╗░░░░░░█████╗░░█████╗░██████╗░███████╗██████╗░██████╗░░█████╗░░█████╗░\n██║░░░░░██╔══██╗██╔══██╗██╔══██╗██╔════╝██╔══██╗╚════██╗██╔═══╝░██╔══██╗\n██║░░░░░██║░░██║███████║██║░░██║█████╗░░██████╔╝░█████╔╝██████╗░██║░░██║\n██║░░░░░██║░░██║██╔══██║██║░░██║██╔══╝░░██╔══██╗░╚═══██╗██╔══██╗██║░░██║\n███████╗╚█████╔╝██║░░██║██████╔╝███████╗██║░░██║██████╔╝╚█████╔╝╚█████╔╝\n╚══════╝░╚════╝░╚═╝░░╚═╝╚═════╝░╚══════╝╚═╝░░╚═╝╚═════╝░░╚════╝░░╚════╝░");
            Console.WriteLine();
            var localPath = AppDomain.CurrentDomain.BaseDirectory + "\\";
            var installPath = localPath.Replace(Path.DirectorySeparatorChar + "update", "");
            var loaderExe = "Loader360.exe";

            if( !File.Exists(installPath + loaderExe) ) {
                Console.WriteLine("Unable to find the existing Loader.");
                return;
            }

            if( !File.Exists(localPath + loaderExe) ) {
                Console.WriteLine($"Unable to find the updated Loader ({localPath + loaderExe}).");
                return;
            }

            Console.Write("Waiting for Loader to exit...");
            // Errors while listing or killing processes are ignored; the wait loop below still
            // blocks until the file is released.
            try {
                foreach( var process in Process.GetProcesses() ) {
                    if( process.ProcessName == "Loader360" ) {
                        Console.WriteLine("Stopping the Loader...");
                        process.Kill();
                    }
                }
            } catch(Exception) {
            }
            // Opening for write fails with IOException while the exe is still locked, so this
            // retries every 100 ms with no timeout.
            while(true) {
                Thread.Sleep(100);
                try {
                    using(var stream = File.OpenWrite(installPath + loaderExe)) {
                        stream.Close();
                        break;
                    }
                } catch( IOException ) {
                }
            }

            var files = Directory.EnumerateFiles(localPath);
            Console.WriteLine($"Found {files.Count()} files to copy.");
            foreach( string currentFile in files ) {
                // Skips the updater's own files, which are in use while it runs.
                if( currentFile.Contains(@"Updater360.") ) continue;
                
                // Stripping localPath leaves the relative file name, which is then appended to
                // installPath.
                var localDest = installPath + currentFile.Replace(localPath, "");
                // Without an update folder both paths are equal and the file is already in place.
                if( localDest == currentFile ) continue;
                
                Console.Write($"Moving {currentFile}...");
                // File.Move throws if the destination exists, so the old file is deleted first.
                if( File.Exists(localDest) ) {
                    File.Delete(localDest);
                }
                File.Move(currentFile, localDest);
                Console.Write($"Ok\n");
            }
            Console.WriteLine("Ok");
            Process.Start(installPath + loaderExe);
        }
    }
}
