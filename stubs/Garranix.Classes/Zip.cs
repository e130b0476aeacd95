// Stand-in for the maker's Garranix.Classes (which we don't have): zip access over the NuGet
// package DotNetZip, for an archive that starts after an executable stub.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ionic.Zip;

namespace Garranix.Classes
{
    public interface IZipLib : IDisposable
    {
        IEnumerable<string> GetFiles();

        Stream GetFileStream(string sFile);
    }

    public class GarranixDotNetZipLib : IZipLib
    {
        private readonly ZipFile _zip;

        /// <summary>The archive starts stubSize bytes into the file.</summary>
        public GarranixDotNetZipLib(string sFileName, long stubSize)
        {
            var archive = new MemoryStream();
            using (var file = File.OpenRead(sFileName))
            {
                file.Seek(stubSize, SeekOrigin.Begin);
                file.CopyTo(archive);
            }
            archive.Position = 0;
            _zip = ZipFile.Read(archive);
        }

        /// <summary>
        /// The entries' paths with '/' between folders, as the zip format has it, also where the
        /// archive was written with '\'.
        /// </summary>
        public IEnumerable<string> GetFiles()
        {
            return _zip.Entries.Where(e => !e.IsDirectory).Select(e => Name(e)).ToList();
        }

        private static string Name(ZipEntry entry)
        {
            return entry.FileName.Replace('\\', '/');
        }

        public Stream GetFileStream(string sFile)
        {
            var stream = new MemoryStream();
            _zip.Entries.First(e => Name(e) == sFile).Extract(stream);
            stream.Position = 0;
            return stream;
        }

        public void Dispose()
        {
            _zip.Dispose();
        }
    }
}
