// Stand-in for the CAD host's SolidWorksTools helper library: the add-in registration attribute
// and the helper that turns embedded toolbar images into files the host can read.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SolidWorksTools
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SwAddinAttribute : Attribute
    {
        public string Description { get; set; }
        public string Title { get; set; }
        public bool LoadAtStartup { get; set; }
    }
}

namespace SolidWorksTools.File
{
    /// <summary>
    /// Writes embedded image resources to temporary files and deletes them again on Dispose.
    /// </summary>
    public class BitmapHandler : IDisposable
    {
        private readonly List<string> _createdFiles = new List<string>();

        public string CreateFileFromResourceBitmap(string resourceName, Assembly assembly)
        {
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return "";
                }
                string path = Path.Combine(Path.GetTempPath(), resourceName);
                using (FileStream file = System.IO.File.Create(path))
                {
                    stream.CopyTo(file);
                }
                _createdFiles.Add(path);
                return path;
            }
        }

        public void Dispose()
        {
            foreach (string path in _createdFiles)
            {
                try
                {
                    System.IO.File.Delete(path);
                }
                catch (IOException)
                {
                }
            }
            _createdFiles.Clear();
        }
    }
}
