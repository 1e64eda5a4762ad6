/*
 * Tests the splitting and extraction methods of PdfDocument. Each test writes a source PDF, adds
 * it through a fresh PdfCollection with Add, and calls one method that writes into the "out"
 * subfolder. Written then lists each output file with the source pages it holds, which the test
 * compares with the expected names and pages. The document's events are logged as "error", "p<N>"
 * and "done".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace SOLTATOR.Models.Tests
{
    public class PdfDocumentTests : IDisposable
    {
        private readonly Pdfs pdfs = new Pdfs();
        private readonly List<string> events = new List<string>();
        private readonly string output;

        public PdfDocumentTests()
        {
            // A separate subfolder keeps the source PDF, which sits in Folder, out of the listing
            // that Written makes.
            output = Directory.CreateDirectory(Path.Combine(pdfs.Folder, "out")).FullName;
        }

        public void Dispose()
        {
            pdfs.Dispose();
        }

        /// <summary>
        /// Adds the file through a PdfCollection, answering PasswordNeeded with password, and records
        /// the document's events.
        /// </summary>
        private PdfDocument Add(string path, string password = null)
        {
            PdfCollection collection = new PdfCollection();
            // Supplies the same password on every try.
            collection.PasswordNeeded += (s, e) => e.Document.Password = password;
            collection.AddFile(path);
            PdfDocument document = Assert.Single(collection.Documents);
            // The handlers are attached to the document, not the collection, so the log holds only
            // this document's operations.
            document.OperationException += (s, e) => events.Add("error");
            document.OperationProgressChanged += (s, p) => events.Add(string.Format("p{0}", p));
            document.OperationCompleted += (s, e) => events.Add("done");
            return document;
        }

        /// <summary>
        /// Each file written into the output folder, with the source pages it holds.
        /// </summary>
        private string[] Written()
        {
            // Files are sorted by path so the listing's order does not depend on the order in
            // which the file system returns them.
            return Directory.GetFiles(output).OrderBy(f => f)
                .Select(f => string.Format("{0}: {1}", Path.GetFileName(f), string.Join(" ", Pdfs.Pages(f))))
                .ToArray();
        }

        [Fact]
        public void SplitIntoParts_WritesEqualPartsIntoTheFolder()
        {
            Add(pdfs.Write("b", 10)).SplitIntoParts(output, 3);

            // Ten pages in three parts give 3, 3 and 4 pages; the last part takes the remainder.
            Assert.Equal(new[] { "b 1.pdf: 1 2 3", "b 2.pdf: 4 5 6", "b 3.pdf: 7 8 9 10" }, Written());
            Assert.Equal(new[] { "p1", "p2", "p3", "done" }, events);
        }

        [Fact]
        public void SplitByExpression_WritesOneFilePerPart()
        {
            // Spaces around numbers, dashes and commas are accepted. Each comma-separated item
            // becomes one file named after its range.
            Add(pdfs.Write("b", 10)).SplitByExpression(output, " 1 - 3 , 5");

            Assert.Equal(new[] { "b 1-3.pdf: 1 2 3", "b 5.pdf: 5" }, Written());
            Assert.Equal(new[] { "p1", "p2", "done" }, events);
        }

        [Fact]
        public void SplitByExpression_WritesNothingForAnEmptyOrBadExpression()
        {
            PdfDocument document = Add(pdfs.Write("b", 10));
            document.SplitByExpression(output, "");
            document.SplitByExpression(output, "0");
            // Neither an empty expression nor "0" raises any event.
            Assert.Empty(events);

            // The malformed range is reported as an error event, still ends with "done", and
            // leaves no file behind.
            document.SplitByExpression(output, "2-x");
            Assert.Empty(Written());
            Assert.Contains("error", events);
            Assert.Equal("done", events.Last());
        }

        [Fact]
        public void SplitDocument_WritesChunksOfNPages()
        {
            PdfDocument document = Add(pdfs.Write("b", 10));
            document.SplitDocument(output, 4);

            // Chunks of 4 from 10 pages give 1-4, 5-8 and 9-10. A name carries its range even when
            // the chunk is shorter.
            Assert.Equal(new[] { "b 1-4.pdf: 1 2 3 4", "b 5-8.pdf: 5 6 7 8", "b 9-10.pdf: 9 10" }, Written());
            Assert.Equal(new[] { "p1", "p2", "p3", "done" }, events);
            events.Clear();
            // A chunk size of zero is reported through events, error then done, rather than
            // thrown.
            document.SplitDocument(output, 0);
            Assert.Equal(new[] { "error", "done" }, events);
        }

        [Fact]
        public void SplitDocument_OpensAProtectedFileWithItsPassword()
        {
            // The password given at Add is kept by the document and used when the split reopens
            // the file. Single-page chunks are named "1-1" and "2-2".
            Add(pdfs.Write("c", 2, "secret"), "secret").SplitDocument(output, 1);

            Assert.Equal(new[] { "c 1-1.pdf: 1", "c 2-2.pdf: 2" }, Written());
            Assert.DoesNotContain("error", events);
        }

        [Fact]
        public void ExtractIgnoredPages_WritesThePagesNoRangeCovers()
        {
            PdfDocument document = Add(pdfs.Write("b", 10));
            document.ExtractIgnoredPages(output, "2-4, 7");
            // Pages 2 to 4 and 7 are covered, leaving 1, 5, 6, 8, 9 and 10.
            Assert.Equal(new[] { "b-Ignored Pages.pdf: 1 5 6 8 9 10" }, Written());

            document.ExtractIgnoredPages(output, "0");
            // "0" covers no page, so all ten are written, and the same file name is overwritten.
            Assert.Equal(new[] { "b-Ignored Pages.pdf: 1 2 3 4 5 6 7 8 9 10" }, Written());

            // When the ranges cover every page, the test expects an IOException to reach the
            // caller instead of an error event.
            Assert.Throws<IOException>(() => document.ExtractIgnoredPages(output, "1-10"));
        }
    }
}
