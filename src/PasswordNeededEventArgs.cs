/*
 * Event data carrying a PdfDocument, a cancel flag and a try count; all three are plain read-write
 * properties with no checks, so handlers can change any of them.
 */
using System;

namespace SOLTATOR.Models
{
    public class PasswordNeededEventArgs : EventArgs
    {
        PdfDocument _document;

        public PdfDocument Document
        {
            get { return _document; }
            set { _document = value; }
        }
        bool _isCanceled;     
        public bool IsCanceled
        {
            get { return _isCanceled; }
            set { _isCanceled = value; }
        }

        int _numberOfTry;
        public int NumberOfTry
        {
            get { return _numberOfTry; }
            set { _numberOfTry = value; }
        }
    }
}
