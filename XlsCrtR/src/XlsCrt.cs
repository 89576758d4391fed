// XlsCrt: the managed face of the engine for ExcelCreator.XlsCreator, XlsCell and the PDF renderer.
// It calls only Module1's CExcelCtrl methods (with a = null) and converts between them and .NET types.
// Settled here:
// - ErrorNo is set by every member: engine code rc >= 0 -> errNoError, rc < 0 -> (xlErrorNo)(-rc); XlsCrt's own failures set their xlErrorNo.
// - Books: one XlsCrt holds many books, keyed by a uint id. Id 0 is the book of the single-book API (CreateBook, ReadBook,
//   OpenBook, OpenBookEmbed; a second one while it is open is errDupOpen); the Ex methods hand out ids 1, 2, ...
//   SelectBook(id) chooses the current book (an unknown id leaves none: errNotOpen); closing a book selects book 0 if open.
// - Open modes (GetOpenMode): -1 no book, 1 created, 2 read, 3 opened for editing in place (OpenBook(file, "") writes back
//   to the file it read), 4 opened from a template (file, byte[] or Stream) to a new output file. CloseBook(..., bDelete) of
//   XlsCreator deletes the output of modes 1 and 4 only; the files of modes 2 and 3 are the user's.
// - Return values: the single-book open methods return 0 (also when refused with errDupOpen: the open book's handle) or the
//   negative engine code; the Ex open methods return the error number itself (0 = OK), as XlsCreator casts ReadBookEx's
//   result to xlErrorNo.
// - Stream books (CreateBook(int, xlVersion), OpenBook(template), OpenBookEmbed(byte[] | Stream)) are written to a temp file
//   under TempPath (or the system temp folder); IsStream is set. A close to a Stream copies the file into it and deletes it,
//   unless the caller asked IsStream: then the caller deletes it (XlsCreator needs it after the close to make a PDF).
//   byte[] and Stream templates go through a temp file that is deleted as soon as the engine has read it.
// - Each book keeps its current sheet (0 after opening; the engine's current sheet is kept the same) and its cell cursor.
// - The cursor: Cell(ref) takes "A1", "$A$1", "A1:B2", a defined name, or KeyWord + name = a variable; Cell(ref, cx, cy) is
//   that cell moved by cx columns and cy rows; CellOff(ref, cx, cy) is the range from the cell to cx columns and cy rows
//   further; Pos(sx, sy), Pos(sx, sy, ex, ey) are absolute; PosOff(sx, sy, cx, cy) is the range (sx, sy)-(sx + cx, sy + cy).
//   On a variable the cursor keeps the variable's name and offset, and values and formulas are written AT the variable
//   (WriteNamed*). Rectangles in this API are sx, sy, ex, ey as X, Y, Width, Height (as in XlsCreator).
// - Dispose closes, without saving, the books of this XlsCrt only (not those of other instances).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using ExcelCreator;

namespace XlsCrtR
{
    /// <summary>
    /// Excel books over the engine: books, sheets, page setup, names, variables and the cell cursor.
    /// </summary>
    public unsafe class XlsCrt : IDisposable
    {
        /// <summary>Open modes (GetOpenMode).</summary>
        private const int MODE_NONE = -1, MODE_CREATE = 1, MODE_READ = 2, MODE_EDIT = 3, MODE_TEMPLATE = 4;

        /// <summary>One open book: the engine handle and this class's state for it.</summary>
        private class Book
        {
            public ulong Handle;
            public int Mode = MODE_NONE;
            public string FileName = "";
            public bool IsStream;
            /// <summary>
            /// Kept equal to the engine's current sheet through AddBook and SheetNo.
            /// </summary>
            public int Sheet;
            /// <summary>The cursor: range sx, sy - ex, ey; on a variable its name (else null) and the offset from it.</summary>
            public int Sx, Sy, Ex, Ey, Ox, Oy;
            /// <summary>
            /// The full variable text, including KeyWord.
            /// </summary>
            public string Var;
            /// <summary>Without a cursor (-1): the error of the selection that left it so (errLocate or errNotVariable).</summary>
            public xlErrorNo Lost;
            /// <summary>IsStream was asked: the caller deletes the temp file after a close to a Stream (XlsCreator's PDF save reads it then).</summary>
            public bool CallerDeletes;
        }

        private readonly Dictionary<uint, Book> m_Books = new Dictionary<uint, Book>();
        /// <summary>
        /// m_None stands for "no book selected". It is never added to m_Books, so it is never
        /// closed or found by id.
        /// </summary>
        private readonly Book m_None = new Book();
        private Book m_Book;
        /// <summary>
        /// The last Ex id handed out; 0 means none yet.
        /// </summary>
        private uint m_NextID;
        private xlErrorNo m_ErrorNo;
        private string m_KeyWord = "**";
        private string m_Password;
        private string m_TempPath;
        private string m_LogFilePath;
        private uint m_WaitTimeout;
        private string m_DefFontName;
        private double m_DefFontPoint;
        /// <summary>The buffer of cell texts and shared strings (a cell holds at most 32,767 chars).</summary>
        private readonly char[] m_Text = new char[32768];

        /// <summary>Creates the object; key and owner are not checked.</summary>
        public XlsCrt(int key, Type owner)
        {
            // A new object has no book: m_None with Mode -1 and handle 0.
            m_Book = m_None;
        }

        /// <summary>Closes, without saving, the books still open.</summary>
        public void Dispose()
        {
            // The keys are copied first because CloseBookAt removes each book from m_Books.
            // Removing entries from a Dictionary while it is being enumerated throws
            // InvalidOperationException.
            foreach (uint id in new List<uint>(m_Books.Keys))
            {
                // The Book is fetched before closing because CloseBookAt removes it from m_Books.
                // Its FileName and IsStream are still needed afterwards.
                Book b = m_Books[id];
                CloseBookAt(id, false, null, false);
                // The books are closed without saving, so CloseBookAt never copies or deletes a
                // stream book's temp file. It is deleted here whether or not the caller asked
                // IsStream.
                if (b.IsStream)
                    DeleteFile(b.FileName);
            }
        }

        /// <summary>The result of the last call.</summary>
        public xlErrorNo ErrorNo
        {
            get { return m_ErrorNo; }
        }

        #region Helpers

        /// <summary>Sets ErrorNo from an engine code and returns the code.</summary>
        private int Ret(int rc)
        {
            // Ret maps rc to ErrorNo. For example, rc = -12 sets (xlErrorNo)12 and returns -12,
            // while rc = 3 sets errNoError and returns 3.
            m_ErrorNo = rc >= 0 ? xlErrorNo.errNoError : (xlErrorNo)(-rc);
            return rc;
        }

        /// <summary>Sets ErrorNo to one of XlsCrt's own errors and returns its engine code.</summary>
        private int Fail(xlErrorNo no)
        {
            m_ErrorNo = no;
            // The negated number is an engine-style code, so Ret(Fail(x)) sets x again. This lets
            // the open methods return Fail's value like an engine result.
            return -(int)no;
        }

        /// <summary>A count or number from the engine; 0 on error.</summary>
        private int Count(int rc)
        {
            // On error the count is 0 and ErrorNo keeps the error. An empty result and a failure
            // are told apart only by ErrorNo.
            return Ret(rc) < 0 ? 0 : rc;
        }

        /// <summary>The current book's engine handle; the engine's keyword is global, so this XlsCrt's own is put in first.</summary>
        private ulong ID
        {
            get
            {
                // The engine holds one keyword for all XlsCrt instances. Before every handle is
                // handed out, this instance's keyword is put back whenever Module1.s_KeyWord
                // differs, so variable lookups and named writes made through ID always use this
                // object's KeyWord. Resolve and the Write* methods evaluate ID before the engine
                // call, so the switch comes first.
                if (Module1.s_KeyWord != m_KeyWord)
                    fixed (char* p = m_KeyWord)
                        Module1.XM_SetKeyWordW(p);
                return m_Book.Handle;
            }
        }

        private int Sheet
        {
            get { return m_Book.Sheet; }
        }

        private static Rectangle Rect(tagRECT r)
        {
            // right and bottom go into Width and Height unchanged, so a Rectangle here holds ex
            // and ey. C3:D4 becomes Rectangle(2, 2, 3, 3), not a 2 by 2 size.
            return new Rectangle(r.left, r.top, r.right, r.bottom);
        }

        private static tagRECT Rect(Rectangle r)
        {
            tagRECT t;
            t.left = r.X;
            t.top = r.Y;
            t.right = r.Width;
            t.bottom = r.Height;
            return t;
        }

        /// <summary>Copies s into a fixed char buffer of size chars, zero-terminated.</summary>
        private static void Put(string s, char* buf, int size)
        {
            // The copy is cut to size - 1 characters so the terminator fits: 255 for a 256-char
            // field. A null s gives an empty string.
            int n = Math.Min((s ?? "").Length, size - 1);
            for (int i = 0; i < n; i++)
                buf[i] = s[i];
            buf[n] = '\0';
        }

        /// <summary>A zero-terminated ANSI copy of s (null stays null).</summary>
        private static byte[] Ansi(string s)
        {
            // The appended "\0" terminates the ANSI bytes for the engine. A null string pins as a
            // null pointer.
            return s == null ? null : Encoding.Default.GetBytes(s + "\0");
        }

        /// <summary>A value as the engine's type code gives it: 1 int, 2 double, 3 string, 4 bool, 5 error text; formulas (+8) as their result.</summary>
        private static object Value(int type, int lng, double dbl, char* str)
        {
            // The mask drops the formula flag 8. Type 10 is a formula whose result is a double and
            // is read like type 2. Type 0, an empty cell, gives null.
            switch (type & 7)
            {
                case 1: return lng;
                case 2: return dbl;
                case 3: return new string(str);
                case 4: return lng != 0;
                case 5:
                    switch (lng)
                    {
                        case 0x00: return "#NULL!";
                        case 0x07: return "#DIV/0!";
                        case 0x0F: return "#VALUE!";
                        case 0x17: return "#REF!";
                        case 0x1D: return "#NAME?";
                        case 0x24: return "#NUM!";
                        // Any error code other than the six listed is returned as "#N/A".
                        default: return "#N/A";
                    }
                default: return null;
            }
        }

        #endregion

        #region Books

        /// <summary>A new file holding data (null: empty) under TempPath or the system temp folder; null when it cannot be written.</summary>
        private string TempFile(string ext, byte[] data)
        {
            // The "N" Guid gives 32 hex digits without dashes, so each call names a new file.
            string file = Path.Combine(string.IsNullOrEmpty(m_TempPath) ? Path.GetTempPath() : m_TempPath, "xlscrt" + Guid.NewGuid().ToString("N") + ext);
            try
            {
                // Writing the file, empty when data is null, reserves the name before the engine
                // writes to it.
                File.WriteAllBytes(file, data ?? new byte[0]);
                return file;
            }
            catch (Exception)
            {
                // A partly written file is removed; DeleteFile never throws.
                DeleteFile(file);
                return null;
            }
        }

        private static void DeleteFile(string file)
        {
            try
            {
                if (!string.IsNullOrEmpty(file))
                    File.Delete(file);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The id of a new book: 0 for the single-book API, else the next Ex id. False (errDupOpen) while book 0 is open: the open method
        /// then returns 0, that book's handle, which the caller keeps to close it.
        /// </summary>
        private bool NewID(bool ex, out uint id)
        {
            // An Ex id is used up even when the open then fails, so ids are not reused. The first
            // one handed out is 1, and id 0 is only for the single-book API.
            id = ex ? ++m_NextID : 0;
            // Ex books never clash. A single-book open is refused only while book 0 is still in
            // m_Books.
            if (ex || !m_Books.ContainsKey(0))
                return true;
            Fail(xlErrorNo.errDupOpen);
            return false;
        }

        /// <summary>Registers and selects the book the engine opened (rc = its code); a failed stream book's temp file is deleted.</summary>
        private int AddBook(uint id, int rc, ulong handle, int mode, string file, bool stream)
        {
            // A failed open leaves the current book unchanged. Only a stream book's own temp
            // output file is deleted here.
            if (Ret(rc) < 0)
            {
                if (stream)
                    DeleteFile(file);
                return rc;
            }
            Book b = new Book();
            b.Handle = handle;
            b.Mode = mode;
            b.FileName = file;
            b.IsStream = stream;
            // The new book becomes current at once, replacing any selection.
            m_Books[id] = m_Book = b;
            // The engine's current sheet is set to 0 so that it matches Book.Sheet, which starts
            // at 0.
            Module1.SelectSheetNo(null, handle, 0);
            return 0;
        }

        private int Create(bool ex, out uint id, string file, int sheetMax, xlVersion version)
        {
            if (!NewID(ex, out id))
                return 0;
            int rc;
            bool stream = file == null;
            // A stream book gets an empty temp file named after the version: ".xlsx" for ver2007,
            // ".xls" otherwise.
            if (stream && (file = TempFile(version == xlVersion.ver2007 ? ".xlsx" : ".xls", null)) == null)
                return Fail(xlErrorNo.errTempCreate);
            ulong h = 0;
            fixed (char* p = file)
                rc = Module1.CreateWorkbookWide(null, p, sheetMax, (int)version, &h);
            // The kept default font is given only to books created here, not to books that are
            // read or opened. The book is selected by now, so SetDefFont reaches it.
            if ((rc = AddBook(id, rc, h, MODE_CREATE, file, stream)) == 0 && (m_DefFontName != null || m_DefFontPoint > 0))
                SetDefFont();
            return rc;
        }

        private int Read(bool ex, out uint id, string file)
        {
            if (!NewID(ex, out id))
                return 0;
            int rc;
            ulong h = 0;
            fixed (char* p = file)
                rc = Module1.OpenReadWide(null, p, &h);
            return AddBook(id, rc, h, MODE_READ, file, false);
        }

        /// <summary>
        /// Opens template (a file, or the bytes data) to be written to file on close; file null = a stream book (temp file);
        /// an empty template with a file = edit the file in place.
        /// </summary>
        private int Open(bool ex, out uint id, string file, string template, byte[] data)
        {
            if (!NewID(ex, out id))
                return 0;
            int rc;
            bool stream = file == null;
            int mode = MODE_TEMPLATE;
            // Byte templates starting with "PK" (the ZIP signature of .xlsx files) get ".xlsx",
            // and all others ".xls". A file template keeps its own extension, which a stream
            // book's temp output also takes.
            string ext = data != null ? (data.Length > 1 && data[0] == 'P' && data[1] == 'K' ? ".xlsx" : ".xls") : Path.GetExtension(template ?? "");
            string tmp = null;
            // A byte template is written to a temp file and opened from there. tmp remembers that
            // file so it can be deleted after the engine has read it.
            if (data != null && (template = tmp = TempFile(ext, data)) == null)
                return Fail(xlErrorNo.errTempCreate);
            // An empty template with a real output file means the file is edited in place (mode
            // 3). A stream book never takes this path, since it has no file of its own.
            if (string.IsNullOrEmpty(template) && !stream)
            {
                template = file;
                mode = MODE_EDIT;
            }
            // If the stream output file cannot be made, the template's temp file is removed before
            // failing.
            if (stream && (file = TempFile(ext, null)) == null)
            {
                DeleteFile(tmp);
                return Fail(xlErrorNo.errTempCreate);
            }
            ulong h = 0;
            // A null string pins as a null pointer, so a missing password or TempPath reaches the
            // engine as null.
            fixed (char* pf = file, pt = template, pw = m_Password, pp = m_TempPath)
                rc = Module1.OpenWorkbookWide(null, pf, pt, &h, pw, pp);
            // The template temp file is deleted whether the open succeeded or not; DeleteFile
            // ignores a null tmp.
            DeleteFile(tmp);
            return AddBook(id, rc, h, mode, file, stream);
        }

        /// <summary>The bytes of a template stream (from its position); null and errStream when it cannot be read.</summary>
        private byte[] ReadStream(Stream s)
        {
            try
            {
                // The copy starts from the stream's current position, so a stream already read to
                // its end gives an empty template.
                MemoryStream ms = new MemoryStream();
                s.CopyTo(ms);
                return ms.ToArray();
            }
            catch (Exception)
            {
                Fail(xlErrorNo.errStream);
                return null;
            }
        }

        private int OpenEmbed(bool ex, out uint id, string file, byte[] data)
        {
            // id has to be assigned before the early Fail return because it is an out parameter.
            id = 0;
            return data == null ? Fail(xlErrorNo.errEmbedFile) : Open(ex, out id, file, null, data);
        }

        private int OpenEmbed(bool ex, out uint id, string file, Stream s)
        {
            id = 0;
            if (s == null)
                return Fail(xlErrorNo.errStream);
            byte[] data = ReadStream(s);
            // The negated ErrorNo turns ReadStream's errStream back into the engine-style negative
            // code.
            return data == null ? -(int)m_ErrorNo : Open(ex, out id, file, null, data);
        }

        /// <summary>The result of an Ex open: the error number (0 = OK); id is set on success.</summary>
        private int ExResult(uint newID, ref uint id)
        {
            // This relies on m_ErrorNo still holding the open's result. On failure id is left as
            // the caller passed it.
            if (m_ErrorNo == xlErrorNo.errNoError)
                id = newID;
            return (int)m_ErrorNo;
        }

        /// <summary>Creates the book file with sheetMax sheets (fewer than 1: the engine's default).</summary>
        public int CreateBook(string file, int sheetMax, xlVersion version)
        {
            uint id;
            // A null file becomes "" so that it is not taken as a request for a stream book. Only
            // the overloads without a file pass null. The same holds for the other file overloads
            // below.
            return Create(false, out id, file ?? "", sheetMax, version);
        }

        /// <summary>Creates a stream book (temp file).</summary>
        public int CreateBook(int sheetMax, xlVersion version)
        {
            uint id;
            return Create(false, out id, null, sheetMax, version);
        }

        public int ReadBook(string file)
        {
            uint id;
            return Read(false, out id, file);
        }

        /// <summary>Opens the template overlay to be written to file; an empty overlay edits file itself.</summary>
        public int OpenBook(string file, string overlay)
        {
            uint id;
            return Open(false, out id, file ?? "", overlay, null);
        }

        /// <summary>Opens the template overlay as a stream book.</summary>
        public int OpenBook(string overlay)
        {
            uint id;
            return Open(false, out id, null, overlay, null);
        }

        public int OpenBookEmbed(string file, byte[] template)
        {
            uint id;
            return OpenEmbed(false, out id, file ?? "", template);
        }

        public int OpenBookEmbed(string file, Stream template)
        {
            uint id;
            return OpenEmbed(false, out id, file ?? "", template);
        }

        public int OpenBookEmbed(byte[] template)
        {
            uint id;
            return OpenEmbed(false, out id, null, template);
        }

        public int OpenBookEmbed(Stream template)
        {
            uint id;
            return OpenEmbed(false, out id, null, template);
        }

        public int CreateBookEx(string file, int sheetMax, xlVersion version, ref uint id)
        {
            uint n;
            Create(true, out n, file ?? "", sheetMax, version);
            return ExResult(n, ref id);
        }

        public int CreateBookEx(int sheetMax, xlVersion version, ref uint id)
        {
            uint n;
            Create(true, out n, null, sheetMax, version);
            return ExResult(n, ref id);
        }

        public int ReadBookEx(string file, ref uint id)
        {
            uint n;
            Read(true, out n, file);
            return ExResult(n, ref id);
        }

        public int OpenBookEx(string file, string overlay, ref uint id)
        {
            uint n;
            Open(true, out n, file ?? "", overlay, null);
            return ExResult(n, ref id);
        }

        public int OpenBookEx(string overlay, ref uint id)
        {
            uint n;
            Open(true, out n, null, overlay, null);
            return ExResult(n, ref id);
        }

        public int OpenBookEmbedEx(string file, byte[] template, ref uint id)
        {
            uint n;
            OpenEmbed(true, out n, file ?? "", template);
            return ExResult(n, ref id);
        }

        public int OpenBookEmbedEx(string file, Stream template, ref uint id)
        {
            uint n;
            OpenEmbed(true, out n, file ?? "", template);
            return ExResult(n, ref id);
        }

        public int OpenBookEmbedEx(byte[] template, ref uint id)
        {
            uint n;
            OpenEmbed(true, out n, null, template);
            return ExResult(n, ref id);
        }

        public int OpenBookEmbedEx(Stream template, ref uint id)
        {
            uint n;
            OpenEmbed(true, out n, null, template);
            return ExResult(n, ref id);
        }

        /// <summary>Makes book id the current book (0 = the single-book API's book).</summary>
        public void SelectBook(uint id)
        {
            // TryGetValue sets m_Book to null for an unknown id. It is replaced by m_None so that
            // every member still finds a Book with Mode -1.
            m_ErrorNo = m_Books.TryGetValue(id, out m_Book) ? xlErrorNo.errNoError : xlErrorNo.errNotOpen;
            if (m_Book == null)
                m_Book = m_None;
        }

        /// <summary>
        /// Closes book id, saving it when save is set (a read book is never saved); with toStream and save, the saved file is then copied into strm.
        /// </summary>
        private void CloseBookAt(uint id, bool save, Stream strm, bool toStream)
        {
            Book b;
            if (!m_Books.TryGetValue(id, out b))
            {
                Fail(xlErrorNo.errNotOpen);
                return;
            }
            int rc;
            // A read book is closed the same way whether or not save is set, so it is never
            // written. Created books are either written or cancelled. Modes 3 and 4 pass save as a
            // flag.
            if (b.Mode == MODE_READ)
                rc = Module1.CloseReadWorkbook(null, b.Handle);
            else if (b.Mode == MODE_CREATE)
                rc = save ? Module1.CloseWorkbook(null, b.Handle) : Module1.CancelWorkbook(null, b.Handle);
            else
                rc = Module1.CloseWorkbookMode(null, b.Handle, save ? 1 : 0);
            // The book is dropped even when the engine's close fails, because its handle is not
            // used again in either case. A failed close therefore still frees the id.
            m_Books.Remove(id);
            // TryGetValue sets m_Book to null when book 0 is missing, so m_None is put back.
            // Closing a book other than the current one leaves the selection unchanged.
            if (m_Book == b && !m_Books.TryGetValue(0, out m_Book))
                m_Book = m_None;
            // The copy into a Stream happens only after a successful saving close with toStream.
            // Without save nothing is written to strm, and a stream book's temp file stays where
            // it is.
            if (Ret(rc) < 0 || !toStream || !save)
                return;
            // A null strm after a successful close sets errStream, and the saved file is left
            // where it is.
            if (strm == null)
            {
                Fail(xlErrorNo.errStream);
                return;
            }
            FileStream fs;
            try
            {
                // This reads the file the engine has just written on close: the user's output
                // file, or the temp file of a stream book.
                fs = new FileStream(b.FileName, FileMode.Open, FileAccess.Read);
            }
            catch (Exception)
            {
                Fail(xlErrorNo.errTempOpen);
                return;
            }
            try
            {
                using (fs)
                    fs.CopyTo(strm);
            }
            catch (Exception)
            {
                Fail(xlErrorNo.errSaveStream);
            }
            // The temp file is deleted only for stream books whose caller did not read IsStream.
            // This also happens after a failed copy (errSaveStream), but not when the file could
            // not be opened (errTempOpen). A file book copied to a Stream keeps its file.
            if (b.IsStream && !b.CallerDeletes)
                DeleteFile(b.FileName);
        }

        /// <summary>Closes the current book; mode = save.</summary>
        public void CloseBook(bool mode)
        {
            // With no current book CurrentID gives uint.MaxValue, so the close fails with
            // errNotOpen.
            CloseBookAt(CurrentID(), mode, null, false);
        }

        /// <summary>Closes the current book and, when mode is set, copies the saved book into strm.</summary>
        public void CloseBook(bool mode, Stream strm)
        {
            CloseBookAt(CurrentID(), mode, strm, true);
        }

        public void CloseBookEx(bool mode, uint id)
        {
            CloseBookAt(id, mode, null, false);
        }

        public void CloseBookEx(bool mode, uint id, Stream strm)
        {
            CloseBookAt(id, mode, strm, true);
        }

        /// <summary>The id of the current book (uint.MaxValue, never handed out, when there is none).</summary>
        private uint CurrentID()
        {
            foreach (KeyValuePair<uint, Book> kv in m_Books)
            {
                if (kv.Value == m_Book)
                    return kv.Key;
            }
            return uint.MaxValue;
        }

        /// <summary>The current book's file: the one written on close (or read); a temp file for a stream book.</summary>
        public string GetFileName()
        {
            return m_Book.FileName;
        }

        /// <summary>Whether the current book lives in a temp file (for a Stream).</summary>
        public bool IsStream
        {
            get
            {
                // Reading IsStream has a side effect: it marks the current book so that a later
                // close to a Stream leaves the temp file for the caller to delete. With no book
                // this marks m_None, which is never in m_Books and so never closed.
                m_Book.CallerDeletes = true;
                return m_Book.IsStream;
            }
        }

        /// <summary>The current book's open mode: -1 none, 1 created, 2 read, 3 edited in place, 4 from a template.</summary>
        public int GetOpenMode()
        {
            return m_Book.Mode;
        }

        #endregion

        #region Settings

        /// <summary>The text that marks a variable (default "**").</summary>
        public string KeyWord
        {
            set
            {
                // A null keyword is stored as "", which turns variable references off in Resolve.
                // The engine is set at once, and ID sets it again later if another instance
                // changes it.
                m_KeyWord = value ?? "";
                fixed (char* p = m_KeyWord)
                    Ret(Module1.XM_SetKeyWordW(p));
            }
        }

        /// <summary>The password used to open templates.</summary>
        public string Password
        {
            set { m_Password = value; }
        }

        /// <summary>The folder of temp files (empty = the system temp folder).</summary>
        public string TempPath
        {
            set { m_TempPath = value; }
        }

        /// <summary>Kept only.</summary>
        public string LogFilePath
        {
            set { m_LogFilePath = value; }
        }

        /// <summary>Kept only.</summary>
        public uint WaitTimeout
        {
            set { m_WaitTimeout = value; }
        }

        public xlVarInsertMode VarInsertMode
        {
            // No book handle is passed, so the mode is not tied to the current book.
            set { Ret(Module1.SetVarInsertMode(null, (int)value)); }
        }

        /// <summary>The culture for formulas and numbers (engine-wide).</summary>
        public void SetCulture(int culture)
        {
            Module1.SetCulture(null, culture);
            // The engine's result is not read, so ErrorNo is always reset.
            m_ErrorNo = xlErrorNo.errNoError;
        }

        /// <summary>Gives the current book the default font kept (no book: only kept).</summary>
        private void SetDefFont()
        {
            m_ErrorNo = xlErrorNo.errNoError;
            // With no book the name and size are only kept, for Create to apply. A null name pins
            // as a null pointer.
            if (m_Book.Mode != MODE_NONE)
            {
                fixed (char* p = m_DefFontName)
                    Ret(Module1.SetDefaultFontWide(null, ID, p, m_DefFontPoint));
            }
        }

        /// <summary>The default font name of the current book, and of books created later.</summary>
        public string DefFontName
        {
            set
            {
                m_DefFontName = value;
                SetDefFont();
            }
        }

        /// <summary>The default font size (points) of the current book, and of books created later.</summary>
        public double DefFontPoint
        {
            set
            {
                m_DefFontPoint = value;
                SetDefFont();
            }
        }

        public bool IgnoreChangeNameAddress
        {
            set { Ret(Module1.IgnoreChangeNameAddress(null, ID, value ? 1 : 0)); }
        }

        #endregion

        #region Sheets

        public void AddSheet(int count)
        {
            Ret(Module1.AddSheets(null, ID, count));
        }

        /// <summary>Deletes count sheets from sheetNo on; the current sheet is clipped to the last sheet, as in the engine.</summary>
        public void DelSheet(int sheetNo, int count)
        {
            // After a successful delete the current sheet is clipped. For example, with 5 sheets,
            // current sheet 4, DelSheet(3, 2) leaves 3 sheets and current sheet min(4, 2) = 2.
            if (Ret(Module1.DeleteSheets(null, ID, sheetNo, count)) == 0)
                m_Book.Sheet = Math.Min(m_Book.Sheet, Module1.GetSheetCount(null, ID) - 1);
        }

        public void CopySheet(int sheetNo, int insertPos, string name)
        {
            fixed (char* p = name)
                Ret(Module1.CopySheetWide(null, ID, sheetNo, insertPos, p));
        }

        /// <summary>The current sheet.</summary>
        public int SheetNo
        {
            set
            {
                // Book.Sheet changes only when the engine accepted the number, so both keep the
                // same sheet.
                if (Ret(Module1.SelectSheetNo(null, ID, value)) == 0)
                    m_Book.Sheet = value;
            }
        }

        /// <summary>The sheet names that the current sheet's formulas may reference.</summary>
        public string RefSheet
        {
            set
            {
                fixed (char* p = value)
                    Ret(Module1.SetReferenceSheetsWide(null, ID, Sheet, p));
            }
        }

        /// <summary>The name of the current sheet.</summary>
        public string SheetName
        {
            get { return SheetName2(Sheet); }
            set
            {
                fixed (char* p = value)
                    Ret(Module1.SetSheetNameWide(null, ID, Sheet, p));
            }
        }

        /// <summary>The name of sheet sheetNo ("" on error).</summary>
        public string SheetName2(int sheetNo)
        {
            char* buf = stackalloc char[256];
            // The buffer starts empty so that no stack garbage is read if the engine writes
            // nothing.
            buf[0] = '\0';
            return Ret(Module1.GetSheetNameWide(null, ID, sheetNo, buf)) < 0 ? "" : new string(buf);
        }

        /// <summary>The number of the sheet named name (case-insensitive); -1 and errNotSheet when there is none.</summary>
        public int SheetNo2(string name)
        {
            int n = SheetCount;
            for (int i = 0; i < n; i++)
            {
                if (string.Compare(SheetName2(i), name, StringComparison.OrdinalIgnoreCase) == 0)
                    return i;
            }
            // A failure of SheetCount or SheetName2 is not overwritten by errNotSheet. Each
            // successful SheetName2 call resets ErrorNo, so errNotSheet is set only after a clean
            // search.
            if (m_ErrorNo == xlErrorNo.errNoError)
                Fail(xlErrorNo.errNotSheet);
            return -1;
        }

        public int SheetCount
        {
            get { return Count(Module1.GetSheetCount(null, ID)); }
        }

        /// <summary>The active (shown on opening) sheet; -1 on error.</summary>
        public int ActiveSheet
        {
            // Any negative code becomes -1, while ErrorNo keeps the code.
            get { return Math.Max(Ret(Module1.GetActiveSheet(null, ID)), -1); }
            set { Ret(Module1.SetActiveSheet(null, ID, value)); }
        }

        /// <summary>Whether the current sheet's tab is selected.</summary>
        public bool TabSelected
        {
            get
            {
                int v = 0;
                Ret(Module1.GetTabSelected(null, ID, &v));
                return v != 0;
            }
            set { Ret(Module1.SetTabSelected(null, ID, value ? 1 : 0)); }
        }

        /// <summary>Whether the current sheet is hidden or very hidden.</summary>
        public bool IsHiddenSheet
        {
            // A state above 0 is hidden. An error counts as visible, and ErrorNo is set.
            get { return Count(Module1.GetSheetState(null, ID, Sheet)) > 0; }
        }

        /// <summary>Whether any sheet of the book is protected.</summary>
        public bool ProtectedSheet
        {
            get { return Count(Module1.CheckProtectedSheet(null, ID)) > 0; }
        }

        /// <summary>Whether the current sheet is protected.</summary>
        public bool IsProtectedSheet
        {
            get
            {
                int v = 0;
                Ret(Module1.IsProtectedSheet(null, ID, Sheet, &v));
                return v != 0;
            }
        }

        /// <summary>Shows or hides the current sheet's gridlines.</summary>
        public bool ModeGrid
        {
            set { Ret(Module1.SetGridMode(null, ID, Sheet, value ? 1 : 0)); }
        }

        /// <summary>The current sheet's zoom (percent).</summary>
        public int Zoom
        {
            set { Ret(Module1.SetZoom(null, ID, Sheet, value)); }
        }

        /// <summary>Whether the current sheet shows zero values.</summary>
        public bool GetDisplayZeros()
        {
            return Count(Module1.GetDisplayZeros(null, ID, Sheet)) > 0;
        }

        /// <summary>Last used column (Width) and row (Height) of the current sheet, per pt; -1 where there is none.</summary>
        private Size LastPos(xlPoint pt, int dataOnly)
        {
            int x = -1, y = -1;
            // GetLastX and GetLastPosition take no sheet, so the engine's current sheet is set to
            // this book's first. This call's result is not checked.
            Module1.SelectSheetNo(null, ID, Sheet);
            if (pt == xlPoint.ptMaxX)
                Ret(Module1.GetLastX(null, ID, &x, dataOnly));
            else
                Ret(Module1.GetLastPosition(null, ID, &x, &y, dataOnly));
            // ptMaxX reports only the column and ptMaxY only the row; the other member is 0. Where
            // the engine writes nothing, -1 stays.
            return new Size(pt == xlPoint.ptMaxY ? 0 : x, pt == xlPoint.ptMaxX ? 0 : y);
        }

        /// <summary>The last column and row holding a value.</summary>
        public Size MaxData(xlPoint pt)
        {
            return LastPos(pt, 1);
        }

        /// <summary>The last column and row holding a value or a format.</summary>
        public Size MaxArea(xlPoint pt)
        {
            return LastPos(pt, 0);
        }

        public int GetfMCellCnt()
        {
            return Count(Module1.GetMergedCellCount(null, ID, Sheet));
        }

        /// <summary>The first count merged ranges of the current sheet into rects.</summary>
        public void GetfMCellScope(Rectangle[] rects, int count)
        {
            // At least one element is allocated, because pinning an empty array yields a null
            // pointer.
            tagRECT[] r = new tagRECT[Math.Max(count, 1)];
            int n;
            fixed (tagRECT* p = r)
                n = Count(Module1.GetMergedCellScope(null, ID, Sheet, p, count));
            // The copy is limited both by what the engine returned and by the caller's array.
            for (int i = 0; i < n && i < rects.Length; i++)
                rects[i] = Rect(r[i]);
        }

        /// <summary>The merged ranges of the current sheet.</summary>
        public Rectangle[] GetMergedCells()
        {
            Rectangle[] rects = new Rectangle[GetfMCellCnt()];
            // The engine is not asked when there are no merged ranges.
            if (rects.Length > 0)
                GetfMCellScope(rects, rects.Length);
            return rects;
        }

        public int SharedStringCount
        {
            get { return Count(Module1.GetSharedStringCount(null, ID, Sheet)); }
        }

        /// <summary>Shared string index ("" on error).</summary>
        public string SharedStringData(int index)
        {
            // This shares m_Text with GetCellData and GetReadBinary. The text is copied out before
            // returning.
            fixed (char* p = m_Text)
                return Ret(Module1.GetSharedStringData(null, ID, Sheet, index, p, m_Text.Length)) < 0 ? "" : new string(p);
        }

        public int GetDataValidationCount()
        {
            return Count(Module1.GetDataValidationCount(null, ID, Sheet));
        }

        /// <summary>Data validation rule index of the current sheet; sqref is null on error.</summary>
        public DataValidation GetDataValidation(int index)
        {
            tagDATAVALIDATION d;
            DataValidation v = new DataValidation();
            // On error a default DataValidation is returned, with null strings and null sqref.
            if (Ret(Module1.GetDataValidation(null, ID, Sheet, index, &d)) < 0)
                return v;
            v.type = d.type;
            v._operator = d._operator;
            v.allowBlank = d.allowBlank;
            v.showInputMessage = d.showInputMessage;
            v.showErrorMessage = d.showErrorMessage;
            v.errorTitle = new string(d.errorTitle);
            v.error = new string(d.error);
            v.promptTitle = new string(d.promptTitle);
            v.prompt = new string(d.prompt);
            v.min = d.min;
            v.max = d.max;
            v.data = new string(d.data);
            v.sqref = new Rectangle[d.sqrefCount];
            for (int i = 0; i < d.sqrefCount; i++)
                v.sqref[i] = new Rectangle(d.sqref[4 * i], d.sqref[4 * i + 1], d.sqref[4 * i + 2], d.sqref[4 * i + 3]);
            return v;
        }

        #endregion

        #region Rows and columns

        public void RowDelete(int sy, int count)
        {
            Ret(Module1.DeleteRows(null, ID, Sheet, sy, count));
        }

        public void RowClear(int sy, int count)
        {
            Ret(Module1.ClearRows(null, ID, Sheet, sy, count));
        }

        public void RowInsert(int sy, int count)
        {
            Ret(Module1.InsertRows(null, ID, Sheet, sy, count));
        }

        /// <summary>Copies row sy to row dy (dy = -1: to the clipboard only).</summary>
        public void RowCopy(int sy, int dy)
        {
            Ret(Module1.CopyRows(null, ID, Sheet, sy, dy));
        }

        public void RowPaste(int dy)
        {
            Ret(Module1.PasteRows(null, ID, Sheet, dy));
        }

        /// <summary>Copies count rows from sy of the current sheet to row dy of sheet dstSheet.</summary>
        public void CopyRowsEx(int sy, int count, int dstSheet, int dy)
        {
            Ret(Module1.CopyRowsEx(null, ID, Sheet, sy, count, dstSheet, dy));
        }

        public void ColumnDelete(int sx, int count)
        {
            Ret(Module1.DeleteColumns(null, ID, Sheet, sx, count));
        }

        public void ColumnClear(int sx, int count)
        {
            Ret(Module1.ClearColumns(null, ID, Sheet, sx, count));
        }

        public void ColumnInsert(int sx, int count)
        {
            Ret(Module1.InsertColumns(null, ID, Sheet, sx, count));
        }

        /// <summary>Copies column sx to column dx (dx = -1: to the clipboard only).</summary>
        public void ColumnCopy(int sx, int dx)
        {
            Ret(Module1.CopyColumns(null, ID, Sheet, sx, dx));
        }

        public void ColumnPaste(int dx)
        {
            Ret(Module1.PasteColumns(null, ID, Sheet, dx));
        }

        /// <summary>Column col's width in 1/100 of a character; -1 on error.</summary>
        public int GetColumnWidth(int col)
        {
            return Math.Max(Ret(Module1.GetColumnWidth(null, ID, Sheet, col)), -1);
        }

        /// <summary>Row row's height in points; -1 on error.</summary>
        public double GetRowHeight(int row)
        {
            double h = Module1.GetRowHeight(null, ID, Sheet, row);
            // A negative height is an engine error code. -4.0 sets ErrorNo 4 and returns -1, while
            // 15.75 gives Ret(0) and is returned.
            return Ret(h < 0 ? (int)h : 0) < 0 ? -1 : h;
        }

        /// <summary>The XF number of column col.</summary>
        public int GetColumnXfNo(int col)
        {
            return Math.Max(Ret(Module1.GetColumnXfNo(null, ID, Sheet, col)), -1);
        }

        #endregion

        #region Page setup

        /// <summary>Margins in millimetres.</summary>
        public void SetMargin2(int left, int right, int top, int bottom, int header, int footer)
        {
            // Each margin is narrowed to 16 bits before the call.
            Ret(Module1.SetMargins2(null, ID, Sheet, (short)left, (short)right, (short)top, (short)bottom, (short)header, (short)footer));
        }

        /// <summary>Margins in millimetres (header and footer unchanged).</summary>
        public void SetMargins(int left, int right, int top, int bottom)
        {
            Ret(Module1.SetMargins(null, ID, Sheet, (short)left, (short)right, (short)top, (short)bottom));
        }

        /// <summary>Margins in millimetres: left, top, right, bottom as X, Y, Width, Height.</summary>
        public Rectangle GetMargins(out int header, out int footer)
        {
            tagRECT r = new tagRECT();
            short h = 0, f = 0;
            Ret(Module1.GetMargins(null, ID, Sheet, &r, &h, &f));
            header = h;
            footer = f;
            return Rect(r);
        }

        private void HeadFoot(string left, string center, string right, int mode)
        {
            fixed (char* l = left, c = center, r = right)
                Ret(Module1.PutHeaderFooterWide(null, ID, Sheet, l, c, r, mode));
        }

        public void Header(string left, string center, string right)
        {
            HeadFoot(left, center, right, 0);
        }

        public void Footer(string left, string center, string right)
        {
            HeadFoot(left, center, right, 1);
        }

        /// <summary>The header and footer texts (with their &amp; codes).</summary>
        public void GetHeaderFooter(out string header, out string footer)
        {
            char* h = stackalloc char[1024];
            char* f = stackalloc char[1024];
            h[0] = f[0] = '\0';
            Ret(Module1.GetHeaderFooterWide(null, ID, Sheet, h, f));
            header = new string(h);
            footer = new string(f);
        }

        /// <summary>Orientation (1 portrait, 2 landscape), scale (%), paper kind, first page number; -2 = unchanged.</summary>
        public void SetPageMode2(int orientation, int scale, int paperSize, int pageStart)
        {
            // -2 is passed for the fit width, fit height and resolution, so those stay unchanged.
            // The order matches GetPageMode2's outputs.
            Ret(Module1.SetPageMode2(null, ID, Sheet, orientation, scale, -2, -2, paperSize, -2, pageStart));
        }

        /// <summary>The legacy page setup: paper kind, scale, option, header and footer margins.</summary>
        public void SetPageMode(int paperSize, int scale, int option, double header, double footer)
        {
            Ret(Module1.SetPageMode(null, ID, Sheet, paperSize, scale, option, header, footer));
        }

        public void GetPageMode2(out int orientation, out int scale, out int fitWidth, out int fitHeight, out int paperSize, out int resolution, out int pageStart, out int fit)
        {
            int o = 0, s = 0, fw = 0, fh = 0, ps = 0, res = 0, st = 0, f = 0;
            Ret(Module1.GetPageMode2(null, ID, Sheet, &o, &s, &fw, &fh, &ps, &res, &st, &f));
            orientation = o;
            scale = s;
            fitWidth = fw;
            fitHeight = fh;
            paperSize = ps;
            resolution = res;
            pageStart = st;
            fit = f;
        }

        /// <summary>A free paper size: length and width in millimetres, its name and the printer's.</summary>
        public void SetPaperSize(double length, double width, string paperName, string printer)
        {
            // Millimetres become rounded tenths of a millimetre: 297 becomes 2970, and 182.04
            // becomes 1820. Null names pin as null pointers.
            fixed (byte* n = Ansi(paperName), p = Ansi(printer))
                Ret(Module1.SetPaperSize(null, ID, Sheet, (ushort)Math.Round(length * 10), (ushort)Math.Round(width * 10), (sbyte*)n, (sbyte*)p));
        }

        /// <summary>The free paper size: length and width in 0.1 mm, quality; returns the paper name.</summary>
        public string GetPaperSize(out int length, out int width, out int quality)
        {
            ushort l = 0, w = 0, q = 0;
            sbyte* name = stackalloc sbyte[256];
            name[0] = 0;
            Ret(Module1.GetPaperSizeEx(null, ID, Sheet, &l, &w, name, &q));
            length = l;
            width = w;
            quality = q;
            return new string(name);
        }

        /// <summary>The size of paper kind (DMPAPER code) in 0.1 mm.</summary>
        public PaperInfo GetPaperDimensions(int kind)
        {
            short w = 0, l = 0;
            Module1.GetPaperDimensions(null, kind, &w, &l);
            // The engine's result is not read. ErrorNo is always cleared and PaperName is always
            // "".
            m_ErrorNo = xlErrorNo.errNoError;
            PaperInfo p = new PaperInfo();
            p.Kind = kind;
            p.PaperName = "";
            p.Width = w;
            p.Height = l;
            return p;
        }

        public void ResetAllPageBreaks()
        {
            Ret(Module1.ResetAllPageBreaks(null, ID, Sheet));
        }

        /// <summary>The manual page breaks: vertical (before columns) and horizontal (before rows).</summary>
        public void GetBreaks(out int[] vertical, out int[] horizontal)
        {
            int v = 0, h = 0;
            // On any failure both arrays are at least empty, never null.
            vertical = horizontal = new int[0];
            if (Ret(Module1.GetBreakCount(null, ID, Sheet, &v, &h)) < 0)
                return;
            vertical = new int[v];
            horizontal = new int[h];
            fixed (int* pv = vertical, ph = horizontal)
            {
                // The counts guard the calls because pinning an empty array gives a null pointer.
                // If the vertical read fails, horizontal stays zero-filled at its size.
                if (v > 0 && Ret(Module1.GetVerticalBreaks(null, ID, Sheet, pv, v)) < 0)
                    return;
                if (h > 0)
                    Ret(Module1.GetHorizontalBreaks(null, ID, Sheet, ph, h));
            }
        }

        /// <summary>Centring on the page: 1 horizontal, 2 vertical (bits).</summary>
        public void SetPrintCenter(int center)
        {
            Ret(Module1.SetPrintCenter(null, ID, Sheet, (short)center));
        }

        /// <summary>Print flags: true leaves a flag unchanged, false clears it; comment and order: -2 = unchanged.</summary>
        public void SetSheetMode(bool gridLine, bool blackWhite, bool draft, bool headNo, int comment, int order)
        {
            Ret(Module1.SetSheetMode(null, ID, Sheet, gridLine ? -2 : 0, blackWhite ? -2 : 0, draft ? -2 : 0, headNo ? -2 : 0, comment, order));
        }

        public void GetSheetMode(out int gridLine, out int blackWhite, out int draft, out int headNo, out int comment, out int order, out int center)
        {
            int g = 0, b = 0, d = 0, h = 0, c = 0, o = 0, ct = 0;
            Ret(Module1.GetSheetMode(null, ID, Sheet, &g, &b, &d, &h, &c, &o, &ct));
            gridLine = g;
            blackWhite = b;
            draft = d;
            headNo = h;
            comment = c;
            order = o;
            center = ct;
        }

        /// <summary>Sets the print area of the current sheet.</summary>
        public void PrintArea(int sx, int sy, int ex, int ey)
        {
            Ret(Module1.SetNameWide(null, ID, Sheet, sx, sy, ex, ey, 6, null));
        }

        /// <summary>The print area of the current sheet.</summary>
        public Rectangle GetPrintArea()
        {
            tagRECT r = new tagRECT();
            Ret(Module1.GetPrintAreaAddress(null, ID, Sheet, &r));
            return Rect(r);
        }

        #endregion

        #region Names and variables

        /// <summary>The defined names of the book.</summary>
        public Array RangeNames()
        {
            int n = Count(Module1.GetNameCount(null, ID, Sheet));
            if (m_ErrorNo != xlErrorNo.errNoError)
                return null;
            char[] buf = new char[n * 256 + 1];
            // Each name gets 256 chars, plus one for the terminator; 3 names give 769. The names
            // are split on tabs. n == 0 gives an empty array rather than one empty name.
            fixed (char* p = buf)
                return Ret(Module1.GetAllNames(null, ID, Sheet, p, buf.Length)) < 0 ? null : n == 0 ? new string[0] : new string(p).Split('\t');
        }

        /// <summary>The top-left cell of name as Width = column, Height = row.</summary>
        public Size NamePos(string name)
        {
            tagRECT r = new tagRECT();
            fixed (char* p = name)
                Ret(Module1.GetCellName(null, ID, Sheet, p, &r));
            return new Size(r.left, r.top);
        }

        /// <summary>The areas of name.</summary>
        public Array NameRangePos(string name)
        {
            fixed (char* p = name)
            {
                // The first call, without a buffer, returns the number of areas; the second fills
                // that many.
                int n = Ret(Module1.GetAreaAddress(null, ID, Sheet, p, null));
                if (n < 0)
                    return null;
                // The areas are on the stack, so their count is bounded only by the engine's
                // answer.
                tagRECT* r = stackalloc tagRECT[n];
                Ret(Module1.GetAreaAddress(null, ID, Sheet, p, r));
                Rectangle[] areas = new Rectangle[n];
                for (int i = 0; i < n; i++)
                    areas[i] = Rect(r[i]);
                return areas;
            }
        }

        public void ModifyRange(string name, Rectangle oldArea, Rectangle newArea)
        {
            fixed (char* p = name)
                Ret(Module1.SetAreaAddress(null, ID, Sheet, p, Rect(oldArea), Rect(newArea)));
        }

        public void DeleteRange(string name, Rectangle area)
        {
            fixed (char* p = name)
                Ret(Module1.DeleteAreaAddress(null, ID, Sheet, p, Rect(area)));
        }

        public void AppendRange(string name, Rectangle area)
        {
            // The area is X = sx, Y = sy, Width = ex, Height = ey, as in the rest of this API.
            fixed (char* p = name)
                Ret(Module1.SetNameWide(null, ID, Sheet, area.X, area.Y, area.Width, area.Height, 0, p));
        }

        public void DeleteName(string name, int index)
        {
            fixed (char* p = name)
                Ret(Module1.DeleteName(null, ID, index, p));
        }

        /// <summary>Whether variable name exists on the current sheet, in a cell or a text box.</summary>
        public bool VarCheck(string name)
        {
            tagPOINT pt;
            // The text boxes are checked only when no cell holds the variable. ErrorNo then comes
            // from the text box check.
            fixed (char* p = name)
                return Ret(Module1.GetVariablePositionWide(null, ID, Sheet, p, &pt)) >= 0 || Ret(Module1.CheckVariableTextBoxWide(null, ID, Sheet, p)) > 0;
        }

        /// <summary>The cell of the index-th occurrence of variable name as Width = column, Height = row.</summary>
        public Size VarNamePos(string name, int index)
        {
            tagPOINT pt = new tagPOINT();
            // pos carries the occurrence index into the engine; what the engine writes back to it
            // is not returned.
            int pos = index, flg = 0;
            fixed (char* p = name)
                Ret(Module1.GetVariablePosition2Wide(null, ID, Sheet, p, &pt, &pos, &flg));
            return new Size(pt.x, pt.y);
        }

        /// <summary>The variables of the current sheet (name and cell).</summary>
        public Array GetVarNames()
        {
            int n = Count(Module1.GetVarNameCount(null, ID, Sheet));
            if (m_ErrorNo != xlErrorNo.errNoError)
                return null;
            // Each name gets 1024 chars, with one slot to spare; 2 names give 3072.
            char[] buf = new char[(n + 1) * 1024];
            // Each array has at least one element so that the pinned pointers are not null when
            // there are no variables.
            int[] x = new int[Math.Max(n, 1)], y = new int[Math.Max(n, 1)];
            string[] names;
            fixed (char* p = buf)
            fixed (int* px = x, py = y)
            {
                if (Ret(Module1.GetAllVarNames(null, ID, Sheet, p, buf.Length, px, py)) < 0)
                    return null;
                names = n > 0 ? new string(p).Split('\t') : new string[0];
            }
            // If the split gives fewer names than the count, the list is cut to match.
            CellPositions[] list = new CellPositions[Math.Min(n, names.Length)];
            for (int i = 0; i < list.Length; i++)
            {
                list[i].name = names[i];
                list[i].sx = list[i].ex = x[i];
                list[i].sy = list[i].ey = y[i];
            }
            return list;
        }

        /// <summary>Replaces variable name in the text boxes of the current sheet by text.</summary>
        public void VariableToString(string name, string text)
        {
            fixed (char* p = name, t = text)
                Ret(Module1.VariableToStringWide(null, ID, Sheet, p, t));
        }

        #endregion

        #region Cell cursor

        /// <summary>Parses "A1", "$A$1" or "A1:B2" into a range; false when s is not such a reference.</summary>
        private static bool ParseRef(string s, out int sx, out int sy, out int ex, out int ey)
        {
            sx = sy = ex = ey = -1;
            // More than one ':' is refused. "A1:" fails because its second part is empty. A
            // reversed "B2:A1" parses here and is refused by SetCursor with errLocate.
            string[] parts = s.Split(':');
            if (parts.Length > 2 || !ParseCell(parts[0], out sx, out sy))
                return false;
            if (parts.Length == 1)
            {
                ex = sx;
                ey = sy;
                return true;
            }
            return ParseCell(parts[1], out ex, out ey);
        }

        private static bool ParseCell(string s, out int x, out int y)
        {
            x = y = -1;
            int i = 0, col = 0, row = 0;
            if (i < s.Length && s[i] == '$')
                i++;
            int start = i;
            // The column takes at most three ASCII letters. The s[i] < 128 test excludes non-ASCII
            // letters that char.IsLetter accepts. The letters are read as bijective base 26: "AB"
            // gives 1 * 26 + 2 = 28, so x = 27, and "XFD" gives 16384, so x = 16383.
            for (; i < s.Length && char.IsLetter(s[i]) && s[i] < 128 && i - start < 3; i++)
                col = col * 26 + char.ToUpperInvariant(s[i]) - 'A' + 1;
            if (i == start)
                return false;
            if (i < s.Length && s[i] == '$')
                i++;
            start = i;
            // The row takes at most seven digits, so it cannot overflow an int. For "$C$7" this
            // gives row 7 and y = 6.
            for (; i < s.Length && s[i] >= '0' && s[i] <= '9' && i - start < 7; i++)
                row = row * 10 + s[i] - '0';
            // Any trailing text is refused, and so is row 0. "A0", "A1B", "ABCD1" (the fourth
            // letter stops the letter loop and is not a digit) and "Total" all fail here, and
            // Resolve then tries them as defined names.
            if (i == start || i != s.Length || row == 0)
                return false;
            // References are one-based and positions zero-based: "B3" becomes x = 1, y = 2.
            x = col - 1;
            y = row - 1;
            return true;
        }

        /// <summary>Sets the cursor of the current book; errLocate when a position is negative or the range reversed.</summary>
        private void SetCursor(int sx, int sy, int ex, int ey, string var, int ox, int oy)
        {
            // Without a book the cursor is left untouched and errNotOpen is set. Because m_None is
            // never closed or selected by id, its fields do not matter.
            if (m_Book.Mode == MODE_NONE)
            {
                Fail(xlErrorNo.errNotOpen);
                return;
            }
            // This is where shifted or reversed ranges are caught. Cell("A1", -1, 0) gives sx =
            // -1, and CellOff("B2", -1, 0) gives ex < sx. Both leave no cursor and set errLocate.
            if (sx < 0 || sy < 0 || ex < sx || ey < sy)
            {
                NoCursor();
                Fail(xlErrorNo.errLocate);
                return;
            }
            Book b = m_Book;
            b.Sx = sx;
            b.Sy = sy;
            b.Ex = ex;
            b.Ey = ey;
            b.Var = var;
            b.Ox = ox;
            b.Oy = oy;
            m_ErrorNo = xlErrorNo.errNoError;
        }

        /// <summary>
        /// A failed selection leaves no cursor (-1), so that the cell calls that follow fail with its error instead of acting on the
        /// cell selected before.
        /// </summary>
        private void NoCursor()
        {
            m_Book.Sx = m_Book.Sy = m_Book.Ex = m_Book.Ey = -1;
            m_Book.Var = null;
            // NoCursor always records errLocate. Resolve overwrites Lost with errNotVariable when
            // the failure was a variable.
            m_Book.Lost = xlErrorNo.errLocate;
        }

        /// <summary>Whether the current book has a cursor; if not, ErrorNo is the error of the selection that failed.</summary>
        private bool HasCursor()
        {
            // Only Sx is tested. SetCursor and NoCursor always set or clear all four positions
            // together.
            if (m_Book.Sx >= 0)
                return true;
            Fail(m_Book.Lost);
            return false;
        }

        /// <summary>
        /// Resolves a reference: a variable (KeyWord + name; var is set), an A1 reference or a defined name.
        /// On failure ErrorNo is errNotVariable, errLocate or errNotOpen, and there is no cursor.
        /// </summary>
        private bool Resolve(string cell, out int sx, out int sy, out int ex, out int ey, out string var)
        {
            sx = sy = ex = ey = -1;
            var = null;
            if (m_Book.Mode == MODE_NONE)
            {
                Fail(xlErrorNo.errNotOpen);
                return false;
            }
            // The cursor is cleared before anything is tried, so every failure below leaves no
            // cursor. The cell calls that follow then fail with this error instead of acting on
            // the previous selection.
            NoCursor();
            if (string.IsNullOrEmpty(cell))
            {
                Fail(xlErrorNo.errLocate);
                return false;
            }
            // The prefix test is ordinal and case-sensitive. An empty KeyWord turns variable
            // references off, so "**x" would then be tried as an A1 reference and as a defined
            // name.
            if (m_KeyWord.Length > 0 && cell.StartsWith(m_KeyWord, StringComparison.Ordinal))
            {
                tagPOINT pt;
                fixed (char* p = cell)
                {
                    // The whole text, keyword included, goes to the engine. The raw code is not
                    // passed to Ret, so ErrorNo is set only through Fail, and a variable's lookup
                    // failure always becomes errNotVariable. NoCursor has just set Lost to
                    // errLocate; it is overwritten here so that HasCursor reports the variable
                    // error.
                    if (Module1.GetVariablePositionWide(null, ID, Sheet, p, &pt) < 0)
                    {
                        Fail(m_Book.Lost = xlErrorNo.errNotVariable);
                        return false;
                    }
                }
                sx = ex = pt.x;
                sy = ey = pt.y;
                // var keeps the keyword and name. The Write* methods write by this name plus Ox,
                // Oy rather than by Sx, Sy.
                var = cell;
                return true;
            }
            // Text shaped like a cell reference is always taken as that cell and is never looked
            // up as a defined name. A name such as "AB1" therefore selects column AB, row 1.
            if (ParseRef(cell, out sx, out sy, out ex, out ey))
                return true;
            tagRECT r;
            fixed (char* p = cell)
            {
                // Any failure of the name lookup becomes errLocate, whatever code the engine
                // returned.
                if (Module1.GetCellName(null, ID, Sheet, p, &r) < 0)
                {
                    Fail(xlErrorNo.errLocate);
                    return false;
                }
            }
            sx = r.left;
            sy = r.top;
            ex = r.right;
            ey = r.bottom;
            return true;
        }

        /// <summary>Selects a cell or range: "A1", "A1:B2", a defined name, or KeyWord + name (a variable).</summary>
        public void Cell(string cell)
        {
            Cell(cell, 0, 0);
        }

        /// <summary>Selects the cell or range of cell moved by cx columns and cy rows.</summary>
        public void Cell(string cell, int cx, int cy)
        {
            int sx, sy, ex, ey;
            string var;
            // The shift is applied to both corners and stored as Ox, Oy. On a variable the writes
            // then go to the variable's cell moved by the same amount. Example: Cell("B2", 1, 2)
            // selects (2, 3), which is C4.
            if (Resolve(cell, out sx, out sy, out ex, out ey, out var))
                SetCursor(sx + cx, sy + cy, ex + cx, ey + cy, var, cx, cy);
        }

        /// <summary>Selects the range from the top-left cell of cell to cx columns and cy rows further.</summary>
        public void CellOff(string cell, int cx, int cy)
        {
            int sx, sy, ex, ey;
            string var;
            // The range starts at the top-left of cell, and the variable is kept with offset 0, 0,
            // so writes go to the variable itself. Example: CellOff("B2", 2, 1) gives (1, 1)-(3,
            // 2), which is B2:D3.
            if (Resolve(cell, out sx, out sy, out ex, out ey, out var))
                SetCursor(sx, sy, sx + cx, sy + cy, var, 0, 0);
        }

        public void Pos(int sx, int sy)
        {
            SetCursor(sx, sy, sx, sy, null, 0, 0);
        }

        public void Pos(int sx, int sy, int ex, int ey)
        {
            SetCursor(sx, sy, ex, ey, null, 0, 0);
        }

        /// <summary>Selects the range from (sx, sy) to cx columns and cy rows further.</summary>
        public void PosOff(int sx, int sy, int cx, int cy)
        {
            // Example: PosOff(0, 0, 2, 1) selects (0, 0)-(2, 1), which is A1:C2.
            SetCursor(sx, sy, sx + cx, sy + cy, null, 0, 0);
        }

        /// <summary>The cursor range as X = sx, Y = sy, Width = ex, Height = ey.</summary>
        public Rectangle CursorRange
        {
            // After a failed selection all four fields are -1. Width and Height are ex and ey, not
            // sizes.
            get { return new Rectangle(m_Book.Sx, m_Book.Sy, m_Book.Ex, m_Book.Ey); }
        }

        /// <summary>The variable the cursor stands on (KeyWord + name), or null.</summary>
        public string CursorVariable
        {
            get { return m_Book.Var; }
        }

        #endregion

        #region Cell values (at the cursor's top-left cell, or at the cursor's variable)

        // Without xfno (-1), a cell gets the default XF 15 (WriteStringWide etc.) while a variable's cell keeps its XF;
        // to keep a cell's format, pass its GetCellAttrNo().

        /// <summary>Writes a string, with XF xfno (-1: see above).</summary>
        public void WriteString(string value, int xfno = -1)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            fixed (char* v = value, n = b.Var)
            {
                // Variable writes go by name and offset and ignore Sx, Sy. b.Var pins as null when
                // no variable is selected, and it is used only when set.
                if (b.Var != null)
                    Ret(xfno < 0 ? Module1.WriteNamedStringWide(null, ID, Sheet, n, b.Ox, b.Oy, v) : Module1.WriteNamedStringWithFormat(null, ID, Sheet, n, b.Ox, b.Oy, v, xfno));
                else
                    Ret(xfno < 0 ? Module1.WriteStringWide(null, ID, Sheet, b.Sx, b.Sy, v) : Module1.WriteStringWithFormatWide(null, ID, Sheet, b.Sx, b.Sy, v, xfno));
            }
        }

        public void WriteInteger(int value, int xfno = -1)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            fixed (char* n = b.Var)
            {
                if (b.Var != null)
                    Ret(xfno < 0 ? Module1.WriteNamedInteger(null, ID, Sheet, n, b.Ox, b.Oy, value) : Module1.WriteNamedIntegerWithFormat(null, ID, Sheet, n, b.Ox, b.Oy, value, xfno));
                else
                    Ret(xfno < 0 ? Module1.WriteInteger(null, ID, Sheet, b.Sx, b.Sy, value) : Module1.WriteIntegerWithFormat(null, ID, Sheet, b.Sx, b.Sy, value, xfno));
            }
        }

        public void WriteDouble(double value, int xfno = -1)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            fixed (char* n = b.Var)
            {
                if (b.Var != null)
                    Ret(xfno < 0 ? Module1.WriteNamedDouble(null, ID, Sheet, n, b.Ox, b.Oy, value) : Module1.WriteNamedDoubleWithFormat(null, ID, Sheet, n, b.Ox, b.Oy, value, xfno));
                else
                    Ret(xfno < 0 ? Module1.WriteDouble(null, ID, Sheet, b.Sx, b.Sy, value) : Module1.WriteDoubleWithFormat(null, ID, Sheet, b.Sx, b.Sy, value, xfno));
            }
        }

        /// <summary>Writes a formula ("=" optional).</summary>
        public void WriteFormula(string formula)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            fixed (char* f = formula, n = b.Var)
                Ret(b.Var != null ? Module1.WriteNamedFormulaWide(null, ID, Sheet, n, b.Ox, b.Oy, f) : Module1.WriteFormulaWide(null, ID, Sheet, b.Sx, b.Sy, f));
        }

        /// <summary>Writes a formula with XF xfno and its cached result (null, a number, a string or a bool).</summary>
        public void WriteFormula(string formula, int xfno, object result)
        {
            if (!HasCursor())
                return;
            // The result codes here are 1 number, 2 string and 3 bool, unlike Value's 1 int, 2
            // double, 3 string, 4 bool. A null result leaves type 0.
            FUNCANSERW_t ans = new FUNCANSERW_t();
            if (result is string)
            {
                // A string result is cut to 255 chars.
                ans.type = 2;
                Put((string)result, ans.str, 256);
            }
            else if (result is bool)
            {
                ans.type = 3;
                ans.dbl = (bool)result ? 1 : 0;
            }
            else if (result != null)
            {
                ans.type = 1;
                ans.dbl = Convert.ToDouble(result);
            }
            Book b = m_Book;
            fixed (char* f = formula, n = b.Var)
                Ret(b.Var != null ? Module1.WriteNamedFormulaWithResultWide(null, ID, Sheet, n, b.Ox, b.Oy, f, xfno, &ans) : Module1.WriteFormulaWithResultWide(null, ID, Sheet, b.Sx, b.Sy, f, xfno, &ans));
        }

        /// <summary>The value of the cursor's top-left cell: int, double, string, bool (an error as its text), or null when empty.</summary>
        public object GetCellData()
        {
            if (!HasCursor())
                return null;
            int lng = 0;
            double dbl = 0;
            short xf = 0;
            fixed (char* p = m_Text)
            {
                // Only the top-left cell of the cursor is read, even for a variable.
                int type = Ret(Module1.GetCellDataWide(null, ID, Sheet, m_Book.Sx, m_Book.Sy, &lng, &dbl, p, m_Text.Length, &xf));
                return type < 0 ? null : Value(type, lng, dbl, p);
            }
        }

        /// <summary>
        /// Reads the existing cells of the current sheet one by one from cursor offset (0 = the start): returns the offset after the
        /// cell read (negative at the end, ErrorNo errEndOfData, or on error) and the cell's column, row, XF, type code and value.
        /// </summary>
        public int GetReadBinary(int offset, out int x, out int y, out int xfno, out int type, out object value)
        {
            int px = 0, py = 0, pxf = 0, pt = 0, lng = 0;
            double dbl = 0;
            fixed (char* p = m_Text)
            {
                // The out values are set even when rc < 0; only value is null then.
                int rc = Ret(Module1.GetReadBinaryWide(null, ID, Sheet, &px, &py, &pxf, p, m_Text.Length, &pt, &dbl, &lng, offset));
                x = px;
                y = py;
                xfno = pxf;
                type = pt;
                value = rc < 0 ? null : Value(pt, lng, dbl, p);
                return rc;
            }
        }

        #endregion

        #region Cell attributes (on the cursor)

        /// <summary>A CellAttr whose fields all mean "no change".</summary>
        public CellAttr InitCellAttr()
        {
            CELLATTR_t c;
            Ret(Module1.InitCellAttr(null, &c));
            return Attr(c);
        }

        private static CellAttr Attr(CELLATTR_t c)
        {
            CellAttr a = new CellAttr();
            a.FntNo = c.FntNo; a.FmtNo = c.FmtNo; a.alcH = c.alcH; a.alcK = c.alcK; a.alcV = c.alcV; a.alcO = c.alcO;
            a.sTop = c.sTop; a.sBtm = c.sBtm; a.sLft = c.sLft; a.sRit = c.sRit; a.pTop = c.pTop; a.pBtm = c.pBtm; a.pLft = c.pLft; a.pRit = c.pRit;
            a.fPat = c.fPat; a.fPatFG = c.fPatFG; a.fPatBG = c.fPatBG; a.fSFit = c.fSFit; a.fMCell = c.fMCell;
            a.sgDiag = c.sgDiag; a.sDiag = c.sDiag; a.pDiag = c.pDiag; a.sIdnt = c.sIdnt; a.alcO97 = c.alcO97; a.Locked = c.Locked; a.Hidden = c.Hidden;
            return a;
        }

        private static CELLATTR_t Attr(CellAttr a)
        {
            CELLATTR_t c = new CELLATTR_t();
            c.FntNo = a.FntNo; c.FmtNo = a.FmtNo; c.alcH = a.alcH; c.alcK = a.alcK; c.alcV = a.alcV; c.alcO = a.alcO;
            c.sTop = a.sTop; c.sBtm = a.sBtm; c.sLft = a.sLft; c.sRit = a.sRit; c.pTop = a.pTop; c.pBtm = a.pBtm; c.pLft = a.pLft; c.pRit = a.pRit;
            c.fPat = a.fPat; c.fPatFG = a.fPatFG; c.fPatBG = a.fPatBG; c.fSFit = a.fSFit; c.fMCell = a.fMCell;
            c.sgDiag = a.sgDiag; c.sDiag = a.sDiag; c.pDiag = a.pDiag; c.sIdnt = a.sIdnt; c.alcO97 = a.alcO97; c.Locked = a.Locked; c.Hidden = a.Hidden;
            return c;
        }

        /// <summary>Merges the changed fields of attr into the cells of the cursor (fMCell = 1 merges the range).</summary>
        public void SetCellAttr(CellAttr attr)
        {
            if (!HasCursor())
                return;
            CELLATTR_t c = Attr(attr);
            Book b = m_Book;
            // A single cell and a range use different engine calls; both take the cursor's cells.
            if (b.Sx == b.Ex && b.Sy == b.Ey)
                Ret(Module1.SetCellAttr(null, ID, Sheet, b.Sx, b.Sy, &c));
            else
                Ret(Module1.SetCellAttrRangeEx(null, ID, Sheet, b.Sx, b.Sy, b.Ex, b.Ey, &c));
        }

        /// <summary>Gives the cells of the cursor XF xfno.</summary>
        public void SetCellAttrExt(int xfno)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            Ret(Module1.SetCellAttrExt(null, ID, Sheet, b.Sx, b.Sy, b.Ex, b.Ey, xfno));
        }

        /// <summary>The XF number of the cursor's top-left cell; -1 on error.</summary>
        public int GetCellAttrNo()
        {
            if (!HasCursor())
                return -1;
            int xf = -1;
            // GetCellAttrNo takes no sheet, so the engine's current sheet is set to this book's
            // first.
            Module1.SelectSheetNo(null, ID, Sheet);
            return Ret(Module1.GetCellAttrNo(null, ID, m_Book.Sx, m_Book.Sy, &xf)) < 0 ? -1 : xf;
        }

        /// <summary>The attributes of XF xfno.</summary>
        public CellAttr GetCellAttr(int xfno)
        {
            CELLATTR_t c = new CELLATTR_t();
            Ret(Module1.GetCellAttr(null, ID, xfno, &c));
            return Attr(c);
        }

        /// <summary>One attribute of XF xfno (attr = the CellAttr field's index); -1 on error.</summary>
        public int GetAttrDetails(int xfno, int attr)
        {
            int v = -1;
            return Ret(Module1.GetAttrDetails(null, ID, xfno, attr, &v)) < 0 ? -1 : v;
        }

        /// <summary>The number of a font (found or added); -1 on error. style: 1 bold, 2 italic, 4 strikeout; underline 0-4.</summary>
        public int CreateFont(string name, double point, int color, int style, int underline)
        {
            fixed (char* p = name)
                return Math.Max(Ret(Module1.CreateFontWide(null, ID, p, point, color, style, underline)), -1);
        }

        /// <summary>The number of a number format (found or added); -1 on error.</summary>
        public int CreateFormat(string format)
        {
            fixed (char* p = format)
                return Math.Max(Ret(Module1.CreateFormatWide(null, ID, p)), -1);
        }

        public void DrawBoxLine(int style)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            Ret(Module1.DrawBoxLine(null, ID, Sheet, b.Sx, b.Sy, b.Ex, b.Ey, style));
        }

        public void DrawLtcLine(int style)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            Ret(Module1.DrawLtcLine(null, ID, Sheet, b.Sx, b.Sy, b.Ex, b.Ey, style));
        }

        public void DrawUnderLine(int style)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            Ret(Module1.DrawUnderLine(null, ID, Sheet, b.Sx, b.Sy, b.Ex, b.Ey, style));
        }

        public void DrawOverLine(int style)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            Ret(Module1.DrawOverLine(null, ID, Sheet, b.Sx, b.Sy, b.Ex, b.Ey, style));
        }

        public void DrawLeftLine(int style)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            Ret(Module1.DrawLeftLine(null, ID, Sheet, b.Sx, b.Sy, b.Ex, b.Ey, style));
        }

        public void DrawRightLine(int style)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            Ret(Module1.DrawRightLine(null, ID, Sheet, b.Sx, b.Sy, b.Ex, b.Ey, style));
        }

        /// <summary>The width of the cursor's columns, in 1/100 of a character.</summary>
        public void SetColumnWidth(int width)
        {
            if (!HasCursor())
                return;
            Ret(Module1.SetColumnWidthEx(null, ID, Sheet, m_Book.Sx, m_Book.Ex, width));
        }

        /// <summary>The height of the cursor's rows, in points.</summary>
        public void SetRowHeight(double height)
        {
            if (!HasCursor())
                return;
            // The loop stops at the first row that fails. Rows before it keep their new height,
            // and ErrorNo holds that failure.
            for (int y = m_Book.Sy; y <= m_Book.Ey && Ret(Module1.SetRowHeight(null, ID, Sheet, y, height)) >= 0; y++)
            {
            }
        }

        /// <summary>Sets (or clears) a page break at the cursor: mode 0 before its row, 1 before its column.</summary>
        public void SetPageBreak(int mode, bool set = true)
        {
            if (!HasCursor())
                return;
            Ret(Module1.SetPageBreak(null, ID, Sheet, mode, m_Book.Sx, m_Book.Sy, set ? 1 : 0));
        }

        public void ClearBlock()
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            // The engine takes sizes, not end positions. B2:D3 gives 3 - 1 + 1 = 3 columns and 2 -
            // 1 + 1 = 2 rows. CopyBlock counts the same way.
            Ret(Module1.ClearBlock(null, ID, Sheet, b.Sx, b.Sy, b.Ex - b.Sx + 1, b.Ey - b.Sy + 1));
        }

        /// <summary>Copies the cursor's cells to (dx, dy) (dx = dy = -1: to the clipboard only).</summary>
        public void CopyBlock(int dx, int dy)
        {
            if (!HasCursor())
                return;
            Book b = m_Book;
            Ret(Module1.CopyBlock(null, ID, Sheet, b.Sx, b.Sy, b.Ex - b.Sx + 1, b.Ey - b.Sy + 1, dx, dy));
        }

        /// <summary>Pastes the clipboard at the cursor.</summary>
        public void PasteBlock()
        {
            if (!HasCursor())
                return;
            Ret(Module1.PasteBlock(null, ID, Sheet, m_Book.Sx, m_Book.Sy));
        }

        #endregion

        #region Fonts, formats and the book's tables (for the renderer)

        public int GetVersion()
        {
            return Ret(Module1.GetVersion(null, ID));
        }

        public int GetVersionEx()
        {
            return Ret(Module1.GetVersionEx(null, ID));
        }

        public void GetAttributeCounts(out int xfCount, out int formatCount, out int fontCount)
        {
            int x = 0, f = 0, n = 0;
            Ret(Module1.GetAttributeCounts(null, ID, &x, &f, &n));
            xfCount = x;
            formatCount = f;
            fontCount = n;
        }

        /// <summary>Font fontNo: returns its name; point size, colour (palette index), style bits and underline.</summary>
        public string GetFont(int fontNo, out double point, out int color, out int style, out int underline)
        {
            char* name = stackalloc char[256];
            name[0] = '\0';
            double pt = 0;
            int c = 0, s = 0, u = 0;
            Ret(Module1.GetFontWide(null, ID, fontNo, name, 256, &pt, &c, &s, &u));
            point = pt;
            color = c;
            style = s;
            underline = u;
            return new string(name);
        }

        /// <summary>The font of cell (x, y) of the current sheet: returns its name; the rest as GetFont, plus its number.</summary>
        public string GetFontItem(int x, int y, out double point, out int color, out int style, out int underline, out int fontNo)
        {
            char* name = stackalloc char[256];
            name[0] = '\0';
            double pt = 0;
            int c = 0, s = 0, u = 0, n = 0;
            Ret(Module1.GetFontItemWide(null, ID, Sheet, x, y, name, 256, &pt, &c, &s, &u, &n));
            point = pt;
            color = c;
            style = s;
            underline = u;
            fontNo = n;
            return new string(name);
        }

        /// <summary>The format string of format number fmtNo.</summary>
        public string GetFormat(int fmtNo)
        {
            char* buf = stackalloc char[256];
            buf[0] = '\0';
            Ret(Module1.GetFormatWide(null, ID, fmtNo, buf, 256));
            return new string(buf);
        }

        /// <summary>The book's colour palette (COLORREF 0x00BBGGRR, palette indexes 8-63).</summary>
        public uint[] GetPalette()
        {
            // pal[i] is palette index i + 8: 56 entries cover indexes 8 to 63.
            uint[] pal = new uint[56];
            fixed (uint* p = pal)
                Ret(Module1.GetPalette(null, ID, p));
            return pal;
        }

        /// <summary>Whether two ranges (X = sx, Y = sy, Width = ex, Height = ey) overlap.</summary>
        public bool RectanglesOverlap(Rectangle a, Rectangle b)
        {
            m_ErrorNo = xlErrorNo.errNoError;
            return Module1.RectanglesOverlap(null, a.X, a.Y, a.Width, a.Height, b.X, b.Y, b.Width, b.Height) != 0;
        }

        #endregion

        #region Shapes and pictures

        /// <summary>prop as the engine's struct, its anchor moved by the cursor's top-left cell.</summary>
        private tagIMGPROP ImgProp(ImageProperties p)
        {
            tagIMGPROP r = new tagIMGPROP();
            r.wAngle = p.wAngle;
            r.rcMargin = Rect(p.rcMargin);
            r.bOle = p.bOle ? 1 : 0;
            r.dwYellowPoint = p.dwYellowPoint;
            r.dwYellowPoint2 = p.dwYellowPoint2;
            r.wFillEffect = p.wFillEffect;
            r.dwForeColor = p.dwForeColor;
            r.bHalfTrans = p.bHalfTrans ? 1 : 0;
            r.dwBackColor = p.dwBackColor;
            r.wPatternNo = p.wPatternNo;
            r.wGradation = p.wGradation;
            r.dwVariation = p.dwVariation;
            r.wFixedType = p.wFixedType;
            r.dwColorType = p.dwColorType;
            r.bNoFill = p.bNoFill ? 1 : 0;
            r.dwLineForeColor = p.dwLineForeColor;
            r.dwLineBackColor = p.dwLineBackColor;
            r.wLinePattern = p.wLinePattern;
            r.dwLineWidth = p.dwLineWidth;
            r.wLineStyle = p.wLineStyle;
            r.wArrowStyleS = p.wArrowStyleS;
            r.wArrowStyleE = p.wArrowStyleE;
            r.wArrowSizeS = p.wArrowSizeS;
            r.wArrowSizeE = p.wArrowSizeE;
            r.wLineDash = p.wLineDash;
            Put(p.strBitmapFile, r.strBitmapFile, 260);
            Put(p.strFontName, r.strFontName, 64);
            r.nFontPoint = p.nFontPoint;
            r.nFontColor = p.nFontColor;
            r.nFontStyle = p.nFontStyle;
            r.nFontULine = p.nFontULine;
            r.nTextAnchor = p.nTextAnchor;
            r.nTextAlign = p.nTextAlign;
            r.nTextRot = p.nTextRot;
            r.WMF_mode = p.WMF_mode;
            r.WMF_rcBounds = Rect(p.WMF_rcBounds);
            r.WMF_ptSize.x = p.WMF_ptSize.X;
            r.WMF_ptSize.y = p.WMF_ptSize.Y;
            r.grfPersistent = p.grfPersistent;
            // The anchor counts from the cursor's top-left cell and is narrowed to 16 bits. With
            // the cursor at C5 (2, 4), prop sx 1, sy 0, ex 3, ey 2 anchors D5 to F7.
            r.sx = (ushort)(p.sx + m_Book.Sx);
            r.sxoff = p.sxoff;
            r.sy = (ushort)(p.sy + m_Book.Sy);
            r.syoff = p.syoff;
            r.ex = (ushort)(p.ex + m_Book.Sx);
            r.exoff = p.exoff;
            r.ey = (ushort)(p.ey + m_Book.Sy);
            r.eyoff = p.eyoff;
            return r;
        }

        /// <summary>Inserts the picture file as picture number imageNo; the anchor of prop counts from the cursor's top-left cell.</summary>
        public void DrawImageFile(string file, ImageProperties prop, int imageNo = 0)
        {
            if (!HasCursor())
                return;
            tagIMGPROP r = ImgProp(prop);
            fixed (byte* f = Ansi(file))
                Ret(Module1.DrawImageFile(null, ID, Sheet, imageNo, &r, (sbyte*)f));
        }

        /// <summary>Inserts the picture bytes image; the anchor of prop counts from the cursor's top-left cell.</summary>
        public void DrawImage(byte[] image, ImageProperties prop, int imageNo = 0)
        {
            if (!HasCursor())
                return;
            tagIMGPROP r = ImgProp(prop);
            // A null image pins as a null pointer with length 0.
            fixed (byte* b = image)
                Ret(Module1.DrawImage(null, ID, Sheet, imageNo, &r, b, image == null ? 0 : (uint)image.Length));
        }

        /// <summary>Inserts auto shape shapeID; the anchor of prop counts from the cursor's top-left cell.</summary>
        public void DrawShape(int shapeID, ImageProperties prop)
        {
            if (!HasCursor())
                return;
            tagIMGPROP r = ImgProp(prop);
            Ret(Module1.DrawShape(null, ID, Sheet, shapeID, &r));
        }

        public int GetShapeCount()
        {
            int n = 0;
            Ret(Module1.GetShapeCount(null, ID, Sheet, &n));
            return n;
        }

        /// <summary>The type of the shape at offset; -1 on error.</summary>
        public int GetShapeType(int offset)
        {
            // t stays -1 unless the engine writes a type.
            int t = -1;
            Ret(Module1.GetShapeType(null, ID, Sheet, &t, offset));
            return t;
        }

        /// <summary>The shape at offset and its anchor.</summary>
        public ShapeData GetShapeData(int offset, out ShapePos pos)
        {
            SHAPEDATA_t d = new SHAPEDATA_t();
            SHAPEPOS_t a = new SHAPEPOS_t();
            Ret(Module1.GetShapeData(null, ID, Sheet, offset, &d, &a));
            pos = new ShapePos();
            pos.Sx = a.Sx; pos.Sxh = a.Sxh; pos.Sy = a.Sy; pos.Syv = a.Syv; pos.Ex = a.Ex; pos.Exh = a.Exh; pos.Ey = a.Ey; pos.Eyv = a.Eyv;
            ShapeData s = new ShapeData();
            s.FigureNo = d.FigureNo; s.BlipNo = d.BlipNo; s.YelowPoint = d.YelowPoint; s.YelowPoint2 = d.YelowPoint2;
            s.LineColor = d.LineColor; s.LineDash = d.LineDash; s.LineStyle = d.LineStyle; s.LineWidth = d.LineWidth;
            s.LinePattern = d.LinePattern; s.LineFcolor = d.LineFcolor; s.LineBcolor = d.LineBcolor; s.Angle = d.Angle;
            s.ArrowDirect = d.ArrowDirect; s.SArrowStyl = d.SArrowStyl; s.SArrowSize = d.SArrowSize; s.EArrowStyl = d.EArrowStyl;
            s.EArrowSize = d.EArrowSize; s.NoFillFlg = d.NoFillFlg != 0; s.HalfClsFlg = d.HalfClsFlg != 0; s.FillColor = d.FillColor;
            s.FillEffect = d.FillEffect; s.TextureNo = d.TextureNo; s.PatternNo = d.PatternNo; s.BitMapFile = new string(d.BitMapFile);
            s.ColorType = d.ColorType; s.PatFcolor = d.PatFcolor; s.PatBcolor = d.PatBcolor; s.GradFcolor = d.GradFcolor;
            s.GradBcolor = d.GradBcolor; s.FixedType = d.FixedType; s.Gradation = d.Gradation; s.Variation = d.Variation;
            s.TxtBoxMrg = Rect(d.TxtBoxMrg); s.OleFlg = d.OleFlg != 0;
            return s;
        }

        /// <summary>The text box properties of the shape at offset.</summary>
        public TextBox GetTextBox(int offset, int nextPos)
        {
            TEXTBOX_t t = new TEXTBOX_t();
            Ret(Module1.GetTextBox(null, ID, Sheet, offset, nextPos, &t));
            TextBox b = new TextBox();
            b.alcH = t.alcH;
            b.alcV = t.alcV;
            b.rot = t.rot;
            b.SpaceFlg = t.SpaceFlg != 0;
            b.cchTxt = t.cchTxt;
            b.cbRuns = t.cbRuns;
            return b;
        }

        /// <summary>The text and font runs of the text box at offset (box = its GetTextBox result).</summary>
        public TextData GetTextData(int offset, TextBox box)
        {
            TextData d = new TextData();
            // One extra char holds the terminator. A negative cchTxt counts as 0. box should be
            // the GetTextBox result for the same offset, since both sizes come from it.
            char[] text = new char[Math.Max(box.cchTxt, 0) + 1];
            // Empty run arrays pin as null pointers.
            d.StrFirst = new short[Math.Max((int)box.cbRuns, 0)];
            d.FntNo = new short[d.StrFirst.Length];
            fixed (char* pt = text)
            fixed (short* pf = d.StrFirst, pn = d.FntNo)
            {
                TEXTDATA_t t;
                t.strText = pt;
                t.StrFirst = pf;
                t.FntNo = pn;
                Ret(Module1.GetTextData(null, ID, Sheet, offset, &t));
                d.strText = new string(pt);
            }
            return d;
        }

        /// <summary>The bytes of picture index and its type; null on error.</summary>
        public byte[] GetImageBinary(int index, out int type)
        {
            int t = 0;
            // The first call, without a buffer, gives the size and the type. The type is kept from
            // this call.
            int n = Module1.GetImageBinary(null, ID, Sheet, index, null, &t, null);
            type = t;
            if (Ret(n) < 0)
                return null;
            byte[] data = new byte[n];
            fixed (byte* p = data)
                Ret(Module1.GetImageBinary(null, ID, Sheet, index, p, &t, null));
            // If the second call fails, null is returned.
            return m_ErrorNo == xlErrorNo.errNoError ? data : null;
        }

        /// <summary>Frees the engine's shape cache of the book.</summary>
        public void ReleaseShapeInfo()
        {
            Ret(Module1.ReleaseShapeInfo(null, ID));
        }

        #endregion
    }
}
