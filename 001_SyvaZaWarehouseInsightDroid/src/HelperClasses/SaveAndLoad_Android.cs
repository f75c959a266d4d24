/*
 * Does synchronous file work under the app's files folder and wraps it in completed tasks. The
 * work is finished before the task returns, and exceptions are thrown from the call itself rather
 * than faulting the task.
 */
using System.IO;
using System.Threading.Tasks;
using SyvaZa.WarehouseInsight.Portable;

[assembly: Xamarin.Forms.Dependency(typeof(SyvaZa.WarehouseInsight.Droid.HelperClasses.SaveAndLoad_Android))]
namespace SyvaZa.WarehouseInsight.Droid.HelperClasses
{
    /// <summary>
    /// Text files in the app's files folder; a missing file loads as an empty string.
    /// </summary>
    public class SaveAndLoad_Android : ISaveAndLoad
    {
        public static string GetPath(string filename)
        {
            return Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, filename);
        }

        public Task SaveText(string filename, string text)
        {
            // WriteAllText replaces any existing content and creates the file when it is missing.
            File.WriteAllText(GetPath(filename), text);
            return Task.CompletedTask;
        }

        public Task<string> LoadText(string filename)
        {
            string path = GetPath(filename);
            return Task.FromResult(File.Exists(path) ? File.ReadAllText(path) : "");
        }

        public Task<bool> FileExists(string filename)
        {
            return Task.FromResult(File.Exists(GetPath(filename)));
        }

        public Task AppendTextToFile(string filename, string text)
        {
            File.AppendAllText(GetPath(filename), text);
            return Task.CompletedTask;
        }

        public Task AppendBytesToFile(string filename, byte[] bytes)
        {
            // FileMode.Append creates the file if it is missing and writes at its end. The using
            // block closes the stream, so each call leaves the file released.
            using (var stream = new FileStream(GetPath(filename), FileMode.Append))
            {
                stream.Write(bytes, 0, bytes.Length);
            }
            return Task.CompletedTask;
        }
    }
}
