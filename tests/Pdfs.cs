using System;
using System.IO;
using System.Linq;
using System.Text;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace SOLTATOR.Models.Tests
{
    /// <summary>
    /// A temp folder of small PDFs for the tests. Page N of a written file is 300 + N points wide,
    /// so Pages tells which source pages a file holds.
    /// </summary>
    internal sealed class Pdfs : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public Pdfs()
        {
            Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// A protected file has the same user and owner password, since PdfCopy needs the owner's.
        /// </summary>
        public string Write(string name, int pages, string password = null)
        {
            string path = Path.Combine(Folder, name + ".pdf");
            Document document = new Document(new Rectangle(301, 400));
            PdfWriter writer = PdfWriter.GetInstance(document, new FileStream(path, FileMode.Create));
            if (password != null)
                writer.SetEncryption(Encoding.UTF8.GetBytes(password), Encoding.UTF8.GetBytes(password), 0, PdfWriter.STANDARD_ENCRYPTION_128);
            document.Open();
            for (int n = 1; n <= pages; n++)
            {
                document.SetPageSize(new Rectangle(300 + n, 400));
                document.NewPage();
                document.Add(new Paragraph(string.Format("page {0}", n)));
            }
            document.Close();
            return path;
        }

        public static int[] Pages(string path)
        {
            PdfReader reader = new PdfReader(path);
            int[] pages = Enumerable.Range(1, reader.NumberOfPages).Select(i => (int)reader.GetPageSize(i).Width - 300).ToArray();
            reader.Close();
            return pages;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
