/*
 * Gives the data folders of the file system, each reading XML documents by path under the root
 * folder passed to the constructor.
 */
using System.IO;
using System.Xml;

namespace PrineFen.Foundation.Unity
{
    // The application's data folders, under one root folder (the streaming assets).
    internal class UnityFileSystem : IFileSystem
    {
        private readonly string _rootPath;

        public UnityFileSystem(string rootPath)
        {
            _rootPath = rootPath;
        }

        public IDataFolder GetFolder(FolderId folderId)
        {
            // A new folder object is created on each call, and its path is the root path.
            return new DataFolder(_rootPath);
        }

        private class DataFolder : IDataFolder
        {
            private readonly string _path;

            public DataFolder(string path)
            {
                _path = path;
            }

            // Reads "<relativePath>.xml" under the folder.
            public XmlNode ReadXml(string relativePath)
            {
                var doc = new XmlDocument();
                // With root "Data" and relativePath "levels/a", this loads "Data/levels/a.xml".
                // The whole XmlDocument is returned as the node. XmlDocument.Load throws on a
                // missing file or malformed XML.
                doc.Load(Path.Combine(_path, relativePath + ".xml"));
                return doc;
            }
        }
    }
}
