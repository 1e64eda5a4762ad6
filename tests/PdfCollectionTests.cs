/*
 * Tests PdfCollection against real PDFs that the Pdfs helper writes into a temporary folder. The
 * constructor subscribes to the collection's events and logs them as "error", "p<N>" and "done",
 * so each test can compare the exact sequence of notifications. AnswerPasswords scripts the
 * password prompt, and Pdfs.Pages reads back which source pages a merged file holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using iTextSharp.text.pdf;
using Xunit;

namespace SOLTATOR.Models.Tests
{
    public class PdfCollectionTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own folder, collection
        /// and event log.
        /// </summary>
        private readonly Pdfs pdfs = new Pdfs();
        private readonly PdfCollection collection = new PdfCollection();
        private readonly List<string> events = new List<string>();

        public PdfCollectionTests()
        {
            collection.OperationException += (s, e) => events.Add("error");
            collection.OperationProgressChanged += (s, p) => events.Add(string.Format("p{0}", p));
            collection.OperationCompleted += (s, e) => events.Add("done");
        }

        /// <summary>
        /// xUnit calls Dispose after each test, which deletes the temporary folder and every PDF
        /// written into it.
        /// </summary>
        public void Dispose()
        {
            pdfs.Dispose();
        }

        /// <summary>
        /// Answers PasswordNeeded with the given passwords in turn, and cancels when they run out.
        /// </summary>
        private List<int> AnswerPasswords(params string[] passwords)
        {
            // Records the NumberOfTry of every prompt, so tests can check how often the collection
            // asked and in what order.
            List<int> tries = new List<int>();
            collection.PasswordNeeded += (s, e) =>
            {
                tries.Add(e.NumberOfTry);
                // NumberOfTry indexes the scripted passwords. With ("wrong", "secret"), try 0 gets
                // "wrong" and try 1 gets "secret". With ("wrong") alone, try 1 falls past the end
                // and cancels.
                if (e.NumberOfTry < passwords.Length)
                    e.Document.Password = passwords[e.NumberOfTry];
                else
                    e.IsCanceled = true;
            };
            // The list is empty when returned and fills while AddFile runs, since the handler
            // stays attached.
            return tries;
        }

        [Fact]
        public void AddFile_ReadsEachFile_AndReportsWhatDoesNotOpen()
        {
            collection.AddFile(pdfs.Write("a", 3));
            collection.AddFile(pdfs.Write("b", 2));
            // The text file has a .pdf name, so this checks that content that does not parse is
            // rejected despite the extension.
            string notPdf = Path.Combine(pdfs.Folder, "text.pdf");
            File.WriteAllText(notPdf, "no pdf here");
            collection.AddFile(Path.Combine(pdfs.Folder, "missing.pdf"));
            collection.AddFile(notPdf);

            Assert.Equal(new[] { "a", "b" }, collection.Documents.Select(d => d.Name));
            Assert.Equal(new[] { "a", "b" }, collection.Documents.Select(d => d.BookmarkName));
            Assert.Equal(new uint[] { 3, 2 }, collection.Documents.Select(d => d.TotalPages));
            Assert.Equal(5u, collection.TotalPagesCount);
            Assert.False(collection.Documents[0].IsPasswordProtected);
            // One error per file that fails to open, the missing one and the text one. AddFile
            // raises no progress or completion events.
            Assert.Equal(new[] { "error", "error" }, events);
        }

        [Fact]
        public void AddFile_AsksForThePasswordUntilItOpens()
        {
            List<int> tries = AnswerPasswords("wrong", "secret");
            collection.AddFile(pdfs.Write("c", 2, "secret"));

            Assert.Equal(new[] { 0, 1 }, tries);
            PdfDocument document = Assert.Single(collection.Documents);
            Assert.True(document.IsPasswordProtected);
            Assert.Equal(2u, document.TotalPages);
            // A wrong password followed by a right one raises no OperationException.
            Assert.Empty(events);
        }

        [Fact]
        public void AddFile_CanceledPasswordAddsNothing()
        {
            List<int> tries = AnswerPasswords("wrong");
            collection.AddFile(pdfs.Write("c", 2, "secret"));

            // Try 0 supplies "wrong", and try 1 cancels. A canceled file is not added to the
            // collection.
            Assert.Equal(new[] { 0, 1 }, tries);
            Assert.Empty(collection.Documents);
        }

        [Fact]
        public void RemoveFile_TakesOnlyItsOwnDocumentOut()
        {
            collection.AddFile(pdfs.Write("a", 3));
            collection.AddFile(pdfs.Write("b", 2));

            // A document that was never added leaves the collection and its page total unchanged.
            collection.RemoveFile(new PdfDocument());
            Assert.Equal(5u, collection.TotalPagesCount);
            collection.RemoveFile(collection.Documents[0]);
            Assert.Equal("b", Assert.Single(collection.Documents).Name);
            Assert.Equal(2u, collection.TotalPagesCount);
        }

        [Fact]
        public void MergeDocuments_CopiesAllPagesWithABookmarkEach()
        {
            // Only the protected "c" file prompts, and its first answer is the right one.
            AnswerPasswords("secret");
            collection.AddFile(pdfs.Write("a", 3));
            collection.AddFile(pdfs.Write("c", 2, "secret"));
            string output = Path.Combine(pdfs.Folder, "merged.pdf");

            collection.MergeDocuments(output, true);

            // One progress event per merged document, counted from 1, then a single completion
            // event.
            Assert.Equal(new[] { "p1", "p2", "done" }, events);
            // Pages of "a" come first (1 2 3), then those of "c" (1 2), in the order the files
            // were added.
            Assert.Equal(new[] { 1, 2, 3, 1, 2 }, Pdfs.Pages(output));
            PdfReader reader = new PdfReader(output);
            var bookmarks = SimpleBookmark.GetBookmark(reader);
            reader.Close();
            Assert.Equal(new[] { "a", "c" }, bookmarks.Select(b => (string)b["Title"]));
            // The first word of a bookmark's Page entry is its page number. "c" starts at page 4
            // because "a" fills pages 1 to 3.
            Assert.Equal(new[] { "1", "4" }, bookmarks.Select(b => ((string)b["Page"]).Split(' ')[0]));
        }

        [Fact]
        public void MergeDocuments_WithoutBookmarksAddsNone()
        {
            collection.AddFile(pdfs.Write("a", 3));
            string output = Path.Combine(pdfs.Folder, "merged.pdf");

            collection.MergeDocuments(output, false);

            Assert.Equal(new[] { 1, 2, 3 }, Pdfs.Pages(output));
            PdfReader reader = new PdfReader(output);
            Assert.Null(SimpleBookmark.GetBookmark(reader));
            reader.Close();
        }
    }
}
