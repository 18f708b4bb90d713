// Stand-in for ComponentOne's C1Zip, which no registry serves: only the members MEARunner calls, done by System.IO.Compression.
using System.IO;
using System.IO.Compression;

namespace C1.C1Zip
{
    public class C1ZipFile
    {
        public C1ZipFile(string fileName)
        {
            Entries = new C1ZipEntries(fileName);
        }

        public C1ZipEntries Entries { get; private set; }

        public static bool IsZipFile(string fileName)
        {
            try
            {
                using (ZipFile.OpenRead(fileName))
                {
                    return true;
                }
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }
    }

    public class C1ZipEntries
    {
        private readonly string zipFileName;

        internal C1ZipEntries(string zipFileName)
        {
            this.zipFileName = zipFileName;
        }

        /// <summary>
        /// Extracts every entry, with its subfolders, into the folder and replaces files already there
        /// </summary>
        public void ExtractFolder(string folder)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zipFileName))
            {
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    string path = Path.Combine(folder, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    if (entry.Name.Length != 0)
                    {
                        entry.ExtractToFile(path, true);
                    }
                }
            }
        }
    }
}
