using AppKit;
using CoreGraphics;
using Foundation;
using Native;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Apple.Interop
{
	public class ResourceLocator : IDocumentStore
	{
		private ResourceLocator()
		{
		}

		public static readonly IDocumentStore Instance = new ResourceLocator();

		readonly static Lazy<Dictionary<string, NSUrl>> _nssBundleFileDatas =
				new Lazy<Dictionary<string, NSUrl>>(LoadAssemblyRessources);

		private static Dictionary<string, NSUrl> LoadAssemblyRessources()
		{
			var dictionary = new Dictionary<string, NSUrl>();
			var list =
				NSFileManager.DefaultManager.GetDirectoryContentRecursive(
					NSBundle.MainBundle.ResourcePath, out var _);

			foreach (var fullFileName in list)
			{
				var nsu =
					new NSUrl(
						(string)new NSString(fullFileName).CreateStringByAddingPercentEscapes(NSStringEncoding.UTF8),
						NSBundle.MainBundle.ResourceUrl);


				dictionary.Add(fullFileName.ToLowerInvariant(), nsu);
			}

			return dictionary;
		}

		byte[] IDocumentStore.ReadBytes(string filename) => LoadBytes(filename, false);
		string IDocumentStore.ReadText(string filename) => ReadTextByPath(filename, false);
		Stream IDocumentStore.OpenRead(string filename) => OpenFileStreamByPath(filename, false);

		#region Statics

		public static string ResolvePath(string baseNameSpace, string name) => FindUrl(baseNameSpace, name, StringTable.GetString11()).Path;
		public static string ResolveFilePath(string name) => FindUrl(StringTable.GetString11(), name, StringTable.GetString11()).Path;

		/// <param name="combined">Combined.</param>
		/// <param name="assertFound">If set to <c>true</c> assert found.</param>
		public static string FindPath(string combined, bool assertFound = true)
		{
			if (_nssBundleFileDatas.Value.TryGetValue(combined.ToLowerInvariant(), out var file))
				return file.Path;

			if (assertFound)
				throw new FileNotFoundException(StringTable.GetString12() + combined);

			return null;
		}

		public static NSUrl FindUrl(string nameSpace, string dirname, string withExtension, bool assertFound = true)
		{
			var fullName = Path.Combine(nameSpace, dirname + withExtension).ToLowerInvariant();
			if (_nssBundleFileDatas.Value.TryGetValue(fullName, out var file))
				return file;

			if (assertFound)
				throw new FileNotFoundException(StringTable.GetString13() + fullName);

			return null;
		}

		public static FileStream OpenFileStream(string nameSpace, string dirname, string withExtension, bool assertFound = true)
		{
			var url = FindUrl(nameSpace, dirname, withExtension, assertFound)?.Path;
			if (url == null)
				return null;

			return File.OpenRead(url);
		}


		public static FileStream OpenFileStreamByName(string nameSpace, string name, bool assertFound = true)
		{
			var url1 = Path.GetFileNameWithoutExtension(name);
			var extension1 = Path.GetExtension(name);

			return OpenFileStream(nameSpace, url1, extension1, assertFound);
		}

		public static FileStream OpenFileStreamByPath(string combined, bool assertFound = true)
		{
			var origMethodName = Path.GetFileName(Path.GetDirectoryName(combined));
			var url = Path.GetFileNameWithoutExtension(combined);
			var ext = Path.GetExtension(combined);

			return OpenFileStream(origMethodName, url, ext, assertFound);
		}

		/// <summary>
		/// Loads an image from nss bundle resource stream.
		/// </summary>
		/// <param name="combined">Resource name.</param>
		/// <param name="assertFound">If set to <c>true</c> assert found.</param>
		public static NSImage LoadImage(string combined, bool assertFound = true)
		{
			var namespaceWithoutResources = Path.GetDirectoryName(combined).TrimStart('/');
			var url = Path.GetFileNameWithoutExtension(combined);
			var ext = Path.GetExtension(combined);

			var nsUrl = FindUrl(namespaceWithoutResources, url, ext, assertFound);
			if (nsUrl == null)
				return null;

			return new NSImage(NSData.FromUrl(nsUrl));
		}
		#endregion

		/// <summary>
		/// Loads  resource data as an array of bytes
		/// </summary>
		/// <param name="combined">Resource name.</param>
		/// <param name="assertFound">If set to <c>true</c> assert found.</param>
		public static byte[] LoadBytes(string combined, bool assertFound = true)
		{
			var namespaceWithoutResources = Path.GetDirectoryName(combined).TrimStart('/');
			var url = Path.GetFileNameWithoutExtension(combined);
			var ext = Path.GetExtension(combined);

			var nsUrl = FindUrl(namespaceWithoutResources, url, ext, assertFound);
			if (nsUrl == null)
				return null;

			var data = NSData.FromUrl(nsUrl);
			return data.ToArray();
		}

		/// <summary>
		/// Gets the string resource without extension.
		/// </summary>
		/// <param name="name">Name.</param>
		/// <param name="assertFound">If set to <c>true</c> assert found.</param>
		public static string ReadText(string nameSpace, string name, string extension, bool assertFound = true)
		{
			var url = FindUrl(nameSpace, name, extension, assertFound);
			if (url == null)
				return null;

			return (string)NSString.FromData(NSData.FromUrl(url), NSStringEncoding.UTF8);
		}

		/// <param name="name">Name.</param>
		/// <param name="assertFound">If set to <c>true</c> assert found.</param>
		public static string ReadTextByName(string nameSpace, string name, bool assertFound = true)
		{
			var url = Path.GetFileNameWithoutExtension(name);
			var ext = Path.GetExtension(name);

			return ReadText(nameSpace, url, ext, assertFound);
		}

		public static string ReadTextByPath(string combined, bool assertFound = true)
		{
			var origMethodName = Path.GetFileName(Path.GetDirectoryName(combined));
			var url = Path.GetFileNameWithoutExtension(combined);
			var ext = Path.GetExtension(combined);

			return ReadText(origMethodName, url, ext, assertFound);
		}
	}
}
