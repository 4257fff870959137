using System;
using System.IO;
using System.Collections.Generic;

namespace ZaldeZo
{
	public static class Files
	{
		/// <summary>
		/// Lists files which match the patterns in the specified path non-recursively, by default.
		/// </summary>
		/// <param name="path">Path within which to scan</param>
		/// <param name="patterns">Array of file filters to include in the resulting list</param>
		/// <param name="option">Specify whether to traverse the file system or just list files in the provided path</param>
		/// <returns>A list containing all file names that match the specified criteria</returns>
		public static List<String> ListFilesRaw(string path, string[] patterns, SearchOption option) {
			string[] files;
			List<String> resultList = new List<String>();
			// An explicit stack replaces recursion, so deep trees cannot exhaust the call stack.
			// Folders are visited in no sorted order.
			Stack<string> dirStack = new Stack<string>();
			dirStack.Push(path);

			while (dirStack.Count > 0) {
				string topFolder = dirStack.Pop();

				// Each pattern is queried separately, so a file matching two patterns is listed
				// twice. An empty pattern array yields an empty list.
				foreach (string searchPattern in patterns) {
					// A folder that cannot be read is skipped silently rather than failing the
					// whole scan.
					try {
						files = Directory.GetFiles(topFolder, searchPattern);
						resultList.AddRange(files);
					} catch { }
				}

				if (option == SearchOption.AllDirectories) {
					try {
						string[] folders = Directory.GetDirectories(topFolder);
						foreach (string dirname in folders) {
							dirStack.Push(dirname);
						}
					} catch { }
				}
			}

			return resultList;
		}

		/// <summary>
		/// Lists files which match the patterns in the specified path and returns a file list in array form.
		/// </summary>
		/// <param name="path">Path within which to scan</param>
		/// <param name="patterns">Array of file filters to include in the resulting list</param>
		/// <param name="option">Specify whether to traverse the file system or just list files in the provided path</param>
		/// <returns>A String Array containing all file names that match the specified criteria</returns>
		public static string[] ListFilesRawToArray(string path, string[] patterns, SearchOption option) {
			List<String> rawFileList = ListFilesRaw(path, patterns, option);

			if (rawFileList != null) {
				string[] fileList = new string[rawFileList.Count];
				rawFileList.CopyTo(fileList);
				rawFileList = null;
				return fileList;
			}
			else {
				return null;
			}

		}

	}
}
