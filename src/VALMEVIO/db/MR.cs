/*
 * Typed tables for file listings, line counts, top-level directory totals and tree-view node rows.
 * As in the other typed DataSets here, each table passes alternating name and type pairs to
 * TypedTable, and each row property reads and writes the column named exactly like it. New rows
 * start with every column DBNull. Reading a value-type property before it is set throws
 * StrongTypingException. FullName_Cut is the one property that checks for DBNull.
 */
using System;
using System.Data;

namespace VALMEVIO.db
{
    /// <summary>
    /// ファイル一覧・ディレクトリ一覧・TreeView 変換用
    /// </summary>
    public partial class MR : DataSet
    {
        /// <summary>
        /// Twenty-three columns. Length and LengthB are int here, so values must fit in Int32,
        /// while FileList_LineCount stores Length as long.
        /// </summary>
        public class FileList_InfoDataTable : TypedTable<FileList_InfoRow>
        {
            public FileList_InfoDataTable() : base("FileList_Info", b => new FileList_InfoRow(b),
                "FullName", typeof(string), "FullName_Len", typeof(int), "FullName_LenB", typeof(int), "FullName_Cut", typeof(string), "FullName_CutTop", typeof(string),
                "DirectoryName", typeof(string), "FolderName", typeof(string), "Name", typeof(string), "WithoutExtension", typeof(string), "Extension", typeof(string),
                "CreationTime", typeof(DateTime), "LastWriteTime", typeof(DateTime), "Length", typeof(int), "LengthB", typeof(int), "CRLF", typeof(int),
                "FileVersion", typeof(string), "FileDescription", typeof(string), "LegalCopyright", typeof(string), "CompanyName", typeof(string),
                "LegalTrademarks", typeof(string), "Comments", typeof(string), "ProductName", typeof(string), "ProductVersion", typeof(string))
            { }

            /// <summary>
            /// The returned row is detached, and its columns are DBNull until assigned.
            /// </summary>
            public FileList_InfoRow NewFileList_InfoRow() { return NewTypedRow(); }
        }

        public class FileList_InfoRow : TypedRow
        {
            /// <summary>
            /// Rows are built only through the table's factory lambda.
            /// </summary>
            internal FileList_InfoRow(DataRowBuilder rb) : base(rb) { }

            public string FullName { get { return Get<string>(); } set { Set(value); } }
            public int FullName_Len { get { return Get<int>(); } set { Set(value); } }
            public int FullName_LenB { get { return Get<int>(); } set { Set(value); } }
            /// <summary>未設定なら ""</summary>
            public string FullName_Cut { get { return IsNull("FullName_Cut") ? "" : Get<string>(); } set { Set(value); } }
            /// <summary>
            /// Unlike FullName_Cut, this property throws when the cell is DBNull.
            /// </summary>
            public string FullName_CutTop { get { return Get<string>(); } set { Set(value); } }
            public string DirectoryName { get { return Get<string>(); } set { Set(value); } }
            public string FolderName { get { return Get<string>(); } set { Set(value); } }
            public string Name { get { return Get<string>(); } set { Set(value); } }
            public string WithoutExtension { get { return Get<string>(); } set { Set(value); } }
            public string Extension { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// DateTime cannot hold DBNull, so reading an unset time throws StrongTypingException.
            /// </summary>
            public DateTime CreationTime { get { return Get<DateTime>(); } set { Set(value); } }
            public DateTime LastWriteTime { get { return Get<DateTime>(); } set { Set(value); } }
            /// <summary>
            /// This is an Int32 column, and assigning a long above Int32.MaxValue fails when the
            /// value is stored.
            /// </summary>
            public int Length { get { return Get<int>(); } set { Set(value); } }
            public int LengthB { get { return Get<int>(); } set { Set(value); } }
            /// <summary>
            /// This is an int column, read and written like the others.
            /// </summary>
            public int CRLF { get { return Get<int>(); } set { Set(value); } }
            /// <summary>
            /// Each string property from here down throws on DBNull, not returning null.
            /// </summary>
            public string FileVersion { get { return Get<string>(); } set { Set(value); } }
            public string FileDescription { get { return Get<string>(); } set { Set(value); } }
            public string LegalCopyright { get { return Get<string>(); } set { Set(value); } }
            public string CompanyName { get { return Get<string>(); } set { Set(value); } }
            public string LegalTrademarks { get { return Get<string>(); } set { Set(value); } }
            public string Comments { get { return Get<string>(); } set { Set(value); } }
            public string ProductName { get { return Get<string>(); } set { Set(value); } }
            public string ProductVersion { get { return Get<string>(); } set { Set(value); } }
        }

        /// <summary>
        /// Eight columns, with Length typed long and LineCount typed int.
        /// </summary>
        public class FileList_LineCountDataTable : TypedTable<FileList_LineCountRow>
        {
            public FileList_LineCountDataTable() : base("FileList_LineCount", b => new FileList_LineCountRow(b),
                "FullName", typeof(string), "DirectoryName", typeof(string), "RelativePath", typeof(string), "Name", typeof(string),
                "Extension", typeof(string), "LastWriteTime", typeof(DateTime), "Length", typeof(long), "LineCount", typeof(int))
            { }

            /// <summary>
            /// The returned row is detached until added, and every column is DBNull.
            /// </summary>
            public FileList_LineCountRow NewFileList_LineCountRow() { return NewTypedRow(); }
        }

        public class FileList_LineCountRow : TypedRow
        {
            internal FileList_LineCountRow(DataRowBuilder rb) : base(rb) { }

            public string FullName { get { return Get<string>(); } set { Set(value); } }
            public string DirectoryName { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// This is a plain string column. It is filled by whoever builds the row, not computed
            /// by the row.
            /// </summary>
            public string RelativePath { get { return Get<string>(); } set { Set(value); } }
            public string Name { get { return Get<string>(); } set { Set(value); } }
            public string Extension { get { return Get<string>(); } set { Set(value); } }
            public DateTime LastWriteTime { get { return Get<DateTime>(); } set { Set(value); } }
            /// <summary>
            /// Get&lt;long&gt; needs the stored value to be a boxed long, and the column type long
            /// makes sure of that.
            /// </summary>
            public long Length { get { return Get<long>(); } set { Set(value); } }
            public int LineCount { get { return Get<int>(); } set { Set(value); } }
        }

        /// <summary>
        /// Six columns: a name, two int counts and three long sizes.
        /// </summary>
        public class TopDirectoryListDataTable : TypedTable<TopDirectoryListRow>
        {
            public TopDirectoryListDataTable() : base("TopDirectoryList", b => new TopDirectoryListRow(b),
                "DirectoryName", typeof(string), "InDirectoryCount", typeof(int), "InFileCount", typeof(int),
                "InFileSize_Total", typeof(long), "InFileSize_Max", typeof(long), "InFileSize_Min", typeof(long))
            { }

            /// <summary>
            /// The count and size columns stay DBNull until set, so reading them early throws.
            /// </summary>
            public TopDirectoryListRow NewTopDirectoryListRow() { return NewTypedRow(); }
        }

        public class TopDirectoryListRow : TypedRow
        {
            internal TopDirectoryListRow(DataRowBuilder rb) : base(rb) { }

            /// <summary>
            /// DirectoryName is the only string column in this table.
            /// </summary>
            public string DirectoryName { get { return Get<string>(); } set { Set(value); } }
            public int InDirectoryCount { get { return Get<int>(); } set { Set(value); } }
            public int InFileCount { get { return Get<int>(); } set { Set(value); } }
            public long InFileSize_Total { get { return Get<long>(); } set { Set(value); } }
            public long InFileSize_Max { get { return Get<long>(); } set { Set(value); } }
            /// <summary>
            /// This is a long column like InFileSize_Total and InFileSize_Max.
            /// </summary>
            public long InFileSize_Min { get { return Get<long>(); } set { Set(value); } }
        }

        /// <summary>
        /// Seven columns describing nodes: No, Level and ChildCount are int, and the rest are
        /// strings.
        /// </summary>
        public class tvNodesDataTable : TypedTable<tvNodesRow>
        {
            public tvNodesDataTable() : base("tvNodes", b => new tvNodesRow(b),
                "No", typeof(int), "Level", typeof(int), "key_Name", typeof(string), "value_Text", typeof(string),
                "ParentName", typeof(string), "ChildCount", typeof(int), "FullPath", typeof(string))
            { }

            /// <summary>
            /// This returns a detached tvNodesRow with all columns DBNull.
            /// </summary>
            public tvNodesRow NewtvNodesRow() { return NewTypedRow(); }
        }

        public class tvNodesRow : TypedRow
        {
            /// <summary>
            /// The constructor is internal, so rows come only from the table's factory.
            /// </summary>
            internal tvNodesRow(DataRowBuilder rb) : base(rb) { }

            public int No { get { return Get<int>(); } set { Set(value); } }
            public int Level { get { return Get<int>(); } set { Set(value); } }
            public string key_Name { get { return Get<string>(); } set { Set(value); } }
            public string value_Text { get { return Get<string>(); } set { Set(value); } }
            /// <summary>
            /// This is a plain string column. The table sets no relation or key on it.
            /// </summary>
            public string ParentName { get { return Get<string>(); } set { Set(value); } }
            public int ChildCount { get { return Get<int>(); } set { Set(value); } }
            /// <summary>
            /// This is a string column read and written by name like the others.
            /// </summary>
            public string FullPath { get { return Get<string>(); } set { Set(value); } }
        }
    }
}
