// Stand-in for the Java API as Xamarin.Android binds it: Java.Lang, Java.IO, Java.Util, Java.Net,
// Java.Math and Org.Json (the last two are only imported by the Android head).
using System.Linq;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname;
        }

        public string Path { get; }

        public string AbsolutePath
        {
            // GetFullPath also resolves . and .. segments. Java's getAbsolutePath keeps them and
            // leaves that to getCanonicalPath.
            get { return System.IO.Path.GetFullPath(Path); }
        }
    }
}

namespace Java.Util
{
    public interface IEnumeration : IJavaObject
    {
        bool HasMoreElements { get; }

        Java.Lang.Object NextElement();
    }

    public static class Collections
    {
        public static System.Collections.IList List(IEnumeration e)
        {
            var list = new System.Collections.ArrayList();
            while (e.HasMoreElements)
            {
                list.Add(e.NextElement());
            }
            return list;
        }
    }

    internal sealed class Enumeration : Java.Lang.Object, IEnumeration
    {
        private readonly Java.Lang.Object[] _items;
        private int _next;

        public Enumeration(Java.Lang.Object[] items)
        {
            _items = items;
        }

        public bool HasMoreElements
        {
            get { return _next < _items.Length; }
        }

        public Java.Lang.Object NextElement()
        {
            // Past the last item this throws IndexOutOfRangeException, where Java's nextElement
            // throws NoSuchElementException.
            return _items[_next++];
        }
    }
}

namespace Java.Net
{
    /// <summary>
    /// The machine's network interfaces, read from System.Net.NetworkInformation.
    /// </summary>
    public sealed class NetworkInterface : Java.Lang.Object
    {
        private readonly System.Net.NetworkInformation.NetworkInterface _interface;

        private NetworkInterface(System.Net.NetworkInformation.NetworkInterface networkInterface)
        {
            _interface = networkInterface;
        }

        public static Java.Util.IEnumeration NetworkInterfaces
        {
            get
            {
                return new Java.Util.Enumeration(System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Select(i => (Java.Lang.Object)new NetworkInterface(i)).ToArray());
            }
        }

        public string Name
        {
            get { return _interface.Name; }
        }

        public string DisplayName
        {
            get { return _interface.Name; }
        }

        /// <summary>
        /// Null for an interface without a hardware address (loopback), as in Java.
        /// </summary>
        public byte[] GetHardwareAddress()
        {
            byte[] address = _interface.GetPhysicalAddress().GetAddressBytes();
            return address.Length == 0 ? null : address;
        }
    }
}

namespace Java.Math
{
    public class BigDecimal : Java.Lang.Object
    {
    }
}

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
    }
}
