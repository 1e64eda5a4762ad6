/*
 * Keeps a list of PDF files with their page counts and merges them into one output PDF using
 * iTextSharp. AddFile opens each file once to count its pages, raising PasswordNeeded repeatedly
 * until a password opens the file or a handler cancels. MergeDocuments copies every page of each
 * document, in list order, into a PdfCopy, optionally adding a bookmark per document. It raises
 * OperationProgressChanged after each document and OperationCompleted at the end. Failures in both
 * methods are reported through OperationException rather than thrown, and the GetLast methods
 * return only the most recently subscribed handler of each event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace SOLTATOR.Models
{
    /// <summary>
    /// Provides access to the collection of PDF documents
    /// </summary>
    public class PdfCollection : IOperation
    {
        private String folderPath;

        /// <summary>
        /// List of the PDF documents
        /// </summary>
        private List<PdfDocument> documents;

        /// <summary>
        /// Invoked when the operation has been completed.
        /// </summary>
        private event OnOperationCompleted _operationCompleted;

        /// <summary>
        /// Invoked when the progress of the operation has changed.
        /// </summary>
        private event OnOperationProgressChanged _operationProgressChanged;

        /// <summary>
        /// Invoked when the document is (still) password protected.
        /// </summary>
        private event OnPasswordNeeded _passwordNeeded;

        /// <summary>
        /// Invoked when certain error has occurred.
        /// </summary>
        private event OnOperationException _operationException;

        /// <summary>
        /// Gets the total number of pages from all the PDF documents included in the collection
        /// </summary>
        public uint TotalPagesCount
        {
            // Sums the page counts that AddFile recorded; for example, documents of 3 and 5 pages
            // give 8. It is recomputed on every read.
            get
            {
                uint totalPages = 0;
                for (int i = 0; i < documents.Count; i++)
                    totalPages += documents[i].TotalPages;
                return totalPages;
            }
        }

        /// <summary>
        /// Gets the PDF documents.
        /// </summary>
        public List<PdfDocument> Documents
        {
            // Returns the live list rather than a copy, so caller changes affect TotalPagesCount
            // and the parameterless merge.
            get { return documents; }
        }

        /// <summary>
        /// Explicit accessors forward to private backing events so the class can raise them and
        /// read their invocation lists.
        /// </summary>
        public event OnOperationCompleted OperationCompleted
        {
            add { _operationCompleted += value; }
            remove { _operationCompleted -= value; }
        }

        public event OnOperationProgressChanged OperationProgressChanged
        {
            add { _operationProgressChanged += value; }
            remove { _operationProgressChanged -= value; }
        }

        public event OnPasswordNeeded PasswordNeeded
        {
            add { _passwordNeeded += value; }
            remove { _passwordNeeded -= value; }
        }

        public event OnOperationException OperationException
        {
            add { _operationException += value; }
            remove { _operationException -= value; }
        }

		/// <summary>
		/// Starting with an empty list keeps TotalPagesCount and the merge from hitting a null
		/// list.
		/// </summary>
		public PdfCollection()
		{
			documents = new List<PdfDocument>();
		}

        /// <summary>
        /// GetInvocationList returns handlers in subscription order, so Last is the most recently
        /// added one; with no subscribers the result is null.
        /// </summary>
        public OnOperationException GetLastOperationExceptionEvent()
        {
            if (_operationException != null)
            {
                return _operationException.GetInvocationList().Last() as OnOperationException;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern as GetLastOperationExceptionEvent, for PasswordNeeded.
        /// </summary>
        public OnPasswordNeeded GetLastPasswordNeededEvent()
        {
            if (_passwordNeeded != null)
            {
                return _passwordNeeded.GetInvocationList().Last() as OnPasswordNeeded;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern, for OperationCompleted.
        /// </summary>
        public OnOperationCompleted GetLastOperationCompletedEvent()
        {
            if (_operationCompleted != null)
            {
                return _operationCompleted.GetInvocationList().Last() as OnOperationCompleted;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Same pattern, for OperationProgressChanged.
        /// </summary>
        public OnOperationProgressChanged GetLastOperationProgressChangedEvent()
        {
            if (_operationProgressChanged != null)
            {
                return _operationProgressChanged.GetInvocationList().Last() as OnOperationProgressChanged;
            }
            else
            {
                return null;
            }
        }

		/// <summary>
		/// Merges all the documents in the collection into one PDF document
		/// </summary>
		/// <param name="addBookmarks">Add top-level bookmarks with the documents' names</param>
        public void MergeDocuments(String outputFile, bool addBookmarks)
        {
            // ToList merges a separate list, so adding or removing files during the merge does not
            // change what is merged.
            MergeDocuments(Documents.ToList(), outputFile, addBookmarks);
        }

        /// <summary>
        /// Adds a file (file path) to the collection of documents
        /// </summary>
        /// <param name="filePath">The path of the PDF file</param>
        public void AddFile(String filePath)
        {
            PdfDocument document = new PdfDocument();
            document.FullPath = filePath;
            // Name and BookmarkName both start as the file name without its extension; for
            // example, "C:\docs\report.pdf" gives "report".
            document.Name = Path.GetFileNameWithoutExtension(filePath);
            document.BookmarkName = Path.GetFileNameWithoutExtension(filePath);
            PdfReader reader = null;
            try
            {
                if (document.IsPasswordProtected)
                {
                    int numberOfTry = 0;
                    // Each pass raises PasswordNeeded with NumberOfTry 0, 1, 2 and so on; the
                    // handler is expected to set document.Password or IsCanceled.
                    while (reader == null)
                    {
                        PasswordNeededEventArgs e =
                            new PasswordNeededEventArgs()
                                {Document = document, IsCanceled = false, NumberOfTry = numberOfTry};
                        if (_passwordNeeded != null)
                            _passwordNeeded(this, e);
                        numberOfTry++;
                        if (e.IsCanceled)
                        {
                            // Cancelling leaves the file out of the collection and raises no
                            // OperationException.
                            return;
                        }
                        else
                        {
                            UTF8Encoding encoding = new UTF8Encoding();
                            // The password is passed to PdfReader as UTF-8 bytes; a null Password
                            // throws here and lands in the outer catch.
                            byte[] password = encoding.GetBytes(document.Password);
                            try
                            {
                                // A wrong password is swallowed, so the loop asks again with a
                                // higher NumberOfTry.
                                reader = new PdfReader(filePath, password);
                            }
                            catch (BadPasswordException)
                            {
                            }
                        }
                    }
                }
                else
                {
                    reader = new PdfReader(filePath);
                }
                // Only the page count is kept; the reader is closed and the file is reopened when
                // merging.
                document.TotalPages = Convert.ToUInt32(reader.NumberOfPages);
                reader.Close();
                // Files are added only after they open successfully, so failed files never enter
                // the list.
                documents.Add(document);
            }
            catch (Exception e)
            {
                // Errors are dropped silently when nobody subscribes.
                if (_operationException != null)
                {
                    _operationException(this, new OperationExceptionEventArgs(){Exception = e});
                }
            }
        }

        /// <summary>
        /// Removes a document from the collection of documents
        /// </summary>
        public void RemoveFile(PdfDocument doc)
        {
            if (documents.Contains(doc))
            {
                documents.Remove(doc);
            }
        }

        /// <summary>
        /// Merges a set of PDF documents into one PDF file.
        /// </summary>
		/// <param name="addBookmarks">Add top-level bookmarks with the documents' names</param>
        public void MergeDocuments(List<PdfDocument> documents, string outputFile, bool addBookmarks)
        {
            int totalPages = 0;
            int n = 0;
            try
            {
                Document document = null;
                PdfCopy copy = null;
                // Documents are processed in list order. An empty list creates no output file but
                // still raises OperationCompleted.
                while (n < documents.Count)
                {
                    PdfReader reader = null;
                    if (!documents[n].IsPasswordProtected)
                        reader = new PdfReader(documents[n].FullPath);
                    else
                    {
                        UTF8Encoding encoding = new UTF8Encoding();
                        byte[] password = encoding.GetBytes(documents[n].Password);
                        // Reuses the password accepted in AddFile; if it no longer works, the
                        // exception stops the whole merge.
                        reader = new PdfReader(documents[n].FullPath, password);
                    }
                    // Replaces named links with their actual destinations, so internal links still
                    // resolve after the pages are copied.
                    reader.ConsolidateNamedDestinations();
                    int totalCount = reader.NumberOfPages;
                    totalPages += totalCount;
                    // The output is created from the first document, and its first page's rotated
                    // size becomes the Document's default size.
                    if (n == 0)
                    {
                        document = new Document(reader.GetPageSizeWithRotation(1));
                        // FileMode.Create overwrites any existing output file.
                        copy = new PdfCopy(document, new FileStream(outputFile, FileMode.Create));
                        document.Open();
                    }
					if (addBookmarks)
					{
						// A chapter numbered 0 with NumberDepth 0 yields a top-level bookmark
						// titled by BookmarkName without a chapter number.
						Chapter chapter = new Chapter(documents[n].BookmarkName, 0);
						chapter.NumberDepth = 0;
						document.Add(chapter);
					}
                    int i = 0;

                    // PdfReader pages are numbered from 1, so i is incremented before use; a
                    // 3-page file imports pages 1, 2 and 3.
                    while (i < totalCount)
                    {
                        i++;
                        if (copy != null)
                        {
                            PdfImportedPage page = copy.GetImportedPage(reader, i);
                            copy.AddPage(page);
                        }
                    }
                    PrAcroForm form = reader.AcroForm;
                    if ((form != null) && (copy != null))
                    {
                        // Form fields are copied only when the source has an AcroForm.
                        copy.CopyAcroForm(reader);
                    }
                    n++;
                    if (_operationProgressChanged != null)
                        _operationProgressChanged(this, n);
                }
                if (document != null)
                {
                    // Closing the Document finishes the output; it is skipped when no document was
                    // processed.
                    document.Close();
                }
            }
            catch (Exception e)
            {
                if (_operationException != null)
                {
                    _operationException(this, new OperationExceptionEventArgs(){Exception = e});
                }
            }
            // Pauses for one second, then raises OperationCompleted whether or not an
            // OperationException was raised, so listeners must track errors themselves.
            Thread.Sleep(1000);
            if (_operationCompleted != null)
                _operationCompleted(this, EventArgs.Empty);
        }
    }
}
