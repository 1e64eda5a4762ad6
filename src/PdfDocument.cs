/*
 * Wraps one PDF file, described by caller-set path, name, page count and password, and writes
 * parts of it to new files with iTextSharp: equal shares, fixed-size blocks, comma-separated page
 * ranges, or the pages the ranges leave out. Each writer opens a PdfReader, passing the password
 * as UTF-8 bytes when the IsPasswordProtected probe says one is needed, then for each part copies
 * pages through a PdfSmartCopy into a new file. Range expressions are stripped of whitespace and
 * parsed twice, once for start pages and once for end pages. The three split methods report
 * progress, failures and completion through events instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Threading;


namespace SOLTATOR.Models
{
    /// <summary>
    /// You need to add reference to iTextSharp.dll to work this class
    /// </summary>
    public class PdfDocument: IOperation
    {
        #region declaration area
        /// <summary>
        /// Each public event forwards add and remove to a private backing event, which lets the
        /// class test for subscribers with a null check and invoke them directly.
        /// </summary>
        private event OnOperationCompleted _onOperationCompleted;
        public event OnOperationCompleted OperationCompleted
        {
            add { _onOperationCompleted += value; }
            remove { _onOperationCompleted -= value; }
        }

        private event OnOperationProgressChanged _onOperationProgressChanged;
        public event OnOperationProgressChanged OperationProgressChanged
        {
            add { _onOperationProgressChanged += value; }
            remove { _onOperationProgressChanged -= value; }
        }

        private event OnOperationException _onOperationException;
        public event OnOperationException OperationException
        {
            add { _onOperationException += value; }
            remove { _onOperationException -= value; }
        }

        private string name;     
        private string fullPath;
        /// <summary>
        /// Page count set by the caller; every split uses it, not the reader's own count, to size
        /// its parts and to bound the pages it copies.
        /// </summary>
        private uint totalPages;
        private PdfCollection parentFolder;
        private string password;
        private string bookmarkName;
        #endregion
        #region constructor area
        /// <summary>
        /// Nothing is initialised here; FullPath, Name, TotalPages and, for protected files,
        /// Password must be set before any split runs.
        /// </summary>
        public PdfDocument()
        { }
        #endregion
        /// <summary>
        /// Returns the handler at the end of the completion event's invocation list, or null when
        /// none is subscribed; GetLastOperationProgressChangedEvent and
        /// GetLastOperationExceptionEvent do the same for the other two events.
        /// </summary>
        public OnOperationCompleted GetLastOperationCompletedEvent()
        {
            if (_onOperationCompleted != null)
                return (OnOperationCompleted)_onOperationCompleted.GetInvocationList().Last();
            return null;
        }

        public OnOperationProgressChanged GetLastOperationProgressChangedEvent()
        {
            if (_onOperationProgressChanged != null)
                return (OnOperationProgressChanged)_onOperationProgressChanged.GetInvocationList().Last();
            return null;
        }

        /// <summary>
        /// Turns a whitespace-free expression into page numbers: for a part with a dash it takes
        /// the number after the dash when endPosition is true and the one before it otherwise, and
        /// a part without a dash counts as both start and end. Called once per flag, so "3-5,7"
        /// yields starts [3,7] and ends [5,7], matched by index. A dash part that doesn't parse
        /// ends the loop, raises the exception event and returns the numbers gathered so far.
        /// </summary>
        private int[] GetTheSplitPositions(string expression, bool endPosition)
        {
            List<int> positions = new List<int>();
            string[] parts = expression.Split(new char[] { ',' });

            try
            {
                foreach (string part in parts)
                {
                    if (part.Contains("-"))
                    {
                        int startIndex = part.IndexOf("-");
                        if (endPosition)
                        {
                            startIndex++;
                            positions.Add(Int32.Parse(part.Substring(startIndex, part.Length - startIndex)));
                        }
                        else
                        {
                            positions.Add(Int32.Parse(part.Substring(0, startIndex)));
                        } 
                    }
                    else
                    {
                        int page;
                        // Parts without a dash that don't parse are skipped silently in both
                        // passes alike, so they drop out of the start and end arrays together.
                        if (Int32.TryParse(part, out page))
                            positions.Add(page);
                    }
                    
                }
            }
            catch (Exception ex)
            {
                if (this._onOperationException != null)
                {
                    this._onOperationException(this, new OperationExceptionEventArgs
                    {
                        Exception = ex
                    });
                }
            }

            return positions.ToArray();
        }

        /// <summary>
        /// Drops every whitespace character, so input such as " 3 - 5 , 7" is parsed as "3-5,7".
        /// </summary>
        private string GetSafeExpression(string expression)
        {
            string safeExpression = "";

            foreach (char s in expression)
            {
                if (!Char.IsWhiteSpace(s))
                    safeExpression += s;
            }

            return safeExpression;
        }

        /// <summary>
        /// Cuts the document into numberOFPart files named "Name 1.pdf", "Name 2.pdf" and so on.
        /// Each part ends at TotalPages / numberOFPart * counter in integer division, and the last
        /// part is forced to end at TotalPages, so 10 pages in 3 parts give 1-3, 4-6 and 7-10. A
        /// count of zero or less skips the loop and writes nothing. Completion is raised after the
        /// try block whether it succeeded or failed.
        /// </summary>
        public void SplitIntoParts(string outputFolder, int numberOFPart)
        {
            PdfReader reader = null;
            Document document = null;
            PdfSmartCopy copy = null;
            string fullPath = this.FullPath;
            string indexedName = null;

            
            try
            {
                // Reading IsPasswordProtected opens the file once more before this reader does.
                if (this.IsPasswordProtected)
                    reader = new PdfReader(fullPath, new UTF8Encoding().GetBytes(this.Password));
                else
                    reader = new PdfReader(fullPath);

                // startPage carries over between iterations as the page after the previous part's
                // last page.
                for (int startPage = 1, endPage = 1,counter = 1; counter <= numberOFPart;counter++)
                {
                    // Each part's page size comes from its first page, with rotation applied.
                    Rectangle pageSize = reader.GetPageSizeWithRotation(startPage);
                    document = new Document(pageSize);

                    endPage = Convert.ToInt32(this.TotalPages) / numberOFPart * counter;
                    endPage = (counter == numberOFPart) ? Convert.ToInt32(this.TotalPages) : endPage;
                    
                    indexedName = Path.Combine(outputFolder, string.Format("{0} {1}.pdf", this.Name, counter));

                    copy = new PdfSmartCopy(document, new FileStream(indexedName, FileMode.Create));

                    document.Open();
                    for (int j = startPage; j <= endPage; j++)
                    {
                        if (j <= this.TotalPages)
                            copy.AddPage(copy.GetImportedPage(reader, j));
                    }
                    // Closing the copy finishes this part's file before the next part's stream is
                    // created.
                    copy.Close();

                    startPage = (endPage + 1);
                    document.Close();

                    if (this._onOperationProgressChanged != null)
                        this._onOperationProgressChanged(this, counter);
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                if (this._onOperationException != null)
                {
                    this._onOperationException(this, new OperationExceptionEventArgs
                    {
                        Exception = ex
                    });
                }
            }

            if (this._onOperationCompleted != null)
                this._onOperationCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes into one file, "Name-Ignored Pages.pdf" in the output folder, every page from 1
        /// to TotalPages that no range of the expression covers; for 6 pages and "2-3,5" that is
        /// pages 1, 4 and 6. Unlike the split methods it raises no events, and any exception
        /// reaches the caller once the finally block has closed the copy and document.
        /// </summary>
        public void ExtractIgnoredPages(string output, string expression)
        {
            PdfReader reader = null;
            Document document = null;
            PdfSmartCopy copy = null;
            string fullPath = this.FullPath;

            try
            {
                if (this.IsPasswordProtected)
                    reader = new PdfReader(fullPath, new UTF8Encoding().GetBytes(this.Password));
                else
                    reader = new PdfReader(fullPath);



                string safeExpression = GetSafeExpression(expression);

                // A bare "0" means no ranges, so every page counts as ignored and the whole
                // document is copied.
                if (safeExpression == "0") safeExpression = "";

                int[] startPositions = GetTheSplitPositions(safeExpression, false);
                int[] endPositions = GetTheSplitPositions(safeExpression, true);
              

                // The single output document takes its page size from page 1.
                Rectangle pageSize = reader.GetPageSizeWithRotation(1);
                document = new Document(pageSize);

                int[] ignoredPages = GetIgnoredPageList(startPositions, endPositions, this.TotalPages);

                // output is reused to hold the full path of the file being written.
                output = Path.Combine(output, string.Format("{0}-Ignored Pages.pdf", this.Name));
                copy = new PdfSmartCopy(document, new FileStream(output, FileMode.Create));
                document.Open();

                foreach (var item in ignoredPages)
                {
                    copy.AddPage(copy.GetImportedPage(reader, item));
                }
                copy.Close();
            }
            finally
            {
                // Errors while closing are swallowed so they don't replace an exception already
                // leaving the try block.
                try
                {
                    if (copy != null)
                        copy.Close();
                    if (document != null)
                        document.Close();
                }
                catch (Exception) {}
            }
        }

        /// <summary>
        /// Writes one file per comma part, named "Name 3-5.pdf" for a range and "Name 7.pdf" for a
        /// single page. An empty or "0" expression returns at once without raising any event; every
        /// other path ends by raising completion, even after a failure.
        /// </summary>
        public void SplitByExpression(string outputFolder, string expression)
        {
            string safeExpression = GetSafeExpression(expression);

            if (string.IsNullOrEmpty(safeExpression) || safeExpression == "0") return;

            // Both arrays come from the same expression, so index i of each gives the first and
            // last page of part i.
            int[] startPositions = GetTheSplitPositions(safeExpression, false);
            int[] endPositions = GetTheSplitPositions(safeExpression, true);

            PdfReader reader = null;
            Document document = null;
            PdfSmartCopy copy = null;
            string fullPath = this.FullPath;
            string indexedName = null;

            try
            {
                if (this.IsPasswordProtected)
                    reader = new PdfReader(fullPath, new UTF8Encoding().GetBytes(this.Password));
                else
                    reader = new PdfReader(fullPath);


                uint startPage = 1;
                uint endPage = 1;

                for (int i = 0; i < startPositions.Length; i++)
                {
                    Rectangle pageSize = reader.GetPageSizeWithRotation(Convert.ToInt32(startPage));

                    document = new Document(pageSize);

                    startPage = Convert.ToUInt32(startPositions[i]);
                    endPage =  Convert.ToUInt32(endPositions[i]);

                    // A range whose ends are equal, such as "7" or "7-7", is named with a single
                    // number.
                    if (endPage != startPage)
                        indexedName = Path.Combine(outputFolder, string.Format("{0} {1}-{2}.pdf", this.Name, startPage, endPage));
                    else
                        indexedName = Path.Combine(outputFolder, string.Format("{0} {1}.pdf", this.Name, endPage));

                    copy = new PdfSmartCopy(document, new FileStream(indexedName, FileMode.Create));
                    document.Open();

                    for (uint j = startPage; j <= endPage; j++)
                    {
                        // Pages past TotalPages are skipped, so "8-12" on a 10-page document
                        // writes pages 8 to 10 into a file still named "Name 8-12.pdf".
                        if (j <= this.TotalPages)
                            copy.AddPage(copy.GetImportedPage(reader, Convert.ToInt32(j)));
                    }
                    copy.Close();
                    document.Close();
                    
                    // The one-second pause follows every part, so an expression with n parts takes
                    // at least n seconds.
                    Thread.Sleep(1000);
                    // As in the other splits, the progress argument is the 1-based number of the
                    // part just written.
                    if (this._onOperationProgressChanged != null)
                        this._onOperationProgressChanged(this, i + 1);
                }
            }
            catch (Exception ex)
            {
                if (this._onOperationException != null)
                {
                    this._onOperationException(this, new OperationExceptionEventArgs
                    {
                        Exception = ex
                    });
                }
            }
            finally
            {
                // The reader is closed here whether the loop finished or failed, before completion
                // is raised.
                if (reader != null)
                    reader.Close();
            }
            if (this._onOperationCompleted != null)
                this._onOperationCompleted(this, EventArgs.Empty);
        }

        /// <summary>
        /// Collects, in ascending order, each page from 1 to totalPages that AlreadyExtracted
        /// places outside all ranges; with no ranges it returns every page.
        /// </summary>
        private int[] GetIgnoredPageList(int[] startPositions, int[] endPositions, uint totalPages)
        {
            List<int> ignoredList = new List<int>();

            for (uint i = 1; i <= totalPages; i++)
            {
                if(!AlreadyExtracted(i,startPositions,endPositions))
                    ignoredList.Add(Convert.ToInt32(i));
            }

            return ignoredList.ToArray();
        }

        /// <summary>
        /// True when index lies inside any inclusive range, pairing startPositions[i] with
        /// endPositions[i]; it walks the start array, so the end array must be at least as long.
        /// </summary>
        private bool AlreadyExtracted(uint index, int[] startPositions, int[] endPositions)
        {
            
            for (int i = 0; i < startPositions.Length; i++)
            {
                if (index >= startPositions[i]  && index <= endPositions[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Cuts the document into consecutive blocks of splitRange pages, in files named "Name
        /// 1-4.pdf", "Name 5-8.pdf" and so on, with the last block clipped to TotalPages.
        /// </summary>
        public void SplitDocument(string outputFolder, uint splitRange)
        {
            PdfReader reader = null;
            Document document = null;
            PdfSmartCopy copy = null;
            string fullPath = this.FullPath;
            string indexedName = null;

            try
            {
                if (this.IsPasswordProtected)
                    reader = new PdfReader(fullPath, new UTF8Encoding().GetBytes(this.Password));
                else
                    reader = new PdfReader(fullPath);

                uint startPage = 1;
                uint endPage = splitRange;
                // Ceiling division: 10 pages in blocks of 4 give (10 + 3) / 4 = 3 parts. A
                // splitRange of zero throws DivideByZeroException here, which is reported through
                // the exception event and then followed by completion.
                int totalSplittedParts = (int)((this.TotalPages + splitRange - 1) / splitRange);
                

                for (int i = 1; i <= totalSplittedParts; i++)
                {
                    Rectangle pageSize = reader.GetPageSizeWithRotation(Convert.ToInt32(startPage));
                    document = new Document(pageSize);

                    endPage = startPage + splitRange - 1;
                    // totalPages is the backing field of TotalPages, so with 10 pages in blocks of
                    // 4 the third block ends at 10 instead of 12, giving 9-10.
                    endPage = endPage > totalPages ? totalPages : endPage;
                    indexedName = Path.Combine(outputFolder, string.Format("{0} {1}-{2}.pdf", this.Name, startPage, endPage));

                    copy = new PdfSmartCopy(document, new FileStream(indexedName, FileMode.Create));
                    document.Open();

                    for (uint j = startPage; j <= endPage; j++)
                    {
                        if (j <= this.TotalPages)
                            copy.AddPage(copy.GetImportedPage(reader, Convert.ToInt32(j)));
                    }
                    copy.Close();

                    startPage = endPage + 1;
                    document.Close();

                    // Progress reports i, the 1-based number of the block just written.
                    if (this._onOperationProgressChanged != null)
                        this._onOperationProgressChanged(this, i);
                }
                reader.Close();
            }
            catch (Exception ex)
            {
                if (this._onOperationException != null)
                {
                    this._onOperationException(this, new OperationExceptionEventArgs
                    {
                        Exception = ex
                    });
                }
            }
            if (this._onOperationCompleted != null)
                this._onOperationCompleted(this,EventArgs.Empty);
        }

        public OnOperationException GetLastOperationExceptionEvent()
        {
            if (_onOperationException != null)
                return (OnOperationException)_onOperationException.GetInvocationList().Last();
            return null;
        }

        /// <summary>
        /// Formats as the name and the page count separated by a tab.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}\t{1}" , Name ,TotalPages);
        }

        public string BookmarkName
        {
            get { return bookmarkName; }
            set { bookmarkName = value; }
        }
        /// <summary>
        /// Probes the file on every read by opening it without a password: BadPasswordException
        /// means a password is needed, and any other failure, such as a missing file, is reported
        /// as not protected, leaving that error to surface when the split opens its own reader.
        /// </summary>
        public bool IsPasswordProtected
        {
            get
            {
                try
                {
                    new PdfReader(fullPath);
                    return false;
                }
                catch (BadPasswordException)
                { // Can't open a password protected document
                    return true; // so we know it is
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Stored as given; the splits convert it to UTF-8 bytes for PdfReader and use it only when
        /// IsPasswordProtected is true.
        /// </summary>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public uint TotalPages
        {
            get { return totalPages; }
            set { totalPages = value; }
        }
        public string FullPath
        {
            get { return fullPath; }
            set { fullPath = value; }
        }
    }
}
