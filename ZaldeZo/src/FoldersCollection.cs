/*
 * Pairs a list of folder paths with a subfolder flag; XML serialization writes each path as a
 * Folder element.
 */
using System;
using System.Xml.Serialization;

namespace ZaldeZo
{
	[Serializable]
	public class FoldersCollection
	{
		[XmlArrayItem("Folder")]
		public string[] Folders;
		public bool IncludeSubFolders = true;

		public FoldersCollection() { }
		public FoldersCollection(string[] folders, bool includeSubFolders) {
			Folders = folders;
			IncludeSubFolders = includeSubFolders;
		}
	}
}
