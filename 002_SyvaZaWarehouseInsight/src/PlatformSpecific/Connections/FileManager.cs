/*
 * Wraps file access for shared code: text and byte reads, writes and appends go to whatever
 * ISaveAndLoad implementation the Xamarin.Forms DependencyService resolves, and embedded resources
 * are read from this type's own assembly. All access goes through one lazily created instance.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable;
using DevExpress.Mobile.DataGrid.Export;
using Xamarin.Forms;

namespace SyvaZa.WarehouseInsight.PlatformSpecific.Connections
{
	public class FileManager : IFileManagement
	{
		/// <summary>
		/// Set on the first read of Instance; the private constructor stops other code from
		/// creating more.
		/// </summary>
		private static FileManager _instance;

		private FileManager()
		{
		}

		public static FileManager Instance
		{
			get
			{
				if (_instance == null)
					_instance = new FileManager();
				return _instance;
			}
		}

		public async Task<string> LoadTextFromFile(string filename)
		{
			var loaded = await DependencyService.Get<ISaveAndLoad>().LoadText(filename);
			return loaded;
		}

		public string LoadTextFromResource(string resourcename)
		{
			// Resource names are looked up in the assembly that defines FileManager. A name that
			// is not found gives a null stream, which the StreamReader constructor rejects with
			// ArgumentNullException.
			var assembly = GetType().GetTypeInfo().Assembly;
			using (var stream = assembly.GetManifestResourceStream(resourcename))
			using (var reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		public void SaveTextToFile(string filename, string text)
		{
			DependencyService.Get<ISaveAndLoad>().SaveText(filename, text);
		}

		public async Task<bool> FileExists(string filename)
		{
			return await DependencyService.Get<ISaveAndLoad>().FileExists(filename);
		}

		public async Task AppendTextToFile(string filename, string text)
		{
			await DependencyService.Get<ISaveAndLoad>().AppendTextToFile(filename, text);
		}

		public async Task AppendBytesToFile(string filename, byte[] bytes)
		{
			await DependencyService.Get<ISaveAndLoad>().AppendBytesToFile(filename, bytes);
		}
	}
}
