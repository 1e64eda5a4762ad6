/*
 * Merges the PDF files named on the command line into the file named by the first argument, adding
 * one bookmark per source file. Console handlers are attached to the collection before any file is
 * added, so password prompts appear while files are being added. Progress and error messages then
 * appear during the merge.
 */
using System;
using SOLTATOR.Models;

namespace SOLTATOR.Example
{
    /// <summary>
    /// Adds the given PDF files to a PdfCollection and merges them, with a bookmark per file:
    /// dotnet run --project example -- OUTPUT.pdf FILE.pdf ...
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The output path and at least one input are both required; with fewer arguments only
            // the usage line is printed.
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: dotnet run --project example -- OUTPUT.pdf FILE.pdf ...");
                return;
            }
            PdfCollection collection = new PdfCollection();
            collection.PasswordNeeded += (sender, e) =>
            {
                Console.Write(string.Format("Password for {0} (an empty line cancels): ", e.Document.Name));
                string password = Console.ReadLine();
                // ReadLine returns null at the end of input, so a closed console cancels just as
                // an empty line does.
                if (string.IsNullOrEmpty(password))
                    e.IsCanceled = true;
                else
                    e.Document.Password = password;
            };
            collection.OperationProgressChanged += (sender, progress) => Console.WriteLine(string.Format("Progress: {0}", progress));
            collection.OperationException += (sender, e) => Console.WriteLine(string.Format("Error: {0}", e.Exception.Message));
            collection.OperationCompleted += (sender, e) => Console.WriteLine("Completed");

            // Starts at 1 because args[0] is the output path.
            for (int i = 1; i < args.Length; i++)
                collection.AddFile(args[i]);
            foreach (PdfDocument document in collection.Documents)
                Console.WriteLine(document);
            Console.WriteLine(string.Format("Total pages: {0}", collection.TotalPagesCount));
            // Passing true asks for a bookmark per source document, as the merge test checks.
            collection.MergeDocuments(args[0], true);
        }
    }
}
