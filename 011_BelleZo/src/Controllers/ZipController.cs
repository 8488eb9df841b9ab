using System.IO;
using System.IO.Compression;

namespace BelleZo.Controllers
{
    /// <summary>
    /// Reads the files of a zip archive (a data bundle) held in a stream.
    /// </summary>
    public class ZipController
    {
        private readonly ZipArchive _archive;

        public ZipController(Stream stream)
        {
            _archive = new ZipArchive(stream, ZipArchiveMode.Read);
        }

        /// <summary>
        /// The text of the archive's file <paramref name="fileName"/>; FileNotFoundException when it has none.
        /// </summary>
        public string ReadAllText(string fileName)
        {
            ZipArchiveEntry entry = _archive.GetEntry(fileName) ?? throw new FileNotFoundException($"{fileName} is not in the data bundle.", fileName);
            using (StreamReader reader = new StreamReader(entry.Open()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
