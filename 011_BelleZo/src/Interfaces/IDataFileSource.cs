/*
 * Contract that lists available file names and opens a file as a stream by name.
 */
using System.Collections.Generic;
using System.IO;

namespace BelleZo.Interfaces
{
    public interface IDataFileSource
    {
        List<string> GetFileNames();

        Stream GetFile(string filename);
    }
}
